/*
 * Shows an image in an ImageView from one of three sources: a remote URL through Universal Image
 * Loader, a drawable resource named by the string, or a file path decoded off the UI thread. File
 * decoding reads the EXIF orientation, first measures the image bounds to pick a power-of-two
 * sample size near the requested size, then decodes and rotates the bitmap upright. The nested
 * listener lets callers learn when a remote load completes.
 */
using Android.Graphics;
using Android.Support.Media;
using Android.Widget;
using Java.IO;
using System;
using System.Threading.Tasks;
using Com.Nostra13.Universalimageloader.Core.Listener;
using SimpleImageLoadingListener = Com.Nostra13.Universalimageloader.Core.Listener.SimpleImageLoadingListener;
using Com.Nostra13.Universalimageloader.Core.Assist;
using Android.Views;
using Com.Nostra13.Universalimageloader.Core;

namespace SelmeTia.Droid.Helpers
{
    public class ImageHelper
    {
        private class ImageLoaderListener : SimpleImageLoadingListener
        {

            /// <summary>
            /// Invoked only on successful completion; cancellation and failure go to the base class
            /// without calling it.
            /// </summary>
            private Action completedCallback;

            public ImageLoaderListener(Action completedCallback)
            {
                this.completedCallback = completedCallback;
            }

            public override void OnLoadingCancelled(string imageUri, View view)
            {
                base.OnLoadingCancelled(imageUri, view);
            }

            public override void OnLoadingFailed(string imageUri, View view, FailReason failReason)
            {
                base.OnLoadingFailed(imageUri, view, failReason);
            }

            public override void OnLoadingComplete(string imageUri, View view, Bitmap bitmap)
            {
                base.OnLoadingComplete(imageUri, view, bitmap);

                completedCallback?.Invoke();
            }
        }

        public static void LoadOrShowLocal(string url, ImageView imageView, bool tintLocal = false, int colorResource = Resource.Color.white, Action completeCallback = null, int reqWidth = 100, int reqHeight = 100)
        {
            // If url starts with htpp then load from external url
            if (url.StartsWith("http"))
            {
                // Any string starting with http, including https, goes to the shared ImageLoader;
                // completeCallback fires only on this path.
                ImageLoader.Instance.DisplayImage(url, imageView, new ImageLoaderListener(completeCallback));
            }
            else
            {
                // Otherwise load from local. Url can be standard name in resource or absolute path.
                var resId = imageView.Context.Resources.GetIdentifier(url.ToLower(), "drawable", imageView.Context.PackageName);

                if (resId > 0)
                {
                    imageView.SetImageResource(resId);
                    if (tintLocal)
                    {
                        // Tinting applies only to resource images, never to remote or file images.
                        imageView.FilterColorImageView(colorResource);
                    }
                }
                else
                {
                    // A string that is neither a drawable name nor an existing file leaves the
                    // view unchanged.
                    if (new Java.IO.File(url).Exists())
                    {
                        // Decoding runs on the thread pool; the continuation is scheduled on the
                        // synchronization context current at call time, so the bitmap is set on
                        // the thread that called this method.
                        _ = Task.Run(() =>
                        {
                            return ScaleBitmap(url, reqWidth, reqHeight);
                        }).ContinueWith((t) =>
                        {
                            // A null bitmap from decoding is ignored and the view keeps its
                            // current image.
                            if (t.Result != null)
                            {
                                imageView.SetImageBitmap(t.Result);
                            }
                        }, TaskScheduler.FromCurrentSynchronizationContext());
                    }
                }
            }
        }

        internal static Bitmap ScaleBitmap(string filePath, int reqWidth, int reqHeight)
        {
            // Starting value that matches none of the three rotation cases below, so if reading
            // EXIF fails the image is left unrotated.
            int orientation = 10;

            try
            {
                orientation = new ExifInterface(filePath).GetAttributeInt(ExifInterface.TagOrientation, ExifInterface.OrientationNormal);
            }
            catch (IOException e)
            {
                Logger.Log(e);
            }

            // First decode with inJustDecodeBounds=true to check dimensions
            BitmapFactory.Options options = new BitmapFactory.Options
            {
                InJustDecodeBounds = true
            };
            // With InJustDecodeBounds set, only OutWidth and OutHeight are filled and no pixel
            // memory is allocated.
            _ = BitmapFactory.DecodeFile(filePath, options);

            // Calculate inSampleSize
            options.InSampleSize = CalculateInSampleSize(options, reqWidth, reqHeight);

            // Decode bitmap with inSampleSize set
            options.InJustDecodeBounds = false;
            // The second pass decodes the pixels at the reduced resolution chosen above.
            Bitmap b = BitmapFactory.DecodeFile(filePath, options);

            // Rotate the image based on exif degree.
            switch (orientation)
            {
                case ExifInterface.OrientationRotate90:
                    b = RotateImage(b, 90);
                    break;
                case ExifInterface.OrientationRotate180:
                    b = RotateImage(b, 180);
                    break;
                case ExifInterface.OrientationRotate270:
                    b = RotateImage(b, 270);
                    break;
            }

            return b;
        }

        private static int CalculateInSampleSize(BitmapFactory.Options options, int reqWidth, int reqHeight)
        {
            // Raw height and width of image
            int height = options.OutHeight;
            int width = options.OutWidth;
            int inSampleSize = 1;

            // Example with the 100x100 default and a 1000x800 image: the halves are 500 and 400;
            // 500 and 400 both exceed 100, giving 2; 250 and 200 give 4; 125 and 100 stop because
            // 100 is not above 100, so the result is 4 and the decode is about 250x200.
            if (height > reqHeight || width > reqWidth)
            {
                int halfHeight = height / 2;
                int halfWidth = width / 2;

                // Calculate the largest inSampleSize value that is a power of 2 and keeps both
                // height and width larger than the requested height and width.
                while ((halfHeight / inSampleSize) > reqHeight && (halfWidth / inSampleSize) > reqWidth)
                {
                    inSampleSize *= 2;
                }
            }

            return inSampleSize;
        }

        private static Bitmap RotateImage(Bitmap img, int degree)
        {
            Matrix matrix = new Matrix();
            _ = matrix.PostRotate(degree);
            // The filter flag smooths the rotated pixels; a 90 or 270 degree rotation swaps width
            // and height in the returned bitmap.
            return Bitmap.CreateBitmap(img, 0, 0, img.Width, img.Height, matrix, true);
        }
    }
}
