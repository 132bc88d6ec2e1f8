using System;
using System.Threading.Tasks;
using SelmeTia;
using SelmeTia.Models;
using System.Collections.Generic;
using SelmeTia.Models.UserDB;
using SmartFormat;
using Autofac;

namespace SelmeTia.Services
{
    //Used to return the "real" taken amount from the <see cref="TakenAmountEditor"/>
    public struct TakenAmountResult
    {
        /// <summary>
        /// Canceled must remain the first member, because a default TakenAmountResult then reads as
        /// canceled.
        /// </summary>
        public enum ResultType
        {
            /// <summary>
            /// The user canceled the dialog, so nothing must be done.
            /// </summary>
            Canceled, 
            /// <summary>
            /// The intakes have been taken
            /// </summary>
            Taken
        }

        /// <summary>
        /// Default struct value: Type is Canceled and TakenProductAmounts is null.
        /// </summary>
        public static readonly TakenAmountResult CanceledResult = new TakenAmountResult();

        public ResultType Type { get; set; }

        /// <summary>
        /// The <see cref="TakenProductAmount"/>s, or null if <see cref="Type"/> isn't <see cref="ResultType.Taken"/>
        /// </summary>
        public List<TakenProductAmount> TakenProductAmounts { get; set; }
    }

    public class IntakeService : BaseService<IntakeService>, IIntakeService
    {
        public IntakeService() : base() { }

        /// <summary>
        /// Asks the requester for the taken amounts and applies them to the history products.
        /// </summary>
        public async Task RequestTakenAmount(List<IntakeHistoryProduct> historyProducts, ITakenAmountRequester requester, StockDaysLeftDelegate stockDaysLeftDelegate)
        {
            //Request taken amount from the user
            TakenAmountResult result = await requester.RequestTakenAmount(historyProducts);

            //Handle the result
            switch (result.Type)
            {
                // Only a Taken result changes anything; a canceled result leaves every product
                // untouched.
                case TakenAmountResult.ResultType.Taken:
                    // TakenProductAmounts must not be null when Type is Taken.
                    foreach (TakenProductAmount takenProductAmount in result.TakenProductAmounts)
                    {
                        IntakeHistoryProduct historyProduct = takenProductAmount.HistoryProduct;
                        float amount = takenProductAmount.Amount;

                        //Apply the taken amount
                        historyProduct.SetAmount(amount);

                        //Store the product that has been taken
                        historyProduct.SetTaken(true, stockDaysLeftDelegate, false);
                    }
                    break;
            }
        }
    }
}
