/*
 * Lets the user score each feeling score entry by tapping one of four targets per row, and shows
 * the current score as one visible image. Each row holder sends its adapter position and a score
 * from 0 to 3 to OnClick. OnClick writes Amount on that entry in place and redraws every row. An
 * Amount of -1 shows the empty image, and by default GetEntries returns only entries scored 0 or
 * more, in their original order.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Graphics;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using SelmeTia.Droid.Components.Generic.Adapters;
using SelmeTia.Models.UserDB.FeelingScore;
using SelmeTia.Util;

namespace SelmeTia.Droid.Components.MedicalFile.FeelingScore.Adapters
{
    public class FeelingScoreEntryAdapter : FlexibleRecyclerViewAdapter
    {
        private class FeelingScoreEntryViewHolder : RecyclerView.ViewHolder
        {
            private TextView txtName;
            private ImageView imgEmpty, imgSmiley1, imgSmiley2, imgSmiley3, imgSmiley4;

            public FeelingScoreEntryViewHolder(View itemView, Action<int, int> onClick) : base(itemView)
            {
                txtName = itemView.FindViewById<TextView>(Resource.Id.txtName);
                imgEmpty = itemView.FindViewById<ImageView>(Resource.Id.feelingsImgEmpty);
                imgSmiley1 = itemView.FindViewById<ImageView>(Resource.Id.feelingsImgSmiley1);
                imgSmiley2 = itemView.FindViewById<ImageView>(Resource.Id.feelingsImgSmiley2);
                imgSmiley3 = itemView.FindViewById<ImageView>(Resource.Id.feelingsImgSmiley3);
                imgSmiley4 = itemView.FindViewById<ImageView>(Resource.Id.feelingsImgSmiley4);

                // The targets send 0 to 3. setEmpty sends 0, which OnBind shows with imgSmiley1,
                // and setSmiley3 sends 3, which is shown with imgSmiley4. No target sends -1.
                itemView.FindViewById(Resource.Id.setEmpty).Click += (sender, args) => { onClick.Invoke(AdapterPosition, 0); };
                itemView.FindViewById(Resource.Id.setSmiley1).Click += (sender, args) =>
                {
                    onClick.Invoke(AdapterPosition, 1);
                };
                itemView.FindViewById(Resource.Id.setSmiley2).Click += (sender, args) =>
                {
                    onClick.Invoke(AdapterPosition, 2);
                };
                itemView.FindViewById(Resource.Id.setSmiley3).Click += (sender, args) =>
                {
                    onClick.Invoke(AdapterPosition, 3);
                };
            }

            public void OnBind(FeelingScoreEntry entry)
            {
                txtName.Text = entry.Type.Name;
                // All five images are hidden first because holders are recycled; otherwise a
                // previous row's image would stay visible. An Amount outside -1 to 3 leaves every
                // image hidden.
                imgEmpty.Visibility = ViewStates.Invisible;
                imgSmiley1.Visibility = ViewStates.Invisible;
                imgSmiley2.Visibility = ViewStates.Invisible;
                imgSmiley3.Visibility = ViewStates.Invisible;
                imgSmiley4.Visibility = ViewStates.Invisible;
                switch (entry.Amount)
                {
                    case -1:
                        imgEmpty.Visibility = ViewStates.Visible;
                        break;
                    case 0:
                        imgSmiley1.Visibility = ViewStates.Visible;
                        break;
                    case 1:
                        imgSmiley2.Visibility = ViewStates.Visible;
                        break;
                    case 2:
                        imgSmiley3.Visibility = ViewStates.Visible;
                        break;
                    case 3:
                        imgSmiley4.Visibility = ViewStates.Visible;
                        break;
                    default:
                        break;
                }
            }
        }

        private List<FeelingScoreEntry> _entries;

        public FeelingScoreEntryAdapter(List<FeelingScoreEntry> entries)
        {
            _entries = entries;
        }

        /// <summary>
        /// With set false, this returns the adapter's own list, unscored entries included. By
        /// default it builds a new list of entries with Amount of 0 or more; for example, amounts
        /// -1, 2, 0 give the entries scored 2 and 0.
        /// </summary>
        public List<FeelingScoreEntry> GetEntries(bool set = true)
        {
            if (!set)
            {
                return _entries;
            }
            List<FeelingScoreEntry> set_entries = new List<FeelingScoreEntry>();
            foreach (FeelingScoreEntry entry in _entries)
            {
                if (entry.Amount >= 0)
                {
                    set_entries.Add(entry);
                }
            }

            return set_entries;
        }

        public void SetEntries(List<FeelingScoreEntry> entries)
        {
            // Later clicks change entries in this new list, not the one passed to the constructor.
            _entries = entries;
            NotifyDataSetChanged();
        }

        public override int ItemCount => _entries.Count;

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            View itemLayoutView = LayoutInflater.From(parent.Context)
                .Inflate(Resource.Layout.row_feeling_score_entry, parent, false);
            return new FeelingScoreEntryViewHolder(itemLayoutView, OnClick);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            if (holder is FeelingScoreEntryViewHolder)
            {
                (holder as FeelingScoreEntryViewHolder).OnBind(_entries[position]);
            }
        }

        public void OnClick(int position, int score)
        {
            // The entry is changed in place, so the same object is seen by anyone holding the
            // list. The whole list is redrawn rather than just this row.
            _entries[position].Amount = score;
            NotifyDataSetChanged();
        }
    }
}
