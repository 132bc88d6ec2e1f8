/*
 * Groups every stored pharmacy order into month sections for a list view, newest month first and
 * newest order first within each month. Two lazily built caches, the month-to-orders dictionary
 * and the sorted month array, share ReloadLocker. Reload refreshes order statuses, then clears
 * both caches so the next section query rebuilds them from OrderHistoryItem.GetAll(). The section
 * methods turn a section index into a month through OrderMonths, then read that month's list from
 * OrdersDictionary.
 */
using SelmeTia.Models.UserDB.Order;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;


namespace SelmeTia
{
    public class PharmacyOrdersList
    {
        /// <summary>
        /// Chooses what GetTitleForSection returns for an out-of-range section: null when true, an
        /// empty string when false.
        /// </summary>
        public bool MayReturnNull = true;
        /// <summary>
        /// Null means the cache must be rebuilt on next access, whether this is the first access or
        /// a Reload has just cleared it.
        /// </summary>
        private Dictionary<MonthYear, List<OrderHistoryItem>> _ordersDictionary;
        private MonthYear[] _orderMonths;
        private object ReloadLocker = new object();

        public PharmacyOrdersList()
        {

        }

        public event Action Reloaded;

        /// <summary>
        /// If UpdateStatuses throws, the exception is swallowed and the old caches stay in place.
        /// Reloaded still fires through finally, on success and on failure alike.
        /// </summary>
        public async Task Reload()
        {
            try
            {
                await OrderStatus.UpdateStatuses();
                lock (ReloadLocker)
                {
                    _ordersDictionary = null;
                    _orderMonths = null;
                }
            }
            catch (Exception)
            {
                return;
            }
            finally
            {
                Reloaded?.Invoke();
            }
        }


        /// <summary>
        /// Gives 0 when the month array is null.
        /// </summary>
        public int NumSections => OrderMonths?.Length ?? 0;

        private Dictionary<MonthYear, List<OrderHistoryItem>> OrdersDictionary
        {
            get
            {
                if (_ordersDictionary == null)
                {
                    // Each order is keyed by the year and month of its Date. Orders dated 3 May
                    // and 20 May share one May list, and the sort below puts 20 May first.
                    var ordersList = OrderHistoryItem.GetAll().ToList();
                    var ordersDictionary = new Dictionary<MonthYear, List<OrderHistoryItem>>();
                    foreach (var item in ordersList)
                    {
                        var monthYear = new MonthYear(item.Date.Year, item.Date.Month);
                        if (!ordersDictionary.ContainsKey(monthYear))
                            ordersDictionary.Add(monthYear, new List<OrderHistoryItem>());
                        ordersDictionary[monthYear].Add(item);
                    }

                    foreach (var item in ordersDictionary.Keys)
                    {
                        ordersDictionary[item].Sort((x, y) => y.Date.CompareTo(x.Date));
                    }
                    lock (ReloadLocker)
                    {
                        _ordersDictionary = ordersDictionary;
                    }
                }
                return _ordersDictionary;
            }
        }

        private MonthYear[] OrderMonths
        {
            get
            {
                lock (ReloadLocker)
                {
                    if (_orderMonths == null)
                    {
                        // Year*12+Month turns a month into one ordinal: January 2024 gives 24289
                        // and December 2023 gives 24288, so January 2024 is sorted first.
                        // OrdersDictionary locks ReloadLocker again from inside this lock; Monitor
                        // locks are reentrant, so this does not deadlock.
                        _orderMonths = OrdersDictionary?.Keys.OrderByDescending(my => my.Year * 12 + my.Month).ToArray();
                    }
                }
                return _orderMonths;
            }
        }

        public MonthYear GetMonthYearForSection(int section)
        {
            // An index at or past the end yields MonthYear.Invalid. The methods below turn that
            // into an empty list, zero rows, or a null or empty title.
            if (section >= OrderMonths?.Length)
                return MonthYear.Invalid;
            return OrderMonths[section];
        }

        public List<OrderHistoryItem> GetOrderHistoryItemsForSection(int section)
        {
            var monthYear = GetMonthYearForSection(section);
            if (monthYear == MonthYear.Invalid)
                return new List<OrderHistoryItem>();
            return OrdersDictionary[monthYear];
        }

        public int GetNumberOfRowsForSection(int section)
        {
            var monthYear = GetMonthYearForSection(section);
            if (monthYear == MonthYear.Invalid)
                return 0;
            return OrdersDictionary[monthYear].Count;
        }

        public string GetTitleForSection(int section)
        {
            // The current month gets the localized "this month" label. Any other month is
            // formatted by MonthYear.ToString, which is passed true when its year is this year.
            var currentMonthYear = new MonthYear(DateTime.Today.Year, DateTime.Today.Month);
            var monthYear = GetMonthYearForSection(section);

            if (monthYear == MonthYear.Invalid)
                return MayReturnNull ? null : "";

            if (monthYear == currentMonthYear)
                return AppResources.ThisMonth;
            else
                return monthYear.ToString(monthYear.Year == DateTime.Today.Year);
        }
    }
}
