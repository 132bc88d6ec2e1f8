/*
 * Creates or edits one dated numeric result inside a lab measurement record chosen by the hosting
 * activity's intent. OnAttach reads the "id" and "instance_id" extras, loads the record, sorts its
 * results newest first and picks either a fresh result or the one at that sorted position.
 * OnCreateView fills the date and value fields and keeps _labValueInput and the result's Date in
 * step with user edits, the date coming back through OnDateSet from a picker dialog. The save menu
 * item writes the value into the result, replaces or appends it in the list, saves the record and
 * finishes the activity with Ok.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using Java.Lang;
using SelmeTia.Droid.Components.Generic.Abstracts;
using SelmeTia.Droid.Helpers;
using SelmeTia.Models.UserDB.PersonalInfo;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelmeTia.Droid.Components.MedicalFile.Fragments
{
    public class LabMeasurementInstanceInputFragment : Fragment, DatePickerDialog.IOnDateSetListener
    {
        /// <summary>
        /// A value of -1 means no position was passed, which marks the result as new.
        /// </summary>
        private int lmInstPos = -1;
        private string lmID;
        private PersonalInfoLabResult labMeasurement;
        private List<LabResult> labMeasurementInstances;
        private LabResult labMeasurementInstance;
        private bool newInstance;
        private Activity activity;
        private View view;

        private EditText dateField, commentField, valueField;
        /// <summary>
        /// Latest parsed content of valueField; it is copied onto the result only when saving.
        /// </summary>
        private double _labValueInput;

        public override void OnAttach(Activity _activity)
        {
            base.OnAttach(_activity);

            activity = _activity;
            lmID = activity.Intent.GetStringExtra("id");
            lmInstPos = activity.Intent.GetIntExtra("instance_id", -1);

            labMeasurementInstances = new List<LabResult>();
            labMeasurement = PersonalInfoLabResult.Get(lmID);

            newInstance = lmInstPos == -1;

            // instance_id indexes this newest-first ordering, so position 0 is the latest-dated
            // result. If the record or its Results is null, the list becomes null.
            this.labMeasurementInstances = labMeasurement?.Results?.OrderByDescending(m => m.Date)?.ToList();
            // For an existing result, a position outside the sorted list makes the List indexer
            // throw ArgumentOutOfRangeException.
            this.labMeasurementInstance = newInstance ? new LabResult() : labMeasurementInstances[lmInstPos];
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            view = inflater.Inflate(Resource.Layout.lm_instance_input, container, false);
            HasOptionsMenu = true;

            dateField = view.FindViewById<EditText>(Resource.Id.input_labdate);
            valueField = view.FindViewById<EditText>(Resource.Id.input_labvalue);
            DateTime date;

            if (!newInstance)
            {
                dateField.Text = labMeasurementInstance.Date.ToString("dd-MM-yyyy");

                _labValueInput = labMeasurementInstance.Value;
                valueField.Text = labMeasurementInstance.Value.ToString();

                // The focus handler captures this local, so the picker always opens on the initial
                // date; later picks do not move it.
                date = labMeasurementInstance.Date;
            }
            else
            {
                dateField.Text = DateTime.Now.ToString("dd-MM-yyyy");
                // A new result defaults to the current time, so saving without picking a date
                // stores now.
                labMeasurementInstance.Date = DateTime.Now;

                date = DateTime.Now;
            }

            valueField.AddDecimalTextWatcher();

            valueField.TextChanged += (s, args) =>
            {
                // Reparsed on every text change so _labValueInput tracks the field without reading
                // it at save time.
                valueField.TryGetDoubleValue(out _labValueInput);
            };


            dateField.FocusChange += (s, args) =>
            {
                if (args.HasFocus)
                {
                    var df = new DatePickerDialogFragment(activity, date, this);
                    df.SetTargetFragment(this, 0);
                    df.Show(FragmentManager, null);

                    // Focus is moved off the date field so that touching it again raises
                    // FocusChange with HasFocus and reopens the picker.
                    valueField.RequestFocus();
                }
            };

            return view;
        }

        public void SaveLabMeasurementInstance()
        {
            labMeasurementInstance.Value = _labValueInput;

            if (newInstance)
            {
                labMeasurementInstances.Add(labMeasurementInstance);
            }
            else
            {
                // The list is a sorted copy, so lmInstPos still points at the edited result; it is
                // removed and the edited object appended at the end.
                labMeasurementInstances.RemoveAt(lmInstPos);
                labMeasurementInstances.Add(labMeasurementInstance);
            }


            // The whole list replaces the record's results before Save.
            labMeasurement.Results = labMeasurementInstances;
            labMeasurement.Save();

            activity.SetResult(Result.Ok);
            activity.Finish();
        }


        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            base.OnCreateOptionsMenu(menu, inflater);
            menu.Clear();
            inflater.Inflate(Resource.Menu.save_menu, menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            Logger.Log(Resources.GetResourceName(item.ItemId));

            switch (item.ItemId)
            {
                case Resource.Id.action_savedata:
                    SaveLabMeasurementInstance();
                    return true;
                default:
                    // Any other item also finishes with Ok, discarding unsaved edits.
                    activity.SetResult(Result.Ok);
                    activity.Finish();

                    return base.OnOptionsItemSelected(item);
            }
        }

        public override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
        }

        public void OnDateSet(DatePicker view, int year, int monthOfYear, int dayOfMonth)
        {
            // The picker's month is zero-based, so monthOfYear 0 becomes month 1; the time is
            // fixed at 20:00.
            var date = new DateTime(year, monthOfYear + 1, dayOfMonth, 20, 0, 0);
            dateField.Text = date.ToString("dd-MM-yyyy");
            labMeasurementInstance.Date = date;
        }
    }
}
