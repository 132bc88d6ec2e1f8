/*
 * Formats a user product's stock for display: the count, or "-" when Stock is negative, plus the
 * unit word chosen for that count.
 */
using SelmeTia.Models.UserDB;

namespace SelmeTia.ViewModels.MedicationDetail
{
	public class Stock
	{
		public string Amount { get; private set; }
		public string Description { get; private set; }
		public ILocalUserProduct UserProduct { get; private set; }

		public static Stock ForProduct(ILocalUserProduct userProduct)
		{
			return new Stock
			{
				Amount = userProduct.Stock >= 0 ? userProduct.Stock.ToString() : "-",
				Description = $"{userProduct.Unit(userProduct.Stock)} over",
				UserProduct = userProduct
			};
		}
	}
}
