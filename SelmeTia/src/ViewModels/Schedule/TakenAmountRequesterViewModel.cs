/*
 * Backs a dialog asking how much of each medicine is taken, with the medicines listed in title
 * order. The result is delivered through ResultTask, which completes when one of the two button
 * actions runs. OK returns a Taken result holding each medicine's current amount, while cancel
 * returns the shared canceled result. Accept and Dismiss invoke those same actions, so callers can
 * await ResultTask however the dialog is closed.
 */
using System.Threading.Tasks;
using System;
using SelmeTia.Models.UserDB;
using System.Collections.Generic;
using System.Linq;
using SelmeTia.Services;

namespace SelmeTia.ViewModels.Schedule
{
	public class TakenAmountRequesterViewModel
	{
        public string Title = "Hoeveel neemt u in?";
        public string Message = "Hoeveel neemt u in van de volgende medicijnen?";

        public ButtonViewModel PositiveButton;
        public ButtonViewModel NegativeButton;
        public List<MedicineAmountViewModel> Medicines;

        public Task<TakenAmountResult> ResultTask
        {
            get
            {
                return _taskCompletion.Task;
            }
        }

        /// <summary>
        /// The task can complete only once, so a second SetResult, for example Accept after
        /// Dismiss, throws InvalidOperationException.
        /// </summary>
        TaskCompletionSource<TakenAmountResult> _taskCompletion = new TaskCompletionSource<TakenAmountResult>();

        public TakenAmountRequesterViewModel(List<IntakeHistoryProduct> medicines)
        {
            Medicines = medicines.Select((m) => new MedicineAmountViewModel(m)).ToList();
            // Ordinal comparison sorts by code point, so "Zinc" comes before "aspirin" because
            // uppercase letters sort first.
            Medicines.Sort((m1, m2) => string.Compare(m1.Title, m2.Title, StringComparison.Ordinal));

            PositiveButton = new ButtonViewModel
            {
                Title = "OK",
                ClickAction = () => {
                    // Amounts are read at the moment OK runs, so changes made through SetAmount
                    // before then are included.
                    _taskCompletion.SetResult(new TakenAmountResult()
                    {
                        Type = TakenAmountResult.ResultType.Taken,
                        TakenProductAmounts = Medicines.Select((m) => new TakenProductAmount()
                        {
                            HistoryProduct = m.HistoryProduct,
                            Amount = m.Amount
                        }).ToList()
                    });
                }
            };

            NegativeButton = new ButtonViewModel
            {
                Title = "ANNULEER",
                ClickAction = () => {
                    // The canceled result carries no product amounts built from Medicines.
                    _taskCompletion.SetResult(TakenAmountResult.CanceledResult);
                }
            };
        }

        public void Accept()
        {
            // Runs the same completion as pressing OK.
            PositiveButton.ClickAction();
        }

        public void Dismiss()
        {
            // Runs the same completion as pressing cancel.
            NegativeButton.ClickAction();
        }
    }
}
