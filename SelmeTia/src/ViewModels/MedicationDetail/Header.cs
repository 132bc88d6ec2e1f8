/*
 * Assembles the title block at the top of a medication detail screen from one of three sources: a
 * catalogue product, a product the user added, or a prescription setup view model. Each factory
 * copies the matching texts. Only the user-product variant turns on the one-time intake button.
 */
using SelmeTia.Models.MedicineDB;
using SelmeTia.Models.UserDB;
using SelmeTia.ViewModels.Schedule;

namespace SelmeTia.ViewModels.MedicationDetail
{
	public class Header
	{
		public string Title { get; private set; }
		public string SubTitle { get; private set; }
		public string DrivingAbilityTitle { get; private set; }
		/// <summary>
		/// True only when a factory set the title, which the product factories do when
		/// DrivingAbility is 1.
		/// </summary>
		public bool ShowDrivingAbility => !DrivingAbilityTitle.IsNullOrEmpty();
		public bool ShowOneTimeIntakeButton { get; private set; }
		public string Color { get; private set; } = "";

		public static Header ForProduct(Product product)
		{
			// Every field tolerates a null product and becomes null.
			return new Header
			{
				Title = product?.Title,
				DrivingAbilityTitle = product?.DrivingAbility == 1 ? MedicineResources.MedicineDetailDrivabilityInfluence : null,
				SubTitle = product?.SubTitle,
				ShowOneTimeIntakeButton = false
			};
		}

		public static Header  ForProduct(ILocalUserProduct userProduct)
		{
			// A nickname leads, with the title in brackets: nickname "Morning" and title "X" give
			// "Morning (X)". Without a nickname the plain title is used.
			var title = userProduct.Nickname.IsNullOrEmpty() ? userProduct.Title : $"{userProduct.Nickname} ({userProduct.Title})";

			return new Header
			{
				Title = title,
				Color = userProduct.Color,
				DrivingAbilityTitle = userProduct.Product?.DrivingAbility == 1 ? MedicineResources.MedicineDetailDrivabilityInfluence : null,
				SubTitle = userProduct.SubTitle,
				ShowOneTimeIntakeButton = true
			};
		}

		public static Header ForPrescriptionSetupViewModel(PrescriptionSetupViewModel prescriptionSetupViewModel)
		{
			return new Header
			{
				Title = prescriptionSetupViewModel.Title,
				Color = prescriptionSetupViewModel.Color,
				SubTitle = prescriptionSetupViewModel.SubTitle
			};
		}
	}
}
