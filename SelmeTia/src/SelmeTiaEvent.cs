/*
 * Stores named one-time flags in LocalDefaults.Instance.Events and last-trigger times in
 * LocalDefaults.Instance.DateEvents, and turns user actions into dashboard upkeep. Most handlers
 * call TriggerEvent. When it reports a first occurrence, they remove the matching retention or
 * getting-started card and let getting-started cards re-check their actions, so that work runs at
 * most once while the flag stays stored. Some removals, logging and notification updates run on
 * every call instead.
 */
using SelmeTia.Controllers;
using SelmeTia.Controllers.Dashboard;
using SelmeTia.Models;
using SelmeTia.Models.Dashboard;
using SelmeTia.Models.Helpers;
using SelmeTia.Models.UserDB;
using SelmeTia.Services;
using SelmeTia.Util;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelmeTia
{
	/// <summary>
	/// This class takes care of saving and retrieving all events. One can 'TriggerEvent' events so we know 
	/// when we should for example remove or create the retention cards
	/// </summary>
	public class SelmeTiaEvent
	{
		// events that can be triggered, listed below
		public const string GeneratedSwipeDashboardCard = "GeneratedSwipeDashboardCard";
		public const string GeneratedSwipeDashboardCard_0_28 = "GeneratedSwipeDashboardCard_0.28";
		public const string RemovedNoStockRetentionCard = "RemovedNoStockRetentionCard";
		public const string GeneratedNoAlarmRetentionCard = "GeneratedNoAlarmRetentionCard";
		public const string RemovedNoAlarmRetentionCard = "RemovedNoAlarmRetentionCard";
		public const string AddedFirstMedicineToMoment = "AddedFirstMedicineToMoment";
		public const string MedicineTaken = "MedicineTaken";
		public const string MomentCheckedOnNotificationFirst = "MomentCheckedOnNotificationFirst";
		public const string MomentCheckedOnNotificationSecond = "MomentCheckedOnNotificationSecond";
		public const string RemovedGettingStartedStockCard = "RemovedGettingStartedStockCard";
		public const string RemovedGettingPharmacyCard = "RemovedGettingPharmacyCard";
		public const string TestNotificationTriggered = "TestNotificationTriggered";
		public const string MedicationOverviewSeen = "MedicationOverviewSeen";
		#region TourScreens
		public const string ProfileTourSeen = "ProfileTourSeen";
		public const string PharmacyTourSeen = "PharmacyTourSeen";
		#endregion

		public const string BackupSet = "BackupSet";
		public const string OrderPlaced = "OrderPlaced";
		public const string FirstHistoryCreated = "FirstHistoryCreated";
		public const string ActiveUserForumNotificationCreated = "ActiveUserForumNotificationCreated";

		/// <summary>
		/// events are saved in the local defaults table
		/// </summary>
		/// <param name="e">Event name</param>
		/// <returns>returns true if the event has been triggered for the first time</returns>
		public static bool TriggerEvent(string e)
		{
			// Adding and saving at once keeps the flag across restarts, so every later call
			// returns false. False is also returned while SyncedDefaults.Instance is null.
			if (CanTriggerEvent(e))
			{
				LocalDefaults.Instance.Events.Add(e);
				LocalDefaults.Instance.Save(false);
				return true;
			}
			return false;
		}

		public static bool CanTriggerEvent(string e)
		{
			// No event can fire before SyncedDefaults.Instance exists, even though the flag itself
			// lives in LocalDefaults.
			if (SyncedDefaults.Instance == null)
				return false;

			return !LocalDefaults.Instance.Events.Contains(e);
		}

		public static bool HasTriggeredEvent(string e)
		{
			return LocalDefaults.Instance.Events.Contains(e);
		}

		public static void TriggerDateEvent(string e, DateTime time)
		{
			// Stores the time as UTC ticks and overwrites any earlier value, so only the latest
			// trigger is kept; both branches save.
			if (!LocalDefaults.Instance.DateEvents.ContainsKey(e))
			{
				LocalDefaults.Instance.DateEvents.Add(e, time.ToUniversalTime().Ticks);
				LocalDefaults.Instance.Save(false);
			}
			else
			{
				LocalDefaults.Instance.DateEvents[e] = time.ToUniversalTime().Ticks;
				LocalDefaults.Instance.Save(false);
			}
		}

		public static DateTime LastDateEventTrigger(string e)
		{
			// Rebuilds the DateTime from the stored UTC ticks, so the result is a UTC time with
			// Kind Unspecified; an event never triggered gives DateTime.MinValue.
			if (LocalDefaults.Instance.DateEvents.ContainsKey(e))
				return new DateTime(LocalDefaults.Instance.DateEvents[e]);
			else
				return default(DateTime);
		}

		#region Events

		public static void CheckGettingStartedActions()
		{
			// Each getting-started card re-evaluates which of its actions are done; handlers call
			// this after an event that may complete one.
			foreach (var card in DashboardCard.Where(
				c => c.CardType == DashboardCardType.GettingStarted))
			{
				card.CheckCompletedActions();
			}
		}

		public static void DeleteRetentionCardIfNeeded(DashboardRetentionCardObjectId objectId, DashboardCardType typeOverride = DashboardCardType.Retention)
		{
			// Removes only the first card whose ObjectGuid equals the enum member's name, and
			// clears the planned retention time even when no card was found.
			DashboardCard.Where(c =>
				   c.CardType == typeOverride &&
				   c.ObjectGuid == objectId.ToString())
							   .FirstOrDefault()
							   ?.RemoveFromDashboard();

			Retention.RemovePlannedTime(objectId);
		}

		public static void AddedAUserProduct()
		{
			// Runs on every added product and is not gated by an event, so the NoMedicine card is
			// removed whenever it exists.
			AnalyticsLogger.Log("db_medicine_added");
			DeleteRetentionCardIfNeeded(DashboardRetentionCardObjectId.NoMedicine);
		}

		public static void AddedMedicineToIntake()
		{
			// Only the first medicine added to a moment clears the empty-moments retention card
			// and the enable-alarms getting-started card.
			if (TriggerEvent(AddedFirstMedicineToMoment))
			{
				DeleteRetentionCardIfNeeded(DashboardRetentionCardObjectId.EmptyMoments);
				DeleteRetentionCardIfNeeded(DashboardRetentionCardObjectId.EnableAlarms, DashboardCardType.GettingStarted);
				CheckGettingStartedActions();
			}
		}

		public static void HistoryUpdated()
		{
			CreateMessagesWhenFirstScheduleIsMade();
			Retention.UpdateNotTakenMomentNotifications();
		}

		private static void CreateMessagesWhenFirstScheduleIsMade()
		{
			// Checks without recording, so the flag is set only once a future moment exists; until
			// then, each history update retries.
			if (!CanTriggerEvent(FirstHistoryCreated))
				return;

			var firstMoment = ScheduleService.Instance.GetFirstMomentAfter(DateTime.Now);
			if (firstMoment == null)
				return;

			TriggerEvent(FirstHistoryCreated);
			Retention.CreateAfterMomentSetupMessages(firstMoment);
		}

		public static void ShowedTestNotification()
		{
			if (TriggerEvent(TestNotificationTriggered))
				CheckGettingStartedActions();
		}

		public static void DidEnableIntakeAlarm()
		{
			// The flag named for the card removal doubles as the guard, so the NoAlarm card is
			// deleted on the first enabled alarm only.
			if (TriggerEvent(RemovedNoAlarmRetentionCard))
				DeleteRetentionCardIfNeeded(DashboardRetentionCardObjectId.NoAlarm);
		}

		public static void DidToggleIntake()
		{
			if (TriggerEvent(MedicineTaken))
			{
				CheckGettingStartedActions();
				DashboardCardFactory.CreateTipsCard();
			}

			// Counts install day as day 1: installed 9.5 days ago gives (int)9.5 + 1 = 10. Only
			// days 8 to 10, with PercentageTaken for that day count above 0.6, remove the
			// KeepTrackOfIntakes card.
			var daysSinceInstallDate = (int)DateTime.Now.Subtract(LocalDefaults.Instance.FirstInstallDate).TotalDays + 1;
			if (daysSinceInstallDate > 7 && daysSinceInstallDate < 11 && HistoryStats.PercentageTaken(daysSinceInstallDate) > 0.6)
				DeleteRetentionCardIfNeeded(DashboardRetentionCardObjectId.KeepTrackOfIntakes);

			Retention.UpdateNotTakenMomentNotifications();
		}

		public static void DidPlaceOrder()
		{
			if (TriggerEvent(OrderPlaced))
				DeleteRetentionCardIfNeeded(DashboardRetentionCardObjectId.NoOrder);
		}

		public static void DidSetStockForMedicine()
		{
			// Two separate one-time flags: the first clears the getting-started stock card and the
			// second the NoStock retention card, each on its own first call.
			if (TriggerEvent(RemovedGettingStartedStockCard))
			{
				DeleteRetentionCardIfNeeded(DashboardRetentionCardObjectId.GettingStartedStock, DashboardCardType.GettingStarted);
				CheckGettingStartedActions();
			}

			if (TriggerEvent(RemovedNoStockRetentionCard))
				DeleteRetentionCardIfNeeded(DashboardRetentionCardObjectId.NoStock);

			// While a NoStock retention is planned, its card is also removed once no product has a
			// negative Stock; this check runs on every call.
			if (Retention.IsPlanned(DashboardRetentionCardObjectId.NoStock))
			{
				// remove the NoStockCard on the dashboard if a user edited the stock of a UserProduct, and no medicines are without stock
				var noStockProducts = UserProduct.Where(u => u.Stock < 0);
				if (!noStockProducts.Any())
					DeleteRetentionCardIfNeeded(DashboardRetentionCardObjectId.NoStock);
			}

			// Every product whose stock exceeds its reminder level loses the stock cards chosen by
			// StockCardsForProduct.
			foreach (var userProduct in UserProduct.GetAll())
			{
				var userProductController = new StockController(userProduct);

				if (userProductController.HasMoreStockThanReminder())
				{
					var stockCards = StockCardsForProduct(userProduct);
					foreach (var card in stockCards)
						card?.RemoveFromDashboard();
				}
			}
		}

		/// <param name="userProduct"></param>
		public static void DidSetExpirationDateForMedicine(UserProduct userProduct)
		{
			// Refreshes the product's expiration card, then reschedules notifications under
			// MedicinesChanged.
			DashboardCardFactory.UpdateExpirationDateCard(userProduct);
			NotificationController.Reschedule(ScheduleType.Other, AlarmScheduleReason.MedicinesChanged); // reminders need to be recalculated
		}

		public static void DidSetFirstPharmacy()
		{
			if (TriggerEvent(RemovedGettingPharmacyCard))
			{
				// On the first pharmacy only, removes the getting-started pharmacy card and sends
				// the after-add-pharmacy retention messages; the NoPharmacy card below is removed
				// on every call.
				DeleteRetentionCardIfNeeded(DashboardRetentionCardObjectId.GettingStartedPharmacy, DashboardCardType.GettingStarted);
				CheckGettingStartedActions();

				Retention.TriggerMessages(Retention.AfterAddPharmacyMessages);
			}

			DeleteRetentionCardIfNeeded(DashboardRetentionCardObjectId.NoPharmacy);
		}

		public static void AddedAnDiaryEntry()
		{
			DeleteRetentionCardIfNeeded(DashboardRetentionCardObjectId.EmptyDossier);
		}

		public static void DidSetupBackup()
		{
			// The backup flag only drives the getting-started re-check; the NoBackup card is
			// removed on every call.
			if (TriggerEvent(BackupSet))
				CheckGettingStartedActions();

			DeleteRetentionCardIfNeeded(DashboardRetentionCardObjectId.NoBackup);
		}

		public static void DidShareSelmeTiaFromCard()
		{
		}

		#endregion Events

		#region Helpers

		// returns all DashboardCards that contain a stock card and are about a certain medicine
		public static List<DashboardCard> StockCardsForProduct(UserProduct userProduct)
		{

			// Tomorrow's local midnight as a UTC instant; cards timestamped before it, meaning
			// today and earlier, are returned, so stock cards dated later stay.
			var tomorrow = DateTime.Today.AddDays(1).ToUniversalTime();

			var stockCards = DashboardCard.Where(c =>
				  (c.CardType == DashboardCardType.Stock && c.ObjectGuid == userProduct.Id && c.Timestamp < tomorrow));
			return stockCards;
		}

		#endregion Helpers
	}
}
