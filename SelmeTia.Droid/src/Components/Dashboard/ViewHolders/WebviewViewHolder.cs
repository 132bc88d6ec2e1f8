using System;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Webkit;

namespace SelmeTia.Droid.Components.Dashboard.ViewHolders
{
    /// <summary>
    /// A web page in a card. The page it shows is the content's state: where the user went is kept, and shown again next time.
    /// </summary>
    public class WebviewViewHolder : RecyclerView.ViewHolder
    {
        public class Content : DashboardCardAdapter.CardContent
        {
            /// <summary>
            /// The address of the page, or its html.
            /// </summary>
            public string Text;

            /// <summary>
            /// The address the user navigated to last; null when still on the first page.
            /// </summary>
            public string State;

            public Content(string text, string state, bool hidden)
            {
                Type = DashboardCardAdapter.ViewTypes.WebView;
                Text = text;
                State = state;
                Hidden = hidden;
            }
        }

        private readonly AppCompatActivity _activity;
        /// <summary>
        /// Gets (adapter position, new address) after the user navigates; may be null.
        /// </summary>
        private readonly Action<(int, string)> _stateChanged;
        private readonly WebView _webView;
        /// <summary>
        /// The content bound last. PageFinished changes its State, so whoever holds the same
        /// Content object sees the new address.
        /// </summary>
        private Content _content;

        public WebviewViewHolder(View itemView, AppCompatActivity activity, Action<(int, string)> stateChanged) : base(itemView)
        {
            _activity = activity;
            _stateChanged = stateChanged;
            _webView = itemView.FindViewById<WebView>(Resource.Id.webView);
            // Set before any load, so every OnPageFinished of this WebView reaches PageFinished.
            _webView.SetWebViewClient(new StateClient(this));
        }

        public void OnBind(Content content)
        {
            _content = content;
            // With null content, _content stays null, so later page loads are ignored and the page
            // already shown stays.
            if (content == null)
            {
                return;
            }

            // An empty State counts as none. A card not yet navigated shows Text; after a
            // navigation, State wins on the next bind.
            var page = string.IsNullOrEmpty(content.State) ? content.Text : content.State;
            if (IsAddress(page))
            {
                _webView.LoadUrl(page);
            }
            else
            {
                // Anything that is not an address is loaded as HTML, and null becomes an empty
                // document.
                _webView.LoadData(page ?? "", "text/html", "utf-8");
            }
        }

        private static bool IsAddress(string text)
        {
            return text != null && (text.StartsWith("http://") || text.StartsWith("https://") || text.StartsWith("file://"));
        }

        private void PageFinished(string url)
        {
            var content = _content;
            // Skips inline HTML loads (their url lacks the prefixes), the first page and the
            // address already saved, so reloads and rebinds report nothing.
            if (content == null || !IsAddress(url) || url == content.Text || url == content.State)
            {
                return;
            }

            content.State = url;
            // AdapterPosition is negative when the holder has no position. The state is then still
            // saved on the content but not reported.
            var position = AdapterPosition;
            if (position >= 0)
            {
                _stateChanged?.Invoke((position, url));
            }
        }

        class StateClient : WebViewClient
        {
            private readonly WebviewViewHolder _holder;

            public StateClient(WebviewViewHolder holder)
            {
                _holder = holder;
            }

            public override void OnPageFinished(WebView view, string url)
            {
                base.OnPageFinished(view, url);
                _holder.PageFinished(url);
            }
        }
    }
}
