/*
 * Drives the prescription schedule setup screen. Reload creates a PrescriptionSetupService and
 * wraps it in four section objects whose content reads from it. Each Set or Select method returns
 * early when that section has not been loaded or the value is unchanged. Otherwise it writes the
 * value into the service, raises the C# events and calls the matching listener callbacks for the
 * affected sections, then usually sets Edited and signals a summary update. Reload must complete
 * before any setter has an effect, and Save and Delete use the service Reload created.
 */
using SelmeTia.Models.UserDB;
using SelmeTia.Models.UserDB.Schedule;
using SelmeTia.Services;
using SelmeTia.Util;
using Microsoft.AppCenter.Analytics;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;

namespace SelmeTia.ViewModels.Schedule
{
    /// <summary>
    /// Pairs a section type with a hidden flag; the view model swaps in new arrays of these instead
    /// of changing the existing elements.
    /// </summary>
    [SuppressMessage("ReSharper", "CheckNamespace")]
    public class PrescriptionSetupSection
    {
        public PrescriptionSetupSectionType SectionType { get; set; }
        public bool Hidden { get; set; }
    }

    public class PrescriptionSetupViewModel
    {
        /// <summary>
        /// Signature of the optional callback Save uses to hand back its error message.
        /// </summary>
        public delegate void ReturnedErrorMessage(string message);

        // - delegates

        public event Action StartStopUpdated;
        public event Action FrequencyUpdated;
        public event Action MomentsUpdated;
        public event Action SummaryUpdated;

        public event Action EditedChanged;
        public PrescriptionSetupSection[] Sections { get; private set; }

        private bool _edited;

        public Section<DisableScheduleContent> DisableScheduleSection;

        public Section<StartStopContent> StartStopSection;

        public Section<FrequencyContent> FrequencySection;

        public Section<MomentsContent> MomentsSection;

        // properties

        private readonly ConstructorType _type;
        private readonly string _id;
        private readonly string[] _selectedMoments;
        public string SaveError;
        private PrescriptionSetupService _prescriptionSetupService;

        public string Title => _prescriptionSetupService.Title;
        public string SubTitle => _prescriptionSetupService.SubTitle;
        public string Color => _prescriptionSetupService.Color;

        public string Summary => _prescriptionSetupService.Summary;

        /// <summary>
        /// The event and the listener callbacks fire only when the value actually changes, so
        /// repeated Edited = true calls notify once.
        /// </summary>
        public bool Edited
        {
            get => _edited;
            set
            {
                if (_edited != value)
                {
                    _edited = value;
                    EditedChanged?.Invoke();
                    Listeners.NotifiyListeners(l => l.EditedChanged());
                }
            }
        }

        public WeakListenerCollection<IPrescriptionSetupViewModelListener> Listeners = new WeakListenerCollection<IPrescriptionSetupViewModelListener>();

        // constructor

        public PrescriptionSetupViewModel(ConstructorType type, string id, string[] selectedMoments = null)
        {
            // This order fixes the order of the Sections array, which Reload and
            // SetScheduleEnabled keep by projecting over the existing entries.
            PrescriptionSetupSectionType[] sectionTypes =
            {
                PrescriptionSetupSectionType.DisableSchedule,
                PrescriptionSetupSectionType.Moments,
                PrescriptionSetupSectionType.Frequency,
                PrescriptionSetupSectionType.StartStop
            };

            _type = type;
            _id = id;
            _selectedMoments = selectedMoments;

            Sections = new PrescriptionSetupSection[sectionTypes.Length];
            for (var i = 0; i < sectionTypes.Length; i++)
            {
                Sections[i] = new PrescriptionSetupSection { SectionType = sectionTypes[i], Hidden = false };
            }

            // A new prescription starts as edited. The backing field is set directly, so no
            // EditedChanged is raised during construction.
            if (type == ConstructorType.Create)
            {
                _edited = true;    
            }
        }

        // actions

