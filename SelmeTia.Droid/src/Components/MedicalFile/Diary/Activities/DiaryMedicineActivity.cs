/*
 * Shows MedicineAddFragment in the shared diary input layout under a medicine toolbar title,
 * adding the fragment only on first creation.
 */
using Android.App;
using Android.OS;
using SelmeTia.Droid.Components.Generic.Activities;
using SelmeTia.Droid.Components.MedicalFile.Diary.Fragments;
using SelmeTia.Droid.Components.Medicine.Fragments;
using Android.Support.V7.Widget;

namespace SelmeTia.Droid.Components.MedicalFile.Diary.Activities
{
    [Activity(Label = "DiaryMedicineActivity")]
    public class DiaryMedicineActivity : SelmeTiaSecureActivity
    { 
        MedicineAddFragment fragment;

        /// <summary>
        /// Extra keys declared for callers; this class does not read them itself.
        /// </summary>
        public const string KEY_MEDICINE_IDS = "medicines";
        public const string KEY_SELECTABLE = "selectable";

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.activity_diaryentry_input);
            InitToolBar();

            // On recreation the restored fragment is picked up here; on first creation a new one
            // is added and the field stays null.
            fragment = (MedicineAddFragment)FragmentManager.FindFragmentById(Resource.Id.container);
            if (fragment == null)
            {
                FragmentManager.BeginTransaction().Add(Resource.Id.container, new MedicineAddFragment()).CommitAllowingStateLoss();
            }
        }
        
        void InitToolBar()
        {
            Android.Support.V7.Widget.Toolbar toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);

            // SupportActionBar is backed by this toolbar only after this call, so the title and
            // up-button settings must come after it.
            SetSupportActionBar(toolbar);

            SupportActionBar.SetTitle(Resource.String.medicine);

            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetHomeButtonEnabled(true);
        }
    }
}
