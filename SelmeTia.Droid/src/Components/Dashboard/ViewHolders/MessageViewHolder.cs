using System;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using SelmeTia.Droid.App;
using SelmeTia.Droid.Helpers;
using SelmeTia.Models.UserDB;
using SelmeTia.Util;

namespace SelmeTia.Droid.Components.Dashboard.ViewHolders
{
    /// <summary>
    /// One card of the dashboard feed: its contents (header, texts, images, medicines…) through a DashboardCardAdapter,
    /// and its buttons below them.
    /// </summary>
    public class MessageViewHolder : RecyclerView.ViewHolder
    {
        private readonly AppCompatActivity _activity;
        private readonly RecyclerView _rvCardContent;
        private readonly LinearLayout _llCardButtons;
        private readonly DashboardCardAdapter _cardAdapter;
        private DashboardCard _card;

        public MessageViewHolder(View itemView, AppCompatActivity activity, Action<int> dismissItem) : base(itemView)
        {
            _activity = activity;
            _rvCardContent = itemView.FindViewById<RecyclerView>(Resource.Id.rvCardContent);
            _llCardButtons = itemView.FindViewById<LinearLayout>(Resource.Id.llCardButtons);

            // AdapterPosition is read when the card is dismissed, not when the holder is built, so
            // the callback gets the card's current place in the feed even after the holder was
            // reused or rows above it went away.
            _cardAdapter = new DashboardCardAdapter(activity, () => dismissItem?.Invoke(AdapterPosition));
            // Refreshes only row 0 of the card's content, whatever position is passed.
            _cardAdapter.UpdateHeader = position => _cardAdapter.NotifyItemChanged(0);
            _rvCardContent.SetLayoutManager(new LinearLayoutManager(itemView.Context));
            _rvCardContent.SetAdapter(_cardAdapter);
        }

        public DashboardCard Card => _card;

        public void OnBind(DashboardCard card)
        {
            // Set before the null check, so Card never keeps the card this reused holder showed
            // before; with null nothing is rebound and the old views stay.
            _card = card;
            if (card == null)
            {
                return;
            }

            _cardAdapter.SetCard(card);
            BindButtons(card);
        }

        /// <summary>
        /// Shows the card again (its seen state changed).
        /// </summary>
        public void NotifyDataSetChanged()
        {
            _cardAdapter.NotifyDataSetChanged();
        }

        /// <summary>
        /// Shows the card again with its times as they read now ("5 minuten geleden").
        /// </summary>
        public void UpdateTimestamps(DashboardCard card)
        {
            // Only the card bound now is refreshed (reference equality), so a late timestamp tick
            // can't put another card's content into a reused holder.
            if (card != null && card == _card)
            {
                _cardAdapter.SetCard(card);
            }
        }

        private void BindButtons(DashboardCard card)
        {
            // Holders are reused, so the previous card's buttons go first; without this they would
            // pile up.
            _llCardButtons.RemoveAllViews();

            var buttons = card.Buttons;
            // No row is shown for hidden, null or empty buttons.
            if (card.ButtonsHidden || buttons == null || buttons.Count == 0)
            {
                _llCardButtons.Visibility = ViewStates.Gone;
                return;
            }

            _llCardButtons.Visibility = ViewStates.Visible;
            foreach (var cardButton in buttons)
            {
                var button = new Button(_activity)
                {
                    Text = cardButton.Title
                };
                // Each button captures its own cardButton, since a foreach variable is fresh per
                // iteration.
                button.Click += (sender, args) => ButtonClicked(cardButton);
                _llCardButtons.AddView(button);
            }
        }

        /// <summary>
        /// The intake card's buttons take or skip all medicines of their history moment; other links open what they name.
        /// </summary>
        private async void ButtonClicked(DashboardCardButton cardButton)
        {
            var option = AppUri.UriToEnum(cardButton.ClickURI);
            // Only the two intake options look up a moment, from the link's last path segment. If
            // no moment is found, the link is opened like any other.
            var moment = option == PathOptions.SetAllTakenOfHistoryMoment || option == PathOptions.SetAllNotTakenOfHistoryMoment
                ? IntakeHistoryMoment.Get(Android.Net.Uri.Parse(cardButton.ClickURI).LastPathSegment) : null;
            if (moment == null)
            {
                AppUriHandler.StartActivity(_activity, cardButton.ClickURI, cardButton.Title);
                return;
            }

            StockDaysLeftDelegate stockLeft = (product, title, message) => StockHelper.StockLeft(_activity.Application as MedApplication, product, title, message);
            try
            {
                // async void lets an escaping exception crash the app, so failures of the intake
                // are reported here instead.
                await (option == PathOptions.SetAllTakenOfHistoryMoment ? moment.TakeAllMedicine(stockLeft, null, null, null) : moment.TakeNoMedicine(stockLeft));
            }
            catch (Exception e)
            {
                CrashReporting.Instance.Report(_activity, e);
            }
        }
    }
}
