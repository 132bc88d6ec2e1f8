/*
 * Shows a single add button while the detail view model has no user product, and adds one on tap.
 * The view model can arrive through SetSectionData before or after the view is created. It is
 * stored and applied once both exist, and without it the view stays hidden.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using SelmeTia.Droid.Components.Generic.Interface;
using SelmeTia.Droid.Helpers;
using SelmeTia.ViewModels.MedicationDetail;
using Fragment = Android.Support.V4.App.Fragment;

namespace SelmeTia.Droid.Components.Medicine.Detail
{
    /// <summary>
    /// The section of MedicationDetailActivity for a medicine of the database that is not among the user's
    /// medicines yet: a button adds it.
    /// </summary>
    public class AddUserProductFragment : Fragment, IHideable
    {
        private View _view;
        private Button _btnAdd;
        private MedicationDetailViewModel _viewModel;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            _view = inflater.Inflate(Resource.Layout.generic_button_primary, container, false);
            _btnAdd = _view.FindViewById<Button>(Resource.Id.Button);
            _btnAdd.Text = "Toevoegen aan mijn medicijnen";
            _btnAdd.Click += (sender, args) => AddUserProduct();

            if (_viewModel != null)
            {
                SetSectionData(_viewModel);
            }
            else
            {
                _view.Visibility = ViewStates.Gone;
            }

            return _view;
        }

        public void SetSectionData(MedicationDetailViewModel viewModel)
        {
            _viewModel = viewModel;
            // Before OnCreateView there is no view yet. OnCreateView applies the stored view model
            // later.
            if (_view == null)
            {
                return;
            }

            _view.Visibility = viewModel.UserProduct == null ? ViewStates.Visible : ViewStates.Gone;
        }

        public void Hide()
        {
            if (_view != null)
            {
                _view.Visibility = ViewStates.Gone;
            }
        }

        private void AddUserProduct()
        {
            // Ignores a tap that comes before the view model has arrived, or after the user
            // product already exists.
            if (_viewModel == null || _viewModel.UserProduct != null)
            {
                return;
            }

            AnalyticsSDkHelper.Instance.LogMedicineAdd();
            _viewModel.MakeUserProduct();
            // The section hides itself right after the user product is made, since the condition
            // for showing it no longer holds.
            Hide();
            Toast.MakeText(Activity, "Het medicijn staat nu bij uw medicijnen", ToastLength.Short).Show();
        }
    }
}
