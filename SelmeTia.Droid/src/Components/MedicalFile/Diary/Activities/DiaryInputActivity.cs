/*
 * Hosts one diary input fragment whose class is named at runtime by the FRAGMENT_TYPE string extra
 * and created by reflection, while the toolbar title comes from the ENTRY_TYPE integer extra. The
 * toolbar is set up before the fragment, so the title depends only on the intent. The tracked
 * fragment receives forwarded activity results.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using SelmeTia.Droid.Components.Generic.Activities;
using SelmeTia.Models.UserDB;

namespace SelmeTia.Droid.Components.MedicalFile.Diary.Activities
{
    [Activity(Label = "DiaryInputActivity", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class DiaryInputActivity : SelmeTiaSecureActivity
    {
        /// <summary>
        /// Extra keys for the starting intent; EDITABLE and ENTRY_ID are not read by this class.
        /// </summary>
        public const string FRAGMENT_TYPE = "diary_input_type";
        public const string ENTRY_TYPE = "diary_entry_type";
        public const string EDITABLE = "diary_editable";
        public const string ENTRY_ID = "entry_id";

        string diaryInputType;
        Fragment fragment;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.activity_diaryentry_input);
            InitToolBar();
            
            string fragmentType = Intent.GetStringExtra(FRAGMENT_TYPE);
            // After recreation a restored fragment already sits in the container, so a new one is
            // built only on first creation; in both cases the field points at the live instance,
            // which result forwarding uses.
            fragment = FragmentManager.FindFragmentById(Resource.Id.container);
            if (fragment != null)
                return;
            // Type.GetType resolves a namespace-qualified name from this assembly or mscorlib and
            // needs an assembly-qualified name otherwise; Activator.CreateInstance then calls the
            // public parameterless constructor, and the result is cast to Fragment.
            fragment = (Fragment) Activator.CreateInstance(Type.GetType(fragmentType));

            var transaction = FragmentManager.BeginTransaction();
            transaction.Add(Resource.Id.container, fragment);
            transaction.CommitAllowingStateLoss();
        }

        void InitToolBar()
        {
            // A missing extra defaults to 0 before the cast to TimeLineEntryType; any value not
            // among the five cases below shows the generic error title.
            var eType = (TimeLineEntryType) Intent.GetIntExtra(ENTRY_TYPE, 0);
            Android.Support.V7.Widget.Toolbar toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);

            SetSupportActionBar(toolbar);
            
            int title;
            switch (eType)
            {
                case TimeLineEntryType.BLOODPRESSURE:
                    title = Resource.String.diary_bloodpressure;
                    break;
                case TimeLineEntryType.HEARTRATE:
                    title = Resource.String.diary_heartrate;
                    break;
                case TimeLineEntryType.COUGH:
                    title = Resource.String.diary_cough;
                    break;
                case TimeLineEntryType.SYMPTOM:
                    title = Resource.String.diary_symptom;
                    break;
                case TimeLineEntryType.MOOD:
                    title = Resource.String.diary_mood;
                    break;
                default:
                    title = Resource.String.generic_error_title;
                    break;
            }
            SupportActionBar.SetTitle(title);

            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetHomeButtonEnabled(true);
        }

        protected override void OnResume()
        {
            base.OnResume();
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            if (fragment != null)
            {
                fragment.OnActivityResult(requestCode, resultCode, data);
            }

            base.OnActivityResult(requestCode, resultCode, data);
        }
    }
}
