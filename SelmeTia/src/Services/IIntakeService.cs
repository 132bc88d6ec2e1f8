using System.Collections.Generic;
using System.Threading.Tasks;
using SelmeTia.Models.UserDB;
using SelmeTia.Models.UserDB.Schedule;
using SelmeTia.ViewModels.Schedule;
using Newtonsoft.Json;
using static SelmeTia.Services.DependencyInitializer;

namespace SelmeTia.Services
{
    public interface IIntakeService
    {
        /// <summary>
        /// Request, save, and return the amount that the user has actually taken.
        /// Depending on the product type and settings it might adjust the history products.
        /// Leaves history products unchanged if action is cancelled or the user choose something in the middle (e.g. level that does not exist for MeltTabs)
        /// </summary>
        Task RequestTakenAmount(List<IntakeHistoryProduct> historyProducts, ITakenAmountRequester requester, StockDaysLeftDelegate stockDaysLeftDelegate);
    }

    /// <summary>
    /// Passed to IIntakeService.RequestTakenAmount, which gets the amounts through it.
    /// </summary>
    public interface ITakenAmountRequester
    {
        Task<TakenAmountResult> RequestTakenAmount(List<IntakeHistoryProduct> historyProducts);
    }

    /// <summary>
    /// A struct, so each assignment copies it, and changing Amount on a copy leaves the original
    /// unchanged.
    /// </summary>
    public struct TakenProductAmount
    {
        public IntakeHistoryProduct HistoryProduct;
        public float Amount;
    }
}
