// Stands in for the Universal Image Loader (Com.Nostra13.Universalimageloader): loads an image from a file or an http(s)
// address off the main thread and sets it on the image view, telling the listener on the main thread.
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Com.Nostra13.Universalimageloader.Core.Assist;
using Com.Nostra13.Universalimageloader.Core.Listener;

namespace Com.Nostra13.Universalimageloader.Core.Assist
{
    public partial class FailReason : Java.Lang.Object
    {
        public FailReason(Exception cause)
        {
            Cause = cause;
        }

        public Exception Cause { get; }
    }
}

namespace Com.Nostra13.Universalimageloader.Core.Listener
{
    public partial interface IImageLoadingListener
    {
        void OnLoadingStarted(string imageUri, View view);
        void OnLoadingFailed(string imageUri, View view, FailReason failReason);
        void OnLoadingComplete(string imageUri, View view, Bitmap loadedImage);
        void OnLoadingCancelled(string imageUri, View view);
    }

    public partial class SimpleImageLoadingListener : Java.Lang.Object, IImageLoadingListener
    {
        public virtual void OnLoadingStarted(string imageUri, View view)
        {
        }

        public virtual void OnLoadingFailed(string imageUri, View view, FailReason failReason)
        {
        }

        public virtual void OnLoadingComplete(string imageUri, View view, Bitmap loadedImage)
        {
        }

        public virtual void OnLoadingCancelled(string imageUri, View view)
        {
        }
    }
}

namespace Com.Nostra13.Universalimageloader.Core
{
    public partial class ImageLoaderConfiguration : Java.Lang.Object
    {
        ImageLoaderConfiguration(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public static ImageLoaderConfiguration CreateDefault(Context context)
        {
            return new ImageLoaderConfiguration(context);
        }
    }

    public partial class ImageLoader : Java.Lang.Object
    {
        static readonly HttpClient _http = new HttpClient();

        public static ImageLoader Instance { get; } = new ImageLoader();

        public ImageLoaderConfiguration Configuration { get; private set; }
        public bool IsInited => Configuration != null;

        public void Init(ImageLoaderConfiguration configuration)
        {
            Configuration = configuration;
        }

        public void DisplayImage(string uri, ImageView imageView)
        {
            DisplayImage(uri, imageView, null);
        }

        public void DisplayImage(string uri, ImageView imageView, IImageLoadingListener listener)
        {
            if (!IsInited)
            {
                throw new InvalidOperationException("ImageLoader must be init with configuration before using");
            }
            listener?.OnLoadingStarted(uri, imageView);
            Task.Run(async () =>
            {
                try
                {
                    byte[] bytes;
                    // Only http and https addresses go to the network; every other string,
                    // including schemes the library accepts such as assets or drawables, is
                    // treated as a file path. Nothing is cached or scaled to the view.
                    if (uri.StartsWith("http://") || uri.StartsWith("https://"))
                    {
                        bytes = await _http.GetByteArrayAsync(uri);
                    }
                    else
                    {
                        bytes = File.ReadAllBytes(uri.StartsWith("file://") ? new Uri(uri).LocalPath : uri);
                    }
                    var bitmap = BitmapFactory.DecodeByteArray(bytes, 0, bytes.Length);
                    AndroidStandIn.Host.Post(() =>
                    {
                        imageView.SetImageBitmap(bitmap);
                        listener?.OnLoadingComplete(uri, imageView, bitmap);
                    });
                }
                catch (Exception e) when (e is IOException || e is HttpRequestException || e is UriFormatException || e is UnauthorizedAccessException)
                {
                    AndroidStandIn.Host.Post(() => listener?.OnLoadingFailed(uri, imageView, new FailReason(e)));
                }
            });
        }
    }
}
