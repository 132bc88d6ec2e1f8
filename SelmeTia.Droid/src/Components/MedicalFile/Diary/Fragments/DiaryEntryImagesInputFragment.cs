/*
 * Shows every stored photo in a three-column grid and lets the user add photos from the camera or
 * the gallery, edit one, or pick several to hand back to the caller. The host activity's intent
 * sets the mode: when it carries ORI_IMAGE_ID_INT_ARRAY, taps toggle selection and the add-images
 * menu action returns the selected IDs; otherwise a tap opens ImageEditFragment on the back stack.
 * Adding a photo first checks runtime permissions, shows a rationale snackbar where Android calls
 * for one, and carries on from OnRequestPermissionsResult. Camera and gallery results come back
 * through OnActivityResult, which saves a TimeLineEntryMedia record, appends it to AllImageList
 * and refreshes the adapter.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using SelmeTia.Api;
using SelmeTia.Droid.Components.MedicalFile.Diary.Activities;
using System.Collections.Generic;
using System.Linq;
using SelmeTia.Models.UserDB;
using Android.Runtime;
using Java.IO;
using SelmeTia.Droid.Components.MedicalFile.Diary.Adapters;
using Android.Net;
using Android.Provider;
using Android.Util;
using Android.Widget;
using SelmeTia.Droid.Helpers;
using Android.Graphics;
using Android.Support.V4.App;
using System;
using Android.Support.V4.Content;
using Android.Support.V13.App;
using Android.Support.Design.Widget;

namespace SelmeTia.Droid.Components.MedicalFile.Diary.Fragments
{
    public class DiaryEntryImagesInputFragment : Android.App.Fragment
    {
        /// <summary>
        /// Loaded from the DIARY_ENTRY_ID extra; entry stays null when the extra is absent or the
        /// lookup throws.
        /// </summary>
        string entryID;
        TimeLineEntry entry;

        View view;
        View baseView;

        RecyclerView RecyclerView;
        /// <summary>
        /// SelectedImageList starts with the IDs passed in by the caller and is handed to the
        /// adapter; AllImageList holds every stored photo and is indexed by grid position in the
        /// click handlers.
        /// </summary>
        List<string> SelectedImageList;
        List<TimeLineEntryMedia> AllImageList;
        string[] oriImageIDArray;
        ImageRecyclerAdapter adapter;

        private const string permissionRead = Android.Manifest.Permission.ReadExternalStorage;
        private const string permissionWrite = Android.Manifest.Permission.WriteExternalStorage;
        private const string permissionCamera = Android.Manifest.Permission.Camera;

        /// <summary>
        /// Permission request codes and activity request codes share the values 0 and 1, but they
        /// arrive through different callbacks, so they are never compared with each other.
        /// </summary>
        public const int ASK_PERMISSION_CAMERA = 0;
        public const int ASK_PERMISSION_GALLERY = 1;

        public const int REQUEST_CAMERA = 0;
        public const int SELECT_FILE = 1;

        bool Selectable;

        readonly string[] permissionReadWrite =
            {
                Android.Manifest.Permission.ReadExternalStorage,
                Android.Manifest.Permission.WriteExternalStorage
            };
        readonly string[] permissionCameraReadWrite =
            {
                Android.Manifest.Permission.Camera,
                Android.Manifest.Permission.ReadExternalStorage,
                Android.Manifest.Permission.WriteExternalStorage
            };


        /// <summary>
        /// Static so the camera's target file survives from the start of the capture until
        /// OnActivityResult, which reads _file to store the picture; _dir is set by
        /// CreateDirectoryForPictures.
        /// </summary>
        public static class App
        {
            public static Java.IO.File _file;
            public static Java.IO.File _dir;
            public static Bitmap bitmap;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            view = inflater.Inflate(Resource.Layout.fragment_diaryentry_images_main, container, false);
            baseView = view.FindViewById(Resource.Id.coordinatorLayout);

            // Extras are read from the host activity's intent, not from fragment arguments, so
            // this fragment relies on its activity having been started with these keys.
            entryID = Activity.Intent.GetStringExtra(DiaryEntryMediaInputActivity.DIARY_ENTRY_ID);

            if (entryID != null)
            {
                try
                {
                    // If Get throws, the error is reported and entry is left null, so the grid
                    // still loads.
                    entry = TimeLineEntry.Get(entryID);
                    entryID = entry.Id;
                }
                catch (Exception e)
                {
                    CrashReporting.Instance.Report(Activity, e);
                    entry = null;
                }
            }

            // Selection mode is on whenever the key is present, even if its value later reads as
            // null.
            Selectable = Activity.Intent.HasExtra(DiaryEntryMediaInputActivity.ORI_IMAGE_ID_INT_ARRAY);

            AllImageList = TimeLineEntryMedia.GetAllPhotos().ToList();
            SelectedImageList = new List<string>();

            if (Selectable)
            {
                // A null array, whether from a missing value or a read that threw, leaves the
                // selection empty.
                oriImageIDArray = GetImageIDsFromIntent();
                if (oriImageIDArray != null)
                {
                    SelectedImageList.AddRange(oriImageIDArray);
                }
            }

            // The nocamera view is hidden when MedApi.Username does not pass Statics.IsValidEmail.
            if (!Statics.IsValidEmail(MedApi.Username))
            {
                view.FindViewById(Resource.Id.fragment_diaryentry_images_nocamera).Visibility = ViewStates.Gone;
            }

            RecyclerView = view.FindViewById<RecyclerView>(Resource.Id.rv_main_images);

            // Needs RecyclerView, AllImageList and SelectedImageList to be set, which is why it
            // runs after all of them.
            PopulateGridView();

            // Without this, OnCreateOptionsMenu is not called and the add-images action never
            // appears.
            SetHasOptionsMenu(true);
            return view;
        }

        public void PopulateGridView()
        {
            // Each call builds a fresh adapter over the current lists and wires the three click
            // events to that new adapter.
            RecyclerView.SetLayoutManager(new GridLayoutManager(Activity, 3));
            adapter = new ImageRecyclerAdapter(Activity, AllImageList, SelectedImageList);
            RecyclerView.SetAdapter(adapter);
            adapter.ItemClick += ItemClick;
            adapter.ItemNewClick += ItemNewClick;
            adapter.ItemLongClick += ItemLongClick;
        }

        void ItemClick(object sender, int i)
        {
            // The grid position is used directly as an index into AllImageList; a position past
            // its end makes ElementAt throw.
            string id = AllImageList.ElementAt(i).Id;

            if (Selectable)
            {
                // In selection mode a tap toggles the ID in the adapter instead of opening the
                // editor.
                adapter.ToggleItem(id);
            }
            else
            {
                ShowEditImageFragment(id);
            }
        }

        void ItemNewClick(object sender, int i)
        {
            AddNewClick();
        }

        void ItemLongClick(object sender, int i)
        {
            var timeLineEntryMedia = AllImageList.ElementAt(i);

            //Delete Image popup
            Android.Support.V7.App.AlertDialog.Builder alert = new Android.Support.V7.App.AlertDialog.Builder(Activity);
            alert.SetTitle(GetString(Resource.String.remove_image));
            alert.SetMessage(Resource.String.remove_image_dialog_message);
            alert.SetCancelable(true);
            alert.SetPositiveButton(Resource.String.yes, (o, args) =>
            {
                return;
            });
            alert.SetNegativeButton(Activity.GetString(Resource.String.no), (o, args) =>
            {
                return;
            });

            alert.Create().Show();
        }

        public void AddNewClick()
        {
            // With a camera app available, the user chooses between the camera (item 0) and the
            // gallery (item 1); without one, the gallery path starts straight away.
            if (IsThereAnAppToTakePictures())
            {
                string[] options = new string[] { Activity.GetString(Resource.String.take_picture), Activity.GetString(Resource.String.Choose_from) };
                using (var builder = new Android.App.AlertDialog.Builder(Activity))
                {
                    builder.SetTitle(Activity.GetString(Resource.String.choose_image));
                    builder.SetItems(options, (d, args) =>
                    {
                        if (args.Which == 0)
                        {
                            TakeAPicture(null);
                        }
                        else if (args.Which == 1)
                        {
                            SelectAnImage(null);
                        }
                    });
                    builder.SetNegativeButton(Activity.GetString(Resource.String.cancel), (sender, args) =>
                    {
                        return;
                    });

                    builder.Show();
                }
            }
            else
            {
                SelectAnImage(null);
            }
        }

        void ShowEditImageFragment(string imgId)
        {
            var imageEditFragment = new ImageEditFragment();

            imageEditFragment.Arguments = new Bundle();

            imageEditFragment.Arguments.PutString("mediaID", imgId);

            // Replace plus AddToBackStack lets the host activity's OnBackPressed pop the editor,
            // call its UpdateItem, and then reload this grid through UpdateImages.
            FragmentManager.BeginTransaction()
                .Replace(Resource.Id.container, imageEditFragment)
                .AddToBackStack(null)
                .CommitAllowingStateLoss();
        }
        public void UpdateImages()
        {
            // Reloads from storage instead of patching the list, so changes made in the editor are
            // picked up.
            AllImageList = TimeLineEntryMedia.GetAllPhotos().ToList();
            adapter.UpdateModel(AllImageList);
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            base.OnCreateOptionsMenu(menu, inflater);
            // Clearing first removes any items already in the menu; only selection mode adds the
            // add-images action.
            menu.Clear();
            if (Selectable)
            {
                inflater.Inflate(Resource.Menu.menu_diaryentry_image, menu);
            }
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Returns the selected IDs as a string array under IMAGE_ID_INT_ARRAY with Result.Ok
            // and closes the activity.
            if (item.ItemId == Resource.Id.action_add_images)
            {
                string[] imageIDArray = CreateImageIDArray();
                Intent data = new Intent();//Creating an Intent
                data.PutExtra(DiaryEntryMediaInputActivity.IMAGE_ID_INT_ARRAY, imageIDArray);
                Activity.SetResult(Result.Ok, data);
                Activity.Finish();//Closing the activity
                return true;
            }

            // Any other item, including the toolbar's up button, also closes the activity with
            // Result.Ok but with no data.
            Activity.SetResult(Result.Ok);
            Activity.Finish();//Closing the activity
            return base.OnOptionsItemSelected(item);
        }

        public string[] GetImageIDsFromIntent()
        {
            string[] imageIDArray;
            try
            {
                // A read that throws is reported and turned into null, which the caller treats as
                // no preselection.
                imageIDArray = Activity.Intent.GetStringArrayExtra(DiaryEntryMediaInputActivity.ORI_IMAGE_ID_INT_ARRAY);
            }
            catch (Exception e)
            {
                CrashReporting.Instance.Report(Activity, e);
                imageIDArray = null;
            }
            return imageIDArray;
        }

        public void ProcessImages(string[] imageIDArray)
        {
            // Each ID is fetched on its own; one that throws is reported and skipped while the
            // rest are still appended. The adapter is not refreshed here.
            for (int i = 0; i < imageIDArray.Count(); i++)
            {
                try
                {
                    TimeLineEntryMedia result = TimeLineEntryMedia.Get(imageIDArray[i]);
                    AllImageList.Add(result);
                }
                catch (Exception e)
                {
                    CrashReporting.Instance.Report(Activity, e);
                }
            }
        }

        public string[] CreateImageIDArray()
        {
            if (SelectedImageList != null)
            {
                // Copies the IDs in list order, so two selected IDs give an array of length 2; an
                // empty list gives an empty array and a null list gives null.
                string[] imageIDArray = new string[SelectedImageList.Count];
                int i = 0;
                foreach (string id in SelectedImageList)
                {
                    imageIDArray[i] = id;
                    i++;
                }
                Logger.Log("grootte array: " + imageIDArray.Count().ToString());
                return imageIDArray;
            }
            return null;
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            bool allPermissionsGranted = true;
            // Any single denial clears the flag, so the action goes ahead only when every returned
            // result is Granted.
            foreach (var i in grantResults)
            {
                if (i != Permission.Granted)
                {
                    allPermissionsGranted = false;
                }
            }

            switch (requestCode)
            {
                case ASK_PERMISSION_CAMERA:
                    if (allPermissionsGranted)
                    {
                        TakeAPicture();
                    }
                    else
                    {
                        // Messages are chosen by position in grantResults, which follows the order
                        // of the permissions array that was passed to AskPermission.
                        if (grantResults.Length > 1 && grantResults[0] != Permission.Granted && grantResults[1] != Permission.Granted)
                        {
                            Snackbar.Make(baseView, Activity.GetString(Resource.String.permission_write_external_storage_denied), Snackbar.LengthShort).Show();
                        }
                        if (grantResults.Length > 0 && grantResults[0] != Permission.Granted)
                        {
                            Snackbar.Make(baseView, Activity.GetString(Resource.String.permission_camera_denied), Snackbar.LengthShort).Show();
                        }
                        if (grantResults.Length > 1 && grantResults[1] != Permission.Granted)
                        {
                            Snackbar.Make(baseView, Activity.GetString(Resource.String.permission_read_external_storage_denied), Snackbar.LengthShort).Show();
                        }
                    }
                    break;
                case ASK_PERMISSION_GALLERY:
                    // A gallery denial shows one message, whichever storage permission was
                    // refused.
                    if (allPermissionsGranted)
                    {
                        SelectAnImage();
                    }
                    else
                    {
                        Snackbar.Make(baseView, GetString(Resource.String.permission_read_external_storage_denied), Snackbar.LengthShort).Show();
                    }
                    break;
            }
        }

        void TakeAPicture(object obj)
        {
            // Name of the Permissions we need to request
            var permissions = new List<string>();

            // Only permissions not yet granted are requested; with the camera granted and both
            // storage permissions missing, for example, the list holds write and then read.
            var cameraPermission = ContextCompat.CheckSelfPermission(Activity, permissionCamera);
            var storagePermission = ContextCompat.CheckSelfPermission(Activity, permissionWrite);
            var readStoragePermission = ContextCompat.CheckSelfPermission(Activity, permissionRead);
            if (cameraPermission != (int)Permission.Granted)
                permissions.Add(permissionCamera);
            if (storagePermission != (int)Permission.Granted)
                permissions.Add(permissionWrite);
            if (readStoragePermission != (int)Permission.Granted)
                permissions.Add(permissionRead);

            // If this permission has not been granted, request permission
            if (permissions.Count == 0)
            {
                // Nothing is missing, so the capture starts at once.
                TakeAPicture();
            }
            else
            {
                // Android asks for a rationale after an earlier denial: camera alone gives the
                // camera message, read alone or both give the read/write message, and neither
                // leads straight to the request. The write permission's rationale state is not
                // checked.
                if (ActivityCompat.ShouldShowRequestPermissionRationale(Activity, permissionCamera) || ActivityCompat.ShouldShowRequestPermissionRationale(Activity, permissionRead))
                {
                    if (ActivityCompat.ShouldShowRequestPermissionRationale(Activity, permissionCamera) && ActivityCompat.ShouldShowRequestPermissionRationale(Activity, permissionRead))
                    {
                        ExplainPermission(Resource.String.permission_camera_rationale_readwrite, permissions.ToArray(), ASK_PERMISSION_CAMERA);
                    }
                    else
                    {
                        if (ActivityCompat.ShouldShowRequestPermissionRationale(Activity, permissionCamera))
                        {
                            ExplainPermission(Resource.String.permission_camera_rationale, permissions.ToArray(), ASK_PERMISSION_CAMERA);
                        }

                        if (ActivityCompat.ShouldShowRequestPermissionRationale(Activity, permissionRead))
                        {
                            ExplainPermission(Resource.String.permission_camera_rationale_readwrite, permissions.ToArray(), ASK_PERMISSION_CAMERA);
                        }
                    }
                }
                else
                {
                    // have not asked for permission (yet), so just ask
                    AskPermission(permissions.ToArray(), ASK_PERMISSION_CAMERA);
                }
            }
        }

        void ExplainPermission(int message, string[] permissions, int action)
        {
            // The snackbar stays until the user taps OK, which sends the same permission list with
            // the same request code.
            Snackbar.Make(baseView, GetString(message), Snackbar.LengthIndefinite)
                    .SetAction(AppResources.DialogOk, v => AskPermission(permissions, action)).Show();
        }

        void AskPermission(string[] permissions, int action)
        {
            // The request code comes back as requestCode in OnRequestPermissionsResult, where it
            // picks the camera or gallery continuation.
            FragmentCompat.RequestPermissions(this, permissions, action);
        }

        void SelectAnImage(object obj)
        {
            // Name of the Permissions we need to request
            var permissions = new List<string>();

            // Same pattern as the camera path, but for storage only; a rationale for either
            // storage permission shows the single files message.
            var storagePermission = ContextCompat.CheckSelfPermission(Activity, permissionWrite);
            var readStoragePermission = ContextCompat.CheckSelfPermission(Activity, permissionRead);
            if (storagePermission != (int)Permission.Granted)
                permissions.Add(permissionWrite);
            if (readStoragePermission != (int)Permission.Granted)
                permissions.Add(permissionRead);

            // If this permission has not been granted, request permission
            if (permissions.Count == 0)
            {
                SelectAnImage();
            }
            else
            {
                // Provide an additional rationale to the user if the permission was not granted
                // and the user would benefit from additional context for the use of the permission.
                if (ActivityCompat.ShouldShowRequestPermissionRationale(Activity, permissionWrite) || ActivityCompat.ShouldShowRequestPermissionRationale(Activity, permissionRead))
                {
                    ExplainPermission(Resource.String.permission_files_rationale, permissions.ToArray(), ASK_PERMISSION_GALLERY);
                }
                else
                {
                    // have not asked for permission (yet), so just ask
                    AskPermission(permissions.ToArray(), ASK_PERMISSION_GALLERY);
                }
            }
        }

        void TakeAPicture()
        {
            CreateDirectoryForPictures();

            var intent = new Intent(MediaStore.ActionImageCapture);

            // The name uses a 12-hour clock with the culture's AM/PM designator, so a time of
            // 14:05:09 becomes 02-05-09 followed by that designator; two captures within the same
            // second get the same name.
            App._file = new File(App._dir, string.Format("{0:yyyy-MM-dd_hh-mm-ss-tt}.jpg", DateTime.Now));

            // FileProvider needs a provider declared with the authority made of the package name
            // plus ".provider"; the content URI it returns lets the camera app write into
            // App._file.
            var uri = FileProvider.GetUriForFile(Activity, Activity.ApplicationContext.PackageName + ".provider", App._file);

            intent.PutExtra(MediaStore.ExtraOutput, uri);

            // Started through the activity, not the fragment, so the result reaches
            // DiaryEntryMediaInputActivity.OnActivityResult, which passes it on to this fragment.
            Activity.StartActivityForResult(intent, REQUEST_CAMERA);
        }

        void SelectAnImage()
        {
            var imageIntent = new Intent();
            imageIntent.SetType("image/*");
            imageIntent.SetAction(Intent.ActionGetContent);
            imageIntent.PutExtra(Intent.ExtraLocalOnly, true);
            // Started through the fragment, so the framework delivers the result to this
            // fragment's OnActivityResult.
            StartActivityForResult(Intent.CreateChooser(imageIntent, "Select Picture"), SELECT_FILE);
        }

        void CreateDirectoryForPictures()
        {
            // Public Pictures folder on external storage, subfolder DiaryImages; Mkdirs also
            // creates missing parent folders, and its return value is not checked.
            App._dir = new File(
                Android.OS.Environment.GetExternalStoragePublicDirectory(
                    Android.OS.Environment.DirectoryPictures), "DiaryImages");

            if (!App._dir.Exists())
            {
                App._dir.Mkdirs();
            }
        }

        bool IsThereAnAppToTakePictures()
        {
            var intent = new Intent(MediaStore.ActionImageCapture);
            // MatchDefaultOnly limits the query to activities that accept the default category,
            // which are the ones an implicit intent like this can start.
            IList<ResolveInfo> availableActivities = Activity.PackageManager.QueryIntentActivities(intent, PackageInfoFlags.MatchDefaultOnly);
            return availableActivities != null && availableActivities.Count > 0;
        }

        private void StoreImageEntry(Android.Net.Uri uri, bool copy = false)
        {
            // Gallery results pass copy=true: the picked content is copied into a new file under
            // DiaryImages, and the record then points at that file's URI instead of the picked
            // one.
            if (copy)
            {
                //newpath
                CreateDirectoryForPictures();
                App._file = new File(App._dir, string.Format("{0:yyyy-MM-dd_hh-mm-ss-tt}.jpg", DateTime.Now));
                FileHelper.CopyFile(Activity, uri, App._file);
                uri = Android.Net.Uri.FromFile(App._file);
            }
            TimeLineEntryMedia tlemedia = new TimeLineEntryMedia();
            tlemedia.TimeLineEntryMediaType = TimeLineEntryMediaType.PHOTO;
            // The URI string, not a file path, is stored as FileName.
            tlemedia.FileName = uri.ToString();
            tlemedia.Save();
            // The new record is appended locally and the adapter is refreshed, without reloading
            // every photo.
            AllImageList.Add(tlemedia);
            adapter.UpdateModel(AllImageList);
        }

        void ShowToastPhotoError()
        {
            Activity.RunOnUiThread(() =>
            {
                Toast.MakeText(Activity, Activity.GetString(Resource.String.generic_error_message), ToastLength.Long).Show();
            });
        }

        public override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            switch (requestCode)
            {
                case REQUEST_CAMERA:
                    //NEW - Foto nemen
                    Log.Debug("GETCAMERAFILE", "ResultCode = " + resultCode);
                    // The camera wrote to App._file through ExtraOutput, so the returned data is
                    // not read; any result other than Ok stores nothing.
                    if (resultCode == Result.Ok)
                    {
                        Logger.Log("foto genomen");
                        // Asks the media scanner to index the file so it shows up in the device's
                        // media store.
                        var mediaScanIntent = new Intent(Intent.ActionMediaScannerScanFile);
                        var contentUri = Android.Net.Uri.FromFile(App._file);
                        mediaScanIntent.SetData(contentUri);
                        Activity.SendBroadcast(mediaScanIntent);
                        StoreImageEntry(contentUri);
                    }

                    break;

                case SELECT_FILE:
                    //NEW - Foto kiezen
                    Log.Debug("GETCAMERAFILE", "ResultCode = " + resultCode);
                    // A gallery pick needs data.Data for the chosen URI, so a null intent is
                    // skipped as well as a cancel.
                    if ((resultCode == Result.Ok) && (data != null))
                    {
                        Logger.Log("afbeelding geselecteerd");
                        var mediaScanIntent = new Intent(Intent.ActionMediaScannerScanFile);
                        mediaScanIntent.SetData(data.Data);
                        Activity.SendBroadcast(mediaScanIntent);
                        StoreImageEntry(data.Data, true);
                        Logger.Log("grootte lijst: " + AllImageList.Count.ToString());
                    }

                    break;
            }
        }
    }
}
