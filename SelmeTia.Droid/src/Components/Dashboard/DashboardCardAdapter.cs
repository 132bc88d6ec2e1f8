/*
 * Shows the content items of one dashboard card as rows of a RecyclerView. SetCard turns each
 * entry of the card into a holder-specific content object tagged with a ViewTypes value.
 * OnCreateViewHolder maps that value to a layout and holder class, and OnBindViewHolder hands the
 * content to whichever holder matches. Hidden entries stay in _content but are skipped when
 * counting and looking up rows, so adapter positions count only visible entries, while item ids
 * and saved state use the index in the full list. Webview holders report state changes back, and
 * these are written into the stored card and saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Support.V7.Widget;
using Android.Views;
using SelmeTia;
using SelmeTia.Models.UserDB;
using SelmeTia.ViewModels;
using Autofac;
using Android.Support.V7.App;
using SelmeTia.Droid.Components.Dashboard.ViewHolders;

namespace SelmeTia.Droid.Components.Dashboard
{
    public class DashboardCardAdapter : RecyclerView.Adapter
    {
        AppCompatActivity _activity;
        /// <summary>
        /// Passed by value to each Medicine holder when it is created, so it must be assigned
        /// before those holders are made; holders created while it is null receive null.
        /// </summary>
        public Action<int> UpdateHeader;
        /// <summary>
        /// Handed to Header and RetentionHeader holders when they are created.
        /// </summary>
        Action _dismissItem;
        /// <summary>
        /// Id of the card last given to SetCard, or null before the first call. It is part of every
        /// item id key and is used to load the stored card in StateChanged.
        /// </summary>
        string _cardId;
        /// <summary>
        /// Holds every entry, hidden ones included, in the same order as the card's Content list.
        /// StateChanged relies on that matching order.
        /// </summary>
        List<CardContent> _content;

        /// <summary>
        /// The integer value of each member is the RecyclerView view type: GetItemViewType casts to
        /// int and OnCreateViewHolder casts back.
        /// </summary>
        public enum ViewTypes
        {
            Image, Header, RetentionHeader, MedicineHeader, Text, TextWithImage, Medicine, ActionableContent, Youtube, WebView
        }

        /// <summary>
        /// Base type for the Content classes of the view holders that CopyContent creates. Hidden
        /// entries are left out of ItemCount and of position lookups.
        /// </summary>
        public class CardContent
        {
            public ViewTypes Type;
            public bool Hidden;
            public SelmeTiaColor[] BackgroundGradient { get; set; }
        }

        public DashboardCardAdapter(AppCompatActivity activity, Action dismissItem) : base()
        {
            // With stable ids, RecyclerView uses GetItemId to match rows across
            // NotifyDataSetChanged, so the same entry must always get the same id.
            HasStableIds = true;
            _activity = activity;
            _dismissItem = dismissItem;
            _content = new List<CardContent>();
        }

        /// <summary>
        /// Rebuilds the whole list from the card, one entry per card.Content element in order, then
        /// asks RecyclerView to redraw every row.
        /// </summary>
        public void SetCard(DashboardCard card)
        {
            var oldContent = _content;
            _content = new List<CardContent>();
            for (int i = 0; i < card.Content.Count; i++)
            {
                _content.Add(CopyContent(card, i));
            }

            if (_cardId == card.Id)
            {
                var new_count = _content.Count;
                var old_count = oldContent.Count;
            }
            NotifyDataSetChanged();

            _cardId = card.Id;
        }

        private static CardContent CopyContent(DashboardCard card, int position)
        {
            var c = card.Content[position];
            switch (c.ContentType)
            {
                case DashboardCardContentType.HeaderNotification:
                case DashboardCardContentType.HeaderRetention:
                    {
                        // When the card has an actionable intake header, both header kinds become
                        // a MedicineHeader. Its data delegate refreshes the header's state and
                        // then returns the header itself, and the toggle action flips the card's
                        // hidden content. Both lambdas capture this card instance.
                        if (card.ActionableIntakeHeader != null)
                        {
                            return new MedicineHeaderViewHolder.Content(ViewTypes.MedicineHeader,
                                                card.Title,
                                                card.ActionableIntakeHeader.Timestamp,
                                                card.ActionableIntakeHeader.Time,
                                                card.Icon,
                                                c.Hidden,
                                                new MedicineHeaderViewHolder.GetHeaderData(async () =>
                                                {
                                                    await card.ActionableIntakeHeader?.GetStateAsync(card, null);
                                                    return card.ActionableIntakeHeader;
                                                }),
                                                () => card.ToggleContentHidden());
                        }
                        else
                        {
                            // HeaderNotification becomes Header and HeaderRetention becomes
                            // RetentionHeader; these share a holder class but use different
                            // layouts.
                            return new HeaderViewHolder.Content(c.ContentType == DashboardCardContentType.HeaderNotification ? ViewTypes.Header : ViewTypes.RetentionHeader,
                                                card.Title, card.GetLocalisedTimestamp(), card.Origin, card.Icon, c.Hidden, c.BackgroundGradient);
                        }
                    }
                case DashboardCardContentType.Image:
                    {
                        return new ImageViewHolder.Content(ViewTypes.Image, c.Image, c.Hidden);
                    }
                // TitleAndText has no image and shows the divider. The image-top variant hides the
                // divider and the image-bottom variant shows it, and both use the TextWithImage
                // layout.
                case DashboardCardContentType.TitleAndText:
                    {
                        return new BodyViewHolder.Content(ViewTypes.Text, c.Text, c.TextStyle, showCardDivider: true, null, c.Hidden, c.BackgroundGradient);
                    }
                case DashboardCardContentType.TitleAndTextWithImageTop:
                    {
                        return new BodyViewHolder.Content(ViewTypes.TextWithImage, c.Text, c.TextStyle, showCardDivider: false, c.Image, c.Hidden, c.BackgroundGradient);
                    }
                case DashboardCardContentType.TitleAndTextWithImageBottom:
                    {
                        return new BodyViewHolder.Content(ViewTypes.TextWithImage, c.Text, c.TextStyle, showCardDivider: true, c.Image, c.Hidden, c.BackgroundGradient);
                    }
                case DashboardCardContentType.Medicine:
                    {
                        return new MedicineViewHolder.Content(ViewTypes.Medicine, c.Medicine, c.Hidden);
                    }
                case DashboardCardContentType.ActionableContent:
                    {
                        return new ActionableContentViewHolder.Content(ViewTypes.ActionableContent, c, c.Hidden);
                    }
                case DashboardCardContentType.Youtube:
                    {
                        return new YoutubeViewHolder.Content(c.Text, c.Hidden);                        
                    }
                case DashboardCardContentType.Webview:
                    {
                        // The saved State is passed along so a bound webview can start from it.
                        return new WebviewViewHolder.Content(c.Text, c.State, c.Hidden);
                    }
                default:
                    {
                        // placeholder for unimplemented types 
                        return new BodyViewHolder.Content(ViewTypes.Text, c.Text, c.TextStyle, showCardDivider: false, null, c.Hidden, c.BackgroundGradient);
                    }
            }
        }

        public override int ItemCount
        {
            get {
                // Counts only visible entries; for example, five entries with two hidden give 3.
                return _content?.Count(c => !c.Hidden) ?? 0;
            }
        }

        public override int GetItemViewType(int position)
        {
            var content = GetContent(position);
            var type = content.Type;
            return (int)type;
        }

        /// <summary>
        /// Maps an adapter position to the i-th visible entry. With Hidden flags [false, true,
        /// false], position 1 returns _content[2]. A position at or past the visible count returns
        /// null. Each call walks the list again.
        /// </summary>
        CardContent GetContent(int i) {
            if (_content != null && i < _content.Where(c => !c.Hidden).Count())
            {
                return _content.Where(c => !c.Hidden).ElementAt(i);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Converts the visible position to the entry's index in the full list, so an entry keeps
        /// its id when other entries are hidden or shown.
        /// </summary>
        public override long GetItemId(int position)
        {
            var content = GetContent(position);
            var index = _content.IndexOf(content);

            return UniqueItemId(_cardId, index);            
        }

        /// <summary>
        /// Last id handed out; it starts at 0, so the first id is 1.
        /// </summary>
        long idGenerator;
        Dictionary<Tuple<string, int>, long> keyToIdMap = new Dictionary<Tuple<string, int>, long>();
        /// <summary>
        /// The first time a (cardId, index) pair is seen, it gets the next counter value; later
        /// calls with the same pair return that same id. Pairs from different cards never share an
        /// id. The map is never cleared, so ids persist across SetCard calls for the adapter's
        /// lifetime.
        /// </summary>
        private long UniqueItemId(string cardId, int position)
        {
            Tuple<string, int> key = Tuple.Create<string, int>(cardId, position);
            long id = -1;
            if(!keyToIdMap.TryGetValue(key, out id))
            {
                idGenerator++;
                id = idGenerator;

                keyToIdMap[key] = id;
            }

            return id;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // The reverse of GetItemViewType: each view type selects a layout and a holder class.
            var type = (ViewTypes)viewType;
            switch (type)
            {
                case ViewTypes.Image:
                    {
                        var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.contentImageViewHolder, parent, false);
                        return new ImageViewHolder(view);
                    }
                case ViewTypes.Header:
                    {
                        var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.headerViewHolder, parent, false);
                        return new HeaderViewHolder(view, _dismissItem);
                    }
                case ViewTypes.RetentionHeader:
                    {
                        var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.headerRetentionViewHolder, parent, false);
                        return new HeaderViewHolder(view, _dismissItem);
                    }
                case ViewTypes.MedicineHeader:
                    {
                        var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.medicineHeaderViewHolder, parent, false);
                        return new MedicineHeaderViewHolder(view);
                    }
                case ViewTypes.Text:
                    {
                        var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.contentViewHolder, parent, false);
                        return new BodyViewHolder(view);
                    }
                case ViewTypes.TextWithImage:
                    {
                        var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.contentViewHolderWithImage, parent, false);
                        return new BodyViewHolder(view);
                    }
                case ViewTypes.Medicine:
                    {
                        var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.cardMedicineRow, parent, false);
                        // The Medicine holder gets the activity and the current UpdateHeader
                        // value; its last two arguments are null.
                        return new MedicineViewHolder(_activity, view, UpdateHeader, null, null);
                    }
                case ViewTypes.ActionableContent:
                    {
                        var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.actionableContentViewHolder, parent, false);
                        return new ActionableContentViewHolder(view);
                    }
                case ViewTypes.Youtube:
                    {
                        var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.youtubeViewHolder, parent, false);
                        return new YoutubeViewHolder(view, _activity);
                    }
                case ViewTypes.WebView:
                    {
                        var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.webviewViewHolder, parent, false);
                        // StateChanged is the callback through which this holder reports a
                        // (position, state) pair.
                        return new WebviewViewHolder(view, _activity, StateChanged);
                    }
            }

            // return body with divider visible if no type matches, better to visualize wrong item on screen 
            {
                var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.contentViewHolder, parent, false);
                return new BodyViewHolder(view);
            }
        }

        /// <summary>
        /// The position received is a visible position, translated to indx in the full list.
        /// Because SetCard copies in order, indx is also the index into the card's Content. The
        /// in-memory content is updated so a rebind shows the new state, and the stored card is
        /// then updated and saved.
        /// </summary>
        private void StateChanged((int, string) statePosition) 
        {
            var (Position, State) = statePosition;

            var content = GetContent(Position);
            var indx = _content.IndexOf(content);
            if (content is WebviewViewHolder.Content webContent)
            {
                webContent.State = State;
            }

            // Reloads the card by id and writes the state at indx, which assumes the stored
            // Content list has the same order as when SetCard ran.
            var dbCard = DashboardCard.Get(_cardId); 
            dbCard.Content[indx].State = State;
            dbCard.Save();
            Logger.Log(dbCard._serializedContent);
        }

        /// <summary>
        /// Each holder is tried in turn. The "as" casts yield null for holders of other types, so
        /// only the matching OnBind runs, with content cast to that holder's Content type. Header
        /// and Body holders are told whether theirs is the last visible row. Image holders are told
        /// whether the image is first or directly follows a header.
        /// </summary>
        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var content = GetContent(position);

            // GetContent gives null for a position past the visible entries; the holder is then
            // left as it was.
            if (content == null)
            {
                return;
            }

            (holder as HeaderViewHolder)?.OnBind(content as HeaderViewHolder.Content, position == ItemCount - 1);
            (holder as MedicineHeaderViewHolder)?.OnBind(content as MedicineHeaderViewHolder.Content);
            (holder as ImageViewHolder)?.OnBind(content as ImageViewHolder.Content, position == 0 || _isHeader(position - 1));
            (holder as BodyViewHolder)?.OnBind(position == ItemCount - 1, content as BodyViewHolder.Content);
            (holder as MedicineViewHolder)?.OnBind(content as MedicineViewHolder.Content);
            (holder as ActionableContentViewHolder)?.OnBind(content as ActionableContentViewHolder.Content);
            (holder as YoutubeViewHolder)?.OnBind(content as YoutubeViewHolder.Content);
            (holder as WebviewViewHolder)?.OnBind(content as WebviewViewHolder.Content);
        }

        /// <summary>
        /// True for any of the three header view types. OnBindViewHolder calls it with position - 1
        /// only when position is above 0, because of the short-circuit in its condition.
        /// </summary>
        private bool _isHeader(int position) {
            var content = GetContent(position);
            var type = content.Type;
            return type == ViewTypes.Header || type == ViewTypes.MedicineHeader || type == ViewTypes.RetentionHeader;
        }
    }
}
