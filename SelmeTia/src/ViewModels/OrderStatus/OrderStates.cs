/*
 * Builds the timeline of an order's statuses for the status section. States merges the order's
 * possible statuses with the statuses it actually reached, keyed by status id. It caches the
 * result until Reload fetches fresh statuses, drops the cache and reloads the order's children.
 * OrderState is a small value record whose Completed flag and Date text depend only on whether a
 * date was set.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SelmeTia.Models.UserDB.Order;
using SelmeTia.Models.Helpers;
using SharedResources;

namespace SelmeTia.ViewModels.OrderStatus
{
    public struct OrderState
    {
        public OrderStatusState Type;
        public string Title;
        /// <summary>
        /// Short date in the current culture, or a single space when the step has no date yet.
        /// </summary>
        public string Date => _date.HasValue ? _date.Value.ToString("d") : " ";
        public bool Completed => _date.HasValue;
        internal DateTime? _date;
    }

    public class OrderStates : ViewModel
    {
        /// <summary>
        /// Stays -1 until a dated status is found; it holds the last dated position in
        /// Order.Statuses, not in the States list.
        /// </summary>
        public int LastCompletedIndex { get; private set; } = -1;

        List<OrderState> _states;
        OrderHistoryItem Order;

        public OrderStates(OrderHistoryItem historyItem)
        {
            Order = historyItem;
        }

        public List<OrderState> States
        {
            get
            {
                if (_states == null)
                {
                    var orderStatusDict = new Dictionary<string, OrderState>();
                    // Possible statuses are added first so they keep a slot even when never
                    // reached; a repeated Id makes Dictionary.Add throw.
                    foreach (var possibleStatus in Order.PossibleStatuses)
                    {
                        orderStatusDict.Add(possibleStatus.Id, new OrderState { Title = possibleStatus.Status });
                    }

                    for (var i = 0; i < Order.Statuses.Count; i++)
                    {
                        var status = Order.Statuses[i];
                        // StatusId is preferred and Guid is the fallback; entries with neither are
                        // skipped.
                        var id = string.IsNullOrEmpty(status.StatusId) ? status.Guid : status.StatusId;

                        if (String.IsNullOrEmpty(id))
                            continue;

                        if (!orderStatusDict.ContainsKey(id))
                            orderStatusDict.Add(id, new OrderState { Title = status.Status });

                        // OrderState is a struct, so it is copied out, changed and stored back;
                        // without that write-back the date and type would be lost.
                        var orderStatus = orderStatusDict[id];
                        orderStatus._date = status.Date;
                        orderStatus.Type = status.ParsedState;
                        orderStatusDict[id] = orderStatus;

                        if (orderStatus.Completed)
                            LastCompletedIndex = i;
                    }

                    _states = new List<OrderState>();
                    foreach (var kv in orderStatusDict)
                    {
                        _states.Add(kv.Value);
                    }
                }
                return _states;
            }
        }

        public int NumStates => States?.Count ?? 0;

        /// <summary>
        /// Runs on a pool thread. If UpdateStatuses throws, the error is logged, _states is not
        /// cleared and the old list remains.
        /// </summary>
        public override async Task Reload()
        {
            await Task.Run(async () =>
            {
                try
                {
                    await Models.UserDB.Order.OrderStatus.UpdateStatuses();
                    _states = null;
                    Order.LoadChildren();
                }
                catch (Exception ex)
                {
                    Logger.Log(ex);
                }
            });
        }

        /// <summary>
        /// Saving is not supported; this only logs and returns a completed task.
        /// </summary>
        public override Task Save()
        {
            Logger.Log("OrderStates view model does not allow saving");
            return Task.Delay(0);
        }
    }
}
