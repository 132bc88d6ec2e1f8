/*
 * Wraps one intake history product for display in an amount dialog. At construction it copies the
 * title, subtitle, colour and a short code from the product and keeps an editable amount. Because
 * the unit label depends on the amount, it is recomputed whenever the amount changes.
 */
using SelmeTia.Models.UserDB;

namespace SelmeTia.ViewModels.Schedule
{
	public class MedicineAmountViewModel
	{
		public readonly IntakeHistoryProduct HistoryProduct;

		public readonly string Code;
		public readonly string Title;
        public readonly string SubTitle;
		public readonly string Color;
        public string Unit
        {
            get;
            private set;
        }

        private float _amount;

        public float Amount
        {
            get
            {
                return _amount;
            }
        }

        public string AmountString
        {
			get
			{
				return Amount.ToString();
			}
        }

        /// <summary>
        /// This is the only way to change the amount after construction, and it recomputes Unit so
        /// the label matches the new value.
        /// </summary>
        public void SetAmount(float amount)
        {
            _amount = amount;
			Unit = HistoryProduct.Product.Unit(Amount);
		}

        public MedicineAmountViewModel(IntakeHistoryProduct historyProduct)
		{
            HistoryProduct = historyProduct;
            var product = historyProduct.Product;
			// A null Title makes the `?.` comparison false, so Code becomes empty instead of
			// throwing.
			Code = product.Title?.Length > 0 ? product.Title.UnicodeSafeSubstring(0, 1) : "";
			Title = product.NicknameAdaptedTitle;
            // The subtitle joins the product's adapted subtitle with the strength recorded on the
            // history entry.
            SubTitle = $"{product.NicknameAdaptedSubTitle}, {historyProduct.Strength}";
            // The amount starts from the history entry, and Unit below is computed from it, so
            // this assignment must come first.
            _amount = historyProduct.Amount;
			Color = product.Color;
			Unit = product.Unit(Amount);
		}
	}
}
