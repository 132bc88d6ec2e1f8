/*
 * Lists every lab measurement record and lets the user open, delete or add them. When the database
 * connection is reported, OnDatabaseConnected loads all records into labMeasurements, shows or
 * hides the "none" text and binds or refreshes the adapter. Tapping an item starts
 * LabMeasurementInputActivity with request code 5, and OnActivityResult reloads the list when that
 * code comes back; a long press offers deletion. The add menu offers result types no stored record
 * uses yet, or a custom name-and-unit dialog, then saves the new record and appends it to the
 * list.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using SelmeTia.Droid.Components.Generic.Fragments;
using SelmeTia.Droid.Components.MedicalFile.Activities;
using SelmeTia.Droid.Components.MedicalFile.Adapters;
using SelmeTia.Models.UserDB;
using SelmeTia.Models.UserDB.PersonalInfo;
using System;
using System.Collections.Generic;
using System.Linq;
using AlertDialog = Android.Support.V7.App.AlertDialog;

namespace SelmeTia.Droid.Components.MedicalFile.Fragments
{

    public class LabmeasurementsFragment : DataFragment
    {
        /// <summary>
        /// The field shares its name with the ListView type.
        /// </summary>
        private ListView ListView;
        private TextView textView;
        private List<PersonalInfoLabResult> labMeasurements;
        private LabMeasurementAdapter adapter;
        private CoordinatorLayout BaseView;




        #region INIT
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }


        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Inflate the layout for this fragment
            View v = inflater.Inflate(Resource.Layout.lm_fragment_layout, container, false);

            HasOptionsMenu = true;

            ListView = v.FindViewById<ListView>(Resource.Id.lm_list);
            textView = v.FindViewById<TextView>(Resource.Id.no_lm_text);

            // The EmptyView layout is shown instead of the list while the adapter has no items.
            ListView.EmptyView = v.FindViewById<LinearLayout>(Resource.Id.lm_empty);

            BaseView = v.FindViewById<CoordinatorLayout>(Resource.Id.coordinator_lm);

            ListView.ItemClick += ItemClick;
            ListView.ItemLongClick += ItemLongClick;

            return v;
        }

        /// <summary>
        /// Fills labMeasurements; the click, delete and add handlers all use that list, so they
        /// depend on this having run first.
        /// </summary>
        protected override void OnDatabaseConnected()
        {
            labMeasurements = PersonalInfoLabResult.GetAll().ToList();

            if (!labMeasurements.Any())
            {
                textView.Visibility = ViewStates.Visible;
            }
            else
            {
                textView.Visibility = ViewStates.Gone;
            }
            PopulateListView();

        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {

            base.OnCreateOptionsMenu(menu, inflater);
            menu.Clear();

            inflater.Inflate(Resource.Menu.menu_add, menu);

        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
        }

        /// <summary>
        /// The first call creates the adapter and stores it in the adapter field, which the delete
        /// and result handlers use directly; later calls push the current list through UpdateModel.
        /// </summary>
        public void PopulateListView()
        {
            if (ListView.Adapter == null)
            {
                adapter = new LabMeasurementAdapter(labMeasurements, Activity);
                ListView.Adapter = adapter;
            }
            else
            {
                (ListView.Adapter as LabMeasurementAdapter).UpdateModel(labMeasurements);
            }
        }

        #endregion

        #region EVENTS
        private void ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // The clicked position is used directly as an index into labMeasurements, so the
            // adapter must show records in the list's order.
            var labMeasurement = labMeasurements.ElementAt(e.Position);

            var input = new Intent(Activity, typeof(LabMeasurementInputActivity));
            input.PutExtra("id", labMeasurement.Id);
            // Started from the hosting activity with request code 5, the code OnActivityResult
            // checks before reloading.
            Activity.StartActivityForResult(input, 5);
        }

        private void ItemLongClick(object sender, AdapterView.ItemLongClickEventArgs e)
        {
            var lm = labMeasurements.ElementAt(e.Position);

            AlertDialog.Builder alert = new AlertDialog.Builder(ListView.Context);
            alert.SetTitle(lm.Name);

            alert.SetMessage(GetString(Resource.String.deleteLabResults));
            alert.SetCancelable(true);
            alert.SetPositiveButton(Resource.String.delete, (senderAlert, args) =>
            {
                lm.Delete();

                // After deleting, the list is reloaded from storage rather than edited locally.
                labMeasurements = PersonalInfoLabResult.GetAll().ToList();

                // Here the "none" text is only shown when the list empties; it is not hidden again
                // in this handler.
                if (!labMeasurements.Any())
                {
                    textView.Visibility = ViewStates.Visible;
                }
                adapter.UpdateModel(labMeasurements);
                adapter.NotifyDataSetChanged();
            });

            alert.SetNegativeButton(Activity.GetString(Resource.String.cancel), (senderAlert, args) =>
            {
                return;
            });

            Dialog dialog = alert.Create();
            dialog.Show();
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                // Home pops the fragment back stack when it has entries, otherwise behaves as the
                // system back button.
                case Android.Resource.Id.Home:
                    if (FragmentManager.BackStackEntryCount > 0)
                    {
                        // Back
                        FragmentManager.PopBackStack();
                    }
                    else
                    {
                        // Back to first
                        Activity.OnBackPressed();
                    }

                    return true;
                case Resource.Id.menu_add:
                    AddNewClick();
                    return true;
                default:
                    return base.OnOptionsItemSelected(item);
            }
        }

        public void AddNewClick()
        {
            var TypesActive = GetUnusedTypes();

            // AlreadyUsed never counts Custom as used, so Custom is always in the list; a count of
            // 1 means only Custom is left and the custom dialog opens directly.
            if (TypesActive.Count == 1)
            {
                ShowCustomType();
            }
            else
            {
                var array = new string[TypesActive.Count];

                for (var i = 0; i < TypesActive.Count; i++)
                {
                    array[i] = PersonalInfoLabResult.TypeToName(TypesActive[i]);
                }

                Dialog TypesDialog = new AlertDialog.Builder(Activity)
                    .SetItems(array, (sender, args) =>
                    {
                        // The first entry opens the custom dialog; any other index maps back
                        // through TypesActive to the chosen type.
                        if (args.Which == 0)
                            ShowCustomType();
                        else
                            AddNewLabResult(TypesActive[args.Which]);
                    })
                    .SetNegativeButton(Resource.String.cancel, (sender, args) => { })
                    .SetTitle(Resource.String.labMeasurement_typeDialog)
                    .Create();

                TypesDialog.Show();
            }
        }

        private void ShowCustomType()
        {
            var LLv = new LinearLayout(Activity);
            var scale = this.Resources.DisplayMetrics.Density;

            // Converts 16 dp to pixels with rounding: at density 2.0, 16 * 2.0 + 0.5 = 32.5
            // truncates to 32 px.
            var paddingPixel = (int)(16 * scale + 0.5f);
            LLv.SetPadding(paddingPixel, 0, paddingPixel, 0);
            LLv.Orientation = Orientation.Vertical;
            var etLabName = new EditText(Activity);
            etLabName.SetHint(Resource.String.labMeasurement_name);
            LLv.AddView(etLabName);
            var etUnit = new EditText(Activity);
            etUnit.SetHint(Resource.String.labMeasurement_unit);
            LLv.AddView(etUnit);

            Dialog TypesDialog = new AlertDialog.Builder(Activity)
                .SetView(LLv)
                .SetTitle(Resource.String.labMeasurement_customType)
                .SetPositiveButton(Resource.String.add, (senderAlert, a) =>
                {
                    AddNewLabResult(etLabName.Text.ToString(), etUnit.Text.ToString());
                })
                .SetNegativeButton(Resource.String.cancel, (senderAlert, a) => { })
                .Create();

            TypesDialog.Show();
        }

        private void AddNewLabResult(ResultType type)
        {
            textView.Visibility = ViewStates.Gone;
            var LabResult = new PersonalInfoLabResult();
            LabResult.ResultType = type;

            AddNewLabResult(LabResult);
        }

        private void AddNewLabResult(string name, string unit)
        {
            textView.Visibility = ViewStates.Gone;
            var LabResult = new PersonalInfoLabResult();
            LabResult.ResultType = ResultType.Custom;
            LabResult.CustomName = name;
            LabResult.CustomUnit = unit;

            AddNewLabResult(LabResult);
        }

        private void AddNewLabResult(PersonalInfoLabResult LabResult)
        {
            textView.Visibility = ViewStates.Gone;

            // The record is saved before being added to the in-memory list, and the list is not
            // reloaded from storage here.
            LabResult.Save();

            labMeasurements.Add(LabResult);

            PopulateListView();
        }

        /// <summary>
        /// Custom always counts as unused so any number of custom records can exist; every other
        /// type counts as used once a stored record has it.
        /// </summary>
        public bool AlreadyUsed(ResultType type)
        {
            if (type == ResultType.Custom)
                return false;

            if (PersonalInfoLabResult.Where(lm => lm.ResultType == type).Any())
                return true;

            return false;
        }

        /// <summary>
        /// Returns false at the first unused type; because AlreadyUsed never reports Custom as
        /// used, it returns true only if Custom is not among the enum values.
        /// </summary>
        public bool AllTypesUsed()
        {
            var TypesList = Enum.GetValues(typeof(ResultType));

            foreach (ResultType type in TypesList)
            {
                if (!AlreadyUsed(type))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Keeps enum declaration order and queries storage once per type, so the dialog lists
        /// types in that order.
        /// </summary>
        public List<ResultType> GetUnusedTypes()
        {
            var TypesList = Enum.GetValues(typeof(ResultType));
            var TypesActive = new List<ResultType>();

            foreach (ResultType type in TypesList)
            {
                if (!AlreadyUsed(type))
                    TypesActive.Add(type);
            }

            return TypesActive;
        }


        #endregion


        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            // Request code 5 matches ItemClick; the list reloads whatever the result code, and
            // relies on the adapter having been created by PopulateListView.
            if (requestCode == 5)
            {
                labMeasurements = PersonalInfoLabResult.GetAll().ToList();
                adapter.UpdateModel(labMeasurements);
                adapter.NotifyDataSetChanged();
            }

            base.OnActivityResult(requestCode, resultCode, data);
        }

    }
}
