/*
 * Shows one toggleable text view per day and reports taps to a day-selection view model. The
 * constructor builds a day-to-view map from FrequencyFragment.DayKeys and wires each click once.
 * OnBind swaps in the item's callback and copies its selection flags into the views' activated
 * state.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;
using SelmeTia.Droid.Components.Intake.PrescriptionFragments;
using SelmeTia.Models.UserDB;
using SelmeTia.ViewModels.ViewModelItems;

namespace SelmeTia.Droid.Components.Generic.ViewHolders
{
    public class DaySelectionViewHolder : Adapters.AbstractViewHolder
    {
        public static DaySelectionViewHolder CreateViewHolder(Context context, ViewGroup parent)
        {
            View itemView = LayoutInflater.From(context).Inflate(Resource.Layout.generic_day_selection, parent, false);
            return new DaySelectionViewHolder(itemView);
        }

        /// <summary>
        /// Keyed by Day so OnBind can find a view from an index cast to Day.
        /// </summary>
        private readonly Dictionary<Day, View> _dayViews = new Dictionary<Day, View>();

        private DaySelectionViewHolder(View itemView) : base(itemView)
        {
            foreach ((Day day, string dayName, int id) in FrequencyFragment.DayKeys)
            {
                TextView dayView = itemView.FindViewById<TextView>(id);
                _dayViews.Add(day, dayView);

                dayView.Text = dayName;
                dayView.Activated = true;

                dayView.Click += (sender, args) =>
                {
                    // The view flips its own activated state before the callback runs, so it shows
                    // the new state even if the model does not rebind it.
                    dayView.Activated = !dayView.Activated;
                    _dayTapped?.Invoke(day);
                };
            }
        }

        private Action<Day> _dayTapped;

        public override View OnBind(object item)
        {
            if (!(item is DaySelection viewModel))
                throw new NotSupportedException($"object type {item.GetType().Name} is not supported by AbstractViewHolder");

            _dayTapped = viewModel.DayTapped;

            for (var i = 0; i < viewModel.IsSelectedDay.Length; i++)
            {
                // Index i is cast to Day, so each position in IsSelectedDay must be a Day value
                // present in DayKeys; a missing key throws KeyNotFoundException.
                _dayViews[(Day)i].Activated = viewModel.IsSelectedDay[i];
            }

            return View;
        }
    }
}