        public async Task Reload()
        {
            // A fresh service is created on each Reload, so every earlier section object and its
            // DisplayMoreOptions state are replaced.
            _prescriptionSetupService = new PrescriptionSetupService();
            await Task.Run(() =>
            {
                // The service has to be loaded before the sections are built, because the hidden
                // flag of the disable-schedule section reads ScheduleCanBeDisabled.
                _prescriptionSetupService.Reload(_type, _id, _selectedMoments);
                DisableScheduleSection = new Section<DisableScheduleContent>
                {
                    Title = "Inname",
                    Hidden = !_prescriptionSetupService.ScheduleCanBeDisabled,
                    Content = new DisableScheduleContent(_prescriptionSetupService)
                };
                StartStopSection = new Section<StartStopContent>
                {
                    Title = "Wanneer neemt u dit medicijn?",
                    Content = new StartStopContent(_prescriptionSetupService)
                };

                FrequencySection = new Section<FrequencyContent>
                {
                    Title = "Hoevaak neemt u dit medicijn?",
                    Content = new FrequencyContent(_prescriptionSetupService)
                };

                MomentsSection = new Section<MomentsContent>
                {
                    Title = "Hoeveel eenheden van dit medicijn neemt u in op welk moment?",
                    Content = new MomentsContent(_prescriptionSetupService)
                };

                // All sections get the same hidden value, taken from the start/stop content.
                Sections = Sections.Select(s => new PrescriptionSetupSection
                {
                    SectionType = s.SectionType,
                    Hidden = StartStopSection.Content.ScheduleCanBeDisabled && !StartStopSection.Content.HasSchedule
                }).ToArray();
            });
        }

        /// <summary>
        /// Does nothing before Reload has created the sections, or when the schedule is already in
        /// the requested state. All four sections are created together, so the others are present
        /// whenever StartStopSection is.
        /// </summary>
        public void SetScheduleEnabled(bool enabled)
        {
            if (StartStopSection == null || StartStopSection.Content.HasSchedule == enabled)
            {
                return;
            }

            _prescriptionSetupService.HasSchedule = enabled;
            // Enabling or disabling shows or hides all section entries together.
            Sections = Sections.Select(s => new PrescriptionSetupSection
            {
                SectionType = s.SectionType,
                Hidden = !enabled
            }).ToArray();

            MomentsSection.Hidden = !enabled;
            MomentsUpdated?.Invoke();

            FrequencySection.Hidden = !enabled;
            FrequencyUpdated?.Invoke();

            StartStopSection.Hidden = !enabled;
            StartStopUpdated?.Invoke();
            Edited = true;
            SummaryUpdated?.Invoke();
            Listeners.NotifiyListeners(l =>
            {
                l.ScheduleEnabled();
                l.SummaryUpdated();
            });

            // Records which kind of intake was chosen, with "schema" for a schedule and "zonodig"
            // otherwise.
            AnalyticsLoggerDelegate.LogEvent?.Invoke
            (
                "flex_type",
                null,
                new Dictionary<string, string>
                {
                    {"type", enabled ? "schema" : "zonodig"}
                });
        }

        /// <summary>
        /// Monthly frequency options depend on the start date, so only in that case is the
        /// frequency section refreshed as well.
        /// </summary>
        public void SetStartDate(Date date)
        {
            if (StartStopSection == null || StartStopSection.Content.StartDate == date)
            {
                return;
            }

            _prescriptionSetupService.StartDate = date;
            StartStopUpdated?.Invoke();
            if (FrequencySection?.Content.FrequencyType == IntakeFrequencyType.Monthly)
            {
                FrequencyUpdated?.Invoke();
                Listeners.NotifiyListeners(l => l.FrequencyUpdated());
            }
            Edited = true;
            SummaryUpdated?.Invoke();
            Listeners.NotifiyListeners(l => l.SummaryUpdated());
        }

        /// <summary>
        /// Listeners always get a frequency refresh here, while the FrequencyUpdated event is not
        /// raised.
        /// </summary>
        public void SetEndDate(Date date)
        {
            if (StartStopSection == null || StartStopSection.Content.EndDate == date)
            {
                return;
            }

            _prescriptionSetupService.EndDate = date;
            StartStopUpdated?.Invoke();
            Listeners.NotifiyListeners(l =>
            {
                l.FrequencyUpdated();
                l.SummaryUpdated();
            });

            Edited = true;
            SummaryUpdated?.Invoke();
        }

