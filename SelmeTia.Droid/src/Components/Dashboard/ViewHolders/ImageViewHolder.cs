using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

namespace SelmeTia.Droid.Components.Dashboard.ViewHolders
{
    /// <summary>
    /// An image of a dashboard card.
    /// </summary>
    public class ImageViewHolder : RecyclerView.ViewHolder
    {
        public class Content : DashboardCardAdapter.CardContent
        {
            public string Image;

            public Content(DashboardCardAdapter.ViewTypes type, string image, bool hidden)
            {
                Type = type;
                Image = image;
                Hidden = hidden;
            }
        }

        private readonly ImageView _imgContent;

        public ImageViewHolder(View itemView) : base(itemView)
        {
            _imgContent = itemView.FindViewById<ImageView>(Resource.Id.imgContent);
        }

        /// <summary>
        /// True when the image is the top of its card (drawn without space above it).
        /// </summary>
        public bool IsTop { get; private set; }

        /// <summary>
        /// Shows the image; the first content of a card (or one right below its header) has no space above it.
        /// </summary>
        public void OnBind(Content content, bool isTop)
        {
            // A null content leaves both the image and IsTop as the previous binding set them.
            if (content == null)
            {
                return;
            }

            // A missing or unknown image hides the view.
            CardImages.Show(_imgContent, content.Image);
            // IsTop is read later for spacing, so it must be set on every binding with content.
            IsTop = isTop;
        }
    }
}
