/*
 * Lets the user supply a photo, either by taking one with a camera app or by picking an existing
 * image, and checks and requests the needed runtime permissions on the way. A caller creates it
 * with a view, then chains the setters for image view, directory, fragment, activity and origin
 * before calling PickPicture, which throws if any of these is missing. PickPicture offers a choice
 * dialog when a camera app exists and otherwise goes straight to the gallery. Each path checks
 * permissions, explains them in a Snackbar or requests them, then starts a camera or chooser
 * intent from the activity or fragment. The host passes permission and activity results to
 * HandlePermissionResult and HandleActivityResult, and the static App class keeps the camera file
 * between the capture request and its result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Preferences;
using Android.Provider;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

using Java.IO;
using Java.Util;
using System.IO;

namespace SelmeTia.Droid.Helpers
{
    public class PicturePickerHelper
    {
        static readonly string permissionRead = Android.Manifest.Permission.ReadExternalStorage;
        static readonly string permissionWrite = Android.Manifest.Permission.WriteExternalStorage;
        static readonly string permissionCamera = Android.Manifest.Permission.Camera;

        /// <summary>
        /// Permission request codes; their values also match the item positions in the PickPicture
        /// dialog, 0 for the camera and 1 for the gallery.
        /// </summary>
        public const int ASK_PERMISSION_CAMERA = 0;
        public const int ASK_PERMISSION_GALLERY = 1;
        /// <summary>
        /// Activity request codes checked in HandleActivityResult; they share values with the
        /// permission codes above but arrive through a different callback.
        /// </summary>
        public const int REQUEST_CAMERA = 0;
        public const int SELECT_FILE = 1;

        /// <summary>
        /// Never assigned, so it holds 0, the origin value that routes intents through the
        /// activity.
        /// </summary>
        public readonly int ORIGIN_ACTIVITY;
        public readonly string DIARY_DIRECTORY = "SelmeTiaImages";
        public readonly string PHOTO_ORDER_DIRECTORY = "SelmeTiaImages";

        Activity _activity;
        Android.Support.V4.App.Fragment _fragment;
        View _view;
        ImageView _imageView;

        string _currentDirectory;
        readonly string[] permissionReadWrite = new string[] { permissionRead, permissionWrite };
        readonly string[] permissionCameraReadWrite = new string[] { permissionCamera, permissionRead, permissionWrite };

        /// <summary>
        /// Origin value 1 routes intents through the fragment; any origin other than 0 or 1 starts
        /// no intent at all.
        /// </summary>
        public readonly int ORIGIN_FRAGMENT = 1;

        /// <summary>
        /// -1 means not set; PickPicture refuses to run until SetOrigin changes it.
        /// </summary>
        int _origin = -1;
        /// <summary>
        /// Always throws, because the helper needs a view to anchor its Snackbars and only the
        /// other constructor supplies one.
        /// </summary>
        public PicturePickerHelper()
        {
            throw new NotSupportedException();
        }
        public PicturePickerHelper(View view)
        {
            _view = view;
        }

        /// <summary>
        /// Each setter returns this so calls can be chained.
        /// </summary>
        public PicturePickerHelper SetImageView(ImageView imageView)
        {
            _imageView = imageView;
            return this;
        }
        public PicturePickerHelper SetImageDirectory(string directory)
        {
            _currentDirectory = directory;
            return this;
        }

        public PicturePickerHelper SetFragment(Android.Support.V4.App.Fragment fragment)
        {
            _fragment = fragment;
            return this;
        }
        public PicturePickerHelper SetActivity(Activity activity)
        {
            _activity = activity;
            return this;
        }

        public PicturePickerHelper SetOrigin(int originCode)
        {
            _origin = originCode;
            return this;
        }


        public void PickPicture()
        {
            // All five settings are required before anything runs, including both a fragment and
            // an activity whatever the origin.
            if (_imageView == null || _currentDirectory == null)
            {
                throw new Exception("set the view or directory");
            }

            if (_activity == null || _fragment == null)
            {
                throw new Exception("set a fragment and activity");
            }

            if (_origin == -1)
            {
                throw new Exception("set origin of this view");

            }
            // When no app can handle an image-capture intent, the dialog is skipped and only the
            // gallery path is offered.
            if (IsThereAnAppToTakePictures())
            {
                var items = new String[] { _activity.GetString(Resource.String.dialog_take_a_picture), _activity.GetString(Resource.String.dialog) };
                using (var AlertDialogBuilder = new AlertDialog.Builder(_activity))
                {
                    AlertDialogBuilder.SetTitle(_activity.GetString(Resource.String.dialog_confirmation_title));
                    AlertDialogBuilder.SetItems(items, (d, args) =>
                    {
                        // args.Which is the index of the tapped item in items: 0 is the camera
                        // entry, 1 the second entry.
                        if (args.Which == ASK_PERMISSION_CAMERA)
                        {
                            TakeAPicture(null);
                        }
                        else if (args.Which == ASK_PERMISSION_GALLERY)
                        {
                            SelectAnImage(null);
                        }

                    });
                    // The cancel button only closes the dialog.
                    AlertDialogBuilder.SetNegativeButton(_activity.GetString(Resource.String.general_cancel), (sender, args) =>
                    {
                        return;
                    });
                    AlertDialogBuilder.Show();
                }
            }
            else
            {
                SelectAnImage(null);
            }
        }


        void TakeAPicture(object obj)
        {
            // Collects the camera and storage permissions still missing; when none are missing,
            // the capture intent starts at once.
            List<string> notAuthorizedPermissions = new List<string>();

            if (ContextCompat.CheckSelfPermission(_activity, permissionCamera) != Permission.Granted)
            {
                notAuthorizedPermissions.Add(permissionCamera);
            }
            if (ContextCompat.CheckSelfPermission(_activity, permissionWrite) != Permission.Granted)
            {
                notAuthorizedPermissions.Add(permissionWrite);
            }
            if (ContextCompat.CheckSelfPermission(_activity, permissionRead) != Permission.Granted)
            {
                notAuthorizedPermissions.Add(permissionRead);
            }

            if (notAuthorizedPermissions.Count == 0)
            {
                TakeAPicture();
                return;
            }

            // Android reports a rationale when the user has refused a permission before without
            // choosing not to be asked again. Only camera and read are checked here, so a refused
            // write permission on its own leads straight to a new request.
            if (ActivityCompat.ShouldShowRequestPermissionRationale(_activity, permissionCamera) || ActivityCompat.ShouldShowRequestPermissionRationale(_activity, permissionRead))
            {
                // When both need explaining, one combined message is shown and the method returns.
                if (ActivityCompat.ShouldShowRequestPermissionRationale(_activity, permissionCamera) && ActivityCompat.ShouldShowRequestPermissionRationale(_activity, permissionRead))
                {
                    ExplainPermission(Resource.String.camera_and_read_write_permission_is_required, notAuthorizedPermissions.ToArray(), ASK_PERMISSION_CAMERA);
                    return;
                }

                if (ActivityCompat.ShouldShowRequestPermissionRationale(_activity, permissionCamera))
                {
                    ExplainPermission(Resource.String.camera_permission_is_required, notAuthorizedPermissions.ToArray(), ASK_PERMISSION_CAMERA);
                }
                // Reached only when exactly one of the two needs a rationale, so exactly one
                // Snackbar is shown; a read-only rationale also uses the combined message.
                if (ActivityCompat.ShouldShowRequestPermissionRationale(_activity, permissionRead))
                {
                    ExplainPermission(Resource.String.camera_and_read_write_permission_is_required, notAuthorizedPermissions.ToArray(), ASK_PERMISSION_CAMERA);
                }
                return;
            }
            // No rationale needed: the missing permissions are requested directly, and the answer
            // comes back through HandlePermissionResult with code ASK_PERMISSION_CAMERA.
            AskPermission(notAuthorizedPermissions.ToArray(), ASK_PERMISSION_CAMERA);
        }

        void SelectAnImage(object obj)
        {
            // Same flow as the camera version but for storage only; a rationale for either storage
            // permission leads to the explanation.
            List<string> notAuthorizedPermissions = new List<string>();
            if (ContextCompat.CheckSelfPermission(_activity, permissionWrite) != Permission.Granted)
            {
                notAuthorizedPermissions.Add(permissionWrite);
            }
            if (ContextCompat.CheckSelfPermission(_activity, permissionRead) != Permission.Granted)
            {
                notAuthorizedPermissions.Add(permissionRead);
            }

            if (notAuthorizedPermissions.Count == 0)
            {
                SelectAnImage();
                return;
            }

            if (ActivityCompat.ShouldShowRequestPermissionRationale(_activity, permissionWrite) || ActivityCompat.ShouldShowRequestPermissionRationale(_activity, permissionRead))
            {
                ExplainPermission(Resource.String.read_write_permission_is_required, notAuthorizedPermissions.ToArray(), ASK_PERMISSION_GALLERY);
                return;
            }
            AskPermission(notAuthorizedPermissions.ToArray(), ASK_PERMISSION_GALLERY);
        }

        void TakeAPicture()
        {
            // Makes sure the target directory exists before the camera app is told to write into
            // it.
            CreateDirectoryForPictures();

            var intent = new Intent(MediaStore.ActionImageCapture);
            // hh is a 12-hour clock and tt the AM/PM marker, so names are unique only to the
            // second. The file is kept in App so HandleActivityResult can find it later.
            App._file = new Java.IO.File(App._dir, String.Format("{0:yyyy-MM-dd_hh-mm-ss-tt}.jpg", System.DateTime.Now));
            Android.Net.Uri fileUri;
            // The camera app gets a content Uri from the FileProvider whose authority is the
            // package name plus ".provider"; that authority has to match a provider declared for
            // the app.
            if (_origin == ORIGIN_FRAGMENT)
            {
                fileUri = FileProvider.GetUriForFile(_fragment.Context, _fragment.Context.ApplicationContext.PackageName + ".provider", App._file);

            }
            else
            {
                fileUri = FileProvider.GetUriForFile(_activity, _activity.ApplicationContext.PackageName + ".provider", App._file);

            }
            // With ExtraOutput set, the camera app writes the picture into that file, and the
            // result handler later reads App._file rather than the returned intent.
            intent.PutExtra(MediaStore.ExtraOutput, fileUri);

            // Origin 0 starts from the activity and origin 1 from the fragment, so the result
            // arrives in the matching OnActivityResult.
            if (_origin == ORIGIN_ACTIVITY)
            {
                _activity.StartActivityForResult(intent, REQUEST_CAMERA);
            }
            else if (_origin == ORIGIN_FRAGMENT)
            {
                Logger.Log("start from fragment origin");
                _fragment.StartActivityForResult(intent, REQUEST_CAMERA);
            }
        }
        void SelectAnImage()
        {
            var imageIntent = new Intent();
            imageIntent.SetType("image/*");
            imageIntent.SetAction(Intent.ActionGetContent);
            imageIntent.PutExtra(Intent.ExtraLocalOnly, true);
            if (_origin == ORIGIN_ACTIVITY)
            {
                _activity.StartActivityForResult(Intent.CreateChooser(imageIntent, "Select Picture"), SELECT_FILE);
            }
            else if (_origin == ORIGIN_FRAGMENT)
            {
                Logger.Log("start from fragment origin");
                _fragment.StartActivityForResult(Intent.CreateChooser(imageIntent, "Select Picture"), SELECT_FILE);
            }
        }
        /// <summary>
        /// Static holder shared by every helper instance; _dir and _file are set on each capture or
        /// copy and overwritten by the next one.
        /// </summary>
        public static class App
        {
            public static Java.IO.File _file;
            public static Java.IO.File _dir;
            public static Bitmap bitmap;

        }
        void CreateDirectoryForPictures()
        {
            // Uses a subfolder named by SetImageDirectory inside the shared public Pictures
            // directory. Mkdirs also creates any missing parents, and its result is not checked.
            App._dir = new Java.IO.File(Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryPictures), _currentDirectory);
            if (!App._dir.Exists())
            {
                App._dir.Mkdirs();
            }
        }

        bool IsThereAnAppToTakePictures()
        {
            Intent intent = new Intent(Android.Provider.MediaStore.ActionImageCapture);
            // MatchDefaultOnly keeps only activities that accept the default category, which are
            // the ones an implicit intent like this can reach.
            IList<Android.Content.PM.ResolveInfo> availableActivities = _activity.PackageManager.QueryIntentActivities(intent, Android.Content.PM.PackageInfoFlags.MatchDefaultOnly);
            return availableActivities != null && availableActivities.Count > 0;
        }

        private void StoreImageEntry(Android.Net.Uri uri, bool copy = false)
        {
            // With copy set, the content behind uri is copied into a new timestamped file in the
            // picture directory, and App._file points at that copy; with copy false nothing
            // happens.
            if (copy)
            {
                CreateDirectoryForPictures();
                App._file = new Java.IO.File(App._dir, String.Format("{0:yyyy-MM-dd_hh-mm-ss-tt}.jpg", System.DateTime.Now));
                FileHelper.CopyFile(_activity, uri, App._file);
                if (_origin == ORIGIN_FRAGMENT)
                {
                    uri = FileProvider.GetUriForFile(_fragment.Context, _fragment.Context.ApplicationContext.PackageName + ".provider", App._file);

                }
                else
                {
                    uri = FileProvider.GetUriForFile(_activity, _activity.ApplicationContext.PackageName + ".provider", App._file);
                }
            }

        }

        private void ShowToastPhotoError()
        {
            // The toast is posted to the UI thread, so the caller may be on a background thread.
            _activity.RunOnUiThread(() =>
            {
                Android.Widget.Toast.MakeText(_activity, _activity.GetString(Resource.String.error_loading_photo), Android.Widget.ToastLength.Long).Show();

            });
        }

        void ExplainPermission(int message, string[] permissions, int action)
        {
            // The Snackbar stays until dismissed; tapping its action sends the permission request
            // with the given code.
            Snackbar.Make(_view, _activity.GetString(message), Snackbar.LengthIndefinite)
                        .SetAction(AppResources.DialogOk, (v) => { AskPermission(permissions, action); })
                        .Show();
        }

        void AskPermission(string[] permissions, int action)
        {
            // Requested through the activity, so the result goes to the activity's permission
            // callback with action as the request code.
            ActivityCompat.RequestPermissions(_activity, permissions, action);
        }

        private static bool IsDenied(string[] permissions, Permission[] grantResults, string permission)
        {
            // Walks the paired arrays up to the shorter length. It returns true only if the
            // permission is listed and not granted, so a permission absent from the request counts
            // as not denied.
            for (int i = 0; i < permissions.Length && i < grantResults.Length; i++)
            {
                if (permissions[i] == permission && grantResults[i] != Permission.Granted)
                {
                    return true;
                }
            }
            return false;
        }

        public void HandlePermissionResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            // Starts true, so an empty grantResults array counts as all granted.
            bool AllPermissionsGranted = true;
            foreach (Permission grantResult in grantResults)
            {
                if (grantResult != Permission.Granted)
                {
                    AllPermissionsGranted = false;
                }
            }

            switch (requestCode)
            {
                case ASK_PERMISSION_CAMERA:
                    if (AllPermissionsGranted)
                    {
                        TakeAPicture();
                    }
                    else
                    {
                        // The three checks are independent: if the camera and a storage permission
                        // are both refused, all three messages are made one after another.
                        if (IsDenied(permissions, grantResults, permissionCamera) && (IsDenied(permissions, grantResults, permissionRead) || IsDenied(permissions, grantResults, permissionWrite)))
                        {
                            Snackbar.Make(_view, _activity.GetString(Resource.String.permission_camera_read_write_not_granted), Snackbar.LengthShort).Show();
                        }
                        if (IsDenied(permissions, grantResults, permissionCamera))
                        {
                            Snackbar.Make(_view, _activity.GetString(Resource.String.permission_camera_not_granted), Snackbar.LengthShort).Show();

                        }
                        if (IsDenied(permissions, grantResults, permissionRead) || IsDenied(permissions, grantResults, permissionWrite))
                        {
                            Snackbar.Make(_view, _activity.GetString(Resource.String.permission_read_write_not_granted), Snackbar.LengthShort).Show();
                        }
                    }
                    break;
                case ASK_PERMISSION_GALLERY:
                    if (AllPermissionsGranted)
                    {
                        SelectAnImage();
                    }
                    else
                    {
                        Snackbar.Make(_view, _activity.GetString(Resource.String.permission_read_write_not_granted), Snackbar.LengthShort).Show();
                    }
                    break;
                default:
                    break;
            }
        }
        #region "Base64<->Bitmap Conversions"
        public static Bitmap Base64ToBitmap(string base64String)
        {
            // Android Base64 with default flags; BitmapFactory returns null when the bytes do not
            // decode to an image.
            byte[] imageAsBytes = Android.Util.Base64.Decode(base64String, Base64Flags.Default);
            return BitmapFactory.DecodeByteArray(imageAsBytes, 0, imageAsBytes.Length);
        }
        #endregion
        #region "Bitmap-Compression"
        /// <summary>
        /// Starts at JPEG quality 100 and re-encodes one step lower until the Base64 text fits the
        /// cap or quality reaches 0. At 0 the stream is returned even if it is still too large.
        /// Base64 needs 4 characters for every 3 bytes, so with a cap of 40000 the JPEG must shrink
        /// to at most 30000 bytes.
        /// </summary>
        public MemoryStream CompressToMaxBase64JPG(Bitmap bm, int BASE64_REP_JPG_CAP)
        {
            int compressionFactor = 100;

            MemoryStream ms = new MemoryStream();
            bm.Compress(Android.Graphics.Bitmap.CompressFormat.Jpeg, compressionFactor, ms);
            while (compressionFactor > 0 && MemoryStreamToBase64(ms).Count() > BASE64_REP_JPG_CAP)
            {
                compressionFactor--;
                // A fresh stream for each attempt, so each measurement covers only the latest
                // encoding.
                ms = new MemoryStream();
                bm.Compress(Android.Graphics.Bitmap.CompressFormat.Jpeg, compressionFactor, ms);
            }
            return ms;

        }
        #endregion

        #region "MemoryStream<->Base64"
        public string MemoryStreamToBase64(MemoryStream stream)
        {
            // ToArray copies the whole buffer whatever the stream's position.
            return System.Convert.ToBase64String(stream.ToArray());
        }
        #endregion

        public delegate void PictureChosenCallback(Android.Net.Uri picUri);

        /// <summary>
        /// Routes on the activity request code; results other than Ok, and gallery results with no
        /// data, never call CallBack.
        /// </summary>
        public void HandleActivityResult(int requestCode, int resultCode, Android.Content.Intent data, PictureChosenCallback CallBack)
        {
            switch (requestCode)
            {
                case REQUEST_CAMERA:
                    Android.Util.Log.Debug("GETCAMERAFILE", "ResultCode = " + resultCode.ToString());
                    if (resultCode == (int)Result.Ok)
                    {
                        Logger.Log("foto genomen");
                        // The camera result carries no file, so the Uri is built from the file
                        // chosen in TakeAPicture, as a file Uri rather than the FileProvider Uri
                        // given to the camera.
                        Android.Net.Uri fileUri = Android.Net.Uri.FromFile(App._file);
                        CallBack(fileUri);
                    }
                    break;
                case SELECT_FILE:
                    Android.Util.Log.Debug("GETCAMERAFILE", "ResultCode = " + resultCode.ToString());
                    if (resultCode == (int)Result.Ok && data != null)
                    {
                        // For the gallery, the Uri of the chosen item comes straight from the
                        // returned intent.
                        CallBack(data.Data);
                    }

                    break;
                default:
                    break;
            }
        }

    }
}
