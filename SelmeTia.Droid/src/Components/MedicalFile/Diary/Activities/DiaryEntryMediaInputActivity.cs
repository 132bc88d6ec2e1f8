/*
 * Hosts one media fragment for a diary entry, chosen by the "type" extra: the audio fragment for
 * DIARY_MEDIA_AUDIO, or the images fragment for DIARY_MEDIA_IMAGES, which is also the default when
 * the intent has no extras. The same value picks the toolbar title, so it is read before
 * InitToolBar runs. The fragment field follows whatever sits in the container and is looked up
 * again before most uses. Activity results, permission results and back presses are passed on to
 * that fragment, and a back press pops the image editor and refreshes the image grid.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using SelmeTia.Droid.Components.Generic.Activities;
using SelmeTia.Droid.Components.MedicalFile.Diary.Fragments;
using SelmeTia.Droid.Helpers;
using SelmeTia.Models.UserDB;
using System;

namespace SelmeTia.Droid.Components.MedicalFile.Diary.Activities
{
    /// <summary>
    /// Lets this activity be started by a VIEW intent in the default or browsable category whose
    /// data URI has the given scheme, host and path prefix.
    /// </summary>
    [IntentFilter(
        new[] { Intent.ActionView },
        Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable },
        DataScheme = "selmetia",
        DataHost = "account",
        DataPathPrefix = "/photos"
        
    )]
    [Activity(Label = "DiaryEntryMediaInputActivity", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class DiaryEntryMediaInputActivity : SelmeTiaSecureActivity
    {
        // Intent extra keys shared with the fragments: DiaryEntryImagesInputFragment reads
        // DIARY_ENTRY_ID and ORI_IMAGE_ID_INT_ARRAY from this activity's intent and returns the
        // chosen IDs under IMAGE_ID_INT_ARRAY.
        public const string DIARY_ENTRY_ID = "diary_entry_id";
        public const string DIARY_MEDIA_TYPE = "type";
        public const string DIARY_MEDIA_AUDIO = "type_audio";
        public const string DIARY_MEDIA_IMAGES = "type_images";
        public const string IMAGE_ID_INT_ARRAY = "image_id_int_array";
        public const string AUDIO_ID_INT_ARRAY = "audio_id_int_array";
        public const string ORI_IMAGE_ID_INT_ARRAY = "ori_image_id_int_array";
        public const string ORI_AUDIO_ID_INT_ARRAY = "ori_audio_id_int_array";

        // Reassigned in several methods because the container's content changes when the image
        // editor is pushed or popped.
        Fragment fragment;
        private string mediaType;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.activity_diaryentry_input);

            mediaType = Intent.Extras?.GetString(DIARY_MEDIA_TYPE) ?? DIARY_MEDIA_IMAGES;

            InitToolBar();

            // After the activity is recreated, the FragmentManager has already restored the
            // fragment into the container, and returning here stops a second copy from being added
            // on top of it.
            fragment = FragmentManager.FindFragmentById(Resource.Id.container);
            if (fragment != null)
            {
                return;
            }
            if (mediaType == DIARY_MEDIA_IMAGES)
            {
                fragment = new DiaryEntryImagesInputFragment();
            }
            else if (mediaType == DIARY_MEDIA_AUDIO)
            {
                fragment = new DiaryEntryAudioInputFragment();
            }

            var transaction = FragmentManager.BeginTransaction();
            transaction.Add(Resource.Id.container, fragment);
            transaction.CommitAllowingStateLoss();
        }

        void InitToolBar()
        {
            Android.Support.V7.Widget.Toolbar toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);

            SetSupportActionBar(toolbar);

            if (mediaType == DIARY_MEDIA_AUDIO)
            {
                SupportActionBar.SetTitle(Resource.String.entry_audio);
                Logger.Log("audio_title");
            }
            else if (mediaType == DIARY_MEDIA_IMAGES)
            {
                SupportActionBar.SetTitle(Resource.String.entry_images);
                Logger.Log("images_title");
            }

            Logger.Log("mediaType: " + mediaType);

            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetHomeButtonEnabled(true);
        }

        // A camera capture started by the images fragment goes through the activity, so its result
        // lands here and has to be passed on for the fragment to store the new picture.
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            fragment?.OnActivityResult(requestCode, resultCode, data);

            base.OnActivityResult(requestCode, resultCode, data);
        }

        public override void OnBackPressed()
        {
            // A non-empty back stack means ShowEditImageFragment pushed ImageEditFragment over the
            // grid; the editor saves its item first, then, after the pop, the grid is reloaded if
            // it is back in the container so the edits show.
            if (FragmentManager.BackStackEntryCount > 0)
            {
                fragment = FragmentManager.FindFragmentById(Resource.Id.container);
                if (fragment as ImageEditFragment != null)
                {
                    ((ImageEditFragment)fragment).UpdateItem();
                }
                FragmentManager.PopBackStack();
                fragment = FragmentManager.FindFragmentById(Resource.Id.container);
                if (fragment as DiaryEntryImagesInputFragment != null)
                {
                    ((DiaryEntryImagesInputFragment)fragment).UpdateImages();
                }
            }
            else
            {
                base.OnBackPressed();
            }
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
            // Looks up the container's current fragment instead of trusting the field, because the
            // request may have come from a fragment that replaced the first one.
            fragment = FragmentManager.FindFragmentById(Resource.Id.container);
            fragment.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        // Lets other code refresh the grid; it does nothing unless the images fragment is the one
        // in the container.
        public void UpdateOverviewImages()
        {
            fragment = FragmentManager.FindFragmentById(Resource.Id.container);
            if (fragment as DiaryEntryImagesInputFragment != null)
            {
                ((DiaryEntryImagesInputFragment)fragment).UpdateImages();
            }
        }
    }
}
