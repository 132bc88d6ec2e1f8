/*
 * Shows a prescription's intake moments in a RecyclerView and sends edits back to a view model
 * shared across the activity. MomentsFragment gets the PrescriptionSetupViewModelContainer from
 * its activity and builds a MomentsAdapter with three callbacks. Each MomentViewHolder wires the
 * row click, the edit button and the amount field to those callbacks, passing its adapter
 * position. Constant amounts are typed inline, while variable amounts open a per-day dialog whose
 * result comes back through OnActivityResult, using the row position as request code. Section data
 * that arrives before the view exists is stored and applied at the end of OnCreateView.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Support.V4.Content;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using SelmeTia.Droid.Components.Generic;
using SelmeTia.Droid.Components.Generic.Abstracts;
using SelmeTia.Droid.Components.Generic.Interface;
using SelmeTia.Droid.Components.Intake.Activities;
using SelmeTia.Droid.Components.Intake.Fragments;
using SelmeTia.Droid.Components.Medicine.Fragments;
using SelmeTia.Droid.Helpers;
using SelmeTia.Services;
using SelmeTia.ViewModels.Schedule;
using Android.Support.Design.Widget;
using Android.Support.V7.Widget;

namespace SelmeTia.Droid.Components.Intake.PrescriptionFragments
{
    class MomentViewHolder : RecyclerView.ViewHolder
    {
        EditText etAmount;
        ImageView imgIcon;
        TextView txtTitle;
        TextView txtAmount;
        TextView txtSubTitle;

        /// <summary>
        /// The callbacks read AdapterPosition when the event fires, not when the holder is built,
        /// so a recycled holder reports its current row. An unbound holder reports a negative
        /// position, which every fragment handler ignores.
        /// </summary>
        public MomentViewHolder(View itemView, MomentsAdapter.SetAmountDelegate setAmount, MomentsAdapter.MomentClick momentClick, MomentsAdapter.EditMoment editMoment) : base(itemView)
        {
            itemView.Click += delegate { momentClick?.Invoke(AdapterPosition); };

            itemView.FindViewById<ImageButton>(Resource.Id.btnEdit).Click += delegate { editMoment?.Invoke(AdapterPosition); };

            etAmount = itemView.FindViewById<EditText>(Resource.Id.etAmount);
            imgIcon = itemView.FindViewById<ImageView>(Resource.Id.imgIcon);
            txtTitle = itemView.FindViewById<TextView>(Resource.Id.txtTitle);
            txtSubTitle = itemView.FindViewById<TextView>(Resource.Id.txtSubtitle);
            txtSubTitle.SetTextColor(new Color(ContextCompat.GetColor(itemView.Context, Resource.Color.primaryDark)));
            txtSubTitle.Visibility = ViewStates.Visible;
            txtAmount = itemView.FindViewById<TextView>(Resource.Id.txtAmount);
            etAmount.AddDecimalTextWatcher();
            // This also fires when Bind sets the text, so binding sends the displayed amount back
            // through setAmount. Text that does not parse, such as an empty field, is not
            // forwarded. Parsed values are rounded to two decimals, so 1.256 is sent as 1.26f.
            etAmount.TextChanged += (sender, args) =>
            {
                if (etAmount.TryGetDoubleValue(out double result))
                {
                    setAmount(AdapterPosition, (float)Math.Round(result, 2));
                }
            };
            // On focus, a zero is cleared and the keyboard is shown. Trim strips only separators
            // at the ends, so "0." or ",0" counts as zero but "0.0" does not. On blur, an empty
            // field is reset to "0", which fires TextChanged and stores 0.
            etAmount.FocusChange += (sender, args) =>
            {
                if (args.HasFocus)
                {
                    if (etAmount.Text.Trim(' ', '.', ',') == "0")
                    {
                        etAmount.Text = "";
                        InputMethodManager imm = (InputMethodManager)etAmount.Context.GetSystemService(Android.Content.Context.InputMethodService);
                        imm.ShowSoftInput(etAmount, ShowFlags.Implicit);
                    }
                }
                else
                {
                    if (etAmount.Text.IsNullOrWhiteSpace()) etAmount.Text = "0";
                }
            };
        }

        public void Bind(MomentData data)
        {
            ResourceHelper.SetIcon(imgIcon, data.Icon);
            // A non-null VariableAmounts shows the read-only summary and hides the editor.
            // Otherwise the numeric Amount is editable inline.
            txtAmount.Visibility = data.VariableAmounts != null ? ViewStates.Visible : ViewStates.Gone;
            etAmount.Visibility = data.VariableAmounts != null ? ViewStates.Gone : ViewStates.Visible;

            if (data.VariableAmounts != null)
                txtAmount.Text = data.VariableAmounts;
            else etAmount.Text = data.Amount.ToString();

            txtTitle.Text = data.Name;
            txtSubTitle.Text = data.TimeString;
        }
    }

    public class MomentsFragment : Android.Support.V4.App.Fragment, ISectionFragment<MomentsContent>, AddNewMomentDialogFragment.IOnDismissListener
    {
        PrescriptionSetupViewModelContainer ViewModelContainer;
        /// <summary>
        /// ViewModelContainer is only assigned in OnCreateView, so this property must not be read
        /// before the view is created.
        /// </summary>
        PrescriptionSetupViewModel ViewModel => ViewModelContainer.ViewModel;

        View _view;
        RecyclerView rvMoments;
        MomentsAdapter adapter;
        TextView txtTitle;
        ViewModels.Section<MomentsContent> _data;

        public static MomentsFragment Instance()
        {
            var fragment = new MomentsFragment();
            return fragment;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The provider is scoped to the activity, so other fragments of the same activity get
            // this same container.
            ViewModelContainer = Android.Arch.Lifecycle.ViewModelProviders.Of(Activity).Get(Java.Lang.Class.FromType(typeof(PrescriptionSetupViewModelContainer))) as PrescriptionSetupViewModelContainer;

            var v = inflater.Inflate(Resource.Layout.Intake_R_MomentsFragment, container, false);
            _view = v;
            // The root stays hidden until SetSectionData receives a section that is not hidden.
            v.Visibility = ViewStates.Gone;

            txtTitle = v.FindViewById<TextView>(Resource.Id.txtTitle);
            rvMoments = v.FindViewById<RecyclerView>(Resource.Id.rvMoments);
            

            rvMoments.SetLayoutManager(new LinearLayoutManager(Context));
            adapter = new MomentsAdapter(MomentClicked, EditAmount, EditMoment);
            rvMoments.SetAdapter(adapter);
            // Nested scrolling is turned off so the list scrolls with its parent instead of on its
            // own.
            Android.Support.V4.View.ViewCompat.SetNestedScrollingEnabled(rvMoments, false);

            var btnAddCustomDate = (View)v.FindViewById<Button>(Resource.Id.btnNewDate);
            btnAddCustomDate.Visibility = ViewStates.Visible;
            btnAddCustomDate.Click += delegate
            {
                Fb.Log("flex_moment_new_moment_click");

                // The dialog is opened with null here and with an existing MomentId in EditMoment.
                // Both use the fixed request code 1337, unlike the row-position codes used for
                // day-amount dialogs.
                var dialog = AddNewMomentDialogFragment.NewInstance(null);
                dialog.Show(FragmentManager, "addMomentDialog");
                dialog.SetTargetFragment(this, 1337);
            };

            // This applies section data that reached SetSectionData before the view existed.
            if (_data != null)
            {
                SetSectionData(_data);
            }

            return v;
        }

        void MomentClicked(int position)
        {
            if (position < 0)
                return;
            var moment = ViewModel.MomentsSection.Content;
            // Only variable doses open a dialog; constant doses are edited in the row itself.
            // Unless the frequency is Customized, all seven days are passed as selected.
            if (moment.DosesInputType == DosesInputType.Variable)
            {
                var m = moment.MomentData[position];
                var dialog = DayAmountDialogFragment.NewInstance(m.Name, ViewModel.FrequencySection.Content.FrequencyType == SelmeTia.Services.IntakeFrequencyType.Customized ? moment.SelectedDays : new[] { true, true, true, true, true, true, true }, m.Amounts);
                // The row position is the request code, and OnActivityResult uses it as an index
                // into MomentData.
                dialog.SetTargetFragment(this, position);
                dialog.Show(FragmentManager, "dayAmountDialog");
            }
        }

        void EditMoment(int position)
        {
            if (position < 0) return;
            Fb.Log("flex_moment_edit_moment_click");
            var dialog = AddNewMomentDialogFragment.NewInstance(ViewModel.MomentsSection.Content.MomentData[position].MomentId);
            dialog.Show(FragmentManager, "addMomentDialog");
            dialog.SetTargetFragment(this, 1337);
        }

        /// <summary>
        /// This runs on every parseable change to a row's amount field, not only when editing ends.
        /// </summary>
        void EditAmount(int position, float newAmount)
        {
            if (position < 0) return;

            var item = ViewModel.MomentsSection.Content.MomentData[position];
            ViewModel.SetConstantDosages(item.MomentId, newAmount);
        }

        public void AddIntakeToView(Models.UserDB.Schedule.Moment moment)
        {
            ViewModel.AddNewMoment(moment);
        }

        public void UpdateIntakeView(Models.UserDB.Schedule.Moment moment)
        {
            ViewModel.UpdateMoment(moment);
        }

        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            // Only Ok results are handled, and the intent's Action tells a save from a delete.
            if (resultCode == (int)Result.Ok)
            {
                switch (data.Action)
                {
                    case "Saved":
                        var resultedAmounts = data.GetFloatArrayExtra("ResultAmountArray");
                        ViewModel.SetVariableDosages(requestCode, resultedAmounts);
                        break;
                    // A delete zeroes the moment's Amount and stores seven zero dosages, one for
                    // each day.
                    case "Deleted":
                        var newArray = new float[7];
                        ViewModel.MomentsSection.Content.MomentData[requestCode].Amount = 0;
                        ViewModel.SetVariableDosages(requestCode, newArray);
                        break;
                }
            }
            // The base handler is still called for any result code.
            base.OnActivityResult(requestCode, resultCode, data);
        }

        public void SetSectionData(ViewModels.Section<MomentsContent> data)
        {
            // Without a view, the data is only stored for OnCreateView to replay. Clearing it once
            // the view exists stops a later OnCreateView from applying stale data.
            if (_view == null)
            {
                _data = data;
                return;
            }
            _data = null;

            // A hidden section only hides the root and leaves the title and list unchanged.
            if (data.Hidden)
            {
                _view.Visibility = ViewStates.Gone;
                return;
            }

            txtTitle.Text = data.Title;
            var content = data.Content;
            adapter.SetData(content.MomentData);
            _view.Visibility = ViewStates.Visible;
        }
    }
}
