/*
 * Feeds a RecyclerView with one row per audio media item plus a trailing row for adding a new
 * recording. GetItemViewType marks the position equal to the item count as the New row and every
 * other position as an audio row. OnCreateViewHolder then picks the matching layout and holder,
 * and only audio holders are bound. Audio holders get the shared belongToEntry table and tick
 * their checkbox when the item's Id is a key in it. Click, long-click, checkbox and new-row events
 * are reported through the public handler fields, together with the holder's adapter position.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using SelmeTia.Models.UserDB;
using static Android.Support.V7.Widget.RecyclerView;


namespace SelmeTia.Droid.Components.MedicalFile.Diary.Adapters
{
    public class AudioRecyclerAdapter : RecyclerView.Adapter
    {
        Context _context;
        List<TimeLineEntryMedia> _items;
        /// <summary>
        /// Keyed by media Id; only whether a key is present is read here, values are never used.
        /// </summary>
        Hashtable _belongToEntry;

        /// <summary>
        /// Each handler is passed into a holder when the holder is created, so these fields must be
        /// assigned before the RecyclerView creates holders; assigning them later does not reach
        /// holders that already exist.
        /// </summary>
        public EventHandler<int> ItemClick;
        public EventHandler<int> ItemLongClick;
        public EventHandler<int> ItemNewClick;
        public EventHandler<int> ItemCheckBoxClick;

        enum Type
        {
            Audio,
            New
        }

        public AudioRecyclerAdapter(Context context, List<TimeLineEntryMedia> items, Hashtable belongToEntry)
        {
            _context = context;
            _items = items;
            _belongToEntry = belongToEntry;
        }

        public override int ItemCount
        {
            get
            {
                // One extra position for the add row: with 3 items the count is 4, and position 3
                // is the New row.
                return _items.Count + 1;
            }
        }

        /// <summary>
        /// Replaces both the item list and the membership table by reference, then redraws every
        /// row.
        /// </summary>
        public void UpdateModel(List<TimeLineEntryMedia> items, Hashtable belongToEntry)
        {
            this._items = items;
            this._belongToEntry = belongToEntry;
            NotifyDataSetChanged();
        }

        public override int GetItemViewType(int position)
        {
            if (position == _items.Count)
                return (int)Type.New;
            else
                return (int)Type.Audio;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            RecyclerView.ViewHolder vh;

            if (viewType == (int)Type.Audio)
            {
                var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.rcrv_audio_item, parent, false);
                // Audio rows report clicks, long clicks and checkbox taps through the handlers
                // current at this moment.
                vh = new AudioItemViewHolder(_context, _belongToEntry, view, ItemClick, ItemLongClick, ItemCheckBoxClick);
            }
            else
            {
                var frame = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.rcrv_audio_new_item, parent, false);
                // The add row only reports plain clicks, through ItemNewClick.
                vh = new NewItemViewholder(_context, frame, ItemNewClick, null);
            }
            return vh;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // The New row has nothing to bind, so only audio holders are filled.
            if (holder is AudioItemViewHolder)
            {
                var audioItemHolder = holder as AudioItemViewHolder;
                audioItemHolder.OnBind(_items[position]);
            }
        }

        public class AudioItemViewHolder : RecyclerView.ViewHolder
        {
            public TextView tvAudioItem;
            public TextView tvAudioPlayProgress;
            public CheckBox cbBelongsToEntry;
            public Hashtable belongToEntry;

            Context _context;

            public AudioItemViewHolder(Context context, Hashtable __belongToEntry, View view, EventHandler<int> onClick, EventHandler<int> onLongClick, EventHandler<int> onCheckBoxClick) : base(view)
            {
                tvAudioItem = view.FindViewById<TextView>(Resource.Id.tv_audio_item);
                tvAudioPlayProgress = view.FindViewById<TextView>(Resource.Id.tv_play_progress);
                cbBelongsToEntry = view.FindViewById<CheckBox>(Resource.Id.cbBelongsToEntry);

                belongToEntry = __belongToEntry;
                _context = context;

                // AdapterPosition is read when the click happens, so the handler receives the
                // row's current position, not its position when the holder was created.
                if (onClick != null)
                    view.Click += (sender, args) => onClick(sender, AdapterPosition);
                if (onLongClick != null)
                    view.LongClick += (sender, args) => onLongClick(sender, AdapterPosition);
                if (onCheckBoxClick != null)
                    cbBelongsToEntry.Click += (sender, args) => onCheckBoxClick(sender, AdapterPosition);
            }

            public void OnBind(TimeLineEntryMedia entry)
            {
                tvAudioItem.Text = entry.Title;
                // Each bind resets the progress label to the stop text and hides it, so a reused
                // view does not keep another item's playback state.
                tvAudioPlayProgress.Text = _context.Resources.GetString(Resource.String.diary_input_audio_play_stop);
                tvAudioPlayProgress.Visibility = ViewStates.Invisible;
                // The checkbox is set on every bind because a recycled view still carries the
                // previous item's checked state.
                cbBelongsToEntry.Checked = belongToEntry.ContainsKey(entry.Id);
            }
        }

        public class NewItemViewholder : RecyclerView.ViewHolder
        {
            public NewItemViewholder(Context context, View view, EventHandler<int> onClick, EventHandler<int> onLongClick) : base(view)
            {
                if (onClick != null)
                    view.Click += (sender, args) => onClick(sender, AdapterPosition);
                if (onLongClick != null)
                    view.LongClick += (sender, args) => onLongClick(sender, AdapterPosition);
            }
        }
    }
}
