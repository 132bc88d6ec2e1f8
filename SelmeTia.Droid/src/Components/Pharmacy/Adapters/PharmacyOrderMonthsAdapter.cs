/*
 * Flattens the sectioned PharmacyOrdersList into one row list, where each section adds a month
 * header row followed by one row per order in it. The view type follows from whether a row carries
 * an order. Headers use rcrv_monthview_item and orders use simple_list_row. The rows are built in
 * the constructor and built again on every Reloaded event of the list. Tapping an order row opens
 * OrderHistoryItemActivity for that order's ID.
 */
using System.Collections.Generic;
using System.Globalization;
using Android.App;
using Android.Content;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using SelmeTia.Droid.Components.Pharmacy.Status;
using SelmeTia.Models.UserDB.Order;

namespace SelmeTia.Droid.Components.Pharmacy.Adapters
{
    /// <summary>
    /// The orders sent to the pharmacy, per month (newest first); a tap on an order opens it.
    /// </summary>
    public class PharmacyOrderMonthsAdapter : RecyclerView.Adapter
    {
        const int TypeMonth = 0;
        const int TypeOrder = 1;

        /// <summary>
        /// A fixed nl-NL culture, so the month names in the order dates come out in Dutch whatever
        /// the device locale is.
        /// </summary>
        private static readonly CultureInfo Dutch = new CultureInfo("nl-NL");

        private readonly PharmacyOrdersList _orders;
        private readonly Activity _activity;
        /// <summary>
        /// A header row has Month set and Order null; an order row has Order set and Month null.
        /// GetItemViewType relies on Order being null only for headers.
        /// </summary>
        private List<(string Month, OrderHistoryItem Order)> _rows;

        public PharmacyOrderMonthsAdapter(PharmacyOrdersList orders, Activity activity)
        {
            _orders = orders;
            _activity = activity;
            _rows = BuildRows();
            // The rebuild and NotifyDataSetChanged run together on the UI thread, so the
            // RecyclerView never sees the new rows without the change notice.
            _orders.Reloaded += () => _activity.RunOnUiThread(() =>
            {
                _rows = BuildRows();
                NotifyDataSetChanged();
            });
        }

        /// <summary>
        /// Example: two sections with 2 and 1 orders give 5 rows: header, order, order, header,
        /// order. A section without orders still adds its header.
        /// </summary>
        private List<(string, OrderHistoryItem)> BuildRows()
        {
            var rows = new List<(string, OrderHistoryItem)>();
            for (int section = 0; section < _orders.NumSections; section++)
            {
                rows.Add((_orders.GetTitleForSection(section), null));
                foreach (var order in _orders.GetOrderHistoryItemsForSection(section))
                {
                    rows.Add((null, order));
                }
            }

            return rows;
        }

        public override int ItemCount => _rows.Count;

        public override int GetItemViewType(int position)
        {
            return _rows[position].Order == null ? TypeMonth : TypeOrder;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            if (viewType == TypeMonth)
            {
                return new MonthViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.rcrv_monthview_item, parent, false));
            }

            var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.simple_list_row, parent, false);
            var holder = new OrderViewHolder(view);
            view.Click += (sender, args) =>
            {
                var position = holder.AdapterPosition;
                // The position is checked against the current rows, which may have been rebuilt
                // since the row was bound; a header or an out-of-range position gives null, and
                // the tap does nothing.
                var order = position >= 0 && position < _rows.Count ? _rows[position].Order : null;
                if (order != null)
                {
                    var intent = new Intent(_activity, typeof(OrderHistoryItemActivity));
                    intent.PutExtra(OrderHistoryItemActivity.KEY_ITEM_ID, order.ID);
                    _activity.StartActivity(intent);
                }
            };
            return holder;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // Only one of the two casts below matches a given holder; the other one is a
            // null-conditional no-op.
            var row = _rows[position];
            (holder as MonthViewHolder)?.OnBind(row.Month);
            (holder as OrderViewHolder)?.OnBind(row.Order);
        }

        class MonthViewHolder : RecyclerView.ViewHolder
        {
            private readonly TextView _txtMonth;

            public MonthViewHolder(View itemView) : base(itemView)
            {
                _txtMonth = itemView.FindViewById<TextView>(Resource.Id.month_text);
            }

            public void OnBind(string month)
            {
                _txtMonth.Text = month;
            }
        }

        class OrderViewHolder : RecyclerView.ViewHolder
        {
            private readonly TextView _txtTitle;
            private readonly TextView _txtSubtitle;

            public OrderViewHolder(View itemView) : base(itemView)
            {
                _txtTitle = itemView.FindViewById<TextView>(Resource.Id.txtTitle);
                _txtSubtitle = itemView.FindViewById<TextView>(Resource.Id.txtSubtitle);
                itemView.FindViewById(Resource.Id.imgIcon).Visibility = ViewStates.Gone;
            }

            // The title names what was ordered; the subtitle when, and the status the pharmacy reached last.
            public void OnBind(OrderHistoryItem order)
            {
                // Products and statuses are loaded on every bind, before Title and CurrentStatus
                // are read.
                order.LoadChild(OrderHistoryItem.Child.Products);
                order.LoadChild(OrderHistoryItem.Child.Statuses);
                _txtTitle.Text = order.Title;
                // Converts to local time and formats as day without a leading zero, full Dutch
                // month name, four-digit year and 24-hour time.
                var date = order.Date.ToLocalTime().ToString("d MMMM yyyy HH:mm", Dutch);
                // Without a status only the date is shown; otherwise the status follows the date
                // after " - ".
                _txtSubtitle.Text = order.CurrentStatus == null ? date : date + " - " + order.CurrentStatus;
            }
        }
    }
}
