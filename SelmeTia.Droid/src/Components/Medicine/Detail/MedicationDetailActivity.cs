/*
 * Shows the detail screen for one user medicine: a header with title, subtitle, colour bar and
 * optional driving-ability and one-time-intake controls, above an array of section fragments
 * filled from MedicationDetailViewModel. Each resume subscribes to the view model's update events
 * and the database connection event, then reloads the view model. The reload finishes off the UI
 * thread and pushes header and section data to the views only if the activity is still visible.
 * OnPause removes those subscriptions, so each resume/pause pair adds and removes one handler
 * each. Edits are saved through the view model on back or up navigation, and product changes or
 * deletion also refresh the intake history and alarms.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using SelmeTia.Droid.Components.Generic.Activities;
using SelmeTia.Droid.Components.Generic.Interface;
using SelmeTia.Droid.Components.Intake.Activities;
using SelmeTia.Droid.Components.Medicine.Dialogs;
using SelmeTia.Droid.Components.Medicine.Medipedia;
using SelmeTia.Droid.Helpers;
using SelmeTia.Droid.Helpers.Notifications;
using SelmeTia.Models.UserDB;
using SelmeTia.ViewModels;
using SelmeTia.ViewModels.MedicationDetail;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace SelmeTia.Droid.Components.Medicine.Detail
{
    [Activity(ParentActivity = typeof(Medipedia.MediPediaActivity), Label = "SelmeTia")]
    [IntentFilter(new[] { Android.Content.Intent.ActionView }, DataHost = "links.example", DataPathPrefix = "/medicine/", DataScheme = "http", Categories = new[] { Android.Content.Intent.CategoryDefault, Android.Content.Intent.CategoryBrowsable })]
    [IntentFilter(new[] { Android.Content.Intent.ActionView }, DataHost = "links.example", DataPathPrefix = "/medicine/", DataScheme = "https", Categories = new[] { Android.Content.Intent.CategoryDefault, Android.Content.Intent.CategoryBrowsable })]
    [IntentFilter(new[] { Android.Content.Intent.ActionView }, DataHost = "medication", DataPathPrefix = "/detail/", DataScheme = "selmetia", Categories = new[] { Android.Content.Intent.CategoryDefault, Android.Content.Intent.CategoryBrowsable })]
    public partial class MedicationDetailActivity : SelmeTiaSecureActivity, PersonalSettingsFragment.IChangedListener, PrescriptionsFragment.IFragmentInterface
    {
        private MedicationDetailViewModel viewModel;
        // Section fragments. SetFragmentData matches them to viewModel.Sections by index, while
        // UpdateMoments and UpdateInformation index them by the numeric
        // MedicationDetailSectionType value, so both orders must agree.
        private Android.Support.V4.App.Fragment[] fragments;
        private View LlDrivingAbility;
        private View Colorbar;
        private View LlHeader;
        private TextView TxtTitle;
        private TextView TxtSubtitle;
        private Button btnIntakeNow;
        public static int REQUEST_STOCK = 1;

        // Set in OnResume and cleared in OnPause, so a reload that finishes while paused does not
        // touch the views.
        private bool ActivityIsVisible;

        private void InitToolBar()
        {
            var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetHomeButtonEnabled(true);
        }

        protected override void OnResume()
        {
            SetChangedActions();
            ActivityIsVisible = true;
            base.OnResume();
            // Reloads when the database is connected, or when no user product has been loaded yet,
            // so an empty screen is filled even while disconnected.
            if (IsDatabaseConnected || viewModel.UserProduct == null)
                ReloadViewModel();

            // Removed again in OnPause; reconnecting while visible triggers another reload through
            // DbConnectionChanged.
            DatabaseConnectionChanged += DbConnectionChanged;
        }

        private void DbConnectionChanged(bool isConnected)
        {
            if (isConnected)
                ReloadViewModel();
        }

        private void ReloadViewModel()
        {
            // The continuation may run on a background thread, so view updates are marshalled with
            // RunOnUiThread.
            viewModel.Reload().ContinueWith(task =>
                {
                    if (ActivityIsVisible)
                        RunOnUiThread(SetFragmentData);
                });
        }

        protected override void OnPause()
        {
            DatabaseConnectionChanged -= DbConnectionChanged;
            ActivityIsVisible = false;
            RemoveChangedActions();
            base.OnPause();
        }

        private void SetFragmentData()
        {
            SetHeaderData();
            // Assumes viewModel.Sections has at least as many entries as fragments; fragment i
            // receives section i.
            for (var i = 0; i < fragments.Length; i++)
            {
                var section = viewModel.Sections[i];
                SetSectionData(section, fragments[i]);
            }
        }

        private void SetHeaderData()
        {
            LlHeader.Visibility = ViewStates.Visible;
            var header = viewModel.HeaderSection;

            LlDrivingAbility.Visibility = header.ShowDrivingAbility ? ViewStates.Visible : ViewStates.Gone;
            TxtTitle.Text = header?.Title ?? "onbekend";
            TxtSubtitle.Text = header.SubTitle;

            // Falls back to transparent when the colour string is empty or cannot be parsed;
            // Color.ParseColor throws on a string it does not recognise, and that exception is
            // reported instead of ending the screen.
            var color = Color.Transparent;
            if (!header.Color.IsNullOrEmpty())
            {
                try
                {
                    color = Color.ParseColor(header.Color);
                }
                catch (Exception exception)
                {
                    CrashReporting.Instance.Report(this, exception);
                }
            }

            Colorbar.SetBackgroundColor(color);

            btnIntakeNow.Visibility = header.ShowOneTimeIntakeButton ? ViewStates.Visible : ViewStates.Gone;
        }

        public override void OnBackPressed()
        {
            // Starts saving the edits and reports Result.Ok before the default back handling
            // closes the screen.
            viewModel.Save();
            SetResult(Result.Ok);
            base.OnBackPressed();
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            // The delete entry exists only when the view model allows deletion;
            // InvalidateOptionsMenu makes this method run again.
            if (viewModel.IsDeletable)
                MenuInflater.Inflate(Resource.Menu.menu_medicine_detail, menu);
            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Android.Resource.Id.Home:
                    // Unlike back, the up button waits for the save to finish before setting the
                    // result and navigating.
                    viewModel.Save().ContinueWith(task =>
                    {
                        SetResult(Result.Ok);
                        GoUp();
                    });
                    return true;

                case Resource.Id.menu_delete:
                    // Confirming removes the product and sets Result.Ok; cancelling does nothing.
                    new Android.Support.V7.App.AlertDialog.Builder(this)
                    .SetTitle(MedicineResources.MedicineDetailPopupRemoveUserproductTitle)
                    .SetMessage(MedicineResources.MedicineDetailPopupRemoveUserproductBody)
                    .SetPositiveButton(Resource.String.delete, (sender, args) => { DeleteUserProduct(); SetResult(Result.Ok); })
                    .SetNegativeButton(Resource.String.cancel, (sender, args) => { })
                    .Show();

                    return true;

                default:
                    return false;
            }
        }

        private void DeleteUserProduct()
        {
            viewModel.DeleteUserProduct();

            // Alarms are rescheduled only after the history update finishes, and the continuation
            // is posted to the captured synchronization context.
            IntakeHistoryController.UpdateHistory().ContinueWith(t =>
            {
                GeneralNotificationHelper.SetMedicineAlarms(this, AlarmScheduleReason.MedicationRemoved);
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        private void GoUp()
        {
            // Intent data is present when the screen was opened through one of the link intent
            // filters, so navigation goes to the parent path instead of just finishing.
            if (Intent.Data != null)
                NavHelper.ToParentWithPath(this, "/medipedia");
            else
                Finish();
        }

        // Re-renders the section whenever its hidden state changes; for the personal settings
        // section it also rebuilds the options menu.
        private void SetHiddenChangedAction(MedicationDetailSection section, Android.Support.V4.App.Fragment fragment)
        {
            section.HiddenChanged += () =>
            {
                if (section.SectionType == MedicationDetailSectionType.PersonalSettings)
                    InvalidateOptionsMenu();
                SetSectionData(section, fragment);
            };
        }

        private void SetSectionData(MedicationDetailSection section, Android.Support.V4.App.Fragment fragment)
        {
            // Hidden sections are collapsed and receive no data; the as-casts skip fragments that
            // lack the expected interface.
            if (section.Hidden)
            {
                (fragment as IHideable)?.Hide();
                return;
            }
            switch (section.SectionType)
            {
                case MedicationDetailSectionType.Stock:
                    (fragment as ISectionFragment<Stock>)?.SetSectionData(viewModel.StockSection);
                    break;
                case MedicationDetailSectionType.Moments:
                    // Prescriptions are loaded as a child of the user product, copied into a new
                    // list and sorted with PrescriptionComparer, so the product's own collection
                    // keeps its order.
                    viewModel.UserProduct.LoadChild(UserProductTable.Child.Prescriptions);
                    var prescriptions = new List<Models.UserDB.Schedule.ILocalPrescription>(viewModel.UserProduct.Prescriptions);
                    prescriptions.Sort(new Models.UserDB.Schedule.PrescriptionComparer());

                    if (!(fragment is ISectionFragment<Models.UserDB.Schedule.ILocalPrescription[]> momentsSection))
                        return;

                    var momentsSectionData = new Section<Models.UserDB.Schedule.ILocalPrescription[]>();
                    momentsSectionData.Title = "Innames";
                    momentsSectionData.Content = prescriptions.ToArray();

                    momentsSection.SetSectionData(momentsSectionData);
                    break;
                case MedicationDetailSectionType.Information:
                    (fragment as ISectionFragment<MediaItem[]>)?.SetSectionData(viewModel.InfoItemsSection);
                    break;
                case MedicationDetailSectionType.UserProduct:
                    // Without a database connection the user product section is hidden rather than
                    // filled.
                    if (IsDatabaseConnected)
                        (fragment as AddUserProductFragment)?.SetSectionData(viewModel);
                    else
                        (fragment as IHideable)?.Hide();
                    break;
                case MedicationDetailSectionType.PersonalSettings:
                    (fragment as ISectionFragment<PersonalSettings>)?.SetSectionData(viewModel.PersonalSettingsSection);
                    break;
                case MedicationDetailSectionType.Notes:
                    (fragment as ISectionFragment<ViewModels.TextField>)?.SetSectionData(viewModel.NotesSection);
                    break;
                case MedicationDetailSectionType.MedicationInfo:
                    (fragment as ISectionFragment<MedicationInfo>)?.SetSectionData(viewModel.MedicationInfoSection);
                    break;
            }
        }

        private void SetChangedActions()
        {
            viewModel.HeaderUpdated += SetHeaderData;
            viewModel.MomentsUpdated += UpdateMoments;
            viewModel.MedicationInfoUpdated += UpdateInformation;
        }

        private void RemoveChangedActions()
        {
            viewModel.HeaderUpdated -= SetHeaderData;
            viewModel.MomentsUpdated -= UpdateMoments;
            viewModel.MedicationInfoUpdated -= UpdateInformation;
        }

        private void UpdateMoments()
        {
            (fragments[(int)MedicationDetailSectionType.Moments] as ISectionFragment<Moment[]>)?.SetSectionData(viewModel.MomentsSection);
        }

        private void UpdateInformation()
        {
            (fragments[(int)MedicationDetailSectionType.MedicationInfo] as ISectionFragment<MedicationInfo>)?.SetSectionData(viewModel.MedicationInfoSection);
        }

        public async Task SaveViewmodel()
        {
            await viewModel.Save();
        }

        private void DrivingAbilityClicked(object sender, EventArgs args)
        {
            StartActivity(WebActivity.NewIntent(this, "Rijden zonder invloed", "http://rijdenzonderinvloed.nl"));
        }

        private void IntakeNowClicked(object sender, EventArgs args)
        {
            Fb.Log("medicine_add_incidental");
            // UserProduct may be null here, in which case a null id is passed to the intake
            // screen.
            StartActivity(OneTimeIntakeActivity.NewIntent(this, viewModel.UserProduct?.Id));
        }

        public void ChangeMomentsClicked()
        {
            // Request code 0; when the setup screen closes, the next OnResume can reload the view
            // model.
            StartActivityForResult(MedicineSetupActivity.NewIntent(this, viewModel.UserProduct.Id), 0);
        }

        public void ChangeUserProduct()
        {
            var userProduct = viewModel.UserProduct;

            // Own products are edited through a dialog, and MedicineChanged reloads when it
            // completes.
            if (userProduct.Type == UserProductType.Own)
            {
                RequestMedicineDialogHelper.ChangeMedicineDialog(this, MedicineChanged, viewModel.UserProduct);
                return;
            }

            // Other products can only be swapped for a product grouped under the same name. With
            // more than one match the user picks one and confirms it, which calls ChangeProduct.
            // With zero or one match a toast says the name cannot be changed.
            var products = Controllers.MedipediaController.GetGroupedMedicinesForName(userProduct.Name).ToList();
            if (products.Count > 1)
            {
                SelmeTia.Droid.Components.Medicine.Medipedia.MedicineDialogHelper.BuildProductsDialog(this, products, product =>
                {
                    SelmeTia.Droid.Components.Medicine.Medipedia.MedicineDialogHelper.BuildConfirmationDialog(this, viewModel.UserProduct.Product, product, ChangeProduct).Show();
                })?.Show();
                return;
            }

            Toast.MakeText(this, Resource.String.cannot_change_name, ToastLength.Long).Show();
        }

        private void ChangeProduct(SelmeTia.Models.MedicineDB.Product product)
        {
            // After the product is replaced, future intake history is invalidated and rebuilt so
            // schedules follow the new product.
            viewModel.UserProduct.AddProduct(product.guid, UserProductType.Selmetia);
            ReloadViewModel();
            IntakeHistoryController.InvalidateFutureHistory();
            IntakeHistoryController.UpdateHistory();
        }

        private void MedicineChanged(ILocalUserProduct userProduct)
        {
            ReloadViewModel();
        }

        private void OnSubmit(Dictionary<string, object> data)
        {
            // The data must hold an "action" key with a ChangeMedDialog.ReturnType, otherwise the
            // lookup or cast throws; only EDIT reloads and every other action is ignored.
            var action = (ChangeMedDialog.ReturnType)data["action"];
            switch (action)
            {
                case ChangeMedDialog.ReturnType.EDIT:
                    ReloadViewModel();
                    break;
                default: break;
            }
        }
    }
}
