using System.IO;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.Content;
using Android.Views;
using Android.Widget;

namespace SelmeTia.Droid.Components.Generic.Activities
{
    [Activity(ParentActivity = typeof(SelmeTiaActivity), Label = "SelmeTia", Theme = "@style/Theme.AppCompat.Light.Dialog")]
    [IntentFilter(new[] { Intent.ActionView },
        Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable },
        DataScheme = "selmetia",
        DataHost = "pictures",
        DataPathPrefix = "/remove")]
    public class RemovePhotoActivity : SelmeTiaSecureActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SupportRequestWindowFeature((int)WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.content_loading);
            SetFinishOnTouchOutside(false);

            FindViewById<TextView>(Resource.Id.tv_loadingText).Text = "Foto verwijderen";

            // Finish is scheduled on the UI synchronization context so it runs on the main thread,
            // and it runs whether the deletion succeeded or threw.
            RemovePhoto()
                .ContinueWith(t => Finish(), TaskScheduler.FromCurrentSynchronizationContext());
        }

        private Task RemovePhoto() => Task.Run(() =>
        {
            // At least one segment must follow "remove", so a bare "/remove" link deletes nothing.
            if (Intent.Data.PathSegments.Count > 1)
            {
                // Strips the leading "/remove" (seven characters) but keeps the slash after it, so
                // the path "/remove/a/b.jpg" yields "/a/b.jpg".
                var filePath = Intent.Data.Path.Substring("remove".Length + 1);
                var file = new Java.IO.File(filePath);
                var photosDir = GetExternalFilesDir(Android.OS.Environment.DirectoryPictures);
                if (photosDir != null && IsInsideFolder(file, photosDir) && file.Exists())
                {
                    file.Delete();
                }
            }
        });

        private static bool IsInsideFolder(Java.IO.File file, Java.IO.File folder)
        {
            try
            {
                // Canonical paths resolve ".." and symbolic links before the comparison, and the
                // trailing separator stops "/x/Pictures2/a.jpg" from counting as inside
                // "/x/Pictures".
                var folderPath = folder.CanonicalPath.TrimEnd('/') + Java.IO.File.Separator;
                return file.CanonicalPath.StartsWith(folderPath, System.StringComparison.Ordinal);
            }
            catch (Java.IO.IOException)
            {
                return false;
            }
        }
    }
}
