/*
 * Represents one product entry within an intake history moment and records whether it was taken or
 * not taken. SetProduct copies display fields from a user product. SetTaken and SetNotTaken flip
 * two mutually exclusive flags, adjust stock through StockController, save, and then ask the
 * parent moment to check whether every entry is filled in. Related rows are loaded lazily through
 * LoadChild. Static helpers count HistoryMedicine rows joined to their moment and day over a
 * trailing window and turn those counts into a taken ratio.
 */
using System;
using System.Threading.Tasks;
using SelmeTia.Controllers;
using Newtonsoft.Json;
using SQLiteNetExtensions.Attributes;
using Xamarin.Essentials;

namespace SelmeTia.Models.UserDB
{
    [JsonObject(Title = "HistoryMedicine")]
    public class IntakeHistoryProduct : IntakeHistoryProductTable
    {
        [JsonIgnore]
        public StockDaysLeftDelegate StockDaysLeftDelegate;

        /// <summary>
        /// Set by Delete on this instance so that CanDelete reports false afterwards; it is not a
        /// stored column.
        /// </summary>
        private bool DidDelete;


        public DateTime Date
        {
            get
            {
                // Loads the parent moment on demand; when there is no moment the getter falls back
                // to DateTime.MinValue.
                LoadChild(Child.IntakeHistoryMoment);
                if (IntakeHistoryMoment == null)
                    return DateTime.MinValue;
                return IntakeHistoryMoment.Date;
            }
        }

        [ManyToOne]
        public IntakeHistoryMoment IntakeHistoryMoment { get; set; }

        [ManyToOne]
        public ILocalUserProduct Product { get; set; }

        public IntakeHistoryProduct()
        {
        }

        /// <summary>
        /// Each case fills a reference only when it is still null and selfIsSaved is true, so a
        /// value assigned in memory is never replaced by a database read. The moment case also
        /// needs a non-null Id.
        /// </summary>
        protected override void LoadChild(Child child, bool selfIsSaved)
        {
            switch (child)
            {
                case Child.IntakeHistoryMoment:
                    if (Id != null)
                        LoadHistoryMoment(selfIsSaved);
                    break;
                case Child.UserProduct:
                    LoadUserProduct(selfIsSaved);
                    break;
            }
        }

        void LoadHistoryMoment(bool selfIsSaved)
        {
            if (selfIsSaved && IntakeHistoryMoment == null)
            {
                IntakeHistoryMoment = SynchedBase<IntakeHistoryMoment, IntakeHistoryMomentTable, IntakeHistoryMomentTable.Child>.Get(HistoryMomentId);
            }
        }

        private void LoadUserProduct(bool selfIsSaved)
        {
            if (selfIsSaved && Product == null)
            {
                // Looks the product up by UserMedicineId, the key that SetProduct stores.
                Product = SynchedBase<UserProduct, UserProductTable, UserProductTable.Child>.Get(this.UserMedicineId);
            }
        }

        /// <summary>
        /// Copies display data from the user product, so the history row can show name, brand,
        /// colour, unit and strength without loading the product. If reading Name throws, the
        /// localized unknown text is used instead.
        /// </summary>
        public void SetProduct(ILocalUserProduct userProduct)
        {
            Product = userProduct;
            UserMedicineId = userProduct.Id;

            try
            {
                Name = userProduct.Name;
            }
            catch
            {
                Name = AppResources.EffectUnknown;
            }
            // When the product has a non-empty Brand, the Brand column receives the name just read
            // and Name receives BrandLabelText. Otherwise Name is kept and Brand gets
            // BrandLabelText.
            if (userProduct.Product != null && !string.IsNullOrEmpty(userProduct.Product.Brand))
            {
                this.Brand = Name;
                Name = userProduct.BrandLabelText;
            }
            else
            {
                this.Brand = userProduct.BrandLabelText;
            }
            // The unit depends on Amount, so the amount present at this point decides it.
            // SetAmount recomputes the unit later.
            UnitType = userProduct.Unit(Amount);
            Color = userProduct.Color;
            IsOwnProduct = userProduct.Type == UserProductType.Own;
            Strength = userProduct.Strength;
        }

        public void SetAmount(float amount)
        {
            Amount = amount;
            // Loads the product if needed so the unit can be recomputed for the new amount. If no
            // product is found, UnitType keeps its old value.
            LoadChild(Child.UserProduct);
            if (Product != null)
                UnitType = Product.Unit(amount);
        }

        public bool CanDelete()
        {
            // Once an entry has been answered either way, or deleted through this instance, it can
            // no longer be deleted.
            return !Taken && !NotTaken && !DidDelete;
        }

        public override void Delete()
        {
            base.Delete();
            DidDelete = true;
        }

