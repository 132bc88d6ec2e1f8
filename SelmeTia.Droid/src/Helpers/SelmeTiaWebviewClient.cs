using Android.App;
using Android.Graphics;
using Android.Views;
using Android.Webkit;
using Android.Widget;

namespace SelmeTia.Droid.Helpers
{
    /// <summary>
    /// Shows a progress bar while a page loads. Links either open in the same web view or, when the page is a
    /// document of its own (a leaflet), in the app that handles them (the browser).
    /// </summary>
    public class SelmeTiaWebviewClient : WebViewClient
    {
        private readonly Activity _activity;
        private readonly ProgressBar _progressBar;
        private readonly bool _followLinks;

        public SelmeTiaWebviewClient(Activity activity, ProgressBar progressBar, bool followLinks)
        {
            _activity = activity;
            _progressBar = progressBar;
            _followLinks = followLinks;
        }

        public override bool ShouldOverrideUrlLoading(WebView view, string url)
        {
            // Returning false lets the web view load the link itself; with followLinks every link
            // stays in the view.
            if (_followLinks || _activity == null || string.IsNullOrEmpty(url))
            {
                return false;
            }

            // Otherwise the handler decides, and its result tells the web view whether the link
            // was taken over.
            return AppUriHandler.StartActivity(_activity, url, _activity.Title);
        }

        public override void OnPageStarted(WebView view, string url, Bitmap favicon)
        {
            base.OnPageStarted(view, url, favicon);
            // The progress bar is optional.
            if (_progressBar != null)
            {
                _progressBar.Visibility = ViewStates.Visible;
            }
        }

        public override void OnPageFinished(WebView view, string url)
        {
            base.OnPageFinished(view, url);
            if (_progressBar != null)
            {
                _progressBar.Visibility = ViewStates.Gone;
            }
        }
    }
}
