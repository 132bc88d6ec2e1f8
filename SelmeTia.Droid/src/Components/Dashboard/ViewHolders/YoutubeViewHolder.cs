/*
 * Shows a video card as a fixed label and opens the video on a tap. The tap builds a view intent
 * from Content.VideoUrl and starts it from the activity, so Android picks the app that handles
 * that address. Video may be a full http(s) address, used as is, or a bare id that is appended to
 * a YouTube watch address.
 */
using Android.Content;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

namespace SelmeTia.Droid.Components.Dashboard.ViewHolders
{
    /// <summary>
    /// A video of a card; a tap plays it in the YouTube app or the browser.
    /// </summary>
    public class YoutubeViewHolder : RecyclerView.ViewHolder
    {
        public class Content : DashboardCardAdapter.CardContent
        {
            /// <summary>
            /// The id of the video, or its address.
            /// </summary>
            public string Video;

            public Content(string video, bool hidden)
            {
                Type = DashboardCardAdapter.ViewTypes.Youtube;
                Video = video;
                Hidden = hidden;
            }

            public string VideoUrl => Video != null && (Video.StartsWith("http://") || Video.StartsWith("https://"))
                ? Video
                : "https://www.youtube.com/watch?v=" + Video;
        }

        private readonly AppCompatActivity _activity;
        private readonly TextView _txtVideo;
        private Content _content;

        public YoutubeViewHolder(View itemView, AppCompatActivity activity) : base(itemView)
        {
            _activity = activity;
            _txtVideo = itemView.FindViewById<TextView>(Resource.Id.txtVideo);

            itemView.Click += (sender, args) =>
            {
                // With nothing bound or no video, a tap does nothing, so VideoUrl is never built
                // from a null Video.
                if (_content?.Video == null)
                {
                    return;
                }

                var intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(_content.VideoUrl));
                _activity.StartActivity(intent);
            };
        }

        public void OnBind(Content content)
        {
            _content = content;
            if (content == null)
            {
                return;
            }

            // The label is the same for every card; the video itself is not shown.
            _txtVideo.Text = "Video bekijken";
        }
    }
}
