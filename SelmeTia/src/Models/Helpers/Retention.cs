/*
 * Plans retention messages as dashboard cards and local notifications. Message lists hold delays,
 * requirements and buttons. TriggerMessages turns a reference date plus those delays into a show
 * time, skips keys that are already planned or that fail ShouldBeScheduled, stores the time in
 * KeyValueStore and creates the card. Some messages are built on demand from an object id stored
 * per key. GetRetentionActions gathers upcoming notifications from install offsets, stored planned
 * times and medicine expiration dates. HandleRetentionAction answers the card buttons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelmeTia.Api;
using SelmeTia.Controllers;
using SelmeTia.Controllers.Dashboard;
using SelmeTia.Models.Dashboard;
using SelmeTia.Models.UserDB;
using SelmeTia.Models.UserDB.Order;
using SelmeTia.Services;
using SelmeTia.Util;
using SmartFormat;

namespace SelmeTia.Models.Helpers
{
    /// <summary>
    /// The readonly lists read their resource texts once, when the class is first initialized; only
    /// the computed list properties are rebuilt on each access.
    /// </summary>
    public static class Retention
    {
        /// <summary>
        /// Notification is the only value, and every RetentionAction built here uses it.
        /// </summary>
        public enum RetentionActionType
        {
            Notification
        }

        /// <summary>
        /// Item returned by GetRetentionActions; AddNewGenericRetentionAction fills only Type,
        /// Title, Message and TriggerDate and leaves the rest at their defaults.
        /// </summary>
        public class RetentionAction
        {
            public RetentionActionType Type { get; set; } // Push Notification/Local Notification/Dashboard Card
            public string Title { get; set; }
            public string Message { get; set; }
            public DateTime TriggerDate { get; set; }
            public RetentionPtad PostTriggerAction { get; set; }
            public int IntervalInMinutes { get; set; }
            public string AnalyticsCategory { get; set; }
            public string AnalyticsTag { get; set; }
        }

        // Base icon name format used for all icons
        private const string ICON_BASE_NAME = "baseline_{0}_white_48";

        public const string POST_TRIGGER_KEY = "POST_TRIGGER_KEY";

        /// <summary>
        /// Puts a material icon name into the base format, so "help" becomes
        /// "baseline_help_white_48".
        /// </summary>
        private static string _icon(string materialIcon)
        {
            return string.Format(ICON_BASE_NAME, materialIcon);
        }

        #region Messages

        /// <summary>
        /// Timed by DaysDelay from RetentionStartDate. GetRetentionActions schedules those with a
        /// notification directly from that date, not from a stored planned time, and leaves out any
        /// whose requirement fails.
        /// </summary>
        public static readonly List<RetentionMessage> InstallMessages = new List<RetentionMessage>
        {
            new RetentionMessage
            {
                Icon = _icon("help"),
                Key = DashboardRetentionCardObjectId.AskSuccessOnboarding,
                Title = OnboardingResources.AskSuccessTitle,
                Message = OnboardingResources.AskSuccessBody,
                DaysDelay = 3,
                Buttons = new[]
                {
                    new RetentionButton
                    {
                        // The enum name appended here is the path segment that
                        // HandleRetentionAction parses back with Enum.TryParse, so renaming the
                        // enum value changes what the button does.
                        Title = OnboardingResources.AskSuccessButtonYes,
                        URI = "selmetia://dashboardretentionaction/" +
                              RetentionActionEnum.SuccessfulOnboardingReaction.ToString()
                    },
                    new RetentionButton
                    {
                        Title = OnboardingResources.AskSuccessButtonNo,
                        URI = "selmetia://dashboardretentionaction/" +
                              RetentionActionEnum.UnsuccessfulOnboardingReaction.ToString()
                    }
                },
                HasNotification = true
            },
            new RetentionMessage
            {
                Icon = _icon("plus_one"),
                Key = DashboardRetentionCardObjectId.NoStock,
                Title = OnboardingResources.NoStockTitle,
                Message = OnboardingResources.NoStockBody,
                DaysDelay = 3,
                Buttons = new[]
                {
                    new RetentionButton
                    {
                        // Opens the medicine overview; the NoStock requirement lets this message
                        // through only when some product has Stock below zero.
                        Title = OnboardingResources.NoStockButton,
                        URI = AppUri.EnumToPath(PathOptions.MedicineOverview)
                    }
                },
                HasNotification = true,
                Requirement = RetentionMessageRequirement.NoStock
            },
            new RetentionMessage
            {
                Icon = _icon("local_hospital"),
                Key = DashboardRetentionCardObjectId.NoPharmacy,
                Title = OnboardingResources.NoPharmacyTitle,
                Message = OnboardingResources.NoPharmacyBody,
                DaysDelay = 7,
                Buttons = new[]
                {
                    new RetentionButton
                    {
                        // Unlike most buttons here, this one opens an external signup page
                        // carrying campaign tracking parameters instead of an in-app path.
                        Title = OnboardingResources.NoPharmacyButton,
                        URI =
                            "https://signup.example/inschrijven/?utm_source=app_v1&utm_medium=push&utm_campaign=reminder_pharmacy"
                    }
                },
                HasNotification = true
            },
            new RetentionMessage
            {
                Icon = _icon("account_circle"),
                Key = DashboardRetentionCardObjectId.NoBackup,
                Title = OnboardingResources.NoAccountTitle,
                Message = OnboardingResources.NoAccountBody,
                DaysDelay = 1,
                Buttons = new[]
                {
                    new RetentionButton
                    {
                        // The NoAccount requirement keeps this message only while MedApi.Username
                        // is null or contains no '@'.
                        Title = OnboardingResources.NoAccountButton,
                        URI = AppUri.EnumToPath(PathOptions.AccountLogin)
                    }
                },
                HasNotification = true,
                Requirement = RetentionMessageRequirement.NoAccount
            },
            new RetentionMessage
            {
                Icon = _icon("rate_review"),
                Key = DashboardRetentionCardObjectId.AskSatisfaction,
                Title = OnboardingResources.AskSatisfactionTitle,
                Message = OnboardingResources.AskSatisfactionBody,
                DaysDelay = 6,
                Buttons = new[]
                {
                    new RetentionButton
                    {
                        // Both answers are handled by HandleRetentionAction, which replaces the
                        // AskSatisfaction card with either a review card or a feedback card.
                        Title = DashboardResources.OnboardingRetentionButtonYes,
                        URI = "selmetia://dashboardretentionaction/" +
                              RetentionActionEnum.OnboardingReactionSatisfied.ToString()
                    },
                    new RetentionButton
                    {
                        Title = DashboardResources.OnboardingRetentionButtonNo,
                        URI = "selmetia://dashboardretentionaction/" +
                              RetentionActionEnum.OnboardingReactionNotSatisfied.ToString()
                    }
                },
                Requirement = RetentionMessageRequirement.Always
            },
            new RetentionMessage
            {
                Icon = _icon("account_circle"),
                Key = DashboardRetentionCardObjectId.Profile,
                Title = OnboardingResources.ProfileTitle,
                Message = OnboardingResources.ProfileBody,
                DaysDelay = 10,
                Buttons = new[]
                {
                    new RetentionButton
                    {
                        // HasNotification is false, so GetRetentionActions' notification filter
                        // skips this one and it never causes TriggerMessages to reschedule on its
                        // own.
                        Title = OnboardingResources.ProfileButton,
                        URI = AppUri.EnumToPath(PathOptions.Profile)
                    }
                },
                HasNotification = false,
                Requirement = RetentionMessageRequirement.Always
            },
            new RetentionMessage
            {
                Icon = _icon("share"),
                Key = DashboardRetentionCardObjectId.ShareSelmetia,
                Title = OnboardingResources.ShareSelmeTiaTitle,
                Message = OnboardingResources.ShareSelmeTiaBody,
                DaysDelay = 35,
                Buttons = new[]
                {
                    new RetentionButton
                    {
                        // Comes 35 days after the reference date and is shown only as a dashboard
                        // card, since HasNotification is false.
                        Title = OnboardingResources.ShareSelmeTiaButton,
                        URI = AppUri.EnumToPath(PathOptions.ShareSelmeTia)
                    }
                },
                HasNotification = false
            }
        };

        /// <summary>
        /// Shown one hour after whatever reference date the caller passes to TriggerMessages, with
        /// links to an FAQ page and a feedback page.
        /// </summary>
        public static readonly List<RetentionMessage> AfterOnboardingMessages = new List<RetentionMessage>
        {
            new RetentionMessage
            {
                Icon = _icon("contact_support"),
                Key = DashboardRetentionCardObjectId.ReadyForUse,
                Title = OnboardingResources.ReadyForUseTitle,
                Message = OnboardingResources.ReadyForUseBody,
                HoursDelay = 1,
                Buttons = new[]
                {
                    new RetentionButton
                    {
                        Title = OnboardingResources.ReadyForUseButtonFaq, URI = "https://faq.example/veelgestelde-vragen"
                    },
                    new RetentionButton
                    {
                        Title = OnboardingResources.ReadyForUseButtonQuestion,
                        URI = "https://feedback.example/send/feedback"
                    }
                },
                HasNotification = false
            }
        };

        /// <summary>
        /// Uses the Default card key and points to account login; the NoAccount requirement stops
        /// it once a username containing '@' exists.
        /// </summary>
        public static readonly List<RetentionMessage> OnboardingFinishedMessages = new List<RetentionMessage>
        {
            new RetentionMessage
            {
                Icon = _icon("done_all"),
                Key = DashboardRetentionCardObjectId.Default,
                Title = DashboardResources.OnboardingStepsTitle,
                Message = OnboardingResources.OnboardingFinishedBody,
                Buttons = new[]
                {
                    new RetentionButton
                    {
                        Title = OnboardingResources.OnboardingFinishedButton,
                        URI = AppUri.EnumToPath(PathOptions.AccountLogin)
                    }
                },
                HasNotification = false,
                Requirement = RetentionMessageRequirement.NoAccount
            }
        };

        /// <summary>
        /// Shares the KeepTrackOfIntakes key with InactiveUser, and the planned time is stored per
        /// key, so once either one is planned TriggerMessages' IsPlanned check skips the other.
        /// </summary>
        public static readonly List<RetentionMessage> WeeklyMedicineRetentionMessage = new List<RetentionMessage>
        {
            new RetentionMessage
            {
                Icon = _icon("check_box"),
                Key = DashboardRetentionCardObjectId.KeepTrackOfIntakes,
                Title = OnboardingResources.LowAdherenceTitle,
                Message = OnboardingResources.LowAdherenceBody,
                HasNotification = true
            }
        };

        /// <summary>
        /// Private; it is triggered only through UpdateInactivityNotification and read through
        /// OtherMessages.
        /// </summary>
        private static readonly List<RetentionMessage> InactiveUser = new List<RetentionMessage>
        {
            new RetentionMessage
            {
                Icon = _icon("pill"),
                Key = DashboardRetentionCardObjectId.KeepTrackOfIntakes,
                Title = OnboardingResources.InactiveTitle,
                Message = OnboardingResources.InactiveBody,
                DaysDelay = 10,
                Buttons = new[]
                {
                    new RetentionButton
                    {
                        Title = OnboardingResources.InactiveButton,
                        URI = AppUri.EnumToPath(PathOptions.IntakeHistoryWeekSchedule)
                    }
                },
                HasNotification = true
            }
        };

        public static readonly List<RetentionMessage> AfterAddPharmacyMessages =
            new List<RetentionMessage>();


        /// <summary>
        /// Builds a new list on every get, so the moment-based and product-based entries are
        /// rebuilt from their stored object ids each time; GetRetentionActions looks up planned
        /// times for these keys.
        /// </summary>
        public static List<RetentionMessage> OtherMessages
        {
            get
            {
                var all = new List<RetentionMessage>();
                all.AddRange(AfterOnboardingMessages);
                all.AddRange(AfterAddPharmacyMessages);
                all.AddRange(OnboardingFinishedMessages);
                all.AddRange(AfterMomentSetupMessages);
                all.AddRange(AfterNotTakenMomentMessages);
                all.AddRange(WeeklyMedicineRetentionMessage);
                all.AddRange(InactiveUser);

                return all;
            }
        }

        #region Intake Group - After Moment Setup

        /// <summary>
        /// Chooses the first product in the moment whose UserProduct has a productGuid, stores its
        /// Id as the MedicineInfo object, and triggers the medicine-info message relative to the
        /// moment's date.
        /// </summary>
        public static void CreateAfterMomentSetupMessages(IntakeHistoryMoment nextMoment)
        {
            //only for moments in the future more than 4h
            if (nextMoment.Date.Subtract(DateTime.Now).TotalHours <= 4)
                return;
            // Child rows are loaded before they are read: first the moment's products, then each
            // product's UserProduct inside the loop.
            nextMoment.LoadChild(IntakeHistoryMomentTable.Child.IntakeHistoryProducts);
            IntakeHistoryProduct historyondermomentHistoryProduct =
                null; //select the first one with productguid not null
            foreach (IntakeHistoryProduct historyondermomentHistoryMedicine in nextMoment.IntakeHistoryMedicines)
            {
                historyondermomentHistoryMedicine.LoadChild(IntakeHistoryProductTable.Child.UserProduct);
                // The first product with a non-null productGuid is chosen, and the loop stops
                // there.
                if (historyondermomentHistoryMedicine.Product.productGuid != null)
                {
                    historyondermomentHistoryProduct =
                        historyondermomentHistoryMedicine; //select the first one with productguid not null
                    break;
                }
            }

            if (historyondermomentHistoryProduct == null)
                return; //No products with a barcode

            historyondermomentHistoryProduct.LoadChild(IntakeHistoryProductTable.Child.UserProduct);
            var medicineInfoProduct = historyondermomentHistoryProduct
                .Product; //this will be the product for which we will ask to fill in the medicine info
            // The Id is stored before the hour check below, so it stays stored even when that
            // check returns early; AfterMomentSetupMessages reads it back to name the product.
            StoreRelevantObjectKey(DashboardRetentionCardObjectId.MedicineInfo, medicineInfoProduct.Id);

            // Reading the property rebuilds the list from the Id just stored; with HoursDelay -2,
            // a moment at 21:00 gives 19:00.
            var time = nextMoment.Date.AddHours(AfterMomentSetupMessages.First().HoursDelay);
            // Show times before 10:00 are dropped; for example, a moment at 11:00 gives 09:00 and
            // returns here.
            if (time.Hour < 10 || time.Hour > 23) return;
            // The raw moment date is passed because TriggerMessages applies HoursDelay itself and
            // reaches the same time.
            TriggerMessages(AfterMomentSetupMessages, nextMoment.Date);
        }

        /// <summary>
        /// Empty when no product Id is stored or the product no longer exists; otherwise one
        /// message naming the product, due two hours before the reference date, whose button opens
        /// the product's DetailPageUrl.
        /// </summary>
        public static List<RetentionMessage> AfterMomentSetupMessages
        {
            get
            {
                var storedMedicineInfoProductGuid =
                    GetRelevantObjectKey(DashboardRetentionCardObjectId.MedicineInfo);
                if (storedMedicineInfoProductGuid == null) return new List<RetentionMessage>(); // no id selected yet
                var medicineInfoProduct =
                    SynchedBase<UserProduct, UserProductTable, UserProductTable.Child>.Get(
                        storedMedicineInfoProductGuid);
                if (medicineInfoProduct == null) return new List<RetentionMessage>(); //product no longer exists

                return new List<RetentionMessage>
                {
                    new RetentionMessage
                    {
                        Icon = _icon("description"),
                        Key = DashboardRetentionCardObjectId.MedicineInfo,
                        Title = OnboardingResources.MedicineInfoTitle,
                        Message = string.Format(OnboardingResources.MedicineInfoBody, medicineInfoProduct.Name),
                        HoursDelay = -2,
                        Buttons = new[]
                        {
                            new RetentionButton
                            {
                                Title = OnboardingResources.MedicineInfoButton,
                                URI = medicineInfoProduct.DetailPageUrl
                            }
                        },
                        HasNotification = true
                    }
                };
            }
        }

        #endregion

        #region NotTakenMomentGroup

        /// <summary>
        /// During the first five days after install, finds the first upcoming moment whose medicine
        /// is not all taken, stores its Id and triggers the not-taken message for it. If a message
        /// was planned on entry and none is triggered now, notifications are rescheduled.
        /// </summary>
        public static void UpdateNotTakenMomentNotifications()
        {
            // Read on entry, before the delete call below, so it shows whether a not-taken message
            // was planned beforehand.
            var wasPlanned = GetPlannedTime(DashboardRetentionCardObjectId.IntakeNotTaken).HasValue;
            var failureTriggered = false;

            //first of all delete any not taken retention cards if needed
            SelmeTiaEvent.DeleteRetentionCardIfNeeded(DashboardRetentionCardObjectId.IntakeNotTaken);

            // Only within five days of FirstInstallDate; after that no new not-taken message is
            // created.
            if (DateTime.Now.Subtract(LocalDefaults.Instance.FirstInstallDate).TotalDays < 5d)
            {
                // Starting two hours back matches the message's HoursDelay of 2, so a moment
                // missed up to two hours ago still produces a show time at or after now.
                var date = DateTime.Now.AddHours(-2);
                while (date < LocalDefaults.Instance.FirstInstallDate.AddDays(5))
                {
                    var moment = ScheduleService.Instance.GetFirstMomentAfter(date);
                    if (moment == null)
                        break;
                    if (moment.AllMedicineTaken(true))
                    {
                        // Stepping one second past a fully taken moment makes the next lookup move
                        // on to a later moment.
                        date = moment.Date.AddSeconds(1);
                        continue;
                    }

                    StoreRelevantObjectKey(DashboardRetentionCardObjectId.IntakeNotTaken, moment.Id);
                    // TriggerMessages does nothing here if IntakeNotTaken still has a planned time
                    // stored.
                    TriggerMessages(AfterNotTakenMomentMessages, moment.Date);
                    failureTriggered = true;
                    break;
                }
            }

            if (wasPlanned && !failureTriggered)
            {
                //if no more medication in the 5 days then re-create alarms to remove the message
                NotificationController.Reschedule(ScheduleType.Other);
            }
        }

        /// <summary>
        /// Rebuilds the not-taken message from the stored moment Id, and returns empty when there
        /// is no Id or the moment no longer exists.
        /// </summary>
        private static List<RetentionMessage> AfterNotTakenMomentMessages
        {
            get
            {
                var storedMomentId =
                    GetRelevantObjectKey(DashboardRetentionCardObjectId.IntakeNotTaken);
                if (storedMomentId == null) return new List<RetentionMessage>(); // no id selected yet
                var moment =
                    SynchedBase<IntakeHistoryMoment, IntakeHistoryMomentTable, IntakeHistoryMomentTable.Child>.Get(
                        storedMomentId);
                if (moment == null) return new List<RetentionMessage>(); //moment no longer exists

                var anyTaken = moment.AnyMedicineTaken;
                // Both values go to Smart.Format with the moment name, so the body text can change
                // with them; for example, 3 products with 1 taken gives anyTaken true and
                // amountNotTaken 2.
                var amountNotTaken = moment.IntakeHistoryMedicines.Count(m => !m.Taken);

                return new List<RetentionMessage>
                {
                    new RetentionMessage
                    {
                        Icon = _icon("pill"),
                        Key = DashboardRetentionCardObjectId.IntakeNotTaken,
                        Title = OnboardingResources.NotTakenMomentTitle,
                        Message = Smart.Format(OnboardingResources.NotTakenMomentBody, moment.Name, anyTaken,
                            amountNotTaken),
                        HoursDelay = 2,
                        Buttons = new[]
                        {
                            new RetentionButton
                            {
                                Title = OnboardingResources.NotTakenMomentButton,
                                URI = AppUri.EnumToPath(PathOptions.IntakeHistoryWeekSchedule)
                            }
                        },
                        HasNotification = true
                    }
                };
            }
        }

        #endregion

        #region Inactivity Group

        /// <summary>
        /// Replaces the inactivity card and plans InactiveUser ten days after the reference date.
        /// The reference date is never earlier than four days after RetentionStartDate.
        /// </summary>
        public static void UpdateInactivityNotification()
        {
            //first of all delete any inactivity retention cards if needed
            SelmeTiaEvent.DeleteRetentionCardIfNeeded(DashboardRetentionCardObjectId.KeepTrackOfIntakes);

            var now = DateTime.Now;
            if (now.Subtract(RetentionStartDate).TotalDays < 4d)
            {
                // For example, one day after install the reference date becomes start plus 4 days,
                // so the message falls at start plus 14 days at 18:45.
                now = RetentionStartDate.AddDays(4d);
            }

            TriggerMessages(InactiveUser, now);
        }

        #endregion

        #endregion

        #region Methods

        /// <summary>
        /// Works out each message's show time as reference date plus days, hours and minutes, then
        /// plans it and creates its card. Notifications are rescheduled once at the end, and only
        /// if a planned message has HasNotification set.
        /// </summary>
        public static void TriggerMessages(List<RetentionMessage> messages, DateTime? referenceDate = null)
        {
            referenceDate = referenceDate ?? DateTime.Now;
            var needsLocalNotification = false;
            foreach (var message in messages)
            {
                var showTime = referenceDate.Value.AddDays(message.DaysDelay).AddHours(message.HoursDelay)
                    .AddMinutes(message.MinutesDelay);
                // With ignoreTodayTime set to true, a show time earlier today still passes, while
                // one from yesterday fails; a key that already has a planned time is never planned
                // twice.
                if (IsPlanned(message.Key) || !ShouldBeScheduled(message.Requirement, showTime, true)) continue;

                if (message.HasNotification) needsLocalNotification = true;
                SetPlannedTime(message.Key, showTime);
                DashboardCardFactory.GenerateRetentionMessage(message, showTime);
            }

            //trigger new notifications if created
            if (needsLocalNotification)
                NotificationController.Reschedule(ScheduleType.Other); //for messages added from the dashboard card
        }

        public static bool IsPlanned(DashboardRetentionCardObjectId key)
        {
            return GetPlannedTime(key).HasValue;
        }

        /// <summary>
        /// Planned times are stored under "RetentionNotificationTime " plus the enum name, for
        /// example "RetentionNotificationTime NoStock"; IsPlanned and SetPlannedTime use the same
        /// key.
        /// </summary>
        private static DateTime? GetPlannedTime(DashboardRetentionCardObjectId key)
        {
            return KeyValueStore.GetDateValue("RetentionNotificationTime " + key);
        }

        /// <summary>
        /// Object ids are stored under "RetentionObject " plus the enum name; the Create and Update
        /// methods write them and the computed message lists read them.
        /// </summary>
        private static void StoreRelevantObjectKey(DashboardRetentionCardObjectId key, string guid)
        {
            KeyValueStore.SetValue("RetentionObject " + key, guid);
        }

        private static string GetRelevantObjectKey(DashboardRetentionCardObjectId key)
        {
            return KeyValueStore.GetStringValue("RetentionObject " + key);
        }

        public static void RemovePlannedTime(DashboardRetentionCardObjectId key)
        {
            SetPlannedTime(key, null);
        }

        public static void SetPlannedTime(DashboardRetentionCardObjectId key, DateTime? dateTime)
        {
            KeyValueStore.SetValue("RetentionNotificationTime " + key, dateTime);
        }

        /// <summary>
        /// The install day at 18:45 local time, with the install time of day thrown away; for
        /// example, an install at 09:10 makes all install-message offsets start from 18:45 that
        /// day.
        /// </summary>
        public static DateTime RetentionStartDate
        {
            get
            {
                var start = LocalDefaults.Instance.FirstInstallDate;
                return new DateTime(start.Year, start.Month, start.Day, 18, 45, 0, DateTimeKind.Local);
            }
        }

        #endregion


        #region Actions

        /// <summary>
        /// Acts on the first path segment, which is the RetentionActionEnum name that the card
        /// buttons append to their action URI.
        /// </summary>
        public static void HandleRetentionAction(IList<string> pathSegments)
        {
            // Returns on an empty list or on a segment that Enum.TryParse cannot match; the match
            // is case-sensitive.
            if (pathSegments.Count <= 0 || !Enum.TryParse<RetentionActionEnum>(pathSegments[0], out var action)) return;

            switch (action)
            {
                case RetentionActionEnum.EnableTour:
                    KeyValueStore.SetValue(RetentionActionEnum.EnableTour.ToString(), true);
                    SelmeTiaEvent.DeleteRetentionCardIfNeeded(DashboardRetentionCardObjectId.AskTour);
                    // The AskTour card is replaced by a response card under the same id, with no
                    // icon, shown right away.
                    DashboardCardFactory.GenerateRetentionCard(DashboardRetentionCardObjectId.AskTour,
                        null,
                        DashboardResources.OnboardingRetentionAskTourResponseTitle,
                        DateTime.Now,
                        DashboardResources.OnboardingRetentionAskTourResponseBody);
                    break;
                case RetentionActionEnum.DisableTour:
                    // DisableTour stores false under the EnableTour key, so a single flag holds
                    // the choice either way.
                    KeyValueStore.SetValue(RetentionActionEnum.EnableTour.ToString(), false);
                    SelmeTiaEvent.DeleteRetentionCardIfNeeded(DashboardRetentionCardObjectId.AskTour);
                    break;
                case RetentionActionEnum.SuccessfulOnboardingReaction:
                case RetentionActionEnum.UnsuccessfulOnboardingReaction:
                {
                    // Success and failure share one branch; only the texts and the link target
                    // change.
                    var success = action == RetentionActionEnum.SuccessfulOnboardingReaction;
                    SelmeTiaEvent.DeleteRetentionCardIfNeeded(DashboardRetentionCardObjectId.AskSuccessOnboarding);
                    var title = success
                        ? DashboardResources.OnboardingRetentionOnboardingSuccessTitle
                        : DashboardResources.OnboardingRetentionOnboardingNoSuccessTitle;
                    var message = success
                        ? DashboardResources.OnboardingRetentionOnboardingSuccessBody
                        : DashboardResources.OnboardingRetentionOnboardingNoSuccessBody;
                    var button = success
                        ? DashboardResources.OnboardingRetentionOnboardingSuccessButton
                        : DashboardResources.OnboardingRetentionOnboardingNoSuccessButton;
                    // A success answer links to the feedback page and a failure answer links to
                    // the FAQ page.
                    var url = success ? "https://feedback.example/send/feedback" : "https://faq.example/veelgestelde-vragen";
                    var icon = _icon("help");

                    // The response card uses the ResponseSuccessOnboarding key, not the
                    // AskSuccessOnboarding key that was just deleted.
                    DashboardCardFactory.GenerateRetentionCard(
                        DashboardRetentionCardObjectId.ResponseSuccessOnboarding,
                        icon,
                        title,
                        DateTime.Now,
                        message,
                        new DashboardCardButton(button, url));
                    break;
                }
                case RetentionActionEnum.OnboardingReactionSatisfied:
                    SelmeTiaEvent.DeleteRetentionCardIfNeeded(DashboardRetentionCardObjectId.AskSatisfaction);
                    // A satisfied user gets a review card whose button opens the app store through
                    // RetentionPtadToURI.
                    DashboardCardFactory.GenerateRetentionCard(
                        DashboardRetentionCardObjectId.AskReview,
                        _icon("rate_review"),
                        OnboardingResources.AskSatisfactionTitle,
                        DateTime.Now,
                        OnboardingResources.RateSelmeTiaBody,
                        new DashboardCardButton(OnboardingResources.RateSelmeTiaButton,
                            AppUri.RetentionPtadToURI(RetentionPtad.AppStore)));
                    break;
                case RetentionActionEnum.OnboardingReactionNotSatisfied:
                    SelmeTiaEvent.DeleteRetentionCardIfNeeded(DashboardRetentionCardObjectId.AskSatisfaction);
                    // A dissatisfied user gets a feedback card with no button.
                    DashboardCardFactory.GenerateRetentionCard(
                        DashboardRetentionCardObjectId.AskFeedback,
                        _icon("rate_review"),
                        OnboardingResources.AskSatisfactionTitle,
                        DateTime.Now,
                        OnboardingResources.AskFeedbackBody);
                    break;
            }
        }

        #endregion


        /// <summary>
        /// Collects upcoming notifications from three sources: install messages timed from
        /// RetentionStartDate, other messages with a future planned time, and medicines with a
        /// future expiration warning date.
        /// </summary>
        public static List<RetentionAction> GetRetentionActions()
        {
            var actions = new List<RetentionAction>();
            //we'll first fetch the install messages
            foreach (var item in InstallMessages.Where(m => m.HasNotification))
            {
                // For example, NoPharmacy with DaysDelay 7 falls on the install day plus seven
                // days at 18:45.
                var triggerDate = RetentionStartDate.AddDays(item.DaysDelay).AddHours(item.HoursDelay)
                    .AddMinutes(item.MinutesDelay);
                // ignoreTodayTime keeps its default of false here, so the trigger has to be later
                // than now, not just later today.
                if (!ShouldBeScheduled(item.Requirement, triggerDate)) continue;
                AddNewGenericRetentionAction(ref actions, item, triggerDate);
            }

            foreach (var item in OtherMessages.Where(m => m.HasNotification))
            {
                var triggerDate = GetPlannedTime(item.Key);
                // Only future planned times count; keys with no planned time or a past one add
                // nothing.
                if (triggerDate != null && triggerDate > DateTime.Now)
                    AddNewGenericRetentionAction(ref actions, item, triggerDate.Value);
            }

            //Manually created RetentionActions
            //1. Expiration date
            foreach (var medicine in SynchedBase<UserProduct, UserProductTable, UserProductTable.Child>.GetAll())
            {
                if (medicine.ExpirationWarningDate == null)
                    continue;
                if (medicine.ExpirationWarningDate.Value > DateTime.Now)
                {
                    // A bare message built only for its title and message;
                    // AddNewGenericRetentionAction reads nothing else from it.
                    var rm = new RetentionMessage
                    {
                        Title = string.Format(MedicineResources.ExpirationReminderTitle,
                            medicine.NicknameAdaptedTitle),
                        Message = string.Format(MedicineResources.ExpirationReminderMessageNotification,
                            medicine.NicknameAdaptedTitle)
                    };
                    AddNewGenericRetentionAction(ref actions, rm, medicine.ExpirationWarningDate.Value);
                }
            }

            return actions;
        }

        /// <summary>
        /// Checks the show time first, then the requirement. By operator precedence the check reads
        /// (showTime before now and not ignoreTodayTime) or showTime before today, so without the
        /// flag the time must be now or later, and with it any time from midnight today passes.
        /// </summary>
        public static bool ShouldBeScheduled(RetentionMessageRequirement requirement, DateTime showTime,
            bool ignoreTodayTime = false)
        {
            //only dates in the future need to be set
            if (showTime < DateTime.Now && !ignoreTodayTime || showTime < DateTime.Today)
                return false;

            switch (requirement)
            {
                case RetentionMessageRequirement.NoMedication:
                    return SynchedBase<UserProduct, UserProductTable, UserProductTable.Child>.TotalCount == 0;
                case RetentionMessageRequirement.LessThan60pTaken:
                    // Counts partly elapsed days as whole days plus one: 2.5 days since install
                    // gives 3, and 6.2 days gives 7, which passes the check below.
                    var daysActive = (int) DateTime.Now.Subtract(LocalDefaults.Instance.FirstInstallDate).TotalDays + 1;
                    if (daysActive > 6)
                    {
                        //only send the message if actual not-initiated retention so more than 6 days active
                        var taken = HistoryStats.PercentageTaken(daysActive, 0);
                        // A taken percentage above 0.6 suppresses the message; until more than six
                        // days have passed it is always allowed.
                        if (taken > 0.6)
                            return false;
                    }

                    return true;
                case RetentionMessageRequirement.NoAccount:
                    // A null username, or one without '@', counts as having no account.
                    return MedApi.Username == null || !MedApi.Username.Contains("@");
                case RetentionMessageRequirement.NoOrders:
                    // Any stored order history id counts as having ordered.
                    return !Base<OrderHistoryItem>.GetAllIDs().Any();
                case RetentionMessageRequirement.NoStock:
                    //check if there is any medication with a negative rest supply
                    return SynchedBase<UserProduct, UserProductTable, UserProductTable.Child>.Where(u =>
                        u.Stock < 0f).Any();
                case RetentionMessageRequirement.NoPharmacy:
                    return UserDB.PersonalInfo.PersonalInfo.Instance.SelectedPharmacy == null;
                default:
                    // Any other requirement value passes without a check.
                    return true;
            }
        }

        /// <summary>
        /// Copies only the title and message into a Notification action at the given time; icon,
        /// buttons and key are not carried over.
        /// </summary>
        private static void AddNewGenericRetentionAction(ref List<RetentionAction> actions, RetentionMessage setting,
            DateTime triggerDate)
        {
            //find the action to perform after the trigger
            var action = new RetentionAction
            {
                Title = setting.Title,
                Message = setting.Message,
                TriggerDate = triggerDate,
                Type = RetentionActionType.Notification
            };
            actions.Add(action);
        }
    }
}
