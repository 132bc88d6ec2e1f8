/*
 * Builds the app's list of local alarms from the medication schedule, intake history, saved
 * settings and retention actions, and hands planning off to a native planner. Generate runs two
 * pipelines: medication alarms (intake moments, their repeats, snoozed copies, feeling-score
 * prompts, daily summaries) and other alarms (a daily sync wake-up and retention messages). It
 * then keeps only future items, trims to MaxNotifications with a warning item when needed, and
 * stores the result in PersonalInfo. The public fields act as options and must be set before
 * generating. Static helpers produce summary texts and store snoozed notifications that later
 * generation runs pick up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelmeTia.Models;
using SelmeTia.Models.UserDB;
using SelmeTia.Models.UserDB.PersonalInfo;
using SelmeTia.Models.UserDB.Schedule;
using SelmeTia.Models.UserDB.FeelingScore;
using SelmeTia.Models.Helpers;
using SelmeTia.Services;
using SelmeTia.ViewModels.Schedule;
using SelmeTia.Models.Intakes;
using SmartFormat;

namespace SelmeTia.Controllers
{
    /// <summary>
    /// Instance fields are the options for a single generation run. The static Reschedule and
    /// NativePlaner pair is shared by the whole app.
    /// </summary>
    public class NotificationController
    {
        public const string NotificationTypeKey = "NotificationTypeKey";
        public const string NotificationUserProductIdKey = "NotificationUserProductIdKey";
        public bool UseHistory = true;

        // Localizable messages from Notification Planner
        public string CustomMessage;
        public bool RepeatIntakes;
        public bool IncludeDailySummaries;       
        public bool IncludePkbSyncWakeUp;
        public bool IncludeMijnOmgevingSyncWakeUp;

        /// <summary>
        /// Date.MaxValue means no date cap. Moment generation then looks two months ahead, and the
        /// public single-pipeline generators skip their upper-bound filter.
        /// </summary>
        public Date MaxDate = Date.MaxValue;
        /// <summary>
        /// Zero means no limit. Moment generation then stops at 999 items and Generate does no
        /// trimming.
        /// </summary>
        public int MaxNotifications;

        private const int RepeatCount = 2;
        /// <summary>
        /// Together with RepeatCount, each future intake gets reminders 10 and 20 minutes after its
        /// time.
        /// </summary>
        private const int RepeatInterval = 600;     // in seconds
        private const int CyclusMaxWeeksToSchedule = 3;

        private bool DidScheduleAWeekCycle;

        public NotificationController()
        {
            
        }

        /// <summary>
        /// Creates notification items based on medicines and appointments, and sends this to the Planner
        /// </summary>    

        public static event Action RescheduleInvoked;
        /// <summary>
        /// When this is null, Reschedule still raises RescheduleInvoked but plans nothing.
        /// </summary>
        public static LocalCodeDelegates.ILocalNotificationsPlanner NativePlaner;

        /// <summary>
        /// The event fires before the type is checked, so an unknown ScheduleType still notifies
        /// subscribers and then throws.
        /// </summary>
        public static void Reschedule(ScheduleType type, AlarmScheduleReason reason = AlarmScheduleReason.Unknown)
        {            
            RescheduleInvoked?.Invoke();

            switch (type)
            {
                case ScheduleType.Medicines:
                    NativePlaner?.PlanMedicineAlarms(reason);
                    break;
                case ScheduleType.Other:
                    NativePlaner?.PlanOtherAlarms(reason);
                    break;
                case ScheduleType.All:
                    NativePlaner?.PlanAllAlarms(reason);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }

        /// <summary>
        /// Both pipelines use the same startTime, so the "future only" filter and every time-of-day
        /// decision refer to one instant.
        /// </summary>
        public List<Notification> Generate()
        {
            // Calculate possible locations, generate notifications and send them to native sender            
            var startTime = DateTime.Now;

            DidScheduleAWeekCycle = false;
            // lastScheduledDate is the latest date among all medication items, or the current time
            // when there are none. It is only used for the cycle-ended notice below.
            var onActienotifications = GenerateMedicationAlarms(startTime, out var lastScheduledDate);
            var otherNotifications = GenerateOtherAlarms(startTime);

            // Combine both
            var notifications = new List<Notification>();
            notifications.AddRange(onActienotifications);
            notifications.AddRange(otherNotifications);
            // Items at or before startTime are dropped here. For example, a repeat of an intake
            // that passed ten minutes ago never reaches the planner.
            notifications = notifications.FindAll(n => n.Date > startTime);

            // The list is sorted by date first, so trimming drops the latest items. The indexing
            // assumes MaxNotifications is at least 3.
            if (MaxNotifications != 0 && notifications.Count > MaxNotifications)
            {
                // Worked example with MaxNotifications 10 and 15 items: the warning is dated 3 s
                // after item index 7 and inserted at index 9. The list then has 16 items, and
                // RemoveRange(10, 6) leaves the first nine originals plus the warning.
                var orderedList = notifications.OrderBy(n => n.Date).ToList();

                var maxWarningNotification = new Notification
                {
                    Date = orderedList[MaxNotifications - 3].Date.AddSeconds(3), // 3: 2 wordt er weggehaald, 1 wordt toegevoegd
                    Message = AppResources.NotificationControllerTooManyAlarms,
                    Repeat = NotificationRepeat.Day,
                    Type = NotificationType.MaxWarning
                };

                // Replace x notification with a notification telling its the last one
                orderedList.Insert(MaxNotifications - 1, maxWarningNotification);
                // Everything from index MaxNotifications onward is removed, so the list ends at
                // exactly MaxNotifications items with the warning last.
                orderedList.RemoveRange(MaxNotifications, orderedList.Count - MaxNotifications);

                notifications = orderedList;
            }
            else if (MaxNotifications != 0 && DidScheduleAWeekCycle)
            {
                // The notice is dated 3 s after the last medication item so it lands just after
                // the final scheduled alarm. It repeats daily.
                var endOfCyclusNotification = new Notification
                {
                    Date = lastScheduledDate.AddSeconds(3),
                    Message = AppResources.NotificationControllerPlannedCycleEnded,
                    Repeat = NotificationRepeat.Day,
                    Type = NotificationType.MaxWarning
                };
                notifications.Add(endOfCyclusNotification);
            }

            // This replaces the stored list rather than appending to it.
            SaveGeneratedNotifications(notifications, startTime);

            return notifications;
        }

        /// <summary>
        /// Same medication pipeline as Generate, but with no count trimming. MaxDate is applied as
        /// a strict upper bound instead.
        /// </summary>
        public List<Notification> GenerateMedicationAlarms()
        {
            var startTime = DateTime.Now;

            var medicationNotifications = GenerateMedicationAlarms(DateTime.Now, out var lastDate);

            // startTime is captured before the pipeline runs, which reads DateTime.Now again.
            // Items dated between those two instants are still kept.
            medicationNotifications = medicationNotifications.FindAll(n => n.Date > startTime);

            if (MaxDate != Date.MaxValue)
            {
                medicationNotifications = medicationNotifications.FindAll(n => n.Date < MaxDate.ToDateTime());
            }

            // This overwrites PersonalInfo's generated list with medication items only. Other
            // alarms stored by an earlier Generate call are replaced.
            SaveGeneratedNotifications(medicationNotifications, startTime);

            return medicationNotifications;
        }

        /// <summary>
        /// Each stage has its own try block, so a failure in one source is logged and the others
        /// still contribute. Repeats and feeling prompts are derived only from the moment
        /// notifications collected in the first stage.
        /// </summary>
        private List<Notification> GenerateMedicationAlarms(DateTime startTime, out DateTime lastDate)
        {

            var intakeNotifications = new List<Notification>();
             var totalNotifications = new List<Notification>();

            // Don't generate new scheduled notifications when history is currently updating
            try
            {
                // Holding the history lock means moment generation waits while intake history is
                // being updated and never reads a half-updated schedule.
                lock (IntakeHistoryController.HistoryUpdatingLock)
                {
                    var momentNotifications = GenerateMomentNotifications(startTime);

                    totalNotifications.AddRange(momentNotifications);
                    intakeNotifications.AddRange(momentNotifications);
                }

            }
            catch (Exception ex)
            {
                Logger.Log(LogLevel.Error, ex);
            }

            // 2.
            try
            {
                // Only moments still in the future at this point are repeated. This is checked
                // against DateTime.Now rather than startTime.
                if (RepeatIntakes)
                {
                    totalNotifications.AddRange(GenerateRepeatNotifications(intakeNotifications.FindAll(n => n.Date > 
                                DateTime.Now)));
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }

            // 3.
            try
            {
                // Snoozed items come from storage, written by AddSnoozedNotification or
                // AddMomentSnoozedNotification. They are not filtered here.
                totalNotifications.AddRange(SnoozedNotification.GetAllValidSnoozedNotifications());

                // 4
                totalNotifications.AddRange(GenerateFeelingNotifications(intakeNotifications, startTime));
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }

            // 5
            try
            {
                // 10.00 & 20.00
                if (IncludeDailySummaries)
                {
                    // Summaries are built for today and the next two days. Each day can contribute
                    // a 10:00 and an evening item.
                    totalNotifications.AddRange(GenerateDailySummaryNotifications(startTime));
                    totalNotifications.AddRange(GenerateDailySummaryNotifications(startTime.AddDays(1)));
                    totalNotifications.AddRange(GenerateDailySummaryNotifications(startTime.AddDays(2)));
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }
          
            // Sorting and taking the last item gives the maximum date. With an empty list the
            // current time is used.
            lastDate = totalNotifications.Count > 0
                ? totalNotifications.OrderBy(n => n.Date).Last().Date
                : DateTime.Now;            
            

            return totalNotifications;
        }

        /// <summary>
        /// Mirror of the public medication generator for the non-medication pipeline, with the same
        /// future and MaxDate filtering. It also overwrites the stored list.
        /// </summary>
        public List<Notification> GenerateOtherAlarms()
        {
           var startTime = DateTime.Now;

           var notifications = GenerateOtherAlarms(startTime);

           notifications = notifications.FindAll(n => n.Date > startTime);

           if (MaxDate != Date.MaxValue)
            {
                notifications = notifications.FindAll(n => n.Date < MaxDate.ToDateTime());
            }

           SaveGeneratedNotifications(notifications, startTime);

           return notifications;
        }

        /// <summary>
        /// The two sources are independent. A failure in the sync wake-up does not prevent
        /// retention notifications, and the other way round.
        /// </summary>
        private List<Notification> GenerateOtherAlarms(DateTime startTime)
        {
            var otherNotifications = new List<Notification>();

            // 7.     
            try
            {
                // Mijn Omgeving
                if (IncludeMijnOmgevingSyncWakeUp)
                {
                    otherNotifications.AddRange(GenerateMijnOmgevingSyncWakeupNotification());
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }

            // 8.
            try
            {
                // Actions are only converted when at least one exists. Non-notification action
                // types are filtered out later.
                var actions = Retention.GetRetentionActions();

                if (actions.Count > 0)
                {
                    otherNotifications.AddRange(GenerateRetentionNotifications(actions));
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }

            return otherNotifications;
        }

      
        private void TestNotification(List<Notification> notifications, DateTime startTime)
        {
            // Overwrite times, to make them immediately
            for (var i = 0; i < notifications.Count; i++)
            {
                var notification = notifications[i];
                notification.Date = startTime.AddSeconds(10 + i);
                notification.Message += $" {AppResources.NotificationControllerNotification}: " + (i + 1);
                notifications[i] = notification;
            }
        }

        /// <summary>
        /// Exceptions from the store are logged and swallowed, so generation still returns its list
        /// when saving fails.
        /// </summary>
        private static void SaveGeneratedNotifications(List<Notification> notifications, DateTime startTime)
        {
            try
            {

                // Set OLD and SAVE to DB
                PersonalInfo.Instance.GeneratedNotifications = notifications;
            }
            catch (Exception e)
            {
                Logger.Log(e);
            }
        }


        /// <summary>
        /// Schedule days are fetched in 7-day windows: startTime through startTime + 6 days, then
        /// the window start moves forward 7 days. The notification count is only checked between
        /// windows, so the result can exceed totallyMax by up to one week of moments. Generate
        /// trims that later.
        /// </summary>
        private List<Notification> GenerateMomentNotifications(DateTime startTime)
        {
            var notifications = new List<Notification>();

            // Zero MaxNotifications is treated as 999 so the loop still ends.
            var totallyMax = MaxNotifications == 0 ? 999 : MaxNotifications;
            // Without MaxDate the lookahead is two months. For example, a start at 9:00 on the 5th
            // looks up to 9:00 on the 5th two months later.
            var endDate = MaxDate == Date.MaxValue ? startTime.AddMonths(2) : MaxDate.ToDateTime();

            // Notifications limited to the next intake moment with enough notifications
            while (notifications.Count < totallyMax && startTime <= endDate)
            {
                var endTime = startTime.AddDays(7 - 1);

                // Search days for moment
                var scheduleDays = ScheduleService.Instance.GetScheduleDays(startTime, endTime, false);

                // Make use of a copy, to avoid items being added in the foreach loop, causing an infinte loop
                var listToProcess = new List<IntakeHistoryDay>(scheduleDays);

                foreach (var day in listToProcess)
                {
                    // Days past endDate end this window. The while condition then ends the outer
                    // loop as well, because startTime passes endDate.
                    if (day.Date > endDate)
                    {
                        break;
                    }

                    var dayNotifications = GenerateNotificationsForHistoryDay(day);
                    notifications.AddRange(dayNotifications);
                }

                startTime = startTime.AddDays(7);
            }

            return notifications;
        }

        /// <summary>
        /// Moments are loaded without autoload, then copied so the loop is not affected if loading
        /// adds to the collection. Moments that yield null, because they are disabled or fully
        /// filled in, are skipped.
        /// </summary>
        private List<Notification> GenerateNotificationsForHistoryDay(IntakeHistoryDay day)
        {
            var notifications = new List<Notification>();

            day.LoadIntakeHistoryMoments(false);

            var moments = new List<IntakeHistoryMoment>(day.IntakeHistoryMoments);

            foreach (var moment in moments)
            {
                var notification = CreateNotificationForScheduleMoment(day, moment);

                if (notification != null)
                {
                    notifications.Add(notification.Value);
                }
            }

            return notifications;
        }

        /// <summary>
        /// The result is null for a moment with notifications turned off or for a past moment whose
        /// medicines are all filled in. Otherwise the helper builds the notification.
        /// </summary>
        private Notification? CreateNotificationForScheduleMoment(IntakeHistoryDay day, IntakeHistoryMoment scheduleMoment)
        {
            var helper = new NotificationForScheduleMomentHelper(day, scheduleMoment, CustomMessage);
            
            // If Moment has notifications disabled, dont add it
            // By default, the wonnotification property is TRUE.
            if (helper.Moment?.NotificationsEnabled == false)
            {
                return null;
            }

            // Create a special message when there are medicines taken (or notTaken) in this momnet
            var fromHistoryTuple = helper.CreateMessageFromHistory();
            // A null tuple means the history shows every medicine filled in, so no alarm is made.
            if (fromHistoryTuple == null)
            {
                return null;
            }

            var (medicineListFromHistory, messageFromHistory) = fromHistoryTuple.Value;

            // Note: Message is empty (string) when anytaken, but has all medicines
            var detailMessages = medicineListFromHistory;
            var message = messageFromHistory;
            // A null message means the moment has no partially taken history, so the text is built
            // from all scheduled medicines.
            if (message == null)
            {
                // No medicines taken (yet)
                (detailMessages, message) = helper.CreateMessageForFuture();
            }

            return helper.CreateNotification(message, detailMessages);
        }

        /// <summary>
        /// Finds the stored history day covering the given date's calendar day and looks for a
        /// moment at the intake moment's hour and minute. It calls onAllTaken when all medicines
        /// were explicitly taken. Otherwise, when some were, it calls onSomeTaken with the number
        /// of medicine entries whose Taken flag is set.
        /// </summary>
        public static void CheckHistoryMomentOnDateAlreadyUsed(IntakeMoment intakeMoment, DateTime date, Action onAllTaken, Action<int> onSomeTaken)
        {              
            // The day is bounded from its midnight, marked as UTC, to the next midnight. Both
            // bounds are converted to seconds since 1970 for the query.
            var from = DateTime.SpecifyKind(date.Date, DateTimeKind.Utc);

            var histories = SynchedBase<IntakeHistoryDay, IntakeHistoryDayTable, IntakeHistoryDayTable.Child>
                .Where($"Date >= '{from.AddTicks(-1).SecondsSince1970()}' and " +
                       $"Date < '{from.AddDays(1).SecondsSince1970()}'").ToList();

            // Only the first matching history day is checked when several are returned.
            if(histories.Count > 0)
            {
                var history = histories.First();
                
                history.LoadIntakeHistoryMoments(false);
                foreach (var momentHistory in history.IntakeHistoryMoments)
                {
                    // Automatic history items for moment moment should not be touched
                    if(momentHistory.Hour == intakeMoment.Hour && momentHistory.Minute == intakeMoment.Minute)
                    {
                        // The all-taken check comes first, so a fully taken moment never reaches
                        // the partial callback.
                        if (momentHistory.ExplicitAllMedicineTaken)
                        {
                            onAllTaken?.Invoke();
                        }
                        else if(momentHistory.ExplicitAnyMedicineTaken)
                        {
                            if (onSomeTaken != null)
                            {
                                // Count the number taken 
                                var notTakenCount = 0;
                                // The count includes only entries with Taken set.
                                foreach (var medication in momentHistory.IntakeHistoryMedicines)
                                {
                                    if (medication.Taken)
                                    {
                                        notTakenCount++;
                                    }
                                }

                                onSomeTaken(notTakenCount);
                            }
                        }                     
                    }
                }                
            }
        }

        #region Intake repeats

        /// <summary>
        /// Notification is a value type, so each assignment makes a separate copy. Example: an
        /// intake at 08:00 yields copies at 08:10 and 08:20, both with OriginalDate 08:00.
        /// </summary>
        private List<Notification> GenerateRepeatNotifications(List<Notification> intakeNotifications)
        {
            var repeatNotifications = new List<Notification>();

            foreach (var notification in intakeNotifications)
            {
                for (var i = 0; i < RepeatCount; i++)
                {
                    var repeatNotification = notification;
                    repeatNotification.Date = notification.Date.AddSeconds(RepeatInterval * (i + 1));
                    repeatNotification.OriginalDate = notification.Date;
                    repeatNotifications.Add(repeatNotification);
                }
            }

            return repeatNotifications;
        }

        #endregion

        #region Feeling scores

        /// <summary>
        /// With no saved settings or the None option, the result is empty. Each other option
        /// produces a different set of prompts.
        /// </summary>
        private List<Notification> GenerateFeelingNotifications(List<Notification> intakeNotifications, DateTime startTime)
        {
            // Get option
            FeelingScoreNotificationOptions option = null;
            
            option = FeelingScoreNotificationOptions.GetSavedSettings();

            var feelingNotifications = new List<Notification>();
            if (option != null)
            {
                if (option.Value == FeelingScoreNotificationOption.None)
                {
                    return feelingNotifications;
                }

                // Weekly mode makes one prompt at 18:00 on the chosen weekday, repeating weekly.
                if (option.Value == FeelingScoreNotificationOption.EveryWeek)
                {
                    var subNotification = new Notification();

                    subNotification.Message = AppResources.NotificationControllerScoreComplaints;
                    subNotification.Type = NotificationType.Feeling;
                    subNotification.Repeat = NotificationRepeat.Week;
                    var dateTime = startTime.Date;
                    // This moves back to Monday of the current week. On a Wednesday,
                    // ToIntWithMondayAs0 is 2, so the date goes back two days.
                    dateTime = startTime.AddDays(-dateTime.DayOfWeek.ToIntWithMondayAs0()).Date;
                    var date = dateTime.AddDays((int)option.Day);
                    var todayDate = date.AddHours(18);
                    // Example: with (int)option.Day equal to 2 and a start on Wednesday at 20:00,
                    // the date is Wednesday 18:00. That has already passed, so next Wednesday is
                    // used.
                    var time = todayDate > startTime ? todayDate : todayDate.AddDays(7);
                    subNotification.Date = time;
                    subNotification.MustExact = false;
                    feelingNotifications.Add(subNotification);
                }
                else if (option.Value == FeelingScoreNotificationOption.EvenSpreadThree || option.Value == FeelingScoreNotificationOption.EvenSpreadFive ||
                    option.Value == FeelingScoreNotificationOption.EveryDay)
                {
                    // Each spread hour becomes a daily prompt at the next occurrence of that hour.
                    // ObjectId holds the hour, which keeps the prompts apart.
                    foreach (var hour in FeelingScoreSpreadHours(option.Value))
                    {
                        var subNotification = new Notification();
                        subNotification.Message = AppResources.NotificationControllerScoreComplaints;
                        subNotification.Type = NotificationType.Feeling;
                        subNotification.Repeat = NotificationRepeat.Day;
                        subNotification.Date = DayInFuture(hour, 0, startTime);
                        subNotification.ObjectId = hour;
                        subNotification.MustExact = false;
                        feelingNotifications.Add(subNotification);
                    }
                }
                else
                {
                    // Save all notifications, not silent ones (which are the monday to saturnday)
                    foreach (var notification in intakeNotifications)
                    {
                        // The remaining options follow the intake alarms. Silent intake items are
                        // skipped, and each other item gets a prompt with the same repeat and
                        // ObjectId, shifted by FeelingScoreTimeDifference.
                        if (!notification.IsSilent)
                        {
                            var subNotification = new Notification();
                            subNotification.Message = AppResources.NotificationControllerScoreComplaints;
                            subNotification.Type = NotificationType.Feeling;
                            subNotification.Repeat = notification.Repeat;
                            subNotification.ObjectId = notification.ObjectId;
                            subNotification.MustExact = true;
                            subNotification.Date = notification.Date.AddMinutes(this.FeelingScoreTimeDifference(option));
                            feelingNotifications.Add(subNotification);
                        }
                    }
                }
            }
            return feelingNotifications;
        }
        #endregion

        #region Daily Summary Notifications

        /// <summary>
        /// Builds summaries for the calendar day of startTime. A day with no scheduled moments gets
        /// none.
        /// </summary>
        private List<Notification> GenerateDailySummaryNotifications(DateTime startTime)
        {
            var startDate = startTime.Date;
            var scheduleOfToday = ScheduleService.Instance.GetScheduleDay(startDate);
            var scheduleMomentsOfToday = scheduleOfToday?.IntakeHistoryMoments ?? new List<IntakeHistoryMoment>();

            if (scheduleMomentsOfToday.Count == 0)
            {
                return new List<Notification>();
            }

            // Morning Notification at 10:00

            var notificationDateMorning = startDate.AddHours(10);

            // Evening Notification at 20:00

            var notificationDateEvening = startDate.AddHours(20);

            // Is there a moment later than 20:00 (ie 22:00)?
            // If so
            // Move the NDE to just after that moment
            if (scheduleMomentsOfToday.Last().Hour > 19)
            {
                // The evening time moves only when the list's last moment is at 20:00 or later,
                // and then goes to 15 minutes after it. For example, a moment at 22:30 puts the
                // summary at 22:45.
                notificationDateEvening = startDate.AddHours(scheduleMomentsOfToday.Last().Hour).AddMinutes(scheduleMomentsOfToday.Last().Minute + 15);
            }

            var notifications = new List<Notification>();

            // The morning summary at 10:00 is only added when the list's first moment is at 10:00
            // or later, so it comes before that moment.
            if (scheduleMomentsOfToday.First().Hour >= 10)
            {
                var morningMessageTuple = GetMorningSummary(scheduleMomentsOfToday);

                if (morningMessageTuple != null)
                {
                    var (morningTitle, morningMessage, morningSummary) = morningMessageTuple.Value;

                    notifications.Add(new Notification
                    {
                        Type = NotificationType.DailySummary,
                        Date = notificationDateMorning,
                        Title = morningTitle,
                        Message = morningMessage,
                        Summary = morningSummary
                    });
                }
            }

            // The evening summary uses the whole day record, not the moment list, because it is
            // based on the stored taken percentage.
            var eveningMessageTuple = GetEveningSummary(scheduleOfToday);

            if (eveningMessageTuple != null)
            {
                notifications.Add(new Notification
                {
                        Type = NotificationType.DailySummary,
                        Date = notificationDateEvening,
                        Title = eveningMessageTuple.Value.title,
                        Message = eveningMessageTuple.Value.message,
                        Summary = eveningMessageTuple.Value.summary
                });

            }

            return notifications;
        }

        public static (string title, string message, string summary)? GetMorningSummary()
        {
            var scheduleOfToday = ScheduleService.Instance.GetScheduleDay(DateTime.Today);
            var scheduleMomentsOfToday = scheduleOfToday?.IntakeHistoryMoments ?? new List<IntakeHistoryMoment>();

            return GetMorningSummary(scheduleMomentsOfToday);
        }

        /// <summary>
        /// Null for an empty list. Otherwise the count of moments, plus the first moment's name and
        /// time, fill the localized templates.
        /// </summary>
        private static (string title, string message, string summary)? GetMorningSummary(List<IntakeHistoryMoment> moments)
        {
            if (moments.Count == 0)
            {
                return null;
            }

            // The minute is padded to two digits, so a moment at 8:05 is shown as 8 and 05 instead
            // of 8 and 5.
            var morningTitle = Smart.Format(AppResources.DailySummaryMorningTitle, moments.Count);
            var morningMessage = Smart.Format(AppResources.DailySummaryMorningMessage, moments.Count, moments.First().Name, moments.First().Hour, moments.First().Minute.ToString("00"));
            var morningSummary = Smart.Format(AppResources.DailySummaryMorningSummary, moments.Count);

            return (title: morningTitle, message: morningMessage, summary: morningSummary);
        }

        public static (string title, string message, string summary)? GetEveningSummary()
        {
            return GetEveningSummary(ScheduleService.Instance.GetScheduleDay(DateTime.Today));
        }

        /// <summary>
        /// Null when the day has no stored Id, meaning no history record exists, or when everything
        /// is taken. Only partial or zero intake produces a summary.
        /// </summary>
        private static (string title, string message, string summary)? GetEveningSummary(IntakeHistoryDay scheduleOfToday)
        {
            // No History for today == no medcines taken today
            if (scheduleOfToday?.Id == null)
            {
                return null;
            }

            // Percentage is on a 0–100 scale, and exactly 100 means all taken.
            var takenPercentage = scheduleOfToday.PercentageMedicineTaken;

            // All taken in the moment, dont show notification
            if (takenPercentage == 100)
            {
                return null;
            }

            var eveningTitle = AppResources.DailySummaryEveningTitle;

            var eveningMessage = takenPercentage == 100 ? AppResources.DailySummaryEveningAllTakenMessage : Smart.Format(AppResources.DailySummaryEveningSomeTakenMessage, takenPercentage);

            var eveningSummary = Smart.Format(AppResources.DailySummaryEveningSummary, scheduleOfToday.PercentageMedicineTaken);

            return (eveningTitle, eveningMessage, eveningSummary);
        }

        #endregion

        #region Weekly Summary

        private List<Notification> GenerateWeeklySummaryNotifications(DateTime startTime)
        {
            var weeklySummaryMessageTuple = GetWeeklySummary(startTime);
            if (weeklySummaryMessageTuple == null)
            {
                return new List<Notification>();
            }

            var (weeklyTitle, weeklyMessage, weeklySummary, notificationDate) = weeklySummaryMessageTuple.Value;

            var date = DateTime.SpecifyKind(notificationDate.Date, DateTimeKind.Local);
            var time = date.AddHours(10); // 10:00

            return new List<Notification>
            {
                new Notification
                {
                    Type = NotificationType.WeeklySummary,
                    Date = time,
                    Repeat = NotificationRepeat.None,
                    Title = weeklyTitle,
                    Message = weeklyMessage,
                    Summary = weeklySummary
                }
            };
        }

        public static (string title, string message, string summary, DateTime notificationDate)? GetWeeklySummary()
        {
            return GetWeeklySummary(DateTime.Now);
        }

        /// <summary>
        /// The week runs back from startTime by the weekday number, where Sunday counts as 7.
        /// Example: a Wednesday (3) gives the Sunday three days earlier as the start, the following
        /// Saturday as the end, and the next Sunday as notificationDate. The time of day of
        /// startTime is kept in all three dates.
        /// </summary>
        private static (string title, string message, string summary, DateTime notificationDate)? GetWeeklySummary(DateTime startTime)
        {
            var today = (int)startTime.DayOfWeek;

            // Because Sunday is 0 and we want it to be 7
            if (today == 0)
            {
                today = 7;
            }

            var startDateOfWeek = startTime.AddDays(-today);
            var endDateOfWeek = startDateOfWeek.AddDays(6);
            var notificationDate = startDateOfWeek.AddDays(7);

            // Null when the history cannot produce a percentage for that range.
            if (!IntakeHistoryDay.PercentageMedicineOfDaysTaken(startDateOfWeek, endDateOfWeek, out var takenPercentage))
            {
                return null;
            }

            var eveningTitle = AppResources.WeeklySummaryEveningTitle;

            var eveningMessage = takenPercentage == 100 ? AppResources.WeeklySummaryEveningAllTakenMessage : Smart.Format(AppResources.WeeklySummaryEveningSomeTakenMessage, takenPercentage);

            var eveningSummary = Smart.Format(AppResources.WeeklySummaryEveningSummary, takenPercentage);

            return (eveningTitle, eveningMessage, eveningSummary, notificationDate);
        }
        #endregion        

        #region Daily Useless noti
        /// <summary>
        /// Creates one daily, non-exact wake-up item with an empty message. It is set for today at
        /// hourOfDay, or tomorrow when that time has already passed today.
        /// </summary>
        private List<Notification> GenerateDailyWakupNotification(NotificationType type, int hourOfDay = 12)
        {

            var notifications = new List<Notification>();

            var notification = new Notification();

          
            // Make sure we show it at start up, but first after x hours
            var now = DateTime.Now;
            // Exactly the current hour and minute counts as not passed, so the item is set for now
            // rather than tomorrow.
            var time = new DateTime(now.Year, now.Month, now.Day, hourOfDay, 0, 0, DateTimeKind.Local);
            if (time < now)
            {
                time = time.AddDays(1);
            }

            notification.Date = time;
            notification.Message = "";
            notification.Repeat = NotificationRepeat.Day;
            notification.Type = type;

            notification.MustExact = false;
            notifications.Add(notification);
            return notifications;
        }

        private List<Notification> GenerateMijnOmgevingSyncWakeupNotification()
        {
            return GenerateDailyWakupNotification(NotificationType.MijnOmgevingSyncWakeUp, 12);
        }

        #endregion

        #region Retention notifications

        /// <summary>
        /// Only actions of type Notification are converted. Each becomes a one-off, non-exact item
        /// carrying the action's trigger date, message, post-trigger action and analytics labels.
        /// </summary>
        private List<Notification> GenerateRetentionNotifications(List<Retention.RetentionAction> actions)
        {
            var notifications = new List<Notification>();

            foreach (var action in actions)
            {
                if (action.Type == Retention.RetentionActionType.Notification)
                {
                    var notification = new Notification();
                    notification.Date = action.TriggerDate;
                    notification.Message = action.Message;
                    notification.Repeat = NotificationRepeat.None;
                    notification.Type = NotificationType.Retention;
                    notification.MustExact = false;
                    notification.PostTriggerAction = (int)action.PostTriggerAction;

             
                    if (action.IntervalInMinutes != 0)
                    {
                       notification.IntervalInMinutes = 0; // '0' == repeat everyday at the specified time 
                    }

                    notification.AnalyticsCategory = action.AnalyticsCategory;
                    notification.AnalyticsTag = action.AnalyticsTag;
                    notifications.Add(notification);
                }
           
            }

            return notifications;
        }

        #endregion

        /// <summary>
        /// Stores a one-off copy of the given notification delayed by delaySeconds from now.
        /// OriginalDate falls back to the notification's own date, so snoozing a snoozed item keeps
        /// the first scheduled time. The copy is only planned when a later generation reads stored
        /// snoozes.
        /// </summary>
        public static void AddSnoozedNotification(Notification notification, int delaySeconds, Location? location = null)
        {
            var snoozedNotification = new Notification()
            {
                Message = notification.Message,
                Date = DateTime.Now.AddSeconds(delaySeconds),
                Repeat = NotificationRepeat.None,
                Type = notification.Type,
                ObjectGuid = notification.ObjectGuid,
                Location = location,
                MustExact = true,
                OriginalDate = notification.OriginalDate ?? notification.Date,
                Hour = notification.Hour,
                Minute = notification.Minute,
            };

            var dbNotification = new SnoozedNotification
            {
                Notification = snoozedNotification
            };

            dbNotification.Save();
        }

        public static void AddMomentSnoozedNotification(string momentId, int delaySeconds, string customMessage, DateTime originalDate, Location? location = null)
        {
            // An unknown moment id stores nothing and returns silently.
            var moment = Models.UserDB.Schedule.Moment.Get(momentId);
            if (moment == null)
            {
                return;
            }

            moment.LoadChildren();
            // The message counts the medicines in the history moment at originalDate. When no
            // history moment exists, the count is 0.
            var message = IntakeMessageForAmount(moment.GetHistoryMomentForMoment(originalDate)?.IntakeHistoryMedicines.Count ?? 0,customMessage);

            var notification = new Notification()
            {
                Message = message,
                Date = DateTime.Now.AddSeconds(delaySeconds),
                Repeat = NotificationRepeat.None,
                Type = NotificationType.Moment,
                ObjectGuid = momentId,
                Location = location,
                MustExact = true,
                // Dont adjust anymore, as this will adjust the end and start date for reminders, which we dont want
                OriginalDate = originalDate,
                Hour = originalDate.Hour,
                Minute = originalDate.Minute,
            };

            var dbNotification = new SnoozedNotification
            {
                Notification = notification
            };

            dbNotification.Save();
        }

        /// <summary>
        /// When the requested time today has passed or is exactly now, the next occurrence is
        /// looked up from tomorrow's weekday. Example: at 16:00 with hour 15, tomorrow is used. At
        /// 14:00 with hour 15, today is used.
        /// </summary>
        private DateTime DayInFuture(int hour, int minute, DateTime startTime)
        {
            if (startTime.Hour > hour || (startTime.Hour >= hour && startTime.Minute >= minute))
            {
                return Statics.GetNextOccurrence(startTime.AddDays(1).DayOfWeek, hour, minute, startTime);
            }

            return Statics.GetNextOccurrence(startTime.DayOfWeek, hour, minute, startTime);
        }

        private int MedicineCountInMoment(IntakeMoment moment, DateTime date)
        {
            var result = 0;

            foreach (var product in moment.MedicineAmounts)
            {
                product.LoadChildren();
                if (product.shouldScheduleInWeek(date))
                {
                    result++;
                }
            }
            
            return result;
        }
        
        /// <summary>
        /// Builds the alarm text for a given number of medicines. A custom message that matches the
        /// default title, directly or after replacing "medicatie" with "medicijnen", is treated as
        /// no custom message.
        /// </summary>
        private static string IntakeMessageForAmount(int amount, string customMessage)
        {
            // If its the default message ("Medication"), null it
            customMessage = (customMessage == null || customMessage == AppResources.NotificationTitleDefault ||
                            customMessage.Replace("medicatie", "medicijnen") == AppResources.NotificationTitleDefault) ? null : customMessage;

            string message = "";
            if (!String.IsNullOrEmpty(customMessage))
            {
                // Example: custom message "Vitamines" with amount 3 gives "Vitamines (3)". With a
                // custom message the count is always shown, even when it is 1 or 0.
                message = customMessage + " (" + amount.ToString() + ")";
            }
            else if (amount == 1)
            {
                message = AppResources.NotificationControllerTakeInOne;
            }
            else
            {
                message = String.Format(AppResources.NotificationControllerTakeInMultiple, amount);
            }
            return message;
        }

        #region Feeling settings
        private int FeelingScoreTimeDifference(FeelingScoreNotificationOptions option)
        {           
            var duration = option.Timing;
            var timeDifferenceInMinutes = 0;
            if (option.Value == FeelingScoreNotificationOption.BeforeIntake)
            {
                timeDifferenceInMinutes = -timeDifferenceInMinutes;
            }
            
            return timeDifferenceInMinutes;
        }

        /// <summary>
        /// Options other than the three spread modes give an empty array. In that case the spread
        /// branch of GenerateFeelingNotifications adds nothing.
        /// </summary>
        private int[] FeelingScoreSpreadHours(FeelingScoreNotificationOption option)
        {
            if (option == FeelingScoreNotificationOption.EvenSpreadThree)
            {
                return new int[] {9, 15, 21 };
            }
            else if (option == FeelingScoreNotificationOption.EvenSpreadFive)
            {
                return new int[] { 9, 12, 15, 18, 21 };
            }
            else if (option == FeelingScoreNotificationOption.EveryDay)
            {
                return new int[] { 18 };
            }
            return new int[] { };
        }

        #endregion

        /// <summary>
        /// Holds one scheduled moment and its day while a notification is built. The constructor
        /// loads the moment's medicines up front so later property reads do not trigger slow
        /// implicit loading.
        /// </summary>
        private class NotificationForScheduleMomentHelper
        {
            private IntakeHistoryDay _day;
            private IntakeHistoryMoment _scheduleMoment;
            string _customMessage;

            public NotificationForScheduleMomentHelper(IntakeHistoryDay day, IntakeHistoryMoment scheduleMoment,
                string customMessage)
            {
                _day = day;
                _scheduleMoment = scheduleMoment;
                _customMessage = customMessage;

                // Note: Implicit autoload slows down performance A LOT
                // To make sure a the notification controller is not blocked, load the history 
               _scheduleMoment?.LoadIntakeHistoryMedicines();
            }

           /// <summary>
           /// Looked up from storage on every access. It is null for moments without a MomentId.
           /// </summary>
           public Models.UserDB.Schedule.Moment Moment => _scheduleMoment.MomentId == null ? null : Models.UserDB.Schedule.Moment.Get(_scheduleMoment.MomentId);
           public int MedicineCount => _scheduleMoment.IntakeHistoryMedicines.Count;
           /// <summary>
           /// The day's date is marked Local and the moment's hour and minute are added. For
           /// example, a moment at 08:30 on a day gives that date at 08:30.
           /// </summary>
           public DateTime NotificationDate
           {
               get
               {
                   var date = _day.Date.Date;
                   date = DateTime.SpecifyKind(date, DateTimeKind.Local);
                   date = date.AddHours(_scheduleMoment.Hour);
                   return date.AddMinutes(_scheduleMoment.Minute);
               }
           }

           /// <summary>
           /// Now plus 12 hours, truncated to midnight. At 10:00 this gives today's midnight, and
           /// at 13:00 it gives tomorrow's midnight, which moves the history cutoff forward one day
           /// after noon.
           /// </summary>
           public DateTime EndDateOfHistory
           {
               get
               {
                   var date = DateTime.Now;
                   date = date.AddHours(12); // 12 hrs yesterday
                   date = DateTime.SpecifyKind(date.Date, DateTimeKind.Local);
                   return date;
               }
           }

           // null = skip moment
           public (List<string> medicineListFromHistory, string messageFromHistory)? CreateMessageFromHistory()
            {
                // Only for moments
                var scheduleMoment = Moment;
                if (scheduleMoment != null)
                {
                    // Only for past dates (yesterday and lower)
                    if (_scheduleMoment.Date.Date <= EndDateOfHistory)
                    {
                        // The history lookup uses the scheduled moment's full date, and the result
                        // is null when nothing has been recorded.
                        var historyMoment = scheduleMoment.GetHistoryMomentForMoment(_scheduleMoment.Date);
                        if (historyMoment != null)
                        {
                            // When all moments are taken, skip notification
                            if (historyMoment.AllMedicineFilledIn)
                            {
                                // A fully filled-in history moment produces no alarm, so the
                                // caller gets null and skips it.
                                return null;
                            }

                            // Only partly taken moments get the not-taken list. A history moment
                            // with nothing taken is handled like a future moment.
                            if (historyMoment.AnyMedicineTaken)
                            {
                                return CreateMessagesForAnyTaken(historyMoment);
                            }
                        }
                    }
                }
           
                // moment is not a past history moment, treat it as any ordinary moment
                return (new List<string>(), null);
            }

            /// <summary>
            /// Lists only the not-taken medicines as "amount form name", and the message count is
            /// the number of those. Example: two of three taken gives one line and a count of 1.
            /// </summary>
            private (List<string> medicineList, string message) CreateMessagesForAnyTaken(IntakeHistoryMoment historyMoment)
            {
                var medicineList = new List <string>();
                var notTakenCount = 0;

                // Only show notTaken Moments
                // Note: Remember there are explicit and implicit IntakeHistoryMedicines
                historyMoment.LoadIntakeHistoryMedicines();
                // The copy lets the loop load each entry's child data without iterating a
                // collection that could change.
                foreach (var historyProduct in new List<IntakeHistoryProduct>(historyMoment.IntakeHistoryMedicines))
                {
                    if (!historyProduct.Taken)
                    {
                        // Load child to get the Units and the Name of each medicine
                        historyProduct.LoadChild(IntakeHistoryProductTable.Child.UserProduct);
                  
                        notTakenCount++;
                        medicineList.Add($"{historyProduct.Amount} {historyProduct.Product?.Form?.ToLower()} {historyProduct.Name}");
                    }
                }

                var message = IntakeMessageForAmount(notTakenCount, _customMessage);
               
                return (medicineList, message);
            }

            /// <summary>
            /// Lists every scheduled medicine and counts all of them in the message. Any entry
            /// without a product form is logged but still listed, with blank parts.
            /// </summary>
            public (List<string> medicineList, string message) CreateMessageForFuture()
            {
                var medicineList = new List<string>();

                // Load child to get the Units and the Name of each medicine
                foreach (var historyProduct in new List<IntakeHistoryProduct>(_scheduleMoment.IntakeHistoryMedicines))
                {
                    historyProduct?.LoadChild(IntakeHistoryProductTable.Child.UserProduct);
                    medicineList.Add($"{historyProduct?.Amount} {historyProduct?.Product?.Form?.ToLower()} {historyProduct?.Name}");

                    if (historyProduct != null)
                    {
                        if (historyProduct.Product?.Form != null)
                        {
                            continue;
                        }
                    }

                    // Reached only when the entry, its product or the product's form is null.
                    LogFormError(historyProduct);  
                }

                var message = IntakeMessageForAmount(MedicineCount, _customMessage);

                return  (medicineList, message);
            }

            /// <summary>
            /// The checks run from outer to inner, so the description names the first missing link
            /// in the entry, product, form chain.
            /// </summary>
            private static void LogFormError(IntakeHistoryProduct medicine)
            {
                var desc = "Something is null";

                if (medicine == null)
                {
                    desc = "Medicine is null";
                }
                else if (medicine.Product == null)
                {
                    desc = "Product is null";
                }
                else if (medicine.Product?.Form == null)
                {
                    desc = "Form is null";
                }

                var ex = new Util.CreateMessageForFutureNullReference(desc, Environment.StackTrace);

                Logger.Log(LogLevel.Error, ex);
        
            }

            /// <summary>
            /// The type is Moment when the scheduled item has a MomentId and InitialStart
            /// otherwise. ObjectGuid uses the MomentId, or falls back to the scheduled moment's own
            /// Id.
            /// </summary>
            public Notification CreateNotification(string message, List<string> detailMessages)
            {
                List<string> detailMessagesDiscontinued = new List<string>();
                detailMessagesDiscontinued.Add("U kunt nog tot 15-11 uw gegevens overzetten met de overstaptool. Klik op dit bericht voor meer informatie.");


                return new Notification
                {
                    MustExact = true,
                    Message = "Let op! Deze app is sinds 1-11-2022 niet meer ondersteund.",
                    DetailMessages = detailMessagesDiscontinued,
                    Date = NotificationDate,
                    Type = _scheduleMoment.MomentId != null ? NotificationType.Moment : NotificationType.InitialStart,
                    Icon = IconType.Important,
                    ObjectGuid = _scheduleMoment.MomentId ?? _scheduleMoment.Id,
                    Summary = "Let op! App is niet meer te gebruiken"
                };
            }
        }
    }
}
