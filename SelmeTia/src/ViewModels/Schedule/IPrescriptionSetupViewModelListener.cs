/*
 * Change notifications for prescription setup: dates, frequency, moments, edited state, schedule
 * and summary.
 */
namespace SelmeTia.ViewModels.Schedule
{
    public interface IPrescriptionSetupViewModelListener
    {
        void StartStopUpdated();
        void FrequencyUpdated();
        void MomentsUpdated();
        void EditedChanged();
        void ScheduleEnabled();
        void SummaryUpdated();
    }
}
