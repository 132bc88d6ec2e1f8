/*
 * Adapts a list of intakes for a list view and shows one extra row after the last intake that only
 * holds an add button. Rows are inflated once and reuse a view holder kept in the view's Tag. Each
 * bind sets the visibility of every child, because a recycled view may come from the other kind of
 * row. Intake rows show the name, amount, zero-padded time and an icon looked up by name, plus an
 * alarm icon when notifications are on and the intake has medicines.
 */
using System.Collections.Generic;

using Android.Widget;
using Android.Views;
using Android.App;

using SelmeTia.Droid.Components.Generic.Abstracts;
using SelmeTia.Models.UserDB;
using SelmeTia.Droid.Components.Intake.Activities;
using SelmeTia.Droid.Components.Generic.Activities;
using Android.Content;

namespace SelmeTia.Droid.Components.Intake.Adapters
{
    using Intake = SelmeTia.Models.UserDB.Intake;

    public class InnamemomentAdapter : BaseAdapter<Intake>
    {
        // ViewModel
        public List<Intake> _model;
        private Android.App.Activity _actvitiy;

        public InnamemomentAdapter(List<Intake> model, Android.App.Activity actvitiy)
        {
            _model = model;
            _actvitiy = actvitiy;
        }

        #region - BaseAdapter Implementation -
        /// <summary>
        /// One more than the intakes for the trailing add row. For example, three intakes give 4:
        /// positions 0 to 2 are intakes and position 3 is the add row.
        /// </summary>
        public override int Count
        {
            get { return _model.Count + 1; }
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        /// <summary>
        /// Indexes the list directly, so unlike the indexer it throws for the add-row position.
        /// </summary>
        public Intake GetItemById(int position)
        {
            return _model[position];
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView;
            if (view == null)
            {
                view = _actvitiy.LayoutInflater.Inflate(Resource.Layout.item_intake_moment_new, null);

                InnamemomentViewHolder viewHolder = new InnamemomentViewHolder();
                viewHolder.TxtTitle = view.FindViewById<TextView>(Resource.Id.txt_title);
                viewHolder.TxtTitleAm = view.FindViewById<TextView>(Resource.Id.txt_titleamount);
                viewHolder.TxtTime = view.FindViewById<TextView>(Resource.Id.txt_time);
                viewHolder.ImgIcon = view.FindViewById<ImageView>(Resource.Id.img_icon);
                viewHolder.ImgAlarm = view.FindViewById<ImageView>(Resource.Id.img_alarmicon);
                viewHolder.AddNew = view.FindViewById<Button>(Resource.Id.btn_addnew);

                view.Tag = viewHolder;
            }

            var holder = (InnamemomentViewHolder)view.Tag;

            // Both branches set every child's visibility, because a recycled view can carry the
            // state of the other row kind.
            if (position == _model.Count)
            {
                holder.AddNew.Visibility = ViewStates.Visible;
                holder.TxtTitle.Visibility = ViewStates.Gone;
                holder.TxtTitleAm.Visibility = ViewStates.Gone;
                holder.TxtTime.Visibility = ViewStates.Gone;
                holder.ImgIcon.Visibility = ViewStates.Gone;
                holder.ImgAlarm.Visibility = ViewStates.Gone;
            }
            else
            {
                holder.AddNew.Visibility = ViewStates.Gone;
                holder.TxtTitle.Visibility = ViewStates.Visible;
                holder.TxtTitleAm.Visibility = ViewStates.Visible;
                holder.TxtTime.Visibility = ViewStates.Visible;
                holder.ImgIcon.Visibility = ViewStates.Visible;

                var item = _model[position];
                if (item.NotificationsEnabled && item.MedicineList().Count > 0)
                {
                    holder.ImgAlarm.Visibility = ViewStates.Visible;
                }
                else
                {
                    holder.ImgAlarm.Visibility = ViewStates.Gone;
                }
                holder.TxtTitle.Text = item.Name;
                holder.TxtTitleAm.Text = item.SetAmount;
                // Hour and minute are padded to two digits, so 8 and 5 become 08:05.
                holder.TxtTime.Text = item.GetHour().ToString("00") + ":" + item.GetMinute().ToString("00");

                
                // The drawable is found by the lower-cased icon type name. GetIdentifier returns 0
                // when no such drawable exists; the icon then becomes Invisible and keeps its
                // space in the row.
                int resourceId = _actvitiy.Resources.GetIdentifier(item.IconType.ToString().ToLower(), "drawable",
                    _actvitiy.PackageName);
                if (resourceId != 0)
                {
                    holder.ImgIcon.SetImageResource(resourceId);
                    holder.ImgIcon.Visibility = ViewStates.Visible;
                }
                else
                {
                    holder.ImgIcon.Visibility = ViewStates.Invisible;
                }
            }

            return view;
        }

        /// <summary>
        /// Returns null for the add row instead of throwing.
        /// </summary>
        public override Intake this[int index]
        {
            get
            {
                if (index < _model.Count)
                {
                    return _model[index];
                }

                return null;
            }
        }
        #endregion
    }
}