        /// <summary>
        /// Flips Taken and keeps the two flags exclusive, because becoming taken clears NotTaken.
        /// Both filled-in dates are stamped with local time. With checkStock true, the new Taken
        /// value and Amount are passed to the stock update.
        /// </summary>
        async Task ToggleTaken(StockDaysLeftDelegate stockDaysLeftDelegate, bool checkStock = true)
        {
            LoadChild(Child.UserProduct);
            Taken = !Taken;
            if (Taken && NotTaken)
            {
                NotTaken = false;
            }
            FilledInDate = DateTime.Now;
            FilledInRegistrationDate = DateTime.Now;
            if (checkStock)
            {
                var controller = new StockController(Product);
                await controller.UpdateStock(stockDaysLeftDelegate, Taken, Amount);
            }
        }

        async Task ToggleNotTaken(StockDaysLeftDelegate stockDaysLeftDelegate)
        {
            // Loads every child, which includes the product needed if ToggleTaken updates stock.
            LoadChildren();
            NotTaken = !NotTaken;
            // Both flags being set means the entry was taken before. Toggling Taken turns it off
            // and runs the stock update, and ToggleTaken stamps the dates itself.
            if (Taken && NotTaken)
            {
                await ToggleTaken(stockDaysLeftDelegate);
            }
            else
            {
                FilledInDate = DateTime.Now;
            }
        }


        /// <summary>
        /// Counts entries from midnight 14 days ago up to now. Day dates are compared as seconds
        /// since 1970, and the upper bound adds the moment's hour and minute, so moments later
        /// today are excluded. Example: a moment at 20:30 today is d.Date + 73800 and is not
        /// counted at 18:00.
        /// </summary>
        public static int TotalMedicineCount()
        {
            DateTime start = DateTime.Today.AddDays(-14);
            DateTime end = DateTime.Now;
            return ExecuteScalar<int>("SELECT COUNT(*) FROM " +
                "(HistoryMedicine m INNER JOIN HistoryMoment mo ON m.HistoryMomentId = mo.ID)" +
                " INNER JOIN HistoryDay d ON mo.HistoryDayId = d.ID " +
                "WHERE d.Date >= ? AND (d.Date + mo.Hour * 3600 + mo.Minute * 60) <= ?",
                new object[] { start.SecondsSince1970(), end.SecondsSince1970() });
        }

        /// <summary>
        /// Uses the same window and join as TotalMedicineCount, limited to rows with Taken = 1.
        /// </summary>
        public static int TotalTakenCount()
        {
            DateTime start = DateTime.Today.AddDays(-14);
            DateTime end = DateTime.Now;
            return ExecuteScalar<int>("SELECT COUNT(*) FROM " +
                "(HistoryMedicine m INNER JOIN HistoryMoment mo ON m.HistoryMomentId = mo.ID)" +
                " INNER JOIN HistoryDay d ON mo.HistoryDayId = d.ID " +
                "WHERE m.Taken = 1 AND d.Date >= ? AND (d.Date + mo.Hour * 3600 + mo.Minute * 60) <= ?",
                new object[] { start.SecondsSince1970(), end.SecondsSince1970() });
        }

        /// <summary>
        /// Returns a ratio in the range 0..1; an empty window returns 0 instead of dividing by
        /// zero. Example: 3 taken of 4 gives 0.75.
        /// </summary>
        public static double TakenPercentage()
        {
            var total = TotalMedicineCount();
            if (total == 0)
                return 0;
            return TotalTakenCount() * 1.0 / total;
        }






        /// <summary>
        /// Unlike TotalMedicineCount, this compares only the day's start with now (d.Date &lt;
        /// now), so every moment of today counts whatever its time.
        /// </summary>
        public static int TotalCountOfMedicine(UserProduct medicine)
        {
            DateTime start = DateTime.Today.AddDays(-14);
            DateTime end = DateTime.Now;
            return ExecuteScalar<int>("SELECT COUNT(*) FROM HistoryMedicine m " +
                "INNER JOIN HistoryMoment mo ON m.HistoryMomentId = mo.ID " +
                "INNER JOIN HistoryDay d ON mo.HistoryDayId = d.ID " +
                "WHERE m.UserMedicineId = ? AND d.Date >= ? AND d.Date < ?",
                                      new object[] { medicine.Id, start.SecondsSince1970(), end.SecondsSince1970() });
        }

        public static int TotalTakenCountOfMedicine(UserProduct medicine)
        {
            DateTime start = DateTime.Today.AddDays(-14);
            DateTime end = DateTime.Now;
            return ExecuteScalar<int>("SELECT COUNT(*) FROM HistoryMedicine m " +
                "INNER JOIN HistoryMoment mo ON m.HistoryMomentId = mo.ID " +
                "INNER JOIN HistoryDay d ON mo.HistoryDayId = d.ID " +
                "WHERE m.UserMedicineId = ? AND d.Date >= ? AND d.Date < ? AND m.Taken = 1",
                      new object[] { medicine.Id, start.SecondsSince1970(), end.SecondsSince1970() });
        }

