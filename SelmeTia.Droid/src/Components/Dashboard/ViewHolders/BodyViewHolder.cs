/*
 * Binds one text of a dashboard card: the text itself, its style when one is given, and an
 * optional image shown through CardImages. A divider is shown below the text when the content asks
 * for it and this is not the card's last content.
 */
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using SelmeTia.Droid.Components.Generic.Abstracts;
using SelmeTia.ViewModels;

namespace SelmeTia.Droid.Components.Dashboard.ViewHolders
{
    /// <summary>
    /// A text of a dashboard card, in its text style, with an image above or below it when the content has one.
    /// </summary>
    public class BodyViewHolder : RecyclerView.ViewHolder
    {
        /// <summary>
        /// Body content for DashboardCardAdapter, including the card's background gradient.
        /// </summary>
        public class Content : DashboardCardAdapter.CardContent
        {
            public string Text;
            public SelmeTiaTextStyle TextStyle;
            public bool ShowCardDivider;
            public string Image;

            public Content(DashboardCardAdapter.ViewTypes type, string text, SelmeTiaTextStyle textStyle, bool showCardDivider, string image, bool hidden, SelmeTiaColor[] backgroundGradient)
            {
                Type = type;
                Text = text;
                TextStyle = textStyle;
                ShowCardDivider = showCardDivider;
                Image = image;
                Hidden = hidden;
                BackgroundGradient = backgroundGradient;
            }
        }

        private readonly TextView _txtText;
        private readonly ImageView _imgContent;
        private readonly View _divider;

        public BodyViewHolder(View itemView) : base(itemView)
        {
            _txtText = itemView.FindViewById<TextView>(Resource.Id.txtText);
            _imgContent = itemView.FindViewById<ImageView>(Resource.Id.imgContent);
            _divider = itemView.FindViewById(Resource.Id.divider);
        }

        /// <summary>
        /// Shows the text; the divider closes the card unless this is its last content.
        /// </summary>
        public void OnBind(bool isLast, Content content)
        {
            if (content == null)
            {
                return;
            }

            _txtText.Text = content.Text;
            if (content.TextStyle != null)
            {
                _txtText.SetStyle(content.TextStyle);
            }

            // CardImages hides the image view when the content has no image or the name cannot be
            // found.
            CardImages.Show(_imgContent, content.Image);

            if (_divider != null)
            {
                // Example: ShowCardDivider set on the card's last content gives no divider,
                // because isLast is true.
                _divider.Visibility = content.ShowCardDivider && !isLast ? ViewStates.Visible : ViewStates.Gone;
            }
        }
    }
}
