using System.Collections.Generic;
using System.Threading.Tasks;
using SelmeTia;
using SelmeTia.Models.Intakes;
using SelmeTia.Models.UserDB.Schedule;
using SelmeTia.ViewModels.Schedule;
using Microsoft.WindowsAzure.MobileServices.Sync;
using SelmeTia.Models.UserDB;
using static SelmeTia.Services.DependencyInitializer;

namespace SelmeTia.Services
{
    /// <summary>
    /// Disable has the same value as DisableSchedule, so a switch cannot list both, and ToString
    /// may give either name.
    /// </summary>
    public enum PrescriptionSetupSectionType { StartStop, Frequency, Moments, DisableSchedule, Disable = DisableSchedule };
    public enum DosesInputType { Constant, Variable, AtIntake, OnSchedule }
    /// <summary>
    /// Customized has the same value as Weekly, so any check for Weekly also matches it.
    /// PrescriptionSetupService indexes its option arrays by this value: Daily 0, Weekly 1, Monthly
    /// 2.
    /// </summary>
    public enum IntakeFrequencyType { Daily, Weekly, Monthly, Customized = Weekly }
    public enum MonthSelectionType { NumberedDay, WeekDay }

    public interface IPrescriptionSetupService
    {
        /// <summary>
        /// selectedMoments holds moment ids. The implementation gives each listed moment that has
        /// no amount an amount of 1.
        /// </summary>
        void Reload(ConstructorType type, string id, string[] selectedMoments=null);
        Task<string> Save();

        string PeriodString { get; }
        string PeriodStringExtended { get; }
        string StartDateStringExtended { get; }
        string EndDateStringExtended { get; }

        ILocalUserProduct UserProduct { get; }
        string MedicineName { get; }
        string MedicineSubtitle { get; }

        bool HasSchedule { get; set; }
        Date StartDate { get; set; }
        Date EndDate { get; set; }

        DosesInputType DosesInputType { get; set; }
        List<MomentData> MomentData { get; }
        void AddMoment(Moment moment, float amount = 0f);
        void SortMoments();

        string[] FrequencyOptions {get;}
        IntakeFrequencyType SelectedFrequencyType { get; set; }

        int Frequency { get; set; }

        string FrequencySummary { get; }
        string FrequencySummaryExtended { get; }
        string FrequencySummaryString { get; }

        int ActiveMomentsCount { get; }

        /// <summary>
        /// Seven entries, with index 0 being Monday.
        /// </summary>
        bool[] SelectedDays { get; set; }
    }

    /// <summary>
    /// Creates a Prescription based on the UserProduct
    /// </summary>
    public enum ConstructorType
    {
        /// <summary>
        /// Constructor should create a Prescription based on the provided UserProduct
        /// </summary>
        UserProduct,

        /// <summary>
        /// Constructor should load the currently active Prescription based on the provided Prescription
        /// </summary>
        Prescription,

        // Older names: a new schedule is made for a user product, an existing one is edited.
        Create = UserProduct,
        Manually = UserProduct,
        ByUserProductId = UserProduct,
        NewUserProduct = UserProduct,
        Edit = Prescription
    }
}