        public void SelectFrequencyType(IntakeFrequencyType type)
        {
            if (FrequencySection == null || FrequencySection.Content.FrequencyType == type)
            {
                return;
            }

            _prescriptionSetupService.SelectedFrequencyType = type;
            FrequencyUpdated?.Invoke();
            Listeners.NotifiyListeners(l => l.FrequencyUpdated());

            Edited = true;
            SummaryUpdated?.Invoke();
            Listeners.NotifiyListeners(l => l.SummaryUpdated());
        }

        /// <summary>
        /// The Day value cast to int indexes SelectedDays. The service's array is changed in place,
        /// and moments are refreshed too because they display the selected days.
        /// </summary>
        public void SelectDay(Day day, bool selected)
        {
            if (FrequencySection == null || FrequencySection.Content.SelectedDays[(int)day] == selected)
            {
                return;
            }

            _prescriptionSetupService.SelectedDays[(int)day] = selected;

            FrequencyUpdated?.Invoke();
            MomentsUpdated?.Invoke();
            Listeners.NotifiyListeners(l =>
            {
                l.FrequencyUpdated();
                l.MomentsUpdated();
            });

            Edited = true;
            SummaryUpdated?.Invoke();
            Listeners.NotifiyListeners(l => l.SummaryUpdated());
        }

        public void EnterFrequency(int frequency)
        {
            if (FrequencySection == null || FrequencySection.Content.Frequency == frequency)
            {
                return;
            }

            _prescriptionSetupService.Frequency = frequency;

            FrequencyUpdated?.Invoke();
            Listeners.NotifiyListeners(l => l.FrequencyUpdated());

            Edited = true;
            SummaryUpdated?.Invoke();
            Listeners.NotifiyListeners(l => l.SummaryUpdated());
        }

        public void SetMonthSelectionType(MonthSelectionType type)
        {
            if (FrequencySection == null || FrequencySection.Content.MonthSelectionType == type)
            {
                return;
            }

            _prescriptionSetupService.MonthSelectionType = type;

            FrequencyUpdated?.Invoke();
            Listeners.NotifiyListeners(l => l.FrequencyUpdated());

            Edited = true;
            SummaryUpdated?.Invoke();
            Listeners.NotifiyListeners(l => l.SummaryUpdated());
        }

        /// <summary>
        /// Only changes view state, so Edited is not set.
        /// </summary>
        public void ToggleMoreOptionsFrequencySection()
        {
            if (FrequencySection == null)
            {
                return;
            }

            FrequencySection.Content.DisplayMoreOptions = !FrequencySection.Content.DisplayMoreOptions;

            FrequencyUpdated?.Invoke();
            Listeners.NotifiyListeners(l =>
            {
                l.FrequencyUpdated();
                l.SummaryUpdated();
            });
        }

        /// <summary>
        /// Maps a display string back to an enum value by its position in the list of readable
        /// names of all DosesInputType values, in the order Enum.GetValues returns them, and casts
        /// that position to DosesInputType.
        /// </summary>
        public void SelectDosesInputType(string type)
        {
            var options = Enum.GetValues(typeof(DosesInputType)).Cast<DosesInputType>().Select(t => t.ToReadableString()).ToArray();
            SelectDosesInputType((DosesInputType)Array.IndexOf(options, type));
        }

        /// <summary>
        /// Reads the current value from the service rather than the content, though it still needs
        /// the frequency section to be loaded.
        /// </summary>
        public void SelectDosesInputType(DosesInputType type)
        {
            if (FrequencySection == null || _prescriptionSetupService.DosesInputType == type)
            {
                return;
            }

            _prescriptionSetupService.DosesInputType = type;

            FrequencyUpdated?.Invoke();
            MomentsUpdated?.Invoke();
            Listeners.NotifiyListeners(l =>
            {
                l.FrequencyUpdated();
                l.MomentsUpdated();
            });

            Edited = true;
            SummaryUpdated?.Invoke();
            Listeners.NotifiyListeners(l => l.SummaryUpdated());
        }

