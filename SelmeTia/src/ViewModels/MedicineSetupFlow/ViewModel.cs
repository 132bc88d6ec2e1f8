/*
 * Drives a multi-step wizard that sets up a medicine schedule: pick a medicine, choose intake
 * moments, set amounts, choose frequency, choose a start and stop date, review a summary and, on
 * iOS, handle alarm notification permission. Every step is built by assigning the ViewState
 * property, whose setter calls the matching Setup method that rebuilds the header, content and
 * bottom views through DataSource. All choices are read from and written straight to the shared
 * IPrescriptionSetupService, which the summary step saves. Later edits within a step patch single
 * view items by their string identifiers instead of rebuilding the page. Setting ViewState to
 * NotSet closes the flow and clears the service reference and preselected product.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelmeTia.Api;
using SelmeTia.DI;
using SelmeTia.Models.UserDB;
using SelmeTia.Models.UserDB.Schedule;
using SelmeTia.Services;
using SelmeTia.Util;
using SelmeTia.ViewModels.AbstractViewModels;
using SelmeTia.ViewModels.Interfaces;
using SelmeTia.ViewModels.Schedule;
using SelmeTia.ViewModels.ViewModelItems;
using Autofac;
using SmartFormat;

namespace SelmeTia.ViewModels.MedicineSetupFlow
{
    /// <summary>
    /// View model for the medicine setup flow; one instance holds the current step, the setup
    /// service and an optional preselected user product, and all UI changes go through the
    /// inherited DataSource, ViewDelegate, DialogHandler and Router.
    /// </summary>
    public class ViewModel : AbstractHeaderViewModel, IMedicineSetupViewModel
    {
        /// <summary>
        /// Identifiers let DataSource find an existing item later to update, remove or insert below
        /// it; the header message item also anchors the first moment row when a moment is inserted.
        /// </summary>
        public const string HeaderMessageIdentifier = "headerMessage";
        /// <summary>
        /// Prefix only: moment rows use this plus their MomentId, and the "create new moment" row
        /// uses the bare prefix.
        /// </summary>
        public const string MomentIdentifier = "moment_";
        public const string ToggleScheduleIdentifier = "toggleScheduleIdentifier";
        public const string SearchMedicineIdentifier = "searchMedicine";
        public const string ScanMedicineIdentifier = "scanMedicine";
        public const string PeriodTypeIdentifier = "periodTypeIdentifier";
        public const string SummaryIdentifier = "summaryIdentifier";

        public const string DaySelectionHeaderIdentifier = "daySelectionHeader";
        public const string DaySelectionViewIdentifier = "daySelectionView";
        public const string MonthDayInputIdentifier = "monthDayInput";

        public const string StartDatePickerIdentifier = "startDatePickerIdentifier";
        public const string StopDatePickerIdentifier = "stopDatePickerIdentifier";

        public const string StopDateRadioButtonsIdentifier = "stopDateRadioButtonsIdentifier";
        public const string StopDateInputFieldIdentifier = "stopDateInputFieldIdentifier";
        public const string StopDateValueIdentifier = "stopDateValueIdentifier";

        /// <summary>
        /// Backing field that the ViewState setter, WillAppear and DidDismiss read directly so they
        /// can check the state without re-entering the setter.
        /// </summary>
        private ViewState _viewState;
        /// <summary>
        /// Set by the constructor or resolved again in WillAppear after Clean has set it to null;
        /// every step reads and writes the medicine data through it.
        /// </summary>
        private IPrescriptionSetupService _prescriptionSetupService;
        /// <summary>
        /// When non-null the medicine step is skipped: WillAppear loads this product directly and
        /// the SelectMedicine state turns into a dismiss.
        /// </summary>
        private string _existingUserProduct;

        /// <summary>
        /// Resolved from the global container on each access, not cached in this class.
        /// </summary>
        public static IMedicineSetupViewModel Instance => Container.GlobalLifetimeScope.Resolve<IMedicineSetupViewModel>();

        private static IDeviceInfo DeviceInfo => Container.GlobalLifetimeScope.Resolve<IDeviceInfo>();
        /// <summary>
        /// Assigning a step builds that step's views and logs an analytics event; assigning NotSet,
        /// or a state that maps to NotSet, closes the flow.
        /// </summary>
        public ViewState ViewState
        {
            get { return _viewState; }
            set
            {
                // Re-assigning the current state does nothing, so a step is never rebuilt or
                // logged twice by the same assignment.
                if (value == _viewState) return;
                switch (value)
                {
                    case ViewState.SelectMedicine:
                        // With a preselected product there is no medicine step, so going back onto
                        // it from SelectMoment ends the flow instead of showing the picker.
                        if (_existingUserProduct == null)
                        {
                            SetupSelectMedicinesView();
                            AnalyticsLogger.Log("simple_method_select_view");
                        }
                        else
                            value = ViewState.NotSet;

                        break;
                    case ViewState.SelectMoment:
                        SetupSelectMomentsView();
                        AnalyticsLogger.Log("simple_moment_select_view");
                        break;
                    case ViewState.SelectAmounts:
                        SetupSetAmountsView();
                        AnalyticsLogger.Log("simple_amount_select_view");
                        break;
                    case ViewState.SelectFrequency:
                        SetupSelectFrequencyView();
                        AnalyticsLogger.Log("simple_frequency_select");
                        break;
                    case ViewState.SelectPeriod:
                        SetupStartStopDateView();
                        AnalyticsLogger.Log("simple_cure_select_view");
                        break;
                    case ViewState.MomentAmountFrequencyPeriodSummary:
                        SetupSummary();
                        AnalyticsLogger.Log("simple_cure_summary_view");
                        break;
                    case ViewState.RequestNotificationPermissionsExplanation:
                        ShowNotificationExplanation();
                        AnalyticsLogger.Log("simple_request_notifications");
                        break;
                    case ViewState.DeniedNotificationPermissions:
                        ShowDeniedNotificationExplanation();
                        AnalyticsLogger.Log("simple_explain_disabled_notifications");
                        break;
                    // Completed has no screen of its own; it becomes NotSet, which dismisses
                    // below.
                    case ViewState.Completed:
                        value = ViewState.NotSet;
                        break;
                }

                // The state is stored before the NotSet check so that DidDismiss sees NotSet and
                // takes its dismiss-and-clean branch rather than assigning the state again.
                _viewState = value;

                if (_viewState == ViewState.NotSet)
                {
                    DidDismiss(false);
                }
            }
        }

        public ViewModel(IPrescriptionSetupService prescriptionSetup)
        {
            _prescriptionSetupService = prescriptionSetup;
        }

        /// <summary>
        /// Controls whether the iOS app bar shows the close icon and whether its action dismisses;
        /// defaults to true.
        /// </summary>
        public bool Cancelable { get; set; } = true;
        /// <summary>
        /// Entry point each time the view is shown; it only starts the flow when no step is active,
        /// so re-appearing mid-flow keeps the current step.
        /// </summary>
        public override void WillAppear(IHeaderListViewDataSource dataSource, IViewDelegate viewDelegate, IDialogHandler dialogHandler, IRouter router)
        {
            base.WillAppear(dataSource, viewDelegate, dialogHandler, router);
            // Clean nulls the service when the flow closes, so a reused instance fetches a service
            // again here before any step needs it.
            if (_prescriptionSetupService == null)
            {
                _prescriptionSetupService = Container.GlobalLifetimeScope.Resolve<IPrescriptionSetupService>();
            }
            // Without a preselected product the flow starts at medicine selection; with one,
            // SetMedicine loads it and jumps straight to SelectMoment.
            if (_viewState == ViewState.NotSet)
            {
                if (_existingUserProduct == null)
                {
                    ViewState = ViewState.SelectMedicine;
                }
                else
                {
                    SetMedicine(_existingUserProduct);
                }
            }
        }

        /// <summary>
        /// Must be called before WillAppear to take effect, because WillAppear decides on the first
        /// step from this value.
        /// </summary>
        public void SetExistingUserProduct(string userProductId)
        {
            _existingUserProduct = userProductId;
        }

        /// <summary>
        /// Back moves to the state whose integer value is one lower, e.g. from SelectAmounts to
        /// SelectMoment, so back order depends on the declaration order of ViewState.
        /// </summary>
        public override void DidGoBack()
        {
            if (ViewState == ViewState.NotSet)
            {
                DidDismiss(false);
                return;
            }

            // Stepping back from the first real step can land on a state the setter maps to
            // NotSet, which then dismisses.
            ViewState = (ViewState)((int)ViewState - 1);
        }

        /// <summary>
        /// Two-pass close: while a step is active this only assigns NotSet, and the setter calls
        /// back here, now reaching the else branch that dismisses the view and clears state.
        /// </summary>
        public override void DidDismiss(bool successFull)
        {

            if (_viewState != ViewState.NotSet)
            {
                ViewState = ViewState.NotSet;
            }
            else
            {
                // Dismiss runs before Clean, so any callback triggered by the dismissal still sees
                // the service.
                ViewDelegate?.Dismiss();
                Clean();
            }
        }

        /// <summary>
        /// Resets the instance so the next WillAppear starts a fresh flow and resolves a service
        /// again.
        /// </summary>
        private void Clean()
        {
            _prescriptionSetupService = null;
            _existingUserProduct = null;
        }

        /// <summary>
        /// Number of steps shown by the progress stepper before the optional iOS notification step
        /// is added.
        /// </summary>
        private const int TotalSteps = 6;

        /// <summary>
        /// Builds the bottom bar with a back button labelled with the previous step number and a
        /// continue button labelled with the next step number, e.g. at step 3 they read as steps 2
        /// and 4; positiveButtonMessage replaces the continue label.
        /// </summary>
        private ViewItem ButtonBar(ViewState currentStep, Action continueAction, string positiveButtonMessage = null)
        {
            var buttons = new ViewItem(ViewTypes.ViewBar, new VerticalBar(new ViewItem[]
                {
                    new ViewItem(ViewTypes.ButtonSecondary, new Button(string.Format(MedicineSetupResources.ButtonToStepX, (int)currentStep - 1),
                        DidGoBack), null),
                    new ViewItem(ViewTypes.ButtonPrimary, new Button(positiveButtonMessage ?? string.Format(MedicineSetupResources.ButtonToStepX, (int)currentStep + 1),
                        continueAction), null)
                }, true), null);

            return buttons;
        }

        /// <summary>
        /// Shown after the summary on iOS when notification permission was never asked for; the
        /// stepper uses this state's number, while the text header uses the NotificationPermissions
        /// step number.
        /// </summary>
        private void ShowNotificationExplanation()
        {
            var header = CreateHeaderViews(ViewState.RequestNotificationPermissionsExplanation,
                _prescriptionSetupService.MedicineName, _prescriptionSetupService.MedicineSubtitle);
            var views = new List<ViewItem>();
            views.AddRange(Header(ViewState.NotificationPermissions, AuthenticationResources.EnableNotificationsTitle,
                AuthenticationResources.EnableNotificationsExplanatoryText));

            DataSource.UpdateHeaderView(header);
            DataSource.UpdateView(views);
            // The permission request result is not inspected: whatever the user answers, the flow
            // moves to Completed and closes.
            DataSource.UpdateBottomView(new List<ViewItem> { FinishButton(() =>
            {
                AnalyticsLogger.LogButtonTap("enable_notifications_next");
                ViewDelegate.RequestPermission(PermissionType.AlarmNotification)
                    .ContinueOnSameThread(t => { ViewState = ViewState.Completed; });
            }, MedicineSetupResources.ButtonSetup) });
        }

        /// <summary>
        /// Shown instead of the request screen when permission was denied earlier; the content
        /// offers a button to open system settings and the bottom button lets the user finish
        /// without it.
        /// </summary>
        private void ShowDeniedNotificationExplanation()
        {
            var header = CreateHeaderViews(ViewState.DeniedNotificationPermissions,
                _prescriptionSetupService.MedicineName, _prescriptionSetupService.MedicineSubtitle);
            var views = new List<ViewItem>();
            views.AddRange(Header(ViewState.NotificationPermissions, AuthenticationResources.NotificationsDisabledTitle,
                AuthenticationResources.NotificationsDisabledExplanatoryText));
            // Opening settings does not change the state, so the user returns to this same screen
            // and still has to tap the finish button.
            views.Add(new ViewItem(ViewTypes.ButtonPrimary, new Button(AuthenticationResources.NotificationsDisabledOpenSettingsButtonCaption, () =>
            {
                AnalyticsLogger.LogButtonTap("notifications_disabled_next");
                Router.OpenSettings();
            }), null));

            DataSource.UpdateHeaderView(header);
            DataSource.UpdateView(views);
            DataSource.UpdateBottomView(new List<ViewItem> { FinishButton(() =>
            {
                AnalyticsLogger.LogButtonTap("notifications_disabled_not_now");
                ViewState = ViewState.Completed;
            }, MedicineSetupResources.ButtonFinish) });
        }

        private ViewItem FinishButton(Action tapAction, string message)
        {
            return new ViewItem(ViewTypes.ButtonPrimary, new Button(message, tapAction), null);
        }

        /// <summary>
        /// Frequency step: an interval picker, detail inputs that depend on the frequency type, and
        /// a live summary line that updates as the user changes values.
        /// </summary>
        private void SetupSelectFrequencyView()
        {
            var header = CreateHeaderViews(ViewState.SelectFrequency, _prescriptionSetupService.MedicineName,
                _prescriptionSetupService.MedicineSubtitle);
            var views = new List<ViewItem>();
            // The message is formatted with the number of moments whose amount is above 0.01, i.e.
            // the moments picked earlier.
            views.AddRange(Header(ViewState.SelectFrequency, MedicineSetupResources.SelectFrequencyTitle,
                Smart.Format(MedicineSetupResources.SelectFrequencyMessage, _prescriptionSetupService.MomentData.Count(m => m.Amount > 0.01))));
            views.AddRange(FrequencyType());
            views.AddRange(FrequencyDetailOptions());
            views.Add(Summary());

            DataSource?.UpdateView(views);
            DataSource?.UpdateHeaderView(header);
            // Continue goes to the period step; back goes through DidGoBack.
            DataSource?.UpdateBottomView(new List<ViewItem> { ButtonBar(ViewState.SelectFrequency, () => { ViewState = ViewState.SelectPeriod; }) });

        }

        private IEnumerable<ViewItem> FrequencyType()
        {
            return new List<ViewItem> {
                PeriodPicker()
            };
        }

        /// <summary>
        /// Builds a row with a fixed label and a two-column picker: the count column on the left
        /// and the interval type on the right, each writing to the service when changed.
        /// </summary>
        private ViewItem PeriodPicker()
        {
            var period = new ViewItem(ViewTypes.Text, new Text("Elke"));
            PickerItem frequencyPicker = null;
            // The type column's index is cast to IntakeFrequencyType, so its options must be in
            // the same order as that enum.
            var periodPicker = new PickerItem(_prescriptionSetupService.FrequencyOptions, (int)_prescriptionSetupService.SelectedFrequencyType, (i) =>
            {
                // Old detail views are removed before the type changes because
                // RemoveFrequencyDetailOptions decides what to remove from the current type;
                // reversing the order would remove the wrong items and leave stale ones.
                RemoveFrequencyDetailOptions();
                _prescriptionSetupService.SelectedFrequencyType = (IntakeFrequencyType)i;
                frequencyPicker?.UpdateItems(FrequencyCountOptions(_prescriptionSetupService.SelectedFrequencyType));
                InsertFrequencyDetailOptions();
                UpdateSummary();
            });
            // The count column shows "1".."N" where N depends on the type; index i means frequency
            // i + 1, so a frequency of 3 starts at index 2.
            frequencyPicker = new PickerItem(FrequencyCountOptions(_prescriptionSetupService.SelectedFrequencyType),  _prescriptionSetupService.Frequency - 1, (i) =>
            {
                // Reverses the index shift: picking the first row stores 1.
                _prescriptionSetupService.Frequency = i + 1;
                // The type column is refreshed with the service's options after a count change, so
                // their text can follow the chosen count.
                periodPicker.UpdateItems(_prescriptionSetupService.FrequencyOptions);
                UpdateSummary();
            });
            // frequencyPicker is declared null first so the type picker's callback can refer to it
            // and refresh its items when the type changes.
            var picker = new ViewItem(ViewTypes.Picker, new Picker(new PickerItem[] { frequencyPicker, periodPicker }));
            return new ViewItem(ViewTypes.ViewBar, new VerticalBar(
                new ViewItem[]{period, picker}, false), PeriodTypeIdentifier);
        }

        /// <summary>
        /// Returns the count options as strings starting at 1, e.g. Weekly gives "1" to "10"; Daily
        /// gives 14 entries, Monthly 12 and any other type 10.
        /// </summary>
        private static string[] FrequencyCountOptions(IntakeFrequencyType type)
        {
            int count;
            switch (type)
            {
                case IntakeFrequencyType.Daily:
                    count = 14;
                    break;
                case IntakeFrequencyType.Weekly:
                    count = 10;
                    break;
                case IntakeFrequencyType.Monthly:
                    count = 12;
                    break;
                default:
                    count = 10;
                    break;
            }
            var array = new string[count];
            for (var index = 0; index < count; index++)
            {
                array[index] = $"{index + 1}";
            }
            return array;
        }

        /// <summary>
        /// Removes the views that FrequencyDetailOptions adds for the current type; Daily has none,
        /// and an unknown type throws ArgumentOutOfRangeException.
        /// </summary>
        private void RemoveFrequencyDetailOptions()
        {
            switch (_prescriptionSetupService.SelectedFrequencyType)
            {
                case IntakeFrequencyType.Weekly:
                    DataSource?.RemoveViewItem(DaySelectionViewIdentifier);
                    DataSource?.RemoveViewItem(DaySelectionHeaderIdentifier);
                    break;
                case IntakeFrequencyType.Monthly:
                    DataSource?.RemoveViewItem(MonthDayInputIdentifier);
                    break;
                case IntakeFrequencyType.Daily:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        /// <summary>
        /// Inserts the new type's detail views under the period picker one after another, each
        /// below the previous one, so they appear in the order FrequencyDetailOptions returns them.
        /// </summary>
        private void InsertFrequencyDetailOptions()
        {
            var viewItems = FrequencyDetailOptions();
            var latestIdentifier = PeriodTypeIdentifier;
            foreach (var item in viewItems)
            {
                DataSource?.InsertBelow(latestIdentifier, item);
                latestIdentifier = item.Identifier;
            }
        }

        /// <summary>
        /// Weekly shows a day selector with its heading, Monthly shows a day-of-month input and
        /// Daily adds nothing; the identifiers used here must match those removed in
        /// RemoveFrequencyDetailOptions.
        /// </summary>
        private List<ViewItem> FrequencyDetailOptions()
        {
            switch (_prescriptionSetupService.SelectedFrequencyType)
            {
                case IntakeFrequencyType.Weekly:
                    return new List<ViewItem>
                    {
                        WeekDaySelectionHeader(),
                        WeekDaySelectionView()
                    };
                case IntakeFrequencyType.Monthly:
                    return new List<ViewItem>
                    {
                        MonthDayInputView()
                    };
                case IntakeFrequencyType.Daily:
                    return new List<ViewItem>();
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private static ViewItem WeekDaySelectionHeader()
        {
            return new ViewItem(ViewTypes.Text, new Text("Op", SelmeTiaTextStyle.HeaderStyle()), DaySelectionHeaderIdentifier);
        }

        /// <summary>
        /// Day selector bound to the service's SelectedDays array; tapping a day flips the entry at
        /// that day's integer value and refreshes the summary.
        /// </summary>
        private ViewItem WeekDaySelectionView()
        {
            return new ViewItem(ViewTypes.DaySelection,
                new DaySelection(_prescriptionSetupService.SelectedDays, (day) =>
                {
                    _prescriptionSetupService.SelectedDays[(int)day] = !_prescriptionSetupService.SelectedDays[(int)day];
                    UpdateSummary();
                }), DaySelectionViewIdentifier);
        }

        /// <summary>
        /// Day-of-month input for monthly schedules; the chosen day is stored as the day of the
        /// start date rather than as a separate field.
        /// </summary>
        private ViewItem MonthDayInputView()
        {
            var mainStyle = SelmeTiaTextStyle.BodyStyle();
            mainStyle.Weight = SelmeTiaTextStyle.FontWeight.Bold;
            var editStyle = SelmeTiaTextStyle.InputFieldStyle();
            editStyle.Weight = SelmeTiaTextStyle.FontWeight.Bold;
            editStyle.Alignment = SelmeTiaTextStyle.TextAlignment.Right;
            return new ViewItem(ViewTypes.InputFieldWithSurroundingText, new InputFieldWithSurroundingText(
                "Op de", "e dag", _prescriptionSetupService.StartDate.Day.ToString(), InputFieldType.Numeric, (s) =>
                    {
                        // Input that is not a whole number is ignored and leaves the start date
                        // unchanged.
                        if (!int.TryParse(s, out var intValue))
                            return;
                        var date = _prescriptionSetupService.StartDate;
                        // The value is clamped to the start month's length, e.g. 31 in a 30-day
                        // month becomes 30 and 0 or less becomes 1.
                        var maxDays = DateTime.DaysInMonth(date.Year, date.Month);
                        if (intValue > maxDays) intValue = maxDays;
                        if (intValue < 1) intValue = 1;
                        // The day is changed on the local copy and then written back to the
                        // service as a whole date.
                        date.Day = intValue;
                        _prescriptionSetupService.StartDate = date;
                        UpdateSummary();

                    }, mainStyle, editStyle), MonthDayInputIdentifier);
        }

        /// <summary>
        /// Summary text item with a 16-point top margin; it keeps one identifier so UpdateSummary
        /// can replace it in place.
        /// </summary>
        private ViewItem Summary()
        {
            var margins = Margins.Default;
            margins.Top = 16;
            return new ViewItem(ViewTypes.Text,
                new Text(_prescriptionSetupService.FrequencySummaryExtended, null, null, null, margins), SummaryIdentifier);
        }

        /// <summary>
        /// Called after every frequency change so the summary text always reflects the service's
        /// current values.
        /// </summary>
        private void UpdateSummary()
        {
            DataSource?.UpdateViewItem(Summary());
        }

        /// <summary>
        /// First step: builds search and scan buttons, plus an optional "not available" button, all
        /// in the header area; content and bottom views are cleared.
        /// </summary>
        private void SetupSelectMedicinesView()
        {
            // A different message is shown when there are no user products yet.
            string selectFirstMedicine = UserProduct.TotalCount == 0 ? MedicineSetupResources.SelectFirstMedicineMessage : MedicineSetupResources.SelectMedicineMessage;
            var header = CreateHeaderViews(ViewState.SelectMedicine, string.Empty, string.Empty);
            header.AddRange(Header(ViewState.SelectMedicine, MedicineSetupResources.SelectMedicineTitle, selectFirstMedicine, true));
            header.Add(new ViewItem(ViewTypes.ButtonSecondary,new Button(MedicineSetupResources.SelectMedicineSearch, () =>
                {
                    AnalyticsLogger.Log("simple_button_search");
                    SelectMedicine(PathOptions.MedicineSearch);
                }, margin: Margins.Only(24,32,24,24)),SearchMedicineIdentifier
            ));
            header.Add(new ViewItem(ViewTypes.ButtonSecondary,
                new Button(MedicineSetupResources.SelectMedicineScan, () =>
                {
                    AnalyticsLogger.Log("simple_button_scan");
                    SelectMedicine(PathOptions.MedicineScan);
                }, margin: Margins.All(24)), ScanMedicineIdentifier
            ));

            // The "not available" button appears only when the remote config flag allows skipping
            // medicine selection.
            if (SharedFirebaseConfigService.Instance.SkipMedicineSelection)
            {
                header.Add(new ViewItem(ViewTypes.ButtonTertiaryInverted,
                    new Button(MedicineSetupResources.SelectMedicineNotAvailable, () =>
                    {
                        AnalyticsLogger.Log("simple_button_not_available");
                        SelectMedicine(PathOptions.MedicineSearchAddManual);
                        Router.OpenPath(PathOptions.DashboardMessage);
                    }, margin: Margins.All(24)),ScanMedicineIdentifier
                ));
            }
            // Passing null empties the content and bottom areas, since this step has no back and
            // continue buttons.
            DataSource?.UpdateView(null);
            DataSource?.UpdateHeaderView(header);
            DataSource?.UpdateBottomView(null);
        }

        /// <summary>
        /// Opens a search or scan screen in select mode and, when it returns a user product id,
        /// loads that product; a null result (e.g. the user backed out) keeps this step.
        /// </summary>
        private void SelectMedicine(PathOptions pathOption)
        {
            Router?.OpenPath(pathOption, new Dictionary<string, string> { { "select", "1" } })
                .ContinueOnSameThread(t =>
                {
                    if (t.Result != null)
                    {
                        SetMedicine(t.Result);
                    }
                });
        }

        /// <summary>
        /// Hides the keyboard, reloads the service for the chosen product inside Task.Run, then
        /// moves to the moment step in the continuation.
        /// </summary>
        private void SetMedicine(string userProductId)
        {
            ViewDelegate?.EndEditing();
            // The reload runs through Task.Run; the lambda always returns true, so the
            // continuation advances whenever the reload returns without throwing.
            Task.Run(() =>
                {
                    _prescriptionSetupService.Reload(ConstructorType.UserProduct, userProductId);
                    return true;
                })
                .ContinueOnSameThread(t =>
                {
                    if (t.Result) ViewState = ViewState.SelectMoment;
                });
        }

        /// <summary>
        /// Moment step: lists the moments and a "new moment" row only when the medicine has a
        /// schedule, followed by the schedule toggle and its explanation.
        /// </summary>
        private void SetupSelectMomentsView()
        {
            string medicineName = _prescriptionSetupService.MedicineName;
            var header = CreateHeaderViews(ViewState.SelectMoment, medicineName, _prescriptionSetupService.MedicineSubtitle);
            var views = new List<ViewItem>();
            views.AddRange(Header(ViewState.SelectMoment, MedicineSetupResources.SelectMomentTitle,
                string.Format(MedicineSetupResources.SelectMomentMessage, medicineName)));
            if (_prescriptionSetupService.HasSchedule)
            {
                views.AddRange(SelectMomentViews());
            }
            views.AddRange(NoScheduleToggle());
            DataSource?.UpdateView(views);
            DataSource?.UpdateHeaderView(header);
            // When there is no schedule the continue button reads as finish, because
            // CheckSelection then completes the flow directly.
            DataSource?.UpdateBottomView(new List<ViewItem> { ButtonBar(ViewState.SelectMoment, CheckSelection, _prescriptionSetupService.HasSchedule ? null : MedicineSetupResources.ButtonFinish) });
        }

        /// <summary>
        /// One selectable row per moment in the service's order, followed by the row for creating a
        /// new moment.
        /// </summary>
        private List<ViewItem> SelectMomentViews()
        {
            var views = new List<ViewItem>();
            var moments = _prescriptionSetupService.MomentData;
            views.AddRange(moments.Select(SelectMomentView));
            views.Add(CreateMomentView());
            return views;
        }

        /// <summary>
        /// A moment counts as selected when its amount is above 0.001; the row has one action to
        /// edit the moment and one to toggle its selection.
        /// </summary>
        private ViewItem SelectMomentView(MomentData moment)
        {
            return new ViewItem(ViewTypes.MomentSelectable,
                new MomentViewModelSelectable(moment.Icon, moment.Name, moment.TimeString, moment.Amount > 0.001,
                    () =>
                    {
                        // Tapping the row body edits the moment; the edited row is rebuilt by
                        // passing this same method as the factory.
                        var dictionary = new Dictionary<string, string> { { "MomentName", moment.Name } };
                        AnalyticsLogger.Log("simple_moment_select", dictionary);
                        CreateOrEditMoment(moment.MomentId, false, SelectMomentView);
                    },
                    () =>
                    {
                        // Don't log this tap action

                        moment.Amount = moment.Amount < 0.001 ? 1 : 0;
                        // The row is rebuilt from the changed moment so its checked state matches
                        // the new amount; selecting sets amount 1, deselecting sets 0.
                        DataSource?.UpdateViewItem(SelectMomentView(moment));
                    }), MomentIdentifier + moment.MomentId);

        }

        /// <summary>
        /// Row that starts creating a moment; it carries the bare moment prefix as its identifier.
        /// </summary>
        private ViewItem CreateMomentView()
        {
            var viewModel = new MomentViewModelSelectable(() =>
            {
                AnalyticsLogger.Log("simple_moment_create_new");
                // The row replaces itself with a fresh copy before the editor opens.
                DataSource?.UpdateViewItem(CreateMomentView());
                CreateOrEditMoment(onMomentCreated: SelectMomentView);
            });
            // Different from the rows built per moment, whose identifiers add the MomentId to the
            // prefix.
            return new ViewItem(ViewTypes.MomentSelectable, viewModel, MomentIdentifier);
        }

        /// <summary>
        /// The toggle is on when the medicine has no schedule; flipping it changes HasSchedule and
        /// rebuilds the whole moment step.
        /// </summary>
        private List<ViewItem> NoScheduleToggle()
        {
            var state = !_prescriptionSetupService.HasSchedule;

            var views = new List<ViewItem>
            {
                new ViewItem(
                    ViewTypes.ToggleWithTitle,
                    new ToggleWithText(MedicineSetupResources.SelectMomentIfNeededTitle, state,
                        () =>
                        {
                            _prescriptionSetupService.HasSchedule = !_prescriptionSetupService.HasSchedule;
                            SetupSelectMomentsView();
                        }), ToggleScheduleIdentifier)
            };

            var message = MedicineSetupResources.SelectMomentIfNeededMessage;
            // With no schedule an extra platform-specific paragraph, formatted with the medicine
            // name, is appended after a blank line.
            if (state)
            {
                message = message + "\n\n" + string.Format(
                    DeviceInfo.Platform == Platform.Android
                        ? MedicineSetupResources.SelectMomentIfNeededAdditionalInfoAndroid
                        : MedicineSetupResources.SelectMomentIfNeededAdditionalInfoApple, _prescriptionSetupService.MedicineName);
            }

            views.Add(new ViewItem(ViewTypes.Text, new Text(message)));
            return views;
        }

        /// <summary>
        /// Continue on the moment step: no schedule completes the flow, at least one selected
        /// moment goes to amounts, and otherwise a dialog asks for a selection and the step stays.
        /// </summary>
        private void CheckSelection()
        {
            if (!_prescriptionSetupService.HasSchedule)
            {
                ViewState = ViewState.Completed;
            }
            else if (_prescriptionSetupService.MomentData.Any(m => m.Amount > 0.001))
            {
                ViewState = ViewState.SelectAmounts;
            }
            else
            {
                DialogHandler?.ShowDialog(MedicineSetupResources.SelectMomentNoMomentsSelected);
            }
        }

        /// <summary>
        /// Opens the moment editor and, when it returns a moment id, updates or adds that moment in
        /// the service and then patches the visible list instead of rebuilding the page.
        /// </summary>
        private void CreateOrEditMoment(string momentId = null, bool onlySelectedMoments = false, Func<MomentData, ViewItem> onMomentCreated = null, string identifierTopView = HeaderMessageIdentifier)
        {
            Router?.OpenPath(PathOptions.MomentEdit, new Dictionary<string, string> { { "momentId", momentId } }).ContinueOnSameThread(t =>
            {
                // A null result means the editor was left without saving, so nothing changes.
                if (t.Result == null) return;
                int originalIndex = -1;
                // Latest stored data for the edited moment, used to refresh the local MomentData
                // fields.
                var newMoment = Moment.Get(t.Result);
                var moment = _prescriptionSetupService.MomentData.FirstOrDefault(m => m.MomentId == t.Result);
                List<MomentData> moments;
                // Existing moment: its index is recorded before the edit, measured in the same
                // list the screen shows (only selected moments when onlySelectedMoments is true),
                // so a move after sorting can be detected.
                if (moment != null)
                {
                    moments = onlySelectedMoments ? _prescriptionSetupService.MomentData.Where(m => m.Amount > 0.001).ToList() : _prescriptionSetupService.MomentData;
                    originalIndex = moments.IndexOf(moment);
                    moment.Icon = newMoment.Icon;
                    moment.Name = newMoment.Name;
                    moment.Time = newMoment.TimeOfDay.First();
                    moment.TimeString = new MomentTimeHelper(newMoment.TimeOfDay).TimeString;
                    // Editing a deselected moment also selects it with amount 1.
                    if (moment.Amount < 0.001) moment.Amount = 1;
                    // Re-sorting may change the moment's position, e.g. when its time is changed.
                    _prescriptionSetupService.SortMoments();
                }
                else
                {
                    // New moment: the service adds it, and the matching MomentData entry is looked
                    // up by id to place the new row.
                    _prescriptionSetupService.AddMoment(newMoment);
                    moment = _prescriptionSetupService.MomentData.First(m => m.MomentId == newMoment.Id);
                }

                // The list is taken again after the change so the index reflects the new sort
                // order.
                moments = onlySelectedMoments ? _prescriptionSetupService.MomentData.Where(m => m.Amount > 0.001).ToList() : _prescriptionSetupService.MomentData;

                var index = moments.IndexOf(moment);
                // The row goes below the previous moment's row, or below identifierTopView when it
                // is first, e.g. index 2 goes under the row of moments[1].
                var latestMomentIdentifier = (index == 0) ? identifierTopView : MomentIdentifier + moments[index - 1].MomentId;
                // Same position: the row is replaced in place. Moved or new: the old row, if there
                // was one, is removed and a new one is inserted at the new position.
                if (originalIndex == index)
                {
                    DataSource?.UpdateViewItem(onMomentCreated?.Invoke(moment));
                }
                else
                {
                    if (originalIndex != -1)
                    {
                        DataSource?.RemoveViewItem(MomentIdentifier + moment.MomentId);
                    }
                    DataSource?.InsertBelow(latestMomentIdentifier, onMomentCreated?.Invoke(moment));
                }
            });
        }

        /// <summary>
        /// Amount step: one amount editor per selected moment, and, when the service allows it, a
        /// toggle for entering doses at intake.
        /// </summary>
        private void SetupSetAmountsView()
        {
            var medicineName = _prescriptionSetupService.MedicineName;
            var header = CreateHeaderViews(ViewState.SelectAmounts, medicineName, _prescriptionSetupService.MedicineSubtitle);
            var views = new List<ViewItem>();
            views.AddRange(Header(ViewState.SelectAmounts, MedicineSetupResources.SetAmountsTitle,
                string.Format(MedicineSetupResources.SetAmountsMessage, medicineName)));
            views.AddRange(MomentAmountsViews());
            if (PrescriptionSetupService.CanEditAmountsOnIntake)
                views.AddRange(DoseOnIntakeToggle());

            DataSource?.UpdateView(views);
            DataSource?.UpdateHeaderView(header);
            // The state changes before EndEditing, so the amount step's views are already replaced
            // when the keyboard closes.
            DataSource?.UpdateBottomView(new List<ViewItem> { ButtonBar(ViewState.SelectAmounts, () =>
            {
                ViewState = ViewState.SelectFrequency;
                ViewDelegate?.EndEditing();
            }) });
        }

        private List<ViewItem> MomentAmountsViews()
        {
            List<ViewItem> views = new List<ViewItem>();
            views.AddRange(
                _prescriptionSetupService.MomentData.Where(m => m.Amount > 0.001)
                    .Select(MomentAmountView));
            return views;
        }

        /// <summary>
        /// Amount editor for one moment; the unit text is taken from the product for the current
        /// amount and changes write the float straight into moment.Amount.
        /// </summary>
        private ViewItem MomentAmountView(MomentData moment)
        {
            // The edit action reopens the moment editor with only selected moments counted,
            // matching the rows shown on this step.
            return new ViewItem(ViewTypes.MomentSetAmounts,
                                new MomentViewModelSetAmounts(moment.Icon, moment.Name, moment.TimeString, moment.Amount,
                                                              _prescriptionSetupService.UserProduct.Unit(moment.Amount),
                                                              () => CreateOrEditMoment(moment.MomentId, true, MomentAmountView),
                                                              (float f) => moment.Amount = f, 6), MomentIdentifier + moment.MomentId);
        }

        /// <summary>
        /// Toggle that is on when doses are entered at intake; each tap switches the service
        /// between AtIntake and OnSchedule.
        /// </summary>
        private List<ViewItem> DoseOnIntakeToggle()
        {
            var state = _prescriptionSetupService.DosesInputType == DosesInputType.AtIntake;
            return new List<ViewItem>
            {
                new ViewItem(ViewTypes.ToggleWithTitle, new ToggleWithText(MedicineSetupResources.SetAmountsAtIntakeTitle, state, () =>
                {
                    _prescriptionSetupService.DosesInputType = _prescriptionSetupService.DosesInputType == DosesInputType.AtIntake ? DosesInputType.OnSchedule : DosesInputType.AtIntake;
                })),
                new ViewItem(ViewTypes.Text,
                    new Text(MedicineSetupResources.SetAmountsAtIntakeMessage))
            };
        }

        /// <summary>
        /// Period step: a start date picker and a stop date section whose content depends on the
        /// chosen stop option.
        /// </summary>
        private void SetupStartStopDateView()
        {
            var header = CreateHeaderViews(ViewState.SelectPeriod, _prescriptionSetupService.MedicineName, _prescriptionSetupService.MedicineSubtitle);
            var views = new List<ViewItem>();
            views.AddRange(Header(ViewState.SelectPeriod, MedicineSetupResources.StartStopDateTitle, MedicineSetupResources.StartStopDateMessage));
            views.AddRange(StartDate());
            views.AddRange(StopDate());
            DataSource?.UpdateView(views);
            DataSource?.UpdateHeaderView(header);
            DataSource?.UpdateBottomView(new List<ViewItem> { ButtonBar(ViewState.SelectPeriod, () =>
            {
                ViewDelegate?.EndEditing();
                ViewState = ViewState.MomentAmountFrequencyPeriodSummary;
            }) });
        }

        private List<ViewItem> StartDate()
        {
            var views = new List<ViewItem>();
            views.Add(new ViewItem(ViewTypes.Text, new Text(MedicineSetupResources.StartDateTitle, SelmeTiaTextStyle.HeaderStyle())));
            views.Add(StartDatePicker());
            return views;
        }

        /// <summary>
        /// Start date picker; a change also shifts or clamps the end date through
        /// AdaptEndDateOnStartDate.
        /// </summary>
        private ViewItem StartDatePicker()
        {
            var datePicker = new DatePicker(_prescriptionSetupService.StartDate, date =>
            {
                // The old start date is kept because the Count option needs it to keep the same
                // number of days.
                var previousStartDate = _prescriptionSetupService.StartDate;
                _prescriptionSetupService.StartDate = date;
                AdaptEndDateOnStartDate(previousStartDate, date);
                // On iOS the picker item is rebuilt after each change.
                if (DeviceInfo.Platform == Platform.iOS)
                    DataSource.UpdateViewItem(StartDatePicker());
            });
            return new ViewItem(ViewTypes.DatePicker, datePicker, StartDatePickerIdentifier);
        }

        /// <summary>
        /// Values are cast to and from radio button indices, so their order must match
        /// StopDateOptionsStrings.
        /// </summary>
        private enum StopDateOptions
        {
            None,
            Count,
            Date
        }

        /// <summary>
        /// Labels for the stop date radio buttons, one per StopDateOptions value in the same order.
        /// </summary>
        static readonly string[] StopDateOptionsStrings =
        {
            MedicineSetupResources.StopDateOptionNone,
            MedicineSetupResources.StopDateOptionCount,
            MedicineSetupResources.StopDateOptionDate
        };

        /// <summary>
        /// Builds the stop date section; Date.MaxValue as end date means no stop date.
        /// </summary>
        private List<ViewItem> StopDate()
        {
            var selected = StopDateOptions.None;
            // Any real end date opens this section on the Count option with its input, never on
            // the Date option.
            if (_prescriptionSetupService.EndDate < Date.MaxValue)
                selected = StopDateOptions.Count;

            var views = new List<ViewItem>() {
                new ViewItem(ViewTypes.Text, new Text(MedicineSetupResources.StopDateTitle, SelmeTiaTextStyle.HeaderStyle())),
                new ViewItem(ViewTypes.RadioButtons,
                    new RadioButtons(StopDateOptionsStrings, (int)selected, ChangeSelectedEndDateOption), StopDateRadioButtonsIdentifier)
            };

            switch (selected)
            {
                case StopDateOptions.Count:
                    views.AddRange(StopDateInputWithValueField());
                    break;
                case StopDateOptions.Date:
                    views.Add(StopDatePicker());
                    break;
            }

            return views;
        }

        /// <summary>
        /// Last option picked through the radio buttons; stays None until the user taps one, and
        /// decides how a start date change moves the end date and whether the summary adds a day
        /// count.
        /// </summary>
        StopDateOptions _lastSelected;

        /// <summary>
        /// Radio button handler: removes all three possible stop date views, then adds the ones for
        /// the new option, so switching never leaves duplicates.
        /// </summary>
        private void ChangeSelectedEndDateOption(int i)
        {
            var stopDateOption = (StopDateOptions)i;

            _lastSelected = stopDateOption;
            AnalyticsLogger.Log("simple_stop_date_toggle", new Dictionary<string, string>() { { "SelectedOption", stopDateOption.ToString() } } );
            
            DataSource?.RemoveViewItem(StopDatePickerIdentifier);
            DataSource?.RemoveViewItem(StopDateInputFieldIdentifier);
            DataSource?.RemoveViewItem(StopDateValueIdentifier);
            switch (stopDateOption)
            {
                case StopDateOptions.None:
                    // No stop date is stored as Date.MaxValue, which other methods compare
                    // against.
                    _prescriptionSetupService.EndDate = Date.MaxValue;
                    break;
                case StopDateOptions.Count:
                    // Coming from no end date, both Count and Date default to start plus 9 days,
                    // i.e. a course of 10 days counting the start day.
                    if (_prescriptionSetupService.EndDate == Date.MaxValue)
                        _prescriptionSetupService.EndDate = _prescriptionSetupService.StartDate.AddDays(9);
                    // Adds the day count input and its computed end date under the radio buttons,
                    // then scrolls so they are visible.
                    InsertViewItemsBelow(StopDateRadioButtonsIdentifier, StopDateInputWithValueField());
                    DataSource?.ScrollTo(StopDateValueIdentifier);
                    break;
                case StopDateOptions.Date:
                    if (_prescriptionSetupService.EndDate == Date.MaxValue)
                        _prescriptionSetupService.EndDate = _prescriptionSetupService.StartDate.AddDays(9);
                    DataSource?.InsertBelow(StopDateRadioButtonsIdentifier, StopDatePicker());
                    DataSource?.ScrollTo(StopDatePickerIdentifier);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

        }

        /// <summary>
        /// End date picker started at the current end date, with the start date passed as its third
        /// argument.
        /// </summary>
        private ViewItem StopDatePicker()
        {
            var datePicker = new DatePicker(_prescriptionSetupService.EndDate, date =>
            {
                _prescriptionSetupService.EndDate = date;
                if (DeviceInfo.Platform == Platform.iOS)
                    DataSource.UpdateViewItem(StopDatePicker());
            }, _prescriptionSetupService.StartDate);
            return new ViewItem(ViewTypes.DatePicker, datePicker, StopDatePickerIdentifier);
        }

        /// <summary>
        /// Day count input plus computed end date; the count includes both ends, e.g. start on the
        /// 1st and end on the 10th gives 10 days.
        /// </summary>
        private List<ViewItem> StopDateInputWithValueField()
        {
            var days = ((DateTime)_prescriptionSetupService.EndDate - (DateTime)_prescriptionSetupService.StartDate).Days + 1;
            return new List<ViewItem>
            {
                StopDateInputField(days),
                StopDateCalculatedValue()
            };
        }

        /// <summary>
        /// Numeric input that sets the end date from a day count and refreshes the computed end
        /// date line.
        /// </summary>
        private ViewItem StopDateInputField(int days)
        {
            var mainStyle = SelmeTiaTextStyle.BodyStyle();
            mainStyle.Weight = SelmeTiaTextStyle.FontWeight.Bold;
            mainStyle.Alignment = SelmeTiaTextStyle.TextAlignment.Center;
            return new ViewItem(ViewTypes.ViewBar, new VerticalBar(new ViewItem[] { new ViewItem(ViewTypes.InputFieldWithSurroundingText,
                new InputFieldWithSurroundingText(MedicineSetupResources.StopDateAfterXDaysPre,
                    MedicineSetupResources.StopDateAfterXDaysPost, days.ToString(), InputFieldType.Numeric, (s) =>
                    {
                        // Non-numeric, zero or negative input is ignored and the previous end date
                        // stays.
                        if (!int.TryParse(s, out var intValue) || intValue <= 0) return;
                        // Inverse of the count formula: n days ends n - 1 days after the start,
                        // e.g. 10 gives start + 9.
                        _prescriptionSetupService.EndDate = _prescriptionSetupService.StartDate.AddDays(intValue-1);
                        DataSource?.UpdateViewItem(StopDateCalculatedValue());
                    }, mainStyle, mainStyle)) }, false, Margins.Minimal), StopDateInputFieldIdentifier);
        }

        /// <summary>
        /// Line showing the service's extended end date text; it is replaced by identifier whenever
        /// the count changes.
        /// </summary>
        private ViewItem StopDateCalculatedValue()
        {
            return new ViewItem(ViewTypes.ViewBar, new VerticalBar(new ViewItem[] {
                    new ViewItem(ViewTypes.Text,
                        new Text(_prescriptionSetupService.EndDateStringExtended)) }, false, Margins.Default), StopDateValueIdentifier);
        }

        /// <summary>
        /// Keeps the end date consistent after the start date moves, according to the last stop
        /// option the user chose.
        /// </summary>
        private void AdaptEndDateOnStartDate(Date previousStartDate, Date newStartDate)
        {
            switch (_lastSelected)
            {
                case StopDateOptions.Count:
                    if (_prescriptionSetupService.EndDate.Year > 9000) break;
                    // Count keeps the same length: e.g. start 1st and end 10th is a 9-day span, so
                    // moving the start to the 5th sets the end to the 14th, and the input views
                    // are refreshed.
                    var span = (DateTime)_prescriptionSetupService.EndDate - (DateTime)previousStartDate;
                    _prescriptionSetupService.EndDate = newStartDate.AddDays(span.Days);
                    UpdateViewItems(StopDateInputWithValueField());
                    break;
                case StopDateOptions.Date:
                    // Date keeps the chosen end date unless it now falls before the new start, in
                    // which case it becomes the start date.
                    if (_prescriptionSetupService.EndDate < newStartDate) _prescriptionSetupService.EndDate = newStartDate;
                    DataSource?.UpdateViewItem(StopDatePicker());
                    break;
                case StopDateOptions.None:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Summary step: shows the medicine, frequency, moments and final text, and its continue
        /// button saves the setup and then moves on.
        /// </summary>
        private void SetupSummary()
        {
            List<ViewItem> views = new List<ViewItem>();
            var header = Smart.Format(
                MedicineSetupResources.SummaryMedicineFrequency,
                _prescriptionSetupService.MedicineName,
                _prescriptionSetupService.MedicineSubtitle,
                _prescriptionSetupService.FrequencySummaryString,
                _prescriptionSetupService.ActiveMomentsCount);

            views.AddRange(Header(ViewState.MomentAmountFrequencyPeriodSummary, 
                MedicineSetupResources.SummaryFinalTitle, header, parseMarkdown: true));
            
            views.AddRange(MomentsSummary());
            // On iOS, when alarm notification permission is not granted, the flow adds a
            // permission step after saving; other platforms finish right away.
            var permissionStatus = ViewDelegate.HasPermission(PermissionType.AlarmNotification);
            bool showNotificationScreen = DeviceInfo.Platform == Platform.iOS && permissionStatus != PermissionStatus.Granted;
            views.AddRange(SummaryFinalPart(showNotificationScreen));

            // Not requested or unknown goes to the request screen, denied goes to the denied
            // screen, and any other status keeps Completed.
            var nextViewState = ViewState.Completed;
            if (showNotificationScreen)
            {
                switch (permissionStatus)
                {
                    case PermissionStatus.Unknown:
                    case PermissionStatus.NotRequested:
                        nextViewState = ViewState.RequestNotificationPermissionsExplanation;
                        break;
                    case PermissionStatus.Denied:
                        nextViewState = ViewState.DeniedNotificationPermissions;
                        break;
                }
            }

            DataSource?.UpdateView(views);
            // The continue button reads as finish only when the next state is Completed; otherwise
            // it shows the next step number.
            DataSource?.UpdateBottomView(new List<ViewItem> { ButtonBar(ViewState.MomentAmountFrequencyPeriodSummary, async () =>
            {
                DialogHandler?.ShowProgressDialog(MedicineSetupResources.ProgressSavingSettings);
                await _prescriptionSetupService.Save();
                // The progress dialog is closed and, if DialogHandler returns a task, awaited
                // before changing state; with no dialog handler, this is skipped.
                var dismissProgressDialog = DialogHandler?.DismissProgressDialog();
                if (dismissProgressDialog != null)
                    await dismissProgressDialog;
                
                ViewState = nextViewState;
            }, nextViewState == ViewState.Completed ? MedicineSetupResources.ButtonFinish : null) });
        }

        /// <summary>
        /// One summary row per selected moment, in the service's order.
        /// </summary>
        private List<ViewItem> MomentsSummary()
        {
            return _prescriptionSetupService.MomentData.Where(m => m.Amount > 0.001).Select(MomentSummary).ToList();
        }

        /// <summary>
        /// Summary row showing the amount with up to two decimals plus unit, e.g. 1.5 gives "1.5",
        /// 2 gives "2" and 0.333 gives "0.33"; tapping it edits the moment among the selected ones.
        /// </summary>
        private ViewItem MomentSummary(MomentData moment)
        {
            return new ViewItem(ViewTypes.MomentWithSummary, new MomentViewModelWithSummary(moment.Icon, moment.Name,
                moment.TimeString, $"{moment.Amount:0.##} {_prescriptionSetupService.UserProduct.Unit(moment.Amount)}", false,
                () => CreateOrEditMoment(moment.MomentId, true, MomentSummary)), MomentIdentifier + moment.MomentId);
        }
        
        /// <summary>
        /// Returns the closing text; a different text is used when the notification screen will
        /// follow.
        /// </summary>
        private List<ViewItem> SummaryFinalPart(bool showNotificationScreen)
        {
            var mainStyle = SelmeTiaTextStyle.BodyStyle();
            Margin margin = new Margin { Left = 16, Right = 16, Top = 16, Bottom = 16 };

            var startEndString = string.Format(MedicineSetupResources.SummaryStartPart, 
                _prescriptionSetupService.MedicineName,
                _prescriptionSetupService.StartDate.ToReadableLongString().ToLowerInvariant());
            if (_prescriptionSetupService.EndDate < Date.MaxValue)
            {
                var endDate = _prescriptionSetupService.EndDate.ToReadableLongString();
                if (_lastSelected == StopDateOptions.Count)
                {
                    var stopDays = ((DateTime)_prescriptionSetupService.EndDate - (DateTime)_prescriptionSetupService.StartDate).Days + 1;
                    endDate += string.Format(MedicineSetupResources.SummaryStopPartCount, stopDays);
                }

                startEndString += " " + string.Format(MedicineSetupResources.SummaryStopPart, endDate);
            }

            return new List<ViewItem>()
            {
                new ViewItem(ViewTypes.Text, new Text(showNotificationScreen ? MedicineSetupResources.SummaryFinishWithNotificationIssues : MedicineSetupResources.SummaryFinish, mainStyle ,margin: margin, parseMarkdown: true))
            };
        }

        /// <summary>
        /// Sets the background for the step (on Android a per-step image name made from the step
        /// number) and returns the app bar and stepper that top every step.
        /// </summary>
        private List<ViewItem> CreateHeaderViews(ViewState step, string title, string subtitle)
        {
            ViewDelegate.UpdateBackground(DeviceInfo.Platform == Platform.Android ? $"zon_{(int)step}" : "background_rising_sun");
            return new List<ViewItem> {
                                    AppBar(title, subtitle),
                                    Stepper((int)step)};
        }

        /// <summary>
        /// App bar with title and subtitle; Android shows the title in upper case.
        /// </summary>
        private ViewItem AppBar(string title, string subtitle)
        {
            if (DeviceInfo.Platform == Platform.Android)
            {
                title = title.ToUpper();
            }

            // The close action checks the same condition as the icon, so the action does nothing
            // where no icon is shown.
            var appBar = new ViewItem(ViewTypes.AppBarViewTransparent,
                                      new AppBar(new Text(title),
                                                 new Text(subtitle),
                                                 iconLeft: Cancelable && DeviceInfo.Platform == Platform.iOS ? "baseline_close_white_36pt" : null,
                                                 actionLeft: () => {if (Cancelable && DeviceInfo.Platform == Platform.iOS) DidDismiss(false);}),
                                      null);
            return appBar;
        }

        /// <summary>
        /// Progress indicator at the given step out of 6, or 7 on iOS when notification permission
        /// is not granted, matching the extra step the summary may add.
        /// </summary>
        private ViewItem Stepper(int step)
        {
            var totalSteps = TotalSteps;
            var showNotificationScreen = DeviceInfo.Platform == Platform.iOS && ViewDelegate.HasPermission(PermissionType.AlarmNotification) != PermissionStatus.Granted;

            if (showNotificationScreen)
                totalSteps += 1;

            return new ViewItem((DeviceInfo.Platform == Platform.iOS) ? ViewTypes.ProgressActive : ViewTypes.Progress,
                new Progress(ViewModelItems.Progress.ProgressType.Determinate,step, totalSteps, SelmeTiaColor.White));

        }

        /// <summary>
        /// Step heading built as the formatted step number, a colon and the title, followed by the
        /// step's message text.
        /// </summary>
        public List<ViewItem> Header(ViewState step, string stepTitle, string message, bool inverted = false, bool parseMarkdown = false)
        {
            return new List<ViewItem>()
                   {
                       new ViewItem(ViewTypes.Text,
                                    new Text(string.Format(MedicineSetupResources.HeaderStep, (int)step) + ": " + stepTitle,
                                             SelmeTiaTextStyle.Title(inverted))),
                       HeaderMessage(message, inverted, parseMarkdown)
                   };
        }

        /// <summary>
        /// Message text under the step heading; its identifier is the anchor CreateOrEditMoment
        /// inserts the first moment row below.
        /// </summary>
        private ViewItem HeaderMessage(string message, bool inverted = false, bool parseMarkdown = false)
        {
            return new ViewItem(ViewTypes.Text, new Text(message, SelmeTiaTextStyle.BodyStyle(inverted), parseMarkdown: parseMarkdown), HeaderMessageIdentifier);
        }
    }
}
