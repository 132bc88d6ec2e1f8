// Stands in for Android.Webkit: a WebView that keeps what it loads and calls its client's page events (no page is rendered).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using AndroidStandIn;

namespace Android.Webkit
{
    public enum CacheModes
    {
        LoadDefault = -1,
        LoadNormal = 0,
        LoadCacheElseNetwork = 1,
        LoadNoCache = 2,
        LoadCacheOnly = 3,
    }

    public enum ClientError
    {
        Unknown = -1,
        HostLookup = -2,
        Connect = -6,
        Timeout = -8,
        FileNotFound = -14,
    }

    /// <summary>The settings of a web view (kept).</summary>
    public partial class WebSettings : Java.Lang.Object
    {
        public bool JavaScriptEnabled { get; set; }

        public bool DomStorageEnabled { get; set; }

        public bool DatabaseEnabled { get; set; }

        public bool BuiltInZoomControls { get; set; }

        public bool DisplayZoomControls { get; set; } = true;

        public bool LoadWithOverviewMode { get; set; }

        public bool UseWideViewPort { get; set; }

        public bool AllowFileAccess { get; set; } = true;

        public bool AllowContentAccess { get; set; } = true;

        public bool JavaScriptCanOpenWindowsAutomatically { get; set; }

        public bool LoadsImagesAutomatically { get; set; } = true;

        public bool MediaPlaybackRequiresUserGesture { get; set; } = true;

        public CacheModes CacheMode { get; set; } = CacheModes.LoadDefault;

        /// <summary>
        /// A fixed string in this stub, while Android reports the device's own default user agent.
        /// </summary>
        public string UserAgentString { get; set; } = "Mozilla/5.0 (Linux; Android 9) AppleWebKit/537.36 (KHTML, like Gecko) Version/4.0 Chrome/74.0 Mobile Safari/537.36";

        public string DefaultTextEncodingName { get; set; } = "UTF-8";

        public int TextZoom { get; set; } = 100;

        public bool SupportZoom { get; private set; } = true;

        public void SetSupportZoom(bool support)
        {
            SupportZoom = support;
        }

        public void SetAppCacheEnabled(bool flag)
        {
        }
    }

    public partial interface IWebResourceRequest : IJavaObject
    {
        Android.Net.Uri Url { get; }

        bool IsForMainFrame { get; }

        bool HasGesture { get; }

        string Method { get; }

        IDictionary<string, string> RequestHeaders { get; }
    }

    public partial class WebResourceError : Java.Lang.Object
    {
        public WebResourceError(ClientError errorCode, string description)
        {
            ErrorCode = errorCode;
            Description = description;
        }

        public ClientError ErrorCode { get; }

        public string Description { get; }
    }

    /// <summary>A web view's client: the page events; the app overrides what it needs.</summary>
    public partial class WebViewClient : Java.Lang.Object
    {
        public WebViewClient()
        {
        }

        protected WebViewClient(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public virtual bool ShouldOverrideUrlLoading(WebView view, string url)
        {
            return false;
        }

        public virtual bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request)
        {
            return ShouldOverrideUrlLoading(view, request?.Url?.ToString());
        }

        public virtual void OnPageStarted(WebView view, string url, Bitmap favicon)
        {
        }

        public virtual void OnPageFinished(WebView view, string url)
        {
        }

        public virtual void OnLoadResource(WebView view, string url)
        {
        }

        public virtual void OnReceivedError(WebView view, [GeneratedEnum] ClientError errorCode, string description, string failingUrl)
        {
        }

        public virtual void OnReceivedError(WebView view, IWebResourceRequest request, WebResourceError error)
        {
            if (request != null && request.IsForMainFrame)
            {
                OnReceivedError(view, error.ErrorCode, error.Description, request.Url?.ToString());
            }
        }
    }

    public partial class WebChromeClient : Java.Lang.Object
    {
        public WebChromeClient()
        {
        }

        protected WebChromeClient(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public virtual void OnProgressChanged(WebView view, int newProgress)
        {
        }

        public virtual void OnReceivedTitle(WebView view, string title)
        {
        }
    }

    /// <summary>A web view: keeps the URL or HTML it loads and its history; the client hears OnPageStarted/OnPageFinished on the main looper.</summary>
    [JavaName("android.webkit.WebView")]
    public partial class WebView : ViewGroup
    {
        readonly List<string> history = new List<string>();
        int historyIndex = -1;
        readonly Dictionary<string, Java.Lang.Object> javascriptInterfaces = new Dictionary<string, Java.Lang.Object>();
        WebViewClient client;
        WebChromeClient chromeClient;
        int loadGeneration;

        public WebView(Context context) : base(context)
        {
        }

        public WebView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public WebView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs)
        {
        }

        protected WebView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public WebSettings Settings { get; } = new WebSettings();

        /// <summary>The URL loaded last (a data: URL or the base URL for HTML loaded as data).</summary>
        public string Url { get; private set; }

        public string OriginalUrl { get; private set; }

        /// <summary>The HTML loaded through LoadData/LoadDataWithBaseURL (null after LoadUrl).</summary>
        public string LoadedData { get; private set; }

        public string LoadedMimeType { get; private set; }

        public string Title { get; private set; }

