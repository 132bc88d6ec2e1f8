/*
 * Read-only views that the prescription setup screen binds to, one class per section. Each class
 * holds the same PrescriptionSetupService instance it was given and reads it again on every
 * property get. Because of that, a change the view model writes into the service shows up here as
 * soon as the matching update event makes the view re-read. The only state these classes keep
 * themselves is FrequencyContent.DisplayMoreOptions.
 */
using System;
using SelmeTia.Services;
using SelmeTia.Util;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace SelmeTia.ViewModels.Schedule
{
    /// <summary>
    /// Exposes whether the prescription currently has an intake schedule, for the section that
    /// switches the schedule on or off.
    /// </summary>
    [SuppressMessage("ReSharper", "CheckNamespace")]
    public class DisableScheduleContent
    {
        private readonly PrescriptionSetupService _prescriptionSetupService;

        // constructor

        public DisableScheduleContent(PrescriptionSetupService prescriptionSetupService)
        {
            _prescriptionSetupService = prescriptionSetupService;
        }

        // properties

        public bool HasSchedule => _prescriptionSetupService.HasSchedule;
    }

    public class StartStopContent
    {
        private readonly PrescriptionSetupService _prescriptionSetupService;

        // constructor

        public StartStopContent(PrescriptionSetupService prescriptionSetupService)
        {
            _prescriptionSetupService = prescriptionSetupService;
        }

        public bool HasSchedule => _prescriptionSetupService.HasSchedule;
        /// <summary>
        /// Because of the trailing &amp;&amp; false this is false whatever the service reports.
        /// Every Hidden flag the view model computes from it in Reload therefore comes out false.
        /// </summary>
        public bool ScheduleCanBeDisabled => _prescriptionSetupService.ScheduleCanBeDisabled && false; // Was for dev-purposes only and shouldn't have permanence yet.

        public Date StartDate => _prescriptionSetupService.StartDate;

        public string StartDateString => _prescriptionSetupService.StartDateString;

        public Date EndDate => _prescriptionSetupService.EndDate;

        public string EndDateString => _prescriptionSetupService.EndDateString;
    }

    public class FrequencyContent
    {
        private PrescriptionSetupService _prescriptionSetupService;

        // constructor

        public FrequencyContent(PrescriptionSetupService prescriptionSetupService)
        {
            _prescriptionSetupService = prescriptionSetupService;
        }

        // properties

        public IntakeFrequencyType FrequencyType => _prescriptionSetupService.SelectedFrequencyType;

        public int Frequency => _prescriptionSetupService.Frequency;

        public bool[] SelectedDays => _prescriptionSetupService.SelectedDays;

        public MonthSelectionType MonthSelectionType => _prescriptionSetupService.MonthSelectionType;

        /// <summary>
        /// Unlike the other texts, the header comes from the static resources and not from the
        /// service.
        /// </summary>
        public string DosesInputTypeHeader => PrescriptionResources.DosesInputTypHeader;
        public string DosesInputTypeExplanation => _prescriptionSetupService.DosesInputTypeExplanation;

        /// <summary>
        /// Weekly frequency shows the weekday picker and monthly shows the month-selection picker;
        /// other types show neither.
        /// </summary>
        public bool ShowDaySelection => FrequencyType == IntakeFrequencyType.Weekly;

        public bool ShowMonthSelection => FrequencyType == IntakeFrequencyType.Monthly;

        /// <summary>
        /// Both extra option blocks need the more-options toggle to be on and the option to be
        /// available.
        /// </summary>
        public bool ShowStopWeekOptions => DisplayMoreOptions && _prescriptionSetupService.CanChooseStopWeek;

        /// <summary>
        /// Variable amounts are offered only when the service allows more than one doses input
        /// type.
        /// </summary>
        public bool ShowVariableAmountOptions => DisplayMoreOptions && PossibleInputTypes.Length > 1;

        /// <summary>
        /// Ignores DisplayMoreOptions and tells whether the toggle would reveal anything at all.
        /// </summary>
        public bool HasMoreOptions => _prescriptionSetupService.CanChooseStopWeek || PossibleInputTypes.Length > 1;

        /// <summary>
        /// This flag is kept in the content object, so it resets to false whenever Reload builds a
        /// new FrequencyContent.
        /// </summary>
        public bool DisplayMoreOptions;

        public DosesInputType[] PossibleInputTypes => _prescriptionSetupService.PossibleInputTypes;

        public DosesInputType DosesInputType => _prescriptionSetupService.DosesInputType;

        public string FrequencyTypeString => _prescriptionSetupService.FrequencyTypeString;

        public string FrequencyString => _prescriptionSetupService.FrequencyString;

        public string[] FrequencyTypeOptions => _prescriptionSetupService.FrequencyTypeOptions;

        public string[] MonthSelectionOptions => _prescriptionSetupService.MonthSelectionOptions;

        /// <summary>
        /// Converted from the service's Date through the implicit operator, so the value is
        /// midnight UTC.
        /// </summary>
        public DateTime StartDate => _prescriptionSetupService.StartDate;

        public List<StopWeekCycle> StopWeekCycles => _prescriptionSetupService.StopWeekCycles;

        public string StopWeekCycleText => _prescriptionSetupService.StopWeekCycleText;

        public string Summary => _prescriptionSetupService.FrequencySummary;
    }

    /// <summary>
    /// MomentData returns the service's own list, so the items the view model finds through it and
    /// edits are the ones the service saves.
    /// </summary>
    public class MomentsContent
    {
        private PrescriptionSetupService _prescriptionSetupService;

        public bool[] SelectedDays => _prescriptionSetupService.SelectedDays;

        public DosesInputType DosesInputType => _prescriptionSetupService.DosesInputType;

        public List<MomentData> MomentData => _prescriptionSetupService.MomentData;

        // constructor

        public MomentsContent(PrescriptionSetupService prescriptionSetupService)
        {
            _prescriptionSetupService = prescriptionSetupService;
        }

    }
}
