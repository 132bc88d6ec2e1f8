/*
 * Holds the dashboard cards in one list, newest first by SortDate, and shows them in a
 * RecyclerView followed by one footer item. Cards are identified by Id, so adding a known card
 * replaces it and removing an unknown one does nothing. A swipe removes the card at once, then
 * passes the listener an undo action that re-inserts it by date and a delete action that calls
 * DashboardController. SetCards clears the end-of-feed flag and AddCards sets it, and the footer
 * shows that flag as loading or end text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using SelmeTia.Controllers.Dashboard;
using SelmeTia.Droid.Components.Dashboard.ViewHolders;
using SelmeTia.Droid.Components.Generic.Interface;
using SelmeTia.Models.UserDB;

namespace SelmeTia.Droid.Components.Dashboard
{
    /// <summary>
    /// The dashboard feed: one item per card, newest first, and a last item that says whether older cards are being loaded.
    /// A swiped card is taken out at once and deleted when the user does not undo it.
    /// </summary>
    public class DashboardAdapter : RecyclerView.Adapter, ItemTouchHelperAdapter
    {
        /// <summary>
        /// Implemented by the screen that hosts the feed. The adapter hands it the delete action
        /// but never runs that action itself.
        /// </summary>
        public interface IListener
        {
            /// <summary>
            /// A card was taken out of the feed: offer to undo it; deleteAction deletes it for good.
            /// </summary>
            void ItemDismissed(int position, Action undoAction, Action deleteAction);

            /// <summary>
            /// The user asked to dismiss the card at the position (its close button).
            /// </summary>
            void DismissItem(int position);
        }

        /// <summary>
        /// Every position before the last is a message card; the last position is the footer.
        /// </summary>
        const int TypeMessage = 0;
        const int TypeFooter = 1;

        private readonly AppCompatActivity _activity;
        private readonly IListener _listener;
        private List<DashboardCard> _cards = new List<DashboardCard>();
        /// <summary>
        /// Whether the oldest cards have been loaded. AddCards sets it from its argument and
        /// SetCards resets it to false.
        /// </summary>
        private bool _reachedEnd;

        public DashboardAdapter(AppCompatActivity activity, IListener listener)
        {
            _activity = activity;
            _listener = listener;
        }

        /// <summary>
        /// One more than the card count for the footer, so an empty feed still has one item.
        /// </summary>
        public override int ItemCount => _cards.Count + 1;

        public override int GetItemViewType(int position)
        {
            return position < _cards.Count ? TypeMessage : TypeFooter;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            if (viewType == TypeFooter)
            {
                var footer = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.dashboard_footer, parent, false);
                return new FooterViewHolder(footer);
            }

            var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.dashboard_message_card, parent, false);
            // A card's close button reports its position to the listener's DismissItem; with no
            // listener the tap does nothing.
            return new MessageViewHolder(view, _activity, position => _listener?.DismissItem(position));
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            if (holder is MessageViewHolder messageViewHolder)
            {
                messageViewHolder.OnBind(GetCard(position));
            }
            else if (holder is FooterViewHolder footerViewHolder)
            {
                // The footer needs the card count to choose between its text for an empty feed and
                // its text for the end of the feed.
                footerViewHolder.OnBind(_reachedEnd, _cards.Count);
            }
        }

        public DashboardCard GetCard(int position)
        {
            // Returns null for the footer position and for anything out of range, so callers can
            // tell cards from the footer.
            return position >= 0 && position < _cards.Count ? _cards[position] : null;
        }

        public int GetPosition(DashboardCard card)
        {
            // Matches by Id, not by reference, so a newer copy of a card finds the old copy's
            // position. A null card gives -1.
            return card == null ? -1 : _cards.FindIndex(c => c.Id == card.Id);
        }

        public List<DashboardCard> GetAllCards()
        {
            // Returns a copy, so callers cannot change the adapter's list behind its
            // notifications.
            return new List<DashboardCard>(_cards);
        }

        public void SetCards(List<DashboardCard> cards)
        {
            // The caller's list is copied, and null gives an empty feed. Its order is kept as
            // given, not re-sorted here.
            _cards = new List<DashboardCard>(cards ?? new List<DashboardCard>());
            _reachedEnd = false;
            NotifyDataSetChanged();
        }

        public void AddCard(DashboardCard card)
        {
            if (card == null)
            {
                return;
            }

            // A card that is already in the feed (same Id) is replaced in place instead of being
            // added twice.
            if (GetPosition(card) >= 0)
            {
                UpdateCard(card);
                return;
            }

            // Inserts before the first card dated earlier than the new one. With dates 10, 8, 5, a
            // card dated 7 matches 5 at index 2 and gives 10, 8, 7, 5. A card with an equal date
            // goes after the existing ones, and with no earlier card it is appended.
            var position = _cards.FindIndex(c => SortDate(c) < SortDate(card));
            if (position < 0)
            {
                position = _cards.Count;
            }

            _cards.Insert(position, card);
            NotifyItemInserted(position);
        }

        /// <summary>
        /// Adds the cards that are not in the feed yet (a next page, or cards put back).
        /// </summary>
        public void AddCards(List<DashboardCard> cards, bool reachedEnd = false)
        {
            // Each card is checked against the list as it grows, so a card repeated within one
            // batch is added once.
            foreach (var card in cards ?? new List<DashboardCard>())
            {
                if (GetPosition(card) < 0)
                {
                    _cards.Add(card);
                }
            }

            // LINQ's ordering is stable, so cards with equal dates keep their order. The whole
            // list is redrawn because any card may have moved.
            _cards = _cards.OrderByDescending(SortDate).ToList();
            _reachedEnd = reachedEnd;
            NotifyDataSetChanged();
        }

        public void UpdateCard(DashboardCard card)
        {
            // An unknown card is ignored. A known card keeps its position even when its new copy
            // has a different date.
            var position = GetPosition(card);
            if (position < 0)
            {
                return;
            }

            _cards[position] = card;
            NotifyItemChanged(position);
        }

        public void RemoveCard(DashboardCard card)
        {
            var position = GetPosition(card);
            if (position < 0)
            {
                return;
            }

            _cards.RemoveAt(position);
            NotifyItemRemoved(position);
        }

        public void RemoveAllCards()
        {
            // _reachedEnd is left unchanged, so the footer keeps its last state.
            _cards.Clear();
            NotifyDataSetChanged();
        }

        public void onItemMove(int fromPosition, int toPosition)
        {
            // Refuses the footer position and out-of-range indices, so a move never involves the
            // footer.
            if (fromPosition < 0 || toPosition < 0 || fromPosition >= _cards.Count || toPosition >= _cards.Count)
            {
                return;
            }

            var card = _cards[fromPosition];
            _cards.RemoveAt(fromPosition);
            _cards.Insert(toPosition, card);
            NotifyItemMoved(fromPosition, toPosition);
        }

        /// <summary>
        /// Takes the card out of the feed; it is deleted when the user does not undo this.
        /// </summary>
        public void onItemDismiss(int position)
        {
            // GetCard returns null for the footer, so dismissing the footer does nothing.
            var card = GetCard(position);
            if (card == null)
            {
                return;
            }

            // The card is removed before the listener is told, so it is already gone while the
            // undo offer is shown.
            _cards.RemoveAt(position);
            NotifyItemRemoved(position);

            // Undo goes through AddCard, which puts the card back at its date position, not
            // necessarily at its old index.
            _listener?.ItemDismissed(position,
                () => AddCard(card),
                () => DashboardController.Instance.DeleteCard(card));
        }

        private static DateTime SortDate(DashboardCard card)
        {
            // ShowAt wins over Timestamp when it is set. Both are converted to UTC so that local
            // and UTC dates compare on one clock.
            return (card.ShowAt ?? card.Timestamp).ToUniversalTime();
        }

        class FooterViewHolder : RecyclerView.ViewHolder
        {
            private readonly ProgressBar _pbLoading;
            private readonly TextView _txtFooter;

            public FooterViewHolder(View itemView) : base(itemView)
            {
                _pbLoading = itemView.FindViewById<ProgressBar>(Resource.Id.pbLoading);
                _txtFooter = itemView.FindViewById<TextView>(Resource.Id.txtFooter);
            }

            public void OnBind(bool reachedEnd, int cardCount)
            {
                // The spinner and loading text show until the end is reached. At the end, the text
                // depends on whether any cards were shown.
                _pbLoading.Visibility = reachedEnd ? ViewStates.Gone : ViewStates.Visible;
                _txtFooter.Text = reachedEnd ? (cardCount > 0 ? "Geen oudere berichten" : "Geen berichten") : "Berichten laden…";
            }
        }
    }
}
