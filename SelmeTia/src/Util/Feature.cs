/*
 * Feature switches: one compile-time constant and two Android checks against MedApi.Platform.
 */
using SelmeTia.Api;

namespace SelmeTia.Util
{
	public static class Feature
	{
		public const bool ShowDoseSelectionOnIntake = false;

		public static bool UseMedicineMediaCategories => MedApi.Platform == Api.Platform.Android;

		/// <summary>
		/// Evaluated once, at type initialisation. Being a plain static field, it can be reassigned
		/// at runtime, whereas UseMedicineMediaCategories rereads the platform on every access.
		/// </summary>
		public static bool CustomStockNotifications = (MedApi.Platform == Api.Platform.Android);
	}
}