        public int Progress { get; private set; }

        public IDictionary<string, Java.Lang.Object> JavascriptInterfaces => javascriptInterfaces;

        public WebViewClient WebViewClient => client;

        public WebChromeClient WebChromeClient => chromeClient;

        public void SetWebViewClient(WebViewClient client)
        {
            this.client = client;
        }

        public void SetWebChromeClient(WebChromeClient client)
        {
            chromeClient = client;
        }

        public void AddJavascriptInterface(Java.Lang.Object @object, string name)
        {
            javascriptInterfaces[name] = @object;
        }

        public void RemoveJavascriptInterface(string name)
        {
            javascriptInterfaces.Remove(name);
        }

        public void LoadUrl(string url)
        {
            LoadedData = null;
            LoadedMimeType = null;
            Navigate(url, true);
        }

        public void LoadUrl(string url, IDictionary<string, string> additionalHttpHeaders)
        {
            // The extra headers are dropped in this stub, while Android sends them with the
            // request.
            LoadUrl(url);
        }

        public void LoadData(string data, string mimeType, string encoding)
        {
            LoadedData = data;
            LoadedMimeType = mimeType;
            // The encoding argument is ignored and the data is not encoded into the URL, as
            // Android would do.
            Navigate("data:" + (mimeType ?? "text/html") + "," + data, true);
        }

        public void LoadDataWithBaseURL(string baseUrl, string data, string mimeType, string encoding, string historyUrl)
        {
            LoadedData = data;
            LoadedMimeType = mimeType;
            // historyUrl is ignored in this stub; Android uses it as the history entry, while here
            // the base URL is stored.
            Navigate(string.IsNullOrEmpty(baseUrl) ? "about:blank" : baseUrl, true);
        }

        void Navigate(string url, bool addToHistory)
        {
            Url = url;
            OriginalUrl = url;
            // The title is just the URL in this stub, while Android takes it from the loaded page.
            Title = url;
            Progress = 0;
            if (addToHistory)
            {
                if (historyIndex < history.Count - 1)
                {
                    history.RemoveRange(historyIndex + 1, history.Count - historyIndex - 1);
                }
                history.Add(url);
                historyIndex = history.Count - 1;
            }
            int generation = ++loadGeneration;
            // Nothing is fetched or rendered: a load that is not stopped or replaced first only
            // posts OnPageStarted, progress 100, the title and OnPageFinished, with no
            // OnLoadResource or error callbacks as Android might give.
            Host.Post(() =>
            {
                if (generation != loadGeneration)
                {
                    return;
                }
                client?.OnPageStarted(this, url, null);
                Progress = 100;
                chromeClient?.OnProgressChanged(this, 100);
                chromeClient?.OnReceivedTitle(this, Title);
                if (generation == loadGeneration)
                {
                    client?.OnPageFinished(this, url);
                }
            });
        }

        /// <summary>A link tapped in the page: the client may take it over; else the view loads it.</summary>
        public void UserNavigate(string url)
        {
            if (client != null && client.ShouldOverrideUrlLoading(this, new StandInWebResourceRequest(url)))
            {
                return;
            }
            LoadedData = null;
            Navigate(url, true);
        }

        public void Reload()
        {
            if (Url != null)
            {
                Navigate(Url, false);
            }
        }

        public void StopLoading()
        {
            loadGeneration++;
        }

        public bool CanGoBack()
        {
            return historyIndex > 0;
        }

        public bool CanGoForward()
        {
            return historyIndex < history.Count - 1;
        }

        public void GoBack()
        {
            if (CanGoBack())
            {
                historyIndex--;
                Navigate(history[historyIndex], false);
            }
        }

        public void GoForward()
        {
            if (CanGoForward())
            {
                historyIndex++;
                Navigate(history[historyIndex], false);
            }
        }

        public void ClearHistory()
        {
            if (historyIndex >= 0)
            {
                string current = history[historyIndex];
                history.Clear();
                history.Add(current);
                historyIndex = 0;
            }
        }

        public void ClearCache(bool includeDiskFiles)
        {
        }

        public void EvaluateJavascript(string script, IValueCallback resultCallback)
        {
            // The script is never run in this stub; the callback always gets the string "null",
            // while Android returns the script's result.
            Host.Post(() => resultCallback?.OnReceiveValue(new Java.Lang.String("null")));
        }

        public void Destroy()
        {
            loadGeneration++;
            client = null;
            chromeClient = null;
        }

        public void OnPause()
        {
        }

        public void OnResume()
        {
        }

        public static void SetWebContentsDebuggingEnabled(bool enabled)
        {
        }

        sealed class StandInWebResourceRequest : Java.Lang.Object, IWebResourceRequest
        {
            readonly string url;

            internal StandInWebResourceRequest(string url)
            {
                this.url = url;
            }

            public Android.Net.Uri Url => Android.Net.Uri.Parse(url);

            public bool IsForMainFrame => true;

            public bool HasGesture => true;

            public string Method => "GET";

            public IDictionary<string, string> RequestHeaders => new Dictionary<string, string>();
        }
    }

    public partial interface IValueCallback : IJavaObject
    {
        void OnReceiveValue(Java.Lang.Object value);
    }
}
