namespace SelmeTia.Droid.Components.Intake.Adapters
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Android.Content;
    using Android.Support.V7.App;
    using Android.Support.V7.Widget;
    using Android.Views;
    using Models.UserDB;
    using Helpers;
    using Models.UserDB.Schedule;
    using SelmeTia.Util;
    using Services;
    using ViewHolders;
    using ViewModels.Schedule;

    /// <summary>
    /// Recycler adapter for an medicine schedule that displays days, moments, and medicines
    /// </summary>
    public class ScheduleRecyclerAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// Kept as an activity because it is used for dialogs, intents, alarms and the Application
        /// cast.
        /// </summary>
        private AppCompatActivity context;

        /// <summary>
        /// Whenever a medicine was toggled taken/not taken.
        /// </summary>
        public System.Action MedicineToggled;

        /// <summary>
        /// Called when the checkbox of a moment was long clicked
        /// Param 1: position
        /// </summary>
        public EventHandler<int> ItemCheckboxLongClicked;

        /// <summary>
        /// Gets or sets the elements in the schedule recycler adapter
        /// </summary>
        private List<(ScheduleDay, ScheduleMoment, ScheduleMedicine)> Elements { get; set; }

        /// <summary>
        /// Constructor for the adapter
        /// </summary>
        /// <param name="_context">Current context, e.g. inside of activity call 'this'</param>
        public ScheduleRecyclerAdapter(AppCompatActivity _context)
        {
            this.Elements = new List<(ScheduleDay, ScheduleMoment, ScheduleMedicine)>();
            this.context = _context;
        }

        /// <summary>
        /// Clears the elements, and calls NotifyDataSetChanged()
        /// </summary>
        public void ClearItems()
        {
            // This skips a full rebind when the list is already empty.
            if (this.Elements.Count == 0)
                return;

            this.Elements = new List<(ScheduleDay, ScheduleMoment, ScheduleMedicine)>();
            this.NotifyDataSetChanged();
        }

        /// <summary>
        /// Position to add new elements
        /// </summary>
        public enum Position
        {
            /// <summary>
            /// Start of list
            /// </summary>
            Start,

            /// <summary>
            /// End of list
            /// </summary>
            End
        }

        /// <summary>
        /// Adds additional items at the start or the end of the list.
        /// Notifies the inserted range
        /// </summary>
        /// <param name="newElements">Elements to add</param>
        /// <param name="position">Position to add</param>
        public void AddItems(List<(ScheduleDay, ScheduleMoment, ScheduleMedicine)> newElements, Position position)
        {
            switch(position)
            {
                case Position.Start:
                    // Inserting at 0 shifts all existing rows down by newElements.Count. An empty
                    // list notifies a zero-length range.
                    this.Elements.InsertRange(0, newElements);
                    this.NotifyItemRangeInserted(0, newElements.Count);
                    break;
                case Position.End:
                    // The count is captured before AddRange, so the notified range starts at the
                    // first new row. For example, with 10 existing rows and 3 new ones, rows 10 to
                    // 12 are notified.
                    var index = this.Elements.Count;
                    this.Elements.AddRange(newElements);
                    this.NotifyItemRangeInserted(index, newElements.Count);
                    break;
            }
        }

        /// <summary>
        /// Find the index of a day in the Elements. EG: there's a ton of day 1 july, this day is the first such day with medicine in the list
        /// </summary>
        /// <param name="day">Day to search in the Elements</param>
        /// <returns>Position of day, -1 if not found</returns>
        public int DayIndex(ScheduleDay day)
        {
            // Day header rows are stored as (day, null, null), so this matches only the header and
            // never a moment or medicine row of the same day. Tuple equality compares each item
            // with its default equality comparer.
            return this.Elements.IndexOf((day, null, null));
        }

        /// <summary>Gets the total number of items in the data set managed by the adapter.</summary>
        /// <returns>The item count.</returns>
        public override int ItemCount => this.Elements.Count;

        /// <summary>
        /// Type of elements
        /// </summary>
        private enum Type
        {
            /// <summary>
            /// Type day
            /// </summary>
            Day,
            /// <summary>
            /// Type moment
            /// </summary>
            Moment,
            /// <summary>
            /// Medicine
            /// </summary>
            Medicine
        }

        /// <summary>Return the view type of the item at <paramref name="position" /> for the purposes of view recycling.
        ///     <para>The default implementation of this method returns 0, making the assumption of a single view type for the adapter. Unlike ListView adapters, types need not be contiguous. Consider using id resources to uniquely identify item view types.</para>
        /// </summary>
        /// <returns>Integer value identifying the type of the view needed to represent the item at <paramref name="position" />.</returns>
        /// <param name="position">Position to query.</param>
        public override int GetItemViewType(int position)
        {
            var element = this.Elements[position];

            // Medicine rows also carry their moment in Item2 (binding reads it for
            // CanChangeTaken), so Item3 must be tested before Item2 or every medicine row would be
            // typed as a moment.
            if (element.Item3 != null) // medicine
                return (int)Type.Medicine;

            if (element.Item2 != null) // moment
                return (int)Type.Moment;

            // day
            return (int)Type.Day;
        }

        /// <summary>Called when RecyclerView needs a new <see cref="T:Android.Support.V7.Widget.RecyclerView.ViewHolder" /> of the given type to represent an item.
        ///     <para>This new ViewHolder should be constructed with a new View that can represent the items of the given type. You can either create a new View manually or inflate it from an XML layout file.</para>
        ///     <para>The new ViewHolder will be used to display items of the adapter using <see cref="M:Android.Support.V7.Widget.RecyclerView.Adapter.OnBindViewHolder(Android.Support.V7.Widget.RecyclerView.ViewHolder,System.Int32)" />. Since it will be re-used to display different items in the data set, it is a good idea to cache references to sub views of the View to avoid unnecessary <see cref="M:Android.Views.View.FindViewById" /> calls.</para>
        /// </summary>
        /// <returns>A new ViewHolder that holds a View of the given view type.</returns>
        /// <param name="parent">The ViewGroup into which the new View will be added after it is bound to an adapter position.</param>
        /// <param name="viewType">The view type of the new View.</param>
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            switch(viewType)
            {
                case (int)Type.Day:
                {
                    var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.ScheduleDay, parent, false);
                    return new DayViewHolder(view);
                }

                case (int)Type.Moment:
                {
                    var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.ScheduleMoment, parent, false);
                    // The handlers receive positions in Elements, and the checkbox long-click
                    // event is forwarded unchanged.
                    return new MomentViewHolder(view, this.ClickMoment, this.RemoveItem, this.TakeMoment, this.NotTakeMoment, ItemCheckboxLongClicked, this.context);
                }

                case (int)Type.Medicine:
                {
                    var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.DashboardCardMedicine, parent, false);
                    // Any change reported by the medicine holder rebinds the whole list, not just
                    // that row.
                    return new Components.Dashboard.ViewHolders.MedicineViewHolder(this.context, view, (i) => this.NotifyDataSetChanged(), this.RemoveItem, this.MedicineToggled);
                }

                // Only the three Type values are produced by GetItemViewType, so this branch is
                // not reached for them.
                default:
                    return null;
            }
        }

        /// <summary>Called by RecyclerView to display the data at the specified position.
        ///     <para>This method should update the contents of the <see cref="P:Android.Support.V7.Widget.RecyclerView.ViewHolder.ItemView" /> to reflect the item at the given position.</para>
        /// </summary>
        /// <param name="holder">The ViewHolder that should be updated to represent the contents of the item at the given position in the data set.</param>
        /// <param name="position">The position of the item within the adapter's data set.</param>
        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            if (holder is DayViewHolder dayViewHolder)
                dayViewHolder.OnBind((DateTime)this.Elements[position].Item1.Date);

            if (holder is MomentViewHolder momentViewHolder)
                momentViewHolder.OnBind(this.Elements[position].Item2.HistoryMoment);

            if (holder is Components.Dashboard.ViewHolders.MedicineViewHolder medicineViewHolder)
            {
                var scheduleMedicine = this.Elements[position].Item3;

                medicineViewHolder.OnBind(new Models.UserDB.DashboardCardContentMedicine
                {
                    IntakeHistoryProduct = scheduleMedicine.HistoryMedicine,
                    Title = scheduleMedicine.Title,
                    Subtitle = scheduleMedicine.Subtitle,
                    Color = scheduleMedicine.Color,
                    CanChangeTaken = this.Elements[position].Item2.HistoryMoment.IsRealHistoryMoment
                });
            }
        }

        /// <summary>
        /// On click handler for the moment, will open detail view
        /// </summary>
        /// <param name="sender">View</param>
        /// <param name="position">Position in Elements</param>
        private void ClickMoment(object sender, int position)
        {
            Helpers.Fb.Log("intake_schema_moment_clicked");

            // Positions coming from a view holder can be -1 or stale after removals, so these are
            // ignored rather than indexed.
            if (position < 0 || position >= this.Elements.Count)
                return;

            var historyMoment = this.Elements[position].Item2?.HistoryMoment;
            // The Moment child must be loaded before it is read. Rows without a moment fall
            // through to the null check and open nothing.
            historyMoment?.LoadChild(IntakeHistoryMomentTable.Child.Moment);

            if (historyMoment?.Moment == null)
                return;

            Intent momentDetailsIntent = new Intent(this.context, typeof(Components.Intake.Activities.IntakeDetailsActivity));
            momentDetailsIntent.PutExtra("Id", historyMoment.Moment.Id);
            this.context.StartActivity(momentDetailsIntent);
        }

        /// <summary>
        /// Removes a medicine or moment from the schedule
        /// </summary>
        /// <param name="sender">View</param>
        /// <param name="position">Position in Elements</param>
        private void RemoveItem(object sender, int position)
        {
            // The position must point at a moment or medicine row, since Item2 is dereferenced
            // without a null check.
            var element = this.Elements[position];

            // do not allow deleting in the future
            if (element.Item2.HistoryMoment.Date > DateTime.Now)
                return;

            // A null Item3 means the row is a moment, so the whole moment is removed.
            var title = element.Item3 == null ? "Moment verwijderen" : "Medicijn verwijderen";
            var message = element.Item3 == null ? "U staat op het punt om moment " + element.Item2.Name + " uit uw historie te verwijderen. Weet u het zeker?" : "U staat op het punt om medicijn " + element.Item3.Title + " voor dit moment uit uw historie te verwijderen. Weet u het zeker?";

            new Android.Support.V7.App.AlertDialog.Builder(this.context).SetTitle(title).SetMessage(message).SetPositiveButton(Resource.String.MedEnabled,
                    (a, b) =>
                    {
                        try
                        {
                            // remove item from day
                            var day = element.Item1;
                            // DeleteElement removes the element from the day's own data and
                            // returns the row offsets that disappear with it. Item1 holds those
                            // offsets.
                            var indexes = day.DeleteElement(element)
                                .Item1.OrderByDescending(i => i); // previous days should be deleted last, or next days indexes would be off

                            // The indexes from DeleteElement are relative to the day's header row,
                            // so the header's position is added to turn them into positions in
                            // Elements.
                            var dayIndex = this.Elements.IndexOf((day, null, null));

                            foreach (var index in indexes)
                                this.Elements.RemoveAt(index + dayIndex);

                            // A full rebind is used because several rows, possibly including the
                            // day header, can vanish at once.
                            this.NotifyDataSetChanged();
                        }
                        catch (ArgumentOutOfRangeException e)
                        {
                            Logger.Log(e);
                        }
                    }).SetNegativeButton(Resource.String.CancelButtonTitle, (a, b) => { }).Show();
        }

        /// <summary>
        /// Changes moment so that it is taken
        /// </summary>
        /// <param name="sender">View</param>
        /// <param name="position">Position in Elements</param>
        private void TakeMoment(object sender, int position)
        {
            this.SetMomentTaken(position, true);
            this.MedicineToggled?.Invoke();
        }

        /// <summary>
        /// Changes moment so that it is not taken
        /// </summary>
        /// <param name="sender">View</param>
        /// <param name="position">Position in Elements</param>
        private void NotTakeMoment(object sender, int position)
        {
            this.SetMomentTaken(position, false);
            this.MedicineToggled?.Invoke();
        }

        /// <summary>
        /// Set whether moment has been taken
        /// </summary>
        /// <param name="position">Position in Elements</param>
        /// <param name="taken">Whether moment was taken</param>
        private async void SetMomentTaken(int position, bool taken)
        {
            // An out-of-range position is only reported here and execution continues. The indexer
            // below then throws, and the catch reports that exception as well.
            if (position >= this.Elements.Count)
            {
                CrashReporting.Instance.Report(this.context, new CustomException("Index was out of range.", Environment.StackTrace), new Dictionary<string, string>
                {
                    { "Length of Elements", this.Elements.Count.ToString() },
                    { "Position", position.ToString() },
                });
            }

            try
            {
                var historyMoment = this.Elements[position].Item2.HistoryMoment;

                if (taken)
                {
                    // The TaskCompletionSource is handed to TakeAllMedicine, and completing it
                    // triggers the products refresh on the UI context.
                    await historyMoment.TakeAllMedicine(this.StockLeft, null, null, UpdateMedicineWhenDone());
                }
                else
                {
                    await historyMoment.TakeNoMedicine(this.StockLeft);
                    // This refresh is started without being awaited and without a UI scheduler,
                    // unlike the one in the taken branch.
                    _ = System.Threading.Tasks.Task.Delay(500).ContinueWith(t => Components.Medicine.Fragments.MyProductsFragment.UpdateMedicines());
                }

                this.NotifyDataSetChanged();

                // Alarms are only rescheduled when the moment lies after the current time.
                if (historyMoment.Date > DateTime.Now)
                {
                    // moment is in future, set new alarms
                    SelmeTia.Droid.Helpers.Notifications.GeneralNotificationHelper.SetMedicineAlarms(this.context, AlarmScheduleReason.MomentChanged);
                }
            }
            catch (Exception e)
            {
                CrashReporting.Instance.Report(this.context, e, new Dictionary<string, string>
                {
                    { "Length of Elements", this.Elements.Count.ToString() },
                    { "Position", position.ToString() },
                });
            }
        }

        /// <summary>
        /// Updates medicines when done
        /// </summary>
        /// <returns>Task</returns>
        private static System.Threading.Tasks.TaskCompletionSource<bool> UpdateMedicineWhenDone()
        {
            var tcs = new System.Threading.Tasks.TaskCompletionSource<bool>();
            // FromCurrentSynchronizationContext captures the context at call time, so this must be
            // called on the UI thread. It is, because SetMomentTaken calls it before its first
            // await.
            tcs.Task.ContinueWith(t => Components.Medicine.Fragments.MyProductsFragment.UpdateMedicines(), System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext());

            return tcs;
        }

        /// <summary>
        /// Stock ran out during or after this intake
        /// </summary>
        /// <param name="userProduct">User product with stock</param>
        /// <param name="title">Title for stock reminder</param>
        /// <param name="message">Message for stock reminder</param>
        private void StockLeft(UserProduct userProduct, string title, string message)
        {
            // If the Application is not a MedApplication, the `as` cast passes null.
            StockHelper.StockLeft(this.context.Application as SelmeTia.Droid.App.MedApplication, userProduct, title, message);
        }
    }
}
