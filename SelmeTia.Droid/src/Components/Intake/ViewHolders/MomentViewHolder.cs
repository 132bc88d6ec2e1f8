/*
 * Binds a moment row of the intake schedule and turns taps on it into the adapter's handlers, each
 * called with the row's current adapter position. The check box reports taken or not taken only
 * for user changes, not for changes made while binding.
 */
using System;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using SelmeTia.Models.UserDB;

namespace SelmeTia.Droid.Components.Intake.ViewHolders
{
    /// <summary>
    /// A moment of the intake schedule: its name, time and whether all its medicines were taken.
    /// A tap opens the moment, a long tap removes it, the check box marks all its medicines taken or not taken.
    /// </summary>
    public class MomentViewHolder : RecyclerView.ViewHolder
    {
        private readonly AppCompatActivity _context;
        private readonly TextView _txtTitle;
        private readonly TextView _txtSubtitle;
        private readonly CheckBox _cbTaken;
        /// <summary>
        /// True while OnBind sets the check box, so setting it from the model invokes neither take
        /// nor notTake.
        /// </summary>
        private bool _binding;

        public MomentViewHolder(View itemView, EventHandler<int> click, EventHandler<int> remove, EventHandler<int> take, EventHandler<int> notTake, EventHandler<int> checkboxLongClicked, AppCompatActivity context) : base(itemView)
        {
            _context = context;
            _txtTitle = itemView.FindViewById<TextView>(Resource.Id.txtTitle);
            _txtSubtitle = itemView.FindViewById<TextView>(Resource.Id.txtSubtitle);
            _cbTaken = itemView.FindViewById<CheckBox>(Resource.Id.cbTaken);

            // AdapterPosition is read at tap time, so it follows moves in the list; it is -1 when
            // the row is no longer bound.
            itemView.Click += (sender, args) => click?.Invoke(this, AdapterPosition);
            itemView.LongClick += (sender, args) => remove?.Invoke(this, AdapterPosition);

            _cbTaken.CheckedChange += (sender, args) =>
            {
                if (_binding)
                {
                    return;
                }

                if (args.IsChecked)
                {
                    take?.Invoke(this, AdapterPosition);
                }
                else
                {
                    notTake?.Invoke(this, AdapterPosition);
                }
            };
            _cbTaken.LongClick += (sender, args) => checkboxLongClicked?.Invoke(this, AdapterPosition);
        }

        public void OnBind(IntakeHistoryMoment moment)
        {
            if (moment == null)
            {
                // A null moment leaves the row as it was.
                return;
            }

            _binding = true;
            _txtTitle.Text = moment.Name;
            // Two-digit hour and minute, e.g. 8 and 5 give 08:05.
            _txtSubtitle.Text = $"{moment.Hour:00}:{moment.Minute:00}";
            _cbTaken.Checked = moment.ExplicitAllMedicineTaken;
            _binding = false;
        }
    }
}
