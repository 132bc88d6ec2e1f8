/*
 * Shows one diary media entry, looked up by the id passed in the fragment arguments, with its
 * image and an editable title. The options menu offers two actions. Going up saves the title and
 * closes the fragment. Remove asks for confirmation, then deletes the entry and closes. Closing
 * pops the back stack and, when the host is the diary media input activity, refreshes its overview
 * images.
 */
using System;
using Android.App;
using Android.OS;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Com.Nostra13.Universalimageloader.Core;
using SelmeTia.Droid.Components.MedicalFile.Diary.Activities;
using SelmeTia.Models.UserDB;

namespace SelmeTia.Droid.Components.MedicalFile.Diary.Fragments {
    public class ImageEditFragment : global::Android.App.Fragment {

        /// <summary>
        /// Argument key under which the caller supplies the id of the media entry to edit.
        /// </summary>
        public const string KEY_MEDIA_ID = "mediaID";

        TimeLineEntryMedia MediaItem;

        EditText EtTitle;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) {

            View view = inflater.Inflate(Resource.Layout.fragment_image_edit, container, false);

            // Without this call the options menu callbacks below are not invoked for this
            // fragment.
            SetHasOptionsMenu(true);

            try {
                // Missing arguments raise a NullReferenceException here. The error is reported,
                // and an empty entry is used so the view can still be built.
                MediaItem = TimeLineEntryMedia.Get(Arguments.GetString(KEY_MEDIA_ID));
            } catch(NullReferenceException e) {
                Helpers.CrashReporting.Instance.Report(Activity, e);

                MediaItem = new TimeLineEntryMedia();
            }

            var ImgContent = view.FindViewById<ImageView>(Resource.Id.iv_media);
            ImageLoader.Instance.DisplayImage(MediaItem.FileName, ImgContent);

            EtTitle = view.FindViewById<EditText>(Resource.Id.et_media_title);
            EtTitle.Text = MediaItem.Title;

            return view;
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater) {
            base.OnCreateOptionsMenu(menu, inflater);
            // Clearing first means only the editor menu's items are shown while this fragment is
            // visible.
            menu.Clear();
            inflater.Inflate(Resource.Menu.editor_ready_option_menu, menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item) {
            switch (item.ItemId) {

                default:
                    return base.OnOptionsItemSelected(item);

                // Going up writes the edited title before the fragment is popped.
                case Android.Resource.Id.Home:
                    UpdateItem();
                    PopFragment();
                    return true;

                case Resource.Id.menu_editor_ready_item_remove:

                    new Android.Support.V7.App.AlertDialog.Builder(Activity)
                                   .SetTitle(Resource.String.dialog_remove_title)
                                   .SetMessage(Resource.String.dialog_remove_message)
                                   .SetPositiveButton(Resource.String.remove_button, (sender, args) => {
                                       // Deletion happens only on the positive button; cancel just
                                       // closes the dialog.
                                       MediaItem.Delete();
                                       PopFragment();
                                   }).SetNegativeButton(Resource.String.cancel_button, (sender, args) => {
                                   }).Create().Show();

                    return true;
            }
        }

        public void PopFragment() {

            // The host is read before popping, so the refresh below does not rely on this fragment
            // still being attached.
            Activity activity = Activity;

            FragmentManager.PopBackStack();
            if (activity is DiaryEntryMediaInputActivity) {
                (activity as DiaryEntryMediaInputActivity).UpdateOverviewImages();
            }
        }

        public void UpdateItem() {
            // Depends on OnCreateView having already set EtTitle and MediaItem.
            MediaItem.Title = EtTitle.Text;
            MediaItem.Save();
        }
    }
}
