/*
 * Feeds a RecyclerView with one row per audio media entry plus one extra "new" row that is always
 * last. GetItemViewType picks the row kind from its position. OnCreateViewHolder inflates the
 * matching layout and hands the click handlers to the holder. OnBindViewHolder fills only the
 * audio rows. The three public handler fields are read when holders are created, so they must be
 * assigned before the list first lays out.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using SelmeTia.Droid.Helpers;
using SelmeTia.Droid.Views;
using SelmeTia.Models.UserDB;

namespace SelmeTia.Droid.Components.MedicalFile.Diary.Adapters
{
    /// <summary>
    /// Adapter used for audio files voor medical data
    /// </summary>
    public class MedicalDataAudioRecyclerAdapter : RecyclerView.Adapter
    {
        private Context _context;
        private List<TimeLineEntryMedia> _items;
        /// <summary>
        /// Each handler is passed into a holder's constructor, so changing a field later does not
        /// affect holders already created; a null field leaves that gesture unwired.
        /// </summary>
        public EventHandler<int> ItemClick;
        public EventHandler<int> ItemLongClick;
        public EventHandler<int> ItemNewClick;

        private enum Type
        {
            Audio,
            New
        }

        /// <summary>
        /// The extra one is the "new" row, so an empty list still shows that single row.
        /// </summary>
        public override int ItemCount => _items.Count + 1;

        public MedicalDataAudioRecyclerAdapter(Context context, List<TimeLineEntryMedia> items)
        {
            _context = context;
            _items = items;
        }

        /// <summary>
        /// Replaces the list reference and redraws every row; no per-item change events are raised.
        /// </summary>
        public void UpdateModel(List<TimeLineEntryMedia> items)
        {
            _items = items;
            NotifyDataSetChanged();
        }

        public override int GetItemViewType(int position)
        {
            // With 3 items, positions 0 to 2 are audio rows and position 3 is the new row.
            if (position == _items.Count) { return (int)Type.New; }

            return (int)Type.Audio;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            if (viewType == (int)Type.Audio)
            {
                View v = LayoutInflater.From(parent.Context).Inflate(Resource.Layout
                .MedicalDataAudioItem, parent, false);
                return new AudioItemViewHolder(_context, v, ItemClick, ItemLongClick);
            }

            View view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout
                .MedicalDataItemNew, parent, false);
            // The new row gets only a click handler; its long-click slot is passed as null.
            return new NewItemViewholder(_context, view, ItemNewClick, null);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // New rows carry no data, so only audio holders are bound; position always indexes
            // _items here because the new row sits past its end.
            if (holder is AudioItemViewHolder)
            {
                (holder as AudioItemViewHolder).OnBind(_items[position]);
            }
        }

        public class AudioItemViewHolder : RecyclerView.ViewHolder
        {
            public TextView tvAudioItem;
            public TextView tvAudioPlayProgress;
            public CheckBox cbBelongsToEntry;
            public System.Collections.Hashtable belongToEntry;
            private Context _context;
            public AudioItemViewHolder(Context context, View view, EventHandler<int> onClick, EventHandler<int> onLongClick) : base(view)
            {
                tvAudioItem = view.FindViewById<TextView>(Resource.Id.tvAudioFile);
                tvAudioPlayProgress = view.FindViewById<TextView>(Resource.Id.tvAudioPlayProgress);

                _context = context;

                if (onClick != null)
                {
                    // AdapterPosition is read when the click happens, so the reported index
                    // follows any moves or removals since binding.
                    view.Click += (sender, args) => onClick(sender, AdapterPosition);
                }

                if (onLongClick != null)
                {
                    view.LongClick += (sender, args) => onLongClick(sender, AdapterPosition);
                }
            }

            public void OnBind(TimeLineEntryMedia entry)
            {
                tvAudioItem.Text = entry.Title;
                // The duration text is reset to its placeholder and hidden on every bind, so a
                // recycled view never shows a previous item's progress.
                tvAudioPlayProgress.Text = _context.Resources.GetString(Resource.String.audio_duration_placeholder);
                tvAudioPlayProgress.Visibility = ViewStates.Invisible;
            }
        }

        public class NewItemViewholder : RecyclerView.ViewHolder
        {
            public NewItemViewholder(Context context, View view, EventHandler<int> onClick, EventHandler<int> onLongClick) : base(view)
            {
                if (onClick != null)
                {
                    view.Click += (sender, args) => onClick(sender, AdapterPosition);
                }

                if (onLongClick != null)
                {
                    view.LongClick += (sender, args) => onLongClick(sender, AdapterPosition);
                }
            }
        }
    }
}
