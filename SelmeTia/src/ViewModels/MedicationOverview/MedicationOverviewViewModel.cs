/*
 * Builds the list of the user's medicines for the overview screen. Reload reads every user product
 * on a background task and derives titles, stock text and a low-stock flag. It keeps only records
 * linked to a product or of the Own type, sorts them by title and records their ids in that order.
 * Save compares UserProductIds with the current Medicines list and deletes each stored user
 * product whose id is no longer in the list, so removing a Medicine and then calling Save deletes
 * it.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using SelmeTia.Models.UserDB;
using SelmeTia.Controllers;
using SelmeTia.Api;

namespace SelmeTia.ViewModels.MedicationOverview
{
    public class MedicationOverviewViewModel : ViewModel
    {
        public List<Medicine> Medicines { get; set; } = new List<Medicine>(0);
        public string PlaceholderTitle { get; } = MedicineResources.MedicineOverviewPlaceholderTitle;
        public string PlaceholderBody { get; } = MedicineResources.MedicineOverviewPlaceholderBody;
        public string PlaceholderButtonTitle { get; } = MedicineResources.MedicineOverviewPlaceholderButtonTitle;
        public bool UsesStock { get; set; } = true;
        public List<string> UserProductIds { get; private set; } = new List<string>(0);
        private readonly object SaveLock = new object();

        public override async Task Reload()
        {
            List<Medicine> newMedicineList = new List<Medicine>();
            List<string> newProductIdsList = new List<string>();

            await Task.Run(() =>
			{
				var userProducts = UserProduct.GetAll();

				foreach (UserProduct userProduct in userProducts)
				{
					// Without stock tracking, every product counts as having enough.
					bool stockIsEnough = true;

					if (UsesStock)
					{
						var stockController = new StockController(userProduct);
						stockIsEnough = stockController.HasMoreStockThanReminder();
					}

					var product = userProduct.Product;
					string title = null, subTitleLeft = null;

					if (product != null)
					{
						// The brand decides which text leads. With a brand, the brand label text
						// is the title and the name is the subtitle; without one they swap.
						title = product.Brand.IsNullOrEmpty() ? userProduct.Name : userProduct.CleanBrandLabelText;
						subTitleLeft = product.Brand.IsNullOrEmpty() ? userProduct.CleanBrandLabelText : userProduct.Name;
					}
					else if (userProduct.Type == UserProductType.Own)
					{
						title = userProduct.OwnName;
						subTitleLeft = userProduct.CleanBrandLabelText;
					}

					// A nickname becomes the title and moves the previous title into the left
					// subtitle.
					if (!userProduct.Nickname.IsNullOrEmpty())
					{
						subTitleLeft = title;
						title = userProduct.Nickname;
					}

					if (product != null || userProduct.Type == UserProductType.Own)
					{
						// Negative stock shows "-" and always counts as enough left. Stock 150
						// shows "99+" on iOS and "150" elsewhere.
						newMedicineList.Add(new Medicine(userProduct)
						{
							Title = title,
							SubtitleLeft = subTitleLeft ?? "",
							SubtitleRight = userProduct.Strength ?? "",
							Color = userProduct.Color,
							StockCount = userProduct.Stock >= 0 ? (userProduct.Stock > 99 && MedApi.Platform == Platform.iOS ? "99+" : userProduct.Stock.ToString()) : "-",
							StockLabel = userProduct.UnitAbbreviation,
							HasEnoughLeft = userProduct.Stock < 0 || stockIsEnough
						});
					}
				}

				// Ids are collected after sorting, so UserProductIds follows the displayed order.
				newMedicineList = newMedicineList.OrderBy(med => med.Title).ToList();

				foreach (var item in newMedicineList)
				{
					newProductIdsList.Add(item.UserProductId);
				}
			});

			// Both lists are replaced together after the background work ends.
			Medicines = newMedicineList;
            UserProductIds = newProductIdsList;
        }

        public override async Task Save()
        {
            await Task.Run(() =>
            {
                // The lock runs Save calls one at a time, so a later call sees the ids an earlier
                // one already removed.
                lock (SaveLock)
                {
                    // Equal counts are taken to mean nothing was removed. With ids A, B, C and
                    // medicines A, C, only B is deleted.
                    if (UserProductIds.Count != Medicines.Count)
                    {
                        var removeProductIds = new List<string>(UserProductIds);

                        foreach (var medicine in Medicines)
                        {
                            removeProductIds.Remove(medicine.UserProductId);
                        }

                        foreach (var item in removeProductIds)
                        {
                            // Each removed id is deleted from storage and dropped from
                            // UserProductIds, which brings the counts back in line.
                            UserProduct.Get(item).Delete();
                            UserProductIds.Remove(item);
                        }
                    }
                }
            });
        }
    }

    public class Medicine
    {
        public Medicine(UserProduct userProduct)
        {
            UserProductId = userProduct.Id;
            UserProduct = userProduct;
        }

        public string UserProductId { get; private set; }
        public UserProduct UserProduct { get; private set; }
        public string Title { get; set; }
        public string SubtitleLeft { get; set; }
        public string SubtitleRight { get; set; }
        public string StockCount { get; set; }
        public string StockLabel { get; set; }
        public string Color { get; set; }
        public bool HasEnoughLeft { get; set; }
    }
}
