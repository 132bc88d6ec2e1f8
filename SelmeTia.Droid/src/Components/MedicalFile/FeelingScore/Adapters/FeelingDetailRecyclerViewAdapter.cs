/*
 * Shows feeling score entries in a sectioned RecyclerView with one header per calendar day, and a
 * local time and a colored smiley for each entry. The constructor groups the shared list into
 * sections by dropping the time from each entry's Date. Each row view reports a long click as its
 * adapter position, and the adapter turns that position back into an entry and offers to delete
 * it. A confirmed delete removes the entry from the list and from its store, rebuilds all
 * sections, redraws the view, and calls OnEmpty once no entries remain.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Support.V7.Widget;
using Android.Text.Format;
using Android.Views;
using Android.Widget;
using SelmeTia.Droid.Components.Generic.Adapters;
using SelmeTia.Models.UserDB.FeelingScore;
using Date = Java.Util.Date;

namespace SelmeTia.Droid.Components.MedicalFile.FeelingScore.Adapters
{
    public class FeelingDetailRecyclerViewAdapter : AbstractSectionedRecyclerViewAdapter<DateTime, FeelingScoreEntry>
    {
        private List<FeelingScoreEntry> Entries;
        private Context _context;
        private OnEmpty _onEmpty;
        public FeelingDetailRecyclerViewAdapter(Context context, List<FeelingScoreEntry> entries, OnEmpty onEmpty)
        {
            Entries = entries;
            CreateSections();
            _context = context;
            _onEmpty = onEmpty;
        }

        /// <summary>
        /// Rebuilds every section from scratch. Only year, month and day are used as the key, so
        /// entries at 09:15 and 18:40 on the same day fall under one header.
        /// </summary>
        private void CreateSections()
        {
            ClearSections();

            foreach (FeelingScoreEntry entry in Entries)
            {
                DateTime date = new DateTime(entry.Date.Year, entry.Date.Month, entry.Date.Day);
                AddToSection(date, entry);
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            RecyclerView.ViewHolder view;
            if (viewType == TYPE_SECTION_HEADER)
            {
                view = new DateSectionView(
                    LayoutInflater.From(parent.Context).Inflate(Resource.Layout.row_diary_section_head, parent, false));
            }
            else
            {
                View itemLayoutView = LayoutInflater.From(parent.Context)
                    .Inflate(Resource.Layout.row_feeling_score_entry, parent, false);
                // Each row view gets the adapter's LongClick handler, which receives the row's
                // position rather than the entry.
                view = new EntryItemView(_context, itemLayoutView, LongClick);
            }

            return view;
        }

        private void LongClick(object s, int e)
        {
            // The position is the row's AdapterPosition. Header rows are items of this same
            // adapter, so GetItemForPosition must map the position past them to the entry.
            var entry = GetItemForPosition(e);
            new AlertDialog.Builder(_context)
                .SetTitle(Resource.String.delete)
                .SetMessage(Resource.String.feelings_status_delete)
                .SetPositiveButton(Resource.String.delete, (sender, args) =>
                {
                    Entries.Remove(entry);
                    entry.Delete();
                    // Sections are rebuilt before NotifyDataSetChanged so the redraw no longer
                    // finds the removed entry or its old positions.
                    CreateSections();
                    NotifyDataSetChanged();
                    // OnEmpty fires only from a delete; an adapter built with an empty list never
                    // calls it.
                    if (Entries.Count == 0)
                    {
                        _onEmpty.Invoke();
                    }
                })
                .SetNegativeButton(Resource.String.cancel, (sender, args) => { NotifyDataSetChanged(); })
                .SetCancelable(false)
                .Create().Show();
        }

        public class DateSectionView : SectionView
        {
            private TextView HeaderText;

            public DateSectionView(View itemView) : base(itemView)
            {
                HeaderText = itemView.FindViewById<TextView>(Resource.Id.txtDate);
            }

            public override void OnBind(DateTime date)
            {
                // The header shows the day and the full month name but no year, so the same day in
                // different years shows the same text.
                HeaderText.Text = date.ToString("dd MMMM");
            }
        }

        public class EntryItemView : ItemView
        {
            private TextView TxtTime;
            private ImageView ImgSmiley;
            private Context Context;

            public EntryItemView(Context context, View itemView, EventHandler<int> longClick) : base(itemView)
            {
                TxtTime = itemView.FindViewById<TextView>(Resource.Id.txtScore);
                ImgSmiley = itemView.FindViewById<ImageView>(Resource.Id.imgSmiley);
                Context = context;
                itemView.LongClick += (sender, args) =>
                {
                    longClick.Invoke(sender, AdapterPosition);
                };
            }

            public override void OnBind(FeelingScoreEntry item)
            {
                // The time format follows the device's 12/24-hour setting, and only hours and
                // minutes appear in the row.
                Java.Text.DateFormat timeFormat = DateFormat.GetTimeFormat(Context);
                DateTime time = item.Date.ToLocalTime();
                TxtTime.Text = timeFormat.Format(new Date(time.Year, time.Month, time.Day, time.Hour, time.Minute));

                int drawableId = 0;
                // Amounts 0 to 3 run from green to red. Any other value, such as 5 or -1, also
                // shows red.
                switch (item.Amount)
                {
                    case 0:
                        drawableId = Resource.Drawable.smiley_green;
                        break;
                    case 1:
                        drawableId = Resource.Drawable.smiley_yellow;
                        break;
                    case 2:
                        drawableId = Resource.Drawable.smiley_orange;
                        break;
                    case 3:
                        drawableId = Resource.Drawable.smiley_red;
                        break;
                    default:
                        drawableId = Resource.Drawable.smiley_red;
                        break;
                }
                ImgSmiley.SetImageResource(drawableId);
            }
        }

        /// <summary>
        /// Called with no arguments once a delete leaves the entry list empty.
        /// </summary>
        public delegate void OnEmpty();
    }
}
