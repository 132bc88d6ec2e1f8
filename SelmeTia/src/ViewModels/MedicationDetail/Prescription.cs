/*
 * Display record for one prescription row: its id, title, schedule and amount texts.
 */
namespace SelmeTia.ViewModels.MedicationDetail
{
	public class Prescription
	{
		public string PrescriptionId;
		public string Title;
		public string ScheduleTitle;
		public string ScheduleString;
		public string AmountTitle;
		public string AmountString;
	}
}
