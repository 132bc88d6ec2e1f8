/*
 * Builds the medicine detail screen. It finds the header views, works out which medicine to show
 * from the extras or a link, creates the view model and puts one fragment per section into the
 * sections container. One id is enough, and with neither the screen closes at once. After
 * recreation, the fragment already restored under a section's name replaces the new one, so no
 * section is added twice.
 */
using System;
using Android.OS;
using Android.Views;
using Android.Widget;
using SelmeTia.ViewModels.MedicationDetail;
using Fragment = Android.Support.V4.App.Fragment;

namespace SelmeTia.Droid.Components.Medicine.Detail
{
    /// <summary>
    /// The start of the medicine detail: the medicine it shows (one of the user's medicines by "USERPRODUCT_ID", a
    /// medicine of the database by "MEDICINE_ID", or the last part of a link: selmetia://medication/detail/{user
    /// product} or https://links.example/medicine/{product}), its view model and one fragment per section, in the
    /// order of <see cref="MedicationDetailSectionType"/>.
    /// </summary>
    public partial class MedicationDetailActivity
    {
        public const string KeyUserProductId = "USERPRODUCT_ID";
        public const string KeyMedicineId = "MEDICINE_ID";

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_medication_detail);
            InitToolBar();

            LlHeader = FindViewById(Resource.Id.llHeader);
            Colorbar = FindViewById(Resource.Id.colorbar);
            TxtTitle = FindViewById<TextView>(Resource.Id.txtTitle);
            TxtSubtitle = FindViewById<TextView>(Resource.Id.txtSubtitle);
            LlDrivingAbility = FindViewById(Resource.Id.llDrivingAbility);
            btnIntakeNow = FindViewById<Button>(Resource.Id.btnIntakeNow);

            LlHeader.Visibility = ViewStates.Gone;
            LlDrivingAbility.Click += DrivingAbilityClicked;
            btnIntakeNow.Click += IntakeNowClicked;

            string userProductId = Intent.GetStringExtra(KeyUserProductId);
            string productGuid = Intent.GetStringExtra(KeyMedicineId);
            // The link counts only when neither extra is given. Its last path segment becomes the
            // user product id under the selmetia scheme, and the medicine id under any other
            // scheme.
            if (userProductId == null && productGuid == null && Intent.Data != null)
            {
                if (Intent.Data.Scheme == "selmetia")
                    userProductId = Intent.Data.LastPathSegment;
                else
                    productGuid = Intent.Data.LastPathSegment;
            }

            if (userProductId == null && productGuid == null)
            {
                // nothing to show
                Finish();
                return;
            }

            // Posting Finish to the UI thread lets the view model close the screen from any
            // thread.
            Action closeView = () => RunOnUiThread(Finish);
            // Both constructors take a string and an action, and the argument order picks which
            // one runs. A user product id wins over a medicine id.
            viewModel = userProductId != null
                ? new MedicationDetailViewModel(closeView, userProductId)
                : new MedicationDetailViewModel(productGuid, closeView);

            // The array has one slot per view-model section, so section i and fragments[i] belong
            // together.
            fragments = new Fragment[viewModel.Sections.Length];
            fragments[(int)MedicationDetailSectionType.Stock] = new StockSectionFragment();
            // Receives the user product id, which is null when the screen was opened for a
            // database medicine.
            fragments[(int)MedicationDetailSectionType.Moments] = PrescriptionsFragment.NewInstance(userProductId);
            fragments[(int)MedicationDetailSectionType.MedicationInfo] = new MedicationInfoSectionFragment();
            fragments[(int)MedicationDetailSectionType.AddUserProduct] = new AddUserProductFragment();
            fragments[(int)MedicationDetailSectionType.PersonalSettings] = PersonalSettingsFragment.NewInstance();
            fragments[(int)MedicationDetailSectionType.Notes] = new NotesSectionFragment();
            fragments[(int)MedicationDetailSectionType.InfoItems] = new MediaItemsSectionFragment();

            // the section types have aliases, so the view model keeps more sections than there are kinds: those stay
            // without a fragment
            var transaction = SupportFragmentManager.BeginTransaction();
            for (var i = 0; i < fragments.Length; i++)
            {
                if (fragments[i] == null)
                    continue;

                // Fragments are tagged with their section type's name, which lets a recreated
                // activity find the ones the fragment manager restored.
                var restored = SupportFragmentManager.FindFragmentByTag(viewModel.Sections[i].SectionType.ToString());
                if (restored != null)
                    fragments[i] = restored;
                else
                    transaction.Add(Resource.Id.llSections, fragments[i], viewModel.Sections[i].SectionType.ToString());
                // Runs for restored and new fragments alike, so a reused fragment is wired up the
                // same way as a new one.
                SetHiddenChangedAction(viewModel.Sections[i], fragments[i]);
            }
            // Commits synchronously, so the fragments are attached by the time OnCreate returns.
            transaction.CommitNow();
        }
    }
}
