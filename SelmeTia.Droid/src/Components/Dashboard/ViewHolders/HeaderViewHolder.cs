/*
 * Binds the header row of a message card: title, timestamp, an origin line that is hidden when
 * empty, and an icon shown through CardImages. The dismiss button runs the action given to the
 * constructor.
 */
using System;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using SelmeTia.ViewModels;

namespace SelmeTia.Droid.Components.Dashboard.ViewHolders
{
    /// <summary>
    /// The header of a message card: icon, title, time and sender, with a button that dismisses the card.
    /// </summary>
    public class HeaderViewHolder : RecyclerView.ViewHolder
    {
        /// <summary>
        /// Header content for DashboardCardAdapter, including the card's background gradient.
        /// </summary>
        public class Content : DashboardCardAdapter.CardContent
        {
            public string Title;
            public string Timestamp;
            public string Origin;
            public string Icon;

            public Content(DashboardCardAdapter.ViewTypes type, string title, string timestamp, string origin, string icon, bool hidden, SelmeTiaColor[] backgroundGradient)
            {
                Type = type;
                Title = title;
                Timestamp = timestamp;
                Origin = origin;
                Icon = icon;
                Hidden = hidden;
                BackgroundGradient = backgroundGradient;
            }
        }

        private readonly ImageView _imgIcon;
        private readonly TextView _txtTitle;
        private readonly TextView _txtTimestamp;
        private readonly TextView _txtOrigin;
        private readonly View _btnDismiss;

        public HeaderViewHolder(View itemView, Action dismissItem) : base(itemView)
        {
            _imgIcon = itemView.FindViewById<ImageView>(Resource.Id.imgIcon);
            _txtTitle = itemView.FindViewById<TextView>(Resource.Id.txtTitle);
            _txtTimestamp = itemView.FindViewById<TextView>(Resource.Id.txtTimestamp);
            _txtOrigin = itemView.FindViewById<TextView>(Resource.Id.txtOrigin);
            _btnDismiss = itemView.FindViewById(Resource.Id.btnDismiss);

            if (_btnDismiss != null)
            {
                // A null action makes the button do nothing. A layout without the button gets no
                // handler.
                _btnDismiss.Click += (sender, args) => dismissItem?.Invoke();
            }
        }

        /// <summary>
        /// Shows the header; a header that is the card's only content shows no divider below it.
        /// </summary>
        public void OnBind(Content content, bool isLast)
        {
            if (content == null)
            {
                return;
            }

            _txtTitle.Text = content.Title;
            _txtTimestamp.Text = content.Timestamp;
            if (_txtOrigin != null)
            {
                _txtOrigin.Text = content.Origin;
                // An empty origin hides the line, so no blank line is left under the title.
                _txtOrigin.Visibility = string.IsNullOrEmpty(content.Origin) ? ViewStates.Gone : ViewStates.Visible;
            }

            CardImages.Show(_imgIcon, content.Icon);
        }
    }
}