        /// <summary>
        /// Adding a moment refreshes only the moments section and does not set Edited.
        /// </summary>
        public void AddNewMoment(Moment moment)
        {
            if (MomentsSection == null)
            {
                return;
            }

            _prescriptionSetupService.AddMoment(moment);

            MomentsUpdated?.Invoke();
            Listeners.NotifiyListeners(l => l.MomentsUpdated());
        }

        /// <summary>
        /// Does nothing when no loaded moment has this id. The first TimeOfDay entry is stored as
        /// the moment's time, and SortMoments then runs after the fields change so the list order
        /// follows the new time.
        /// </summary>
        public void UpdateMoment(Moment moment)
        {
            // find moment data with this id
            var momentData = MomentsSection?.Content.MomentData.FirstOrDefault(m => m.MomentId == moment.Id);
            if (momentData == null)
            {
                return;
            }

            momentData.Name = moment.Name;
            momentData.Time = moment.TimeOfDay.First();
            momentData.TimeString = new MomentTimeHelper(moment.TimeOfDay).TimeString;
            momentData.Icon = moment.Icon;
            _prescriptionSetupService.SortMoments();
            MomentsUpdated?.Invoke();
            Listeners.NotifiyListeners(l => l.MomentsUpdated());
        }

        /// <summary>
        /// The amount is written only when the moment is found, but Edited and the summary update
        /// happen in either case.
        /// </summary>
        public void SetConstantDosages(string momentId, float amount)
        {
            var momentData = MomentsSection?.Content.MomentData.FirstOrDefault(m => m.MomentId == momentId);
            if (momentData != null)
            {
                momentData.Amount = amount;
            }

            Edited = true;
            SummaryUpdated?.Invoke();
            Listeners.NotifiyListeners(l => l.SummaryUpdated());
        }

        /// <summary>
        /// The position is an index into the service's current moment list and is passed to the
        /// service unchanged.
        /// </summary>
        public void SetVariableDosages(int position, float[] amounts)
        {
            if (MomentsSection == null)
            {
                return;
            }

            _prescriptionSetupService.SetVariableDosages(position, amounts);
            MomentsUpdated?.Invoke();
            Listeners.NotifiyListeners(l => l.MomentsUpdated());
            AnalyticsLoggerDelegate.LogEvent?.Invoke("flex_moment_constant_amount", null, null);

            Edited = true;
            SummaryUpdated?.Invoke();
            Listeners.NotifiyListeners(l => l.SummaryUpdated());
        }

        /// <summary>
        /// Turns the id into a position in the current moment order and hands it to the
        /// position-based overload.
        /// </summary>
        public void SetVariableDosages(string momentId, float[] amounts)
        {
            if (MomentsSection == null)
            {
                return;
            }
            var position = MomentsSection.Content.MomentData.FindIndex(m => m.MomentId == momentId);
            SetVariableDosages(position, amounts);
            Edited = true;
            SummaryUpdated?.Invoke();
            Listeners.NotifiyListeners(l => l.SummaryUpdated());
        }

        public void SetStopWeek(List<StopWeekCycle> stopWeekCycles)
        {
            if (FrequencySection == null)
            {
                return;
            }

            _prescriptionSetupService.StopWeekCycles = stopWeekCycles;
            FrequencyUpdated?.Invoke();
            Listeners.NotifiyListeners(l => l.FrequencyUpdated());
            Edited = true;
            SummaryUpdated?.Invoke();
            Listeners.NotifiyListeners(l => l.SummaryUpdated());
        }

        /// <summary>
        /// The service returns null on success; otherwise its message is kept in SaveError and
        /// passed to errorDelegate when one is given.
        /// </summary>
        public async Task<bool> Save(ReturnedErrorMessage errorDelegate = null)
        {
            SaveError = await _prescriptionSetupService.Save();
            if (SaveError == null)
            {
                return true;
            }

            errorDelegate?.Invoke(SaveError);
            return false;
        }

        /// <summary>
        /// Runs the service's delete on a background thread and completes when it finishes.
        /// </summary>
        public async Task Delete()
        {
            await Task.Run(() => _prescriptionSetupService.Delete());
        }
    }
}
