using System;
using System.IO;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Views;
using Android.Widget;
using File = Java.IO.File;

namespace SelmeTia.Droid.Components.Generic.Activities
{
    [Activity(ParentActivity = typeof(SelmeTiaActivity), Label = "SelmeTia", Theme = "@style/Theme.AppCompat.Light.Dialog")]
    [IntentFilter(new[] { Intent.ActionView },
        Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable },
        DataScheme = "selmetia",
        DataHost = "pictures",
        DataPathPrefix = "/take")]
    public class TakePhotoActivity : SelmeTiaSecureActivity
    {
        // Request codes for the permission request and the camera activity; they differ from the
        // 801 and 901 lock codes, which the base classes handle.
        private const int CAMERA_PERMISSION = 0;
        private const int CAMERA_REQUEST = 1;

        // Absolute path of the file the camera writes into; null until CreateImageFile runs.
        private string _currentPhotoPath;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SupportRequestWindowFeature((int)WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.content_loading);
            SetFinishOnTouchOutside(false);

            FindViewById<TextView>(Resource.Id.tv_loadingText).Text = "Foto maken";

            if (bundle != null)
            {
                _currentPhotoPath = bundle.GetString("currentPhotoPath");
            }

            // A restored path means StartCameraIntent already ran before the activity was
            // recreated; launching again would create a second file, so the result is left to
            // arrive through OnActivityResult.
            if (_currentPhotoPath != null)
            {
                // Camera was already started, wait for its result
            }
            else if (ContextCompat.CheckSelfPermission(this, Manifest.Permission.Camera) != Permission.Granted)
            {
                RequestCameraPermission();
            }
            else
            {
                StartCameraIntent();
            }
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            outState.PutString("currentPhotoPath", _currentPhotoPath);
        }

        /// <summary>
        /// Requests the Camera permission.
        /// </summary>
        private void RequestCameraPermission()
        {
            RequestPermissions(new[] { Manifest.Permission.Camera }, CAMERA_PERMISSION);
        }

        /// <summary>
        /// Starts the camera intent.
        /// </summary>
        private void StartCameraIntent()
        {
            var cameraIntent = new Intent(MediaStore.ActionImageCapture);

            // Verify that the intent will resolve to an activity
            if (cameraIntent.ResolveActivity(PackageManager) != null)
            {
                // Create the File where the photo should go
                File photoFile = null;
                try
                {
                    // An IOException leaves photoFile null, and then no camera is launched.
                    photoFile = CreateImageFile();
                }
                catch (Java.IO.IOException)
                {
                    // Error occurred while creating the File
                }

                // Continue only if the File was successfully created
                if (photoFile != null)
                {
                    // The camera app gets a content URI from the FileProvider whose authority is
                    // the package name plus ".provider", not the file path itself.
                    var photoURI = FileProvider.GetUriForFile(
                        this,
                        PackageName + ".provider",
                        photoFile);

                    // ExtraOutput makes the camera write the image into that file, which is why
                    // OnActivityResult ignores the returned intent's data.
                    cameraIntent.PutExtra(MediaStore.ExtraOutput, photoURI);
                    cameraIntent.PutExtra("android.intent.extras.CAMERA_FACING", 1);
                    StartActivityForResult(cameraIntent, CAMERA_REQUEST);
                }
            }
            else
            {
                // No camera available
                Toast.MakeText(this, "Geen camera beschikbaar", ToastLength.Long).Show();
                Finish();
            }
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions,
            [GeneratedEnum] Permission[] grantResults)
        {
            // Received permission result for camera permission.
            if (requestCode == CAMERA_PERMISSION)
            {
                // Check if the only required permission has been granted
                if (grantResults.Length > 0 && grantResults[0] == Permission.Granted)
                {
                    StartCameraIntent();
                }
                else
                {
                    // The dialog can't be dismissed: "Oké" asks for the permission again, and
                    // "Annuleren" ends the activity with a Canceled result.
                    new AlertDialog.Builder(this)
                        .SetTitle("Camera")
                        .SetMessage("Om een foto te maken hebben we uw toestemming nodig om de camera te gebruiken.")
                        .SetPositiveButton("Oké", (sender, args) => RequestCameraPermission())
                        .SetNegativeButton("Annuleren", (sender, args) =>
                        {
                            SetResult(Result.Canceled);
                            Finish();
                        })
                        .SetCancelable(false)
                        .Show();
                }
            }
            else
            {
                base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            }
        }
        
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            // Check which request we're responding to
            if (requestCode == CAMERA_REQUEST)
            {
                if (resultCode == Result.Ok)
                {
                    var intent = new Intent();
                    // The caller reads the photo's absolute path from the "keyResultData" extra.
                    intent.PutExtra("keyResultData", _currentPhotoPath);

                    SetResult(Result.Ok, intent);
                    Finish();
                }
                else
                {
                    // Canceled
                    SetResult(Result.Canceled);
                    Finish();
                }
            }
            else
            {
                base.OnActivityResult(requestCode, resultCode, data);
            }
        }

        /// <summary>
        /// Creates an image file (to store the picture).
        /// </summary>
        private File CreateImageFile()
        {
            // Create an image file name
            var timeStamp = DateTime.Now.ToString("yyyyMMdd_HHmmss");
            // The prefix uses the yyyyMMdd_HHmmss timestamp, and CreateTempFile puts random
            // characters between prefix and suffix, so two photos taken in the same second still
            // get separate files.
            var imageFileName = $"JPEG_{timeStamp}_";

            var coverStorageDir = GetExternalFilesDir(Android.OS.Environment.DirectoryPictures);
            // Creates the Pictures directory if it is missing, because CreateTempFile needs it to
            // exist.
            coverStorageDir.Mkdirs();

            var image = File.CreateTempFile(
                imageFileName,  /* prefix */
                ".jpg",         /* suffix */
                coverStorageDir /* directory */
            );

            // Save a file: path for use with ACTION_VIEW intents
            _currentPhotoPath = image.AbsolutePath;
            // The path recorded just above lets OnActivityResult report it and OnSaveInstanceState
            // preserve it.
            return image;
        }
    }
}
