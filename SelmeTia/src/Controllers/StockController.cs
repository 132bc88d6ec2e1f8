/*
 * Tracks the stock of one user product. It applies taken or undone doses to the stock, simulates
 * prescribed doses day by day to estimate how long the stock lasts, and turns that estimate into
 * readable text. After a taken dose, UpdateStock compares the relative stock before and after the
 * change against reminder boundaries. When a boundary is crossed, it creates a dashboard stock
 * card and calls the delegate. The product's reminder type decides whether relative stock is
 * counted in days or in units.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelmeTia.Controllers.Dashboard;
using SelmeTia.Models.Intakes;
using SelmeTia.Models.UserDB;
using SelmeTia.Models.UserDB.Schedule;
using SelmeTia.Util;
using SelmeTia.ViewModels.Schedule;
using SmartFormat;

namespace SelmeTia.Controllers
{
    public class StockController
    {
        /// <summary>
        /// The lock is static, so every instance shares it, and the post-change check and any card
        /// it creates run one at a time.
        /// </summary>
        private static readonly object StockCheckLock = new object();
        
        private readonly ILocalUserProduct _userProduct;

        public StockController(ILocalUserProduct userProduct)
        {
            _userProduct = userProduct;
            _userProduct.LoadChild(UserProductTable.Child.Prescriptions);
        }

        public async Task UpdateStock(StockDaysLeftDelegate stockDaysLeftDelegate, bool taken, float amountTaken)
        {
            if(_userProduct == null)
                return;

            //Do this on another thread
            await Task.Run(() =>
            {
                // An undone dose returns right after the stock change, so its default before value
                // is never used for an alert.
                var oldValue = taken ? CalculateRelativeStock() : new RelativeStock();
                ChangeStock(taken, amountTaken);

                if (!taken)
                    return;
                
                lock (StockCheckLock)
                {
                    var newValue = CalculateRelativeStock();
                    var warningMessage = StockDepletedAlertMessage(oldValue.Amount, newValue.Amount);
                    if (!warningMessage.HasValue)
                        return;

                    var value = warningMessage.Value;
                    DashboardCardFactory.GenerateStockCard(_userProduct as UserProduct, value.Title, value.Message);
                    stockDaysLeftDelegate?.Invoke(_userProduct as UserProduct, value.Title, value.Message);   
                }
            });
        }

        public bool HasMoreStockThanReminder()
        {
            switch (_userProduct.StockNotificationType)
            {
                case StockNotificationType.Days:
                    // The simulation is capped one day past the reminder threshold, which is
                    // enough to tell whether stock lasts beyond it; a threshold of 7 caps the run
                    // at 8 days. When StockNotificationDays is null, the cap uses the default but
                    // the comparison against null is false.
                    return DaysLeftWithMaxDays((_userProduct.StockNotificationDays ?? UserProductTable.DefaultStockNotificationDays) + 1) > _userProduct.StockNotificationDays;

                case StockNotificationType.Amount:
                    return _userProduct.Stock > _userProduct.StockNotificationAmount;

                case StockNotificationType.None:
                    return true;
                
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public bool HasFutureIntakes()
        {
            return _userProduct.Prescriptions.Any(prescription => prescription.HasIntakesAfterDate(DateTime.Now));
        }

        public Task<string> RemainingStockTimeString()
        {
            return Task.Run(() =>
            {
                if(!HasFutureIntakes())
                    return DashboardResources.StockLeftNoPrescriptions;
                
                var timeString = "";

                var daysLeft = DaysLeft();
                // int.MaxValue means the stock outlasts the simulated span or there are no
                // prescriptions, and -1 means the date stepped out of range; neither is shown as a
                // count.
                if (daysLeft == int.MaxValue || daysLeft == -1)
                    return TimeResources.RemainingSchedule;

                // Splits the count into weeks and leftover days. 10 gives "1 week and 3 days", 14
                // gives "2 weeks", and 0 gives "0 days", because the day part is written whenever
                // there are no weeks.
                var weeksLeft = WeeksLeft(daysLeft);
                var daysLeftRemainder = DaysLeftRemainder(daysLeft);

                if (weeksLeft > 0)
                {
                    timeString = weeksLeft == 1 ? $"{weeksLeft} {TimeResources.Week}" : $"{weeksLeft} {TimeResources.Weeks}";
                }

                if (daysLeftRemainder > 0 && weeksLeft > 0)
                {
                    timeString += " " + TimeResources.StockControllerAnd + " ";
                }

                if (daysLeftRemainder > 0 || weeksLeft == 0)
                {
                    timeString += daysLeftRemainder == 1 ? $"{daysLeftRemainder} {TimeResources.Day}" : $"{daysLeftRemainder} {TimeResources.Days}";   
                }

                return timeString;
            });
        }
        

        /// <summary>
        /// With a cap, the simulation covers today plus the following days up to the cap. The
        /// result is the number of counted days if the stock runs out in that window, or
        /// int.MaxValue if more than 0.01 remains.
        /// </summary>
        public int DaysLeftWithMaxDays(int maxDays = 11)
        {
            return DaysLeft(maxDays);
        }

        private int DaysLeft(int maxDays = -1)
        {
            var currentStock = _userProduct?.Stock ?? 0;

            _userProduct.LoadChild(UserProductTable.Child.Prescriptions);
            // With no prescriptions nothing is consumed, so the stock is reported as lasting
            // indefinitely.
            if (_userProduct.Prescriptions.Count <= 0) return Int32.MaxValue;

            /* Set the limit date to the moment on which all the prescriptions end */
            Date startDate = Date.Today;
            Date currentDate = startDate;
            int totalDaysWithStockLeft = 0;
            var intakesList = new List<ILocalPrescription>(_userProduct.Prescriptions);
            // The simulation stops at the latest prescription end date, never earlier than today,
            // or at today plus maxDays when that comes first.
            Date limitDate = Date.Today;

            foreach (var prescription in _userProduct.Prescriptions)
            {
                if (prescription.EndDate > limitDate)
                    limitDate = prescription.EndDate;
            }



            if (maxDays != -1)
            {
                var maxDaysDate = Date.Today.AddDays(maxDays);
                if (maxDaysDate < limitDate)
                    limitDate = maxDaysDate;
            }



            // Each pass consumes one day of doses. For example, with stock 10, 2 units a day and
            // today's doses already past: today uses 0 and is not counted, the next five days
            // bring stock to 8, 6, 4, 2 and 0 and are counted, and the result is 5. A day that
            // pushes stock below zero is not counted, so stock 3 at 2 a day gives 1.
            while (currentStock > 0.0001 && currentDate < limitDate)
            {
                /* Sum the doses we must take on this day */
                float dayBalance = 0;

                foreach (var prescription in intakesList)
                {
                    foreach (var (moment, amount) in prescription.DosesOnDay(currentDate))
                    {
                        // Today counts only doses still ahead. The moment's TimeOfDay entry for
                        // today's weekday, with Monday at index 0, is added as minutes to midnight
                        // and compared with now.
                        if (currentDate == startDate)
                        {
                            DateTime intakeTodayTime = currentDate.ToDateTime();
                            if (intakeTodayTime.AddMinutes(moment.TimeOfDay[((DateTime) currentDate).DayOfWeek.ToIntWithMondayAs0()]) <
                                DateTime.Now)
                                continue;
                        }

                        dayBalance += amount;
                    }
                }

                currentStock -= dayBalance;

                if ((currentStock >= 0) && (currentDate != startDate))
                {
                    totalDaysWithStockLeft++;
                }

                // Stepping past the last date the type can represent throws, and this is reported
                // as -1.
                try
                {
                    currentDate = currentDate.AddDays(1);
                }
                catch (ArgumentOutOfRangeException)
                {
                    return -1;
                }
            }

            // More than 0.01 left at the end of the span means the stock outlasts the
            // prescriptions or the cap.
            if (currentStock > 0.01)
                return Int32.MaxValue;

            return totalDaysWithStockLeft;
        }
        
        private static int WeeksLeft(int daysLeft)
        {
            return daysLeft / 7;
        }
        
        private static int DaysLeftRemainder(int daysLeft)
        {
            return daysLeft % 7;
        }


        private struct RelativeStock
        {
            public StockNotificationType Type;
            public float Amount;
        }

        private void ChangeStock(bool taken, float amount)
        {
            if (taken)
            {
                _userProduct.Stock -= amount;
            }
            else
            {
                _userProduct.Stock += amount;
            }
            _userProduct.Save();
        }

        /// <summary>
        /// None gives the default value with Amount 0, which StockDepletedAlertMessage treats as no
        /// alert. Days uses the capped day count, and Amount uses the raw stock.
        /// </summary>
        private RelativeStock CalculateRelativeStock()
        {
            switch (_userProduct.StockNotificationType)
            {
                case StockNotificationType.None:
                    return default;
                
                case StockNotificationType.Days:
                    return new RelativeStock()
                    {
                        Type = StockNotificationType.Days,
                        Amount = DaysLeftWithMaxDays((_userProduct.StockNotificationDays ?? UserProductTable.DefaultStockNotificationDays) + 1)
                    };
                
                case StockNotificationType.Amount:
                    return new RelativeStock()
                    {
                        Type = StockNotificationType.Amount,
                        Amount = _userProduct.Stock
                    };
                
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private TitleMessage? StockDepletedAlertMessage(float oldValue, float newValue)
        {
            if (oldValue <= 0.0f || _userProduct.StockNotificationType == StockNotificationType.None)
                return null;
            
            // A boundary is crossed when the value was above it before and is at or below it now.
            // With an amount reminder of 10 the boundaries are 0, 5 and 10: going from 11 to 9
            // crosses 10, from 6 to 4 crosses 5, and from 9 to 8 crosses none.
            var hasCrossedReminderBoundary = ReminderBoundaries().Any(boundary => oldValue > boundary && newValue <= boundary);
            if (!hasCrossedReminderBoundary)
                return null;

            var productTitle = _userProduct.NicknameAdaptedTitle;
            // The title switches to the empty-stock text once the new value is zero or less. The
            // body is written in days for a Days reminder, with the value truncated to an int, and
            // in units otherwise.
            var alertMessageTitle = string.Format(newValue <= 0.0f ? DashboardResources.StockLeftTitleNone : DashboardResources.StockLeftTitle, productTitle);
            var alertMessageBody = _userProduct.StockNotificationType == StockNotificationType.Days
                ? DayMessage(productTitle, (int) newValue)
                : AmountMessage(_userProduct, newValue);
            
            return new TitleMessage()
            {
                Title = alertMessageTitle,
                Message = alertMessageBody
            };
        }

        /// <summary>
        /// Derives alert thresholds from the reminder value: 0 gives only 0, 1 gives 0 and 1, and
        /// larger values add the integer half, so 7 gives 0, 3 and 7. A reminder type with no value
        /// throws, which includes None; StockDepletedAlertMessage filters out None before calling
        /// this.
        /// </summary>
        private IEnumerable<int> ReminderBoundaries()
        {
            int? boundaryValue = null;
            switch (_userProduct.StockNotificationType)
            {
                case StockNotificationType.Days:
                    boundaryValue = _userProduct.StockNotificationDays;
                    break;
                
                case StockNotificationType.Amount:
                    boundaryValue = _userProduct.StockNotificationAmount;
                    break;
            }

            if (!boundaryValue.HasValue)
                throw new ArgumentOutOfRangeException();

            var value = boundaryValue.Value;
            switch (value)
            {
                case 0:
                    return new[] {0};
                    
                case 1:
                    return new[] {0, value};
                    
                default:
                    return new[] {0, value / 2, value};
            }
        }
        
        /// <summary>
        /// A positive day count is formatted with SmartFormat using the count and the title. Zero
        /// or less uses the empty-stock text with the title only.
        /// </summary>
        private static string DayMessage(string productTitle, int daysLeft)
        {
            return (daysLeft > 0) ? Smart.Format(DashboardResources.StockLeftBodyDays, daysLeft, productTitle) : string.Format(DashboardResources.StockLeftBodyNone, productTitle);
        }
            
        /// <summary>
        /// A positive amount is written with the product's unit for that amount. Zero or less uses
        /// the empty-stock text.
        /// </summary>
        private static string AmountMessage(ILocalUserProduct product, float amountLeft)
        {
            return (amountLeft > 0) ? string.Format(DashboardResources.StockLeftBodyAmount, amountLeft, product.Unit(amountLeft), product.NicknameAdaptedTitle) : string.Format(DashboardResources.StockLeftBodyAmountNone, product.NicknameAdaptedTitle);
        }
    }
}
