/*
 * Binds the header of an intake card. Title, timestamp, time and icon are set at once; the taken
 * state is filled in later from an asynchronous HeaderData call. A tap on the header runs the
 * content's ToggleHidden. Because the holder can be rebound while that call is running, the state
 * is written only if the holder still shows the same content.
 */
using System;
using System.Threading.Tasks;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using SelmeTia.Models.UserDB.Dashboard;

namespace SelmeTia.Droid.Components.Dashboard.ViewHolders
{
    /// <summary>
    /// The header of an intake card: the moment, its time and how much of it was taken; a tap shows or hides the medicines.
    /// </summary>
    public class MedicineHeaderViewHolder : RecyclerView.ViewHolder
    {
        /// <summary>
        /// Reads the taken state of the card's medicines and returns the header with it.
        /// </summary>
        public delegate Task<ActionableIntakeHeader> GetHeaderData();

        /// <summary>
        /// Intake header content for DashboardCardAdapter. It also carries the call that reads the
        /// taken state and the action that shows or hides the card's medicines.
        /// </summary>
        public class Content : DashboardCardAdapter.CardContent
        {
            public string Title;
            public string Timestamp;
            public string Time;
            public string Icon;
            public GetHeaderData HeaderData;
            public Action ToggleHidden;

            public Content(DashboardCardAdapter.ViewTypes type, string title, string timestamp, string time, string icon, bool hidden, GetHeaderData headerData, Action toggleHidden)
            {
                Type = type;
                Title = title;
                Timestamp = timestamp;
                Time = time;
                Icon = icon;
                Hidden = hidden;
                HeaderData = headerData;
                ToggleHidden = toggleHidden;
            }
        }

        private readonly ImageView _imgIcon;
        private readonly TextView _txtTitle;
        private readonly TextView _txtTimestamp;
        private readonly TextView _txtTime;
        private readonly TextView _txtState;
        private Content _content;

        public MedicineHeaderViewHolder(View itemView) : base(itemView)
        {
            _imgIcon = itemView.FindViewById<ImageView>(Resource.Id.imgIcon);
            _txtTitle = itemView.FindViewById<TextView>(Resource.Id.txtTitle);
            _txtTimestamp = itemView.FindViewById<TextView>(Resource.Id.txtTimestamp);
            _txtTime = itemView.FindViewById<TextView>(Resource.Id.txtTime);
            _txtState = itemView.FindViewById<TextView>(Resource.Id.txtState);

            // The handler reads _content when the header is tapped, so a recycled holder toggles
            // the card it was bound to last.
            itemView.Click += (sender, args) => _content?.ToggleHidden?.Invoke();
        }

        public async void OnBind(Content content)
        {
            _content = content;
            if (content == null)
            {
                return;
            }

            _txtTitle.Text = content.Title;
            _txtTimestamp.Text = content.Timestamp;
            _txtTime.Text = content.Time;
            CardImages.Show(_imgIcon, content.Icon);

            if (content.HeaderData == null)
            {
                return;
            }

            try
            {
                var header = await content.HeaderData();
                // Rebinding during the await replaces _content. The result then belongs to another
                // card and is dropped instead of being shown on this one.
                if (_content == content && header != null)
                {
                    _txtState.Text = header.State;
                }
            }
            catch (Exception e)
            {
                // A failing read is logged and leaves the state text as it was, instead of
                // crashing the UI thread.
                Logger.Log(e);
            }
        }
    }
}
