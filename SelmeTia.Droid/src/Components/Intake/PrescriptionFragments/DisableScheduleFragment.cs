/*
 * Shows one switch for whether the prescription being set up follows a schedule. The activity
 * feeds it through SetSectionData, and the user's choice goes straight to the activity-scoped
 * PrescriptionSetupViewModel. The view stays hidden until data has arrived. Data that arrives
 * before the view exists is kept and applied in OnCreateView.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Arch.Lifecycle;
using SelmeTia.Droid.Components.Generic.Interface;
using SelmeTia.Droid.Components.Intake.Activities;
using SelmeTia.ViewModels;
using SelmeTia.ViewModels.Schedule;
using Fragment = Android.Support.V4.App.Fragment;

namespace SelmeTia.Droid.Components.Intake.PrescriptionFragments
{
    /// <summary>
    /// The section of PrescriptionSetupActivity that switches between a medicine taken by schedule and one taken
    /// when needed (no schedule).
    /// </summary>
    public class DisableScheduleFragment : Fragment, ISectionFragment<DisableScheduleContent>
    {
        /// <summary>
        /// Taken from ViewModelProviders.Of(Activity), so every fragment of the activity that asks
        /// for this type shares one container.
        /// </summary>
        PrescriptionSetupViewModelContainer ViewModelContainer;
        PrescriptionSetupViewModel ViewModel => ViewModelContainer?.ViewModel;

        View _view;
        TextView txtTitle;
        Switch swSchedule;
        /// <summary>
        /// True while SetSectionData sets the switch, so the CheckedChange this triggers is not
        /// sent back to the view model as a user choice.
        /// </summary>
        bool _settingData;
        /// <summary>
        /// Data received before OnCreateView; it is cleared once applied.
        /// </summary>
        Section<DisableScheduleContent> _data;

        public static DisableScheduleFragment Instance()
        {
            return new DisableScheduleFragment();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            ViewModelContainer = ViewModelProviders.Of(Activity).Get(Java.Lang.Class.FromType(typeof(PrescriptionSetupViewModelContainer))) as PrescriptionSetupViewModelContainer;

            _view = inflater.Inflate(Resource.Layout.generic_toggle, container, false);
            _view.Visibility = ViewStates.Gone;

            txtTitle = _view.FindViewById<TextView>(Resource.Id.textview);
            swSchedule = _view.FindViewById<Switch>(Resource.Id.Switch);
            swSchedule.CheckedChange += (sender, args) =>
            {
                if (_settingData)
                {
                    return;
                }
                ViewModel?.SetScheduleEnabled(args.IsChecked);
            };

            if (_data != null)
            {
                SetSectionData(_data);
                _data = null;
            }

            return _view;
        }

        public void SetSectionData(Section<DisableScheduleContent> data)
        {
            if (txtTitle == null)
            {
                _data = data;
                return;
            }

            txtTitle.Text = string.IsNullOrEmpty(data.Title) ? "Volgens schema innemen" : data.Title;
            _settingData = true;
            swSchedule.Checked = data.Content.HasSchedule;
            _settingData = false;
            _view.Visibility = ViewStates.Visible;
        }
    }
}