        /// <summary>
        /// Per-product variant: it returns 0 when the product has no entries in the window, and
        /// otherwise taken divided by total.
        /// </summary>
        public static double TakenPercentageOfMedicine(UserProduct medicine)
        {
            var total = TotalCountOfMedicine(medicine);
            if (total == 0)
                return 0;
            return TotalTakenCountOfMedicine(medicine) * 1.0 / total;
        }





        /// <summary>
        /// The window starts at midnight numDays days ago. Because numDays is a double, a
        /// fractional value moves the start within a day.
        /// </summary>
        public static int TotalProducts(double numDays = 14)
        {
            var start = DateTime.Today.AddDays(-numDays);
            var end = DateTime.Now;
            return ExecuteScalar<int>("SELECT COUNT(*) FROM " +
                "HistoryMedicine m JOIN HistoryMoment mo " +
                "ON m.HistoryMomentId = mo.ID " +
                "INNER JOIN HistoryDay d ON mo.HistoryDayId = d.ID " +
                "WHERE d.Date >= ? AND d.Date < ?",
                                      new object[] { start.SecondsSince1970(), end.SecondsSince1970() });
        }

        public static int TotalTakenProducts(double numDays = 14)
        {
            var start = DateTime.Today.AddDays(-numDays);
            var end = DateTime.Now;
            return ExecuteScalar<int>("SELECT COUNT(*) FROM " +
                "HistoryMedicine m JOIN HistoryMoment mo " +
                "ON m.HistoryMomentId = mo.ID " +
                "INNER JOIN HistoryDay d ON mo.HistoryDayId = d.ID " +
                "WHERE d.Date >= ? AND d.Date < ? AND m.Taken = 1",
                                      new object[] { start.SecondsSince1970(), end.SecondsSince1970() });
        }

        /// <summary>
        /// Example: 9 taken of 12 entries gives 0.75; no entries gives 0.
        /// </summary>
        public static double TakenProductsPercentage(double numDays)
        {
            var total = TotalProducts(numDays);
            if (total == 0)
                return 0;
            return TotalTakenProducts(numDays) * 1.0 / total;
        }

        /// <summary>
        /// Returns a completed task when Taken already has the requested value. Otherwise the flags
        /// and dates are flipped synchronously before returning, with the stock step suppressed.
        /// The stock update, analytics event, save and moment check then run in a thread-pool task.
        /// preventMomentFilledInCheck skips the parent moment's check.
        /// </summary>
        public Task SetTaken(bool taken, StockDaysLeftDelegate stockDaysLeftDelegate, bool preventMomentFilledInCheck = false)
        {
            if (taken != Taken)
            {
                ToggleTaken(stockDaysLeftDelegate, false).GetAwaiter().GetResult();
                return Task.Run(async () =>
                {
                    {
                        // Passes the already-toggled Taken value and Amount, so the stock update
                        // sees the new state.
                        var stockController = new StockController(Product);
                        await stockController.UpdateStock(stockDaysLeftDelegate, Taken, Amount);
                    }
                    AnalyticsLoggerDelegate.LogEvent?.Invoke("medicine_set_taken");
                    Save();
                    if (!preventMomentFilledInCheck)
                    {
                        LoadChild(Child.IntakeHistoryMoment);
                        IntakeHistoryMoment?.CheckAllMedicineFilledIn();
                    }
                });
            }
            else
            {
                return Task.CompletedTask;
            }
        }

        /// <summary>
        /// Does nothing when NotTaken already matches. The continuation runs after SaveAsync
        /// finishes, whatever its outcome, and checks the parent moment unless
        /// preventMomentFilledInCheck is set.
        /// </summary>
        public async Task SetNotTaken(bool notTaken, StockDaysLeftDelegate stockDaysLeftDelegate, bool preventMomentFilledInCheck = false)
        {
            if (notTaken != NotTaken)
            {
                await ToggleNotTaken(stockDaysLeftDelegate);
                AnalyticsLoggerDelegate.LogEvent?.Invoke("medicine_set_notTaken");
                await SaveAsync().ContinueWith(t =>
                {
                    if (!preventMomentFilledInCheck)
                    {
                        LoadChild(Child.IntakeHistoryMoment);
                        IntakeHistoryMoment?.CheckAllMedicineFilledIn();
                    }
                }, TaskContinuationOptions.RunContinuationsAsynchronously);
            }
        }

        /// <summary>
        /// Converts a 0..1 ratio to a whole percent string. Math.Round rounds halves to even by
        /// default, so 0.125 gives "12" and 0.375 gives "38".
        /// </summary>
        public static string PercentageToString(double percentage)
        {
            return Math.Round(percentage * 100).ToString();
        }

        public static bool ShowStatistics()
        {
            // Statistics are shown once at least 1% of the entries in the 14-day window were
            // taken. With no entries the ratio is 0 and they stay hidden.
            return TakenPercentage() >= 0.01;
        }
    }
}
