/*
 * A RecyclerView adapter that lists intake moments, each with the number of its doses whose
 * prescription is active today. The counts are computed when a model is set and kept in a list
 * parallel to the moments, so binding only reads them. Taps open the moment's details through the
 * hosting activity for a result. Long presses ask to delete the moment, then reschedule medicine
 * alarms, reload the list and refresh the host's overview. View holders receive both handlers from
 * the adapter and pass them their position at click time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using SelmeTia.Droid.Components.Generic.Activities;
using SelmeTia.Droid.Components.Intake.Activities;
using SelmeTia.Droid.Components.Intake.Fragments;
using SelmeTia.Droid.Helpers;
using SelmeTia.Droid.Helpers.Notifications;
using SelmeTia.Models.UserDB.Schedule;
using SelmeTia.ViewModels.Schedule;

namespace SelmeTia.Droid.Components.Intake.Adapters
{
    public class IntakeMomentRecyclerAdapter : RecyclerView.Adapter
    {
        private Context _context;
        private List<Moment> _model;
        /// <summary>
        /// Parallel to _model: entry i is the active-dose count of moment i. It is rebuilt every
        /// time the model is replaced.
        /// </summary>
        private List<int> _medicineCountsPerItem = new List<int>();

        public IntakeMomentRecyclerAdapter(Context context, List<Moment> model)
        {
            _context = context;
            SetNewModel(model);
        }

        /// <summary>
        /// Loads each moment's doses and each dose's prescription, counting a dose when today lies
        /// within its start and end dates, both inclusive. Example: two doses whose prescriptions
        /// ended yesterday and end next week give a count of 1.
        /// </summary>
        private void SetMedicineCount()
        {
            _medicineCountsPerItem.Clear();
            foreach (var item in _model)
            {
                item.LoadChild(MomentTable.Child.MomentDoses);
                var medicineCount = 0;
                foreach (var userProduct in item.DosesOnMoment)
                {
                    userProduct.LoadChild(MomentDosesTable.Child.Prescription);
                    if (userProduct.Prescription.StartDate <= Date.Today &&
                        userProduct.Prescription.EndDate >= Date.Today)
                    {
                        medicineCount++;
                    }
                }
                _medicineCountsPerItem.Add(medicineCount);
            }
        }

        /// <summary>
        /// Recounts before notifying, so rows bound after the change never read a count list that
        /// belongs to the old model.
        /// </summary>
        public void SetNewModel(List<Moment> model)
        {
            _model = model;
            SetMedicineCount();
            NotifyDataSetChanged();
        }

        public override int ItemCount => _model.Count;


        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            if (holder is IntakeMomentItemViewHolder item)
            {
                item.OnBind(_model.ElementAt(position), _medicineCountsPerItem[position]);
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.item_intake_moment_new, parent, false);
            return new IntakeMomentItemViewHolder(parent.Context, view, onClick, onLongClick);
        }

        /// <summary>
        /// AdapterPosition is negative (no position) while an item is being removed or not yet laid
        /// out, hence the guard here and in onClick.
        /// </summary>
        private void onLongClick(object sender, int position)
        {
            if (position < 0)
            {
                return;
            }
            var intake = _model.ElementAt(position);
            var builder = new AlertDialog.Builder(_context);
            builder.SetTitle(intake.Name);
            builder.SetMessage(_context.GetString(Resource.String.confirm_delete_momentr));
            builder.SetCancelable(true);
            builder.SetPositiveButton(Resource.String.ok, delegate
            {
                // After deleting, alarms are rescheduled and the whole list is reloaded through
                // IntakeMomentsFragment.GetIntakes instead of one row being removed. The host's
                // overview is refreshed through whichever of the two activity types the context
                // is.
                intake.Delete();
                GeneralNotificationHelper.SetMedicineAlarms(_context, AlarmScheduleReason.IntakeMomentDeleted);
                SetNewModel(IntakeMomentsFragment.GetIntakes());
                if (_context is SelmeTiaActivity activity)
                {
                    activity.RefreshIntakeOverview();
                }
                else if (_context is IntakeOverviewActivity overViewActivity)
                {
                    overViewActivity.RefreshIntakeOverview();
                }
            });
            builder.SetNegativeButton(_context.GetString(Resource.String.cancel_), delegate { });
            builder.Create().Show();
        }

        private void onClick(object sender, int position)
        {
            if (position < 0)
            {
                return;
            }
            var intent = new Intent(_context, typeof(IntakeDetailsActivity));
            var moment = _model.ElementAt(position);
            // The first TimeOfDay value, or 0 when there is none, is split into hour and minute by
            // dividing by 60 and taking the remainder. For example, 510 gives 8 and 30.
            intent.PutExtra("Id", moment.Id);
            intent.PutExtra("Name", moment.Name);
            intent.PutExtra("Notification", moment.NotificationsEnabled);
            intent.PutExtra("Icon", (int)moment.Icon);
            intent.PutExtra("Hour", moment.TimeOfDay.FirstOrDefault() / 60);
            intent.PutExtra("Minute", moment.TimeOfDay.FirstOrDefault() % 60);
            intent.PutExtra("intake_position", position);

            // The details screen starts only when the context is one of these two activity types.
            // Any other context ignores the tap.
            if (_context is SelmeTiaActivity activity)
            {
                activity.StartActivityForResult(intent, 0);
                AnalyticsSDkHelper.Instance.LogEvent("moment_tapped");
            }
            else if (_context is IntakeOverviewActivity overViewActivity)
            {
                overViewActivity.StartActivityForResult(intent, 0);
                AnalyticsSDkHelper.Instance.LogEvent("moment_tapped");
            }
        }


        public class IntakeMomentItemViewHolder : RecyclerView.ViewHolder
        {
            private TextView _title;
            private TextView _titleAmount;
            private TextView _time;
            private ImageView _imageIcon;
            private Context _context;

            /// <summary>
            /// The handlers read AdapterPosition when the click happens, so the position stays
            /// current after items move without a rebind.
            /// </summary>
            public IntakeMomentItemViewHolder(Context context, View view, EventHandler<int> onClick, EventHandler<int> onLongClick) : base(view)
            {
                _context = context;
                _title = view.FindViewById<TextView>(Resource.Id.txt_title);
                _titleAmount = view.FindViewById<TextView>(Resource.Id.txt_titleamount);
                _time = view.FindViewById<TextView>(Resource.Id.txt_time);
                _imageIcon = view.FindViewById<ImageView>(Resource.Id.img_icon);
                view.Click += (sender, args) => onClick(sender, base.AdapterPosition);
                view.LongClick += (sender, args) => onLongClick(sender, base.AdapterPosition);
            }

            public void OnBind(Moment item, int medicineCount)
            {
                // Only a count of exactly 1 takes the singular label; 0 and larger counts use the
                // plural, as in "0" followed by the plural word.
                var medicineText = medicineCount == 1 ? AppResources.medicine : AppResources.medicines;
                _titleAmount.Text = $"{medicineCount} {medicineText}";

                if (medicineCount == 1)
                {
                    _titleAmount.Text = medicineCount + " " + AppResources.medicine;
                }
                else
                {
                    _titleAmount.Text = medicineCount + " " + AppResources.medicines;
                }

                _title.Text = item.Name;
                _time.Text = item.TimeString;

                // The icon is tinted green only when notifications are on and at least one dose is
                // active today; otherwise it is grey. A missing drawable makes the icon Invisible
                // and keeps its space.
                var resourceId = _context.Resources.GetIdentifier(item.Icon.ToString().ToLower(), "drawable", _context.PackageName);
                if (resourceId != 0)
                {
                    _imageIcon.SetImageResource(resourceId);
                    _imageIcon.Visibility = ViewStates.Visible;
                    if (item.NotificationsEnabled && medicineCount > 0)
                    {
                        _imageIcon.FilterColorImageView(Resource.Color.colorGreenNew);
                    }
                    else
                    {
                        _imageIcon.FilterColorImageView(Resource.Color.colorIconGrey);
                    }
                }
                else
                {
                    _imageIcon.Visibility = ViewStates.Invisible;
                }
            }
        }
    }
}
