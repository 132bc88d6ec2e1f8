/*
 * Copies a user's data from the old local SQLite tables into the new synced models, one table at a
 * time, and reports progress to registered listeners. Migrate hands each old row to a per-table
 * converter; MigrateType collects the results, gives each one a string id, bulk-writes them into
 * the sync store with matching __operations rows, and records a TableMigration row holding the
 * old-to-new id map. Later converters look up parent ids in the maps returned for earlier tables,
 * so the call order follows the parent-child links. CheckMigrations reads those stored maps back
 * and re-saves mapped items that no longer exist under their new id.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using System.Threading.Tasks;

using SQLite;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Microsoft.WindowsAzure.MobileServices.Sync;

using SelmeTia;
using SelmeTia.Models.UserDB;
using SelmeTia.Models.UserDB.FeelingScore;
using SelmeTia.Models.UserDB.Order;
using SelmeTia.Models.UserDB.PersonalInfo;
using SelmeTia.Util;
using SelmeTia.Models.MedicineDB;
using SelmeTia.ViewModels;
using PersonalInfo = SelmeTia.Models.UserDB.PersonalInfo;

namespace SelmeTia.Database.CloudSyncMigration
{
	/// <summary>
	/// All state lives in static fields shared by every call, so two overlapping runs would share
	/// Step, TotalSteps and StartSequence.
	/// </summary>
	public static class AzureMigration
	{
		/// <summary>
		/// Receives MigrationStarted, then UpdateMigrationProgress with step, total steps, current
		/// item and item count while rows are converted, and MigrationCompleted at the end of
		/// Migrate or CheckMigrations.
		/// </summary>
		public static WeakListenerCollection<IMigrationUpdateListener> MigrationUpdateListeners = new WeakListenerCollection<IMigrationUpdateListener>();

		#region Initial migration
		/// <summary>
		/// Number of the table currently being processed. Migrate and CheckMigrations reset it to
		/// 0. The Defaults and KeyValueStore blocks, MigrateType and RecreateMissingData each raise
		/// it by one per table, even for tables already done, so a table keeps the same step number
		/// on a rerun.
		/// </summary>
		static int Step = 0;
		
		/// <summary>
		/// Bookkeeping row for one old table, written only after that table's data has been stored.
		/// A row with a given TableName is what makes that table be skipped on later runs.
		/// </summary>
		public class TableMigration
		{
			[PrimaryKey, AutoIncrement]
			public int Id { get; set; }

			/// <summary>
			/// Matched against the name strings passed to MigrateType and used in the blocks of
			/// Migrate, so these strings must stay the same once rows exist.
			/// </summary>
			public string TableName { get; set; }
			/// <summary>
			/// JSON text of KeyMapping and the only mapping column that sqlite-net stores. It stays
			/// null for tables recorded without a map, such as Defaults, KeyValueStore and
			/// FeelingScoreNotificationOptions.
			/// </summary>
			public string _serializedKeyMapping { get; protected set; }
			/// <summary>
			/// Maps an old integer primary key to a new id. The getter deserializes on every
			/// access, so changes made to the returned dictionary are not saved; assign a whole
			/// dictionary instead. For example, {3: "a1"} is stored as {"3":"a1"}, because JSON
			/// object keys are strings.
			/// </summary>
			[Ignore]
			public Dictionary<int, string> KeyMapping
			{
				get
				{
					// Null or blank text yields an empty map, so callers can look up keys without
					// a null check.
					if (_serializedKeyMapping.IsNullOrWhiteSpace()) return new Dictionary<int, string>();
					return JsonConvert.DeserializeObject<Dictionary<int, string>>(_serializedKeyMapping);
				}
				set
				{
					// Assigning null clears the column instead of storing the JSON text null.
					if (value == null) _serializedKeyMapping = null;
					else _serializedKeyMapping = JsonConvert.SerializeObject(value);
				}
			}
		}

		/// <summary>
		/// Set once per process and shared by Migrate and CheckMigrations, so a second run in the
		/// same process sends no second MigrationStarted.
		/// </summary>
		static bool started = false;
		/// <summary>
		/// Total number of steps reported to listeners. Migrate sets it to 28 and CheckMigrations
		/// sets it to 19, each before any step runs.
		/// </summary>
		static int TotalSteps;
		/// <summary>
		/// Sends MigrationStarted at most once. Inside Migrate it is only reached from branches
		/// that still have a table to convert, so a run where every table is already recorded
		/// reports no start.
		/// </summary>
		static void NotifyStartMigrationIfNeeded()
		{
			if (!started)
			{
				started = true;
				MigrationUpdateListeners.NotifiyListeners(delegate (IMigrationUpdateListener l) { l.MigrationStarted(); });
			}
		}

		/// <summary>
		/// Runs the full conversion. Tables already recorded in TableMigration are skipped, so
		/// calling it again after an exception resumes at the first unrecorded table. Each
		/// MigrateType call returns its table's id map whether it converted the table now or read
		/// the map back, which lets every later converter resolve parent ids.
		/// </summary>
		public async static Task Migrate(SQLiteConnection userDb)
		{
			// Must exist before the query below. That query is lazy, so each later Count or Where
			// on it runs again and sees rows inserted earlier in this run.
			userDb.CreateTable<TableMigration>();
			
			var tableMigrations = userDb.Table<TableMigration>();
			TotalSteps = 28;

			// This quick exit compares only the total row count. When the count differs, each
			// block below still checks its own table name.
			if (tableMigrations.Count() == TotalSteps)
			{ // already migrated.
				return;
			}

			// CreateTable makes each old table if it is absent, so an install that never had that
			// table reads it as empty instead of failing.
			userDb.CreateTable<OldModels.KeyValueStore>();
			
			userDb.CreateTable<OldModels.PersonalInfo>();
			userDb.CreateTable<OldModels.PersonalInfoPractitioner>();
			userDb.CreateTable<OldModels.PersonalInfoEmergencyContact>();
			userDb.CreateTable<OldModels.PersonalInfoAllergy>();
			userDb.CreateTable<OldModels.PersonalInfoIllness>();
			userDb.CreateTable<OldModels.PersonalInfoLabResult>();
			
			userDb.CreateTable<OldModels.UserProduct>();
			
			userDb.CreateTable<OldModels.Intake>();
			userDb.CreateTable<OldModels.IntakeMoment>();
			userDb.CreateTable<OldModels.ProductAmount>();
			userDb.CreateTable<OldModels.IntakeHistoryDay>();
			userDb.CreateTable<OldModels.IntakeHistoryMoment>();
			userDb.CreateTable<OldModels.IntakeHistoryProduct>();

			userDb.CreateTable<OldModels.DashboardCard>();

			userDb.CreateTable<OldModels.FeelingScoreNotificationOptions>();

			userDb.CreateTable<OldModels.Defaults>();
			userDb.CreateTable<LocalDefaults>();

			userDb.CreateTable<OldModels.TimeLineEntry>();
			userDb.CreateTable<OldModels.TimeLineEntryMedia>();
			userDb.CreateTable<OldModels.TimeLineEntryNEF_Attack>();
			userDb.CreateTable<OldModels.NEF_AttackMedicineIntake>();
			
			userDb.CreateTable<OldModels.OrderHistoryItem>();
			userDb.CreateTable<OldModels.OrderProduct>();
			userDb.CreateTable<OldModels.OrderStatus>();
			
			userDb.CreateTable<OldModels.ContentModule>();

			userDb.CreateTable<OldModels.FeelingScoreType>();
			userDb.CreateTable<OldModels.FeelingScoreEntry>();
			
			
			// Read existing data from old database.
			var keyValueStore = userDb.Table<OldModels.KeyValueStore>();

			// These are lazy sqlite-net queries; rows are read only when a query is enumerated or
			// counted.
			var personalInfo = userDb.Table<OldModels.PersonalInfo>();
			var personalInfoPractitioners = userDb.Table<OldModels.PersonalInfoPractitioner>();
			var personalInfoEmergencyContacts = userDb.Table<OldModels.PersonalInfoEmergencyContact>();
			var personalInfoAllergies = userDb.Table<OldModels.PersonalInfoAllergy>();
			var personalInfoIllnesses = userDb.Table<OldModels.PersonalInfoIllness>();
			var personalInfoLabResults = userDb.Table<OldModels.PersonalInfoLabResult>();
			var medicines = userDb.Table<OldModels.UserProduct>();

			var intakes = userDb.Table<OldModels.Intake>();
			var intakeMoments = userDb.Table<OldModels.IntakeMoment>();
			var intakeMedicines = userDb.Table<OldModels.ProductAmount>();
			var historyDays = userDb.Table<OldModels.IntakeHistoryDay>();
			var historyMoments = userDb.Table<OldModels.IntakeHistoryMoment>();
			var historyMedicines = userDb.Table<OldModels.IntakeHistoryProduct>();

			var dashboardCards = userDb.Table<OldModels.DashboardCard>();

			var feelingScoreNotificationOptions = userDb.Table<OldModels.FeelingScoreNotificationOptions>();

			var oldDefaults = userDb.Table<OldModels.Defaults>();
			var localDefaults = userDb.Table<LocalDefaults>();
			
			var timeLineEntries = userDb.Table<OldModels.TimeLineEntry>();
			var timeLineEntryMedia = userDb.Table<OldModels.TimeLineEntryMedia>();
			var timeLineEntryNEF_Attacks = userDb.Table<OldModels.TimeLineEntryNEF_Attack>();
			var NEF_AttackMedicineIntakes = userDb.Table<OldModels.NEF_AttackMedicineIntake>();

			var orderHistoryItems = userDb.Table<OldModels.OrderHistoryItem>();
			var orderProducts = userDb.Table<OldModels.OrderProduct>();
			var orderStatuses = userDb.Table<OldModels.OrderStatus>();
			
			var contentModules = userDb.Table<OldModels.ContentModule>();

			var feelingScoreTypes = userDb.Table<OldModels.FeelingScoreType>();
			var feelingScoreEntries = userDb.Table<OldModels.FeelingScoreEntry>();


			// Counters for the Defaults and KeyValueStore blocks. The generic helpers keep their
			// own local counters.
			Step = 0;
			var currentCount = 0;
			var totalCount = 0;
			string tableName = "";

			// Step advances before the done-check, as it does in MigrateType, so this table's step
			// number is fixed.
			totalCount = oldDefaults.Count();
			Step++;
			currentCount = 0;

			tableName = "Defaults";
			// A table counts as done when any TableMigration row carries its name.
			if (tableMigrations.Where(m => m.TableName == tableName).Count() == 0)
			{
				NotifyStartMigrationIfNeeded();
				// The break at the end of the body means only one pass runs, and only when at
				// least one old Defaults row exists.
				foreach (OldModels.Defaults instance in oldDefaults)
				{
					MigrationUpdateListeners.NotifiyListeners(delegate (IMigrationUpdateListener l) { l.UpdateMigrationProgress(Step, TotalSteps, currentCount, totalCount); });

					// MigrateType receives the whole Defaults query, raises Step again, and
					// records its own row named Defaults. The insert after these loops then writes
					// a second row under the same name, and both rows count toward the total
					// compared with TotalSteps at the top.
					await MigrateType<OldModels.Defaults, SyncedDefaults, SyncedDefaults, SyncedDefaults.Child>(oldDefaults, "Defaults", tableMigrations, userDb, delegate (OldModels.Defaults info) {
						return new SyncedDefaults
						{
							_serializedEvents = instance._serializedEvents,
							_serializedDateEvents = instance._serializedDateEvents,
							LastNotificationGuid = instance.LastNotificationGuid,
							_serializedViewedInfoBubbleTypes = instance._serializedViewedInfoBubbleTypes,
							_serializedRateCardLastShownVersion = instance._serializedRateCardLastShownVersion,
							AcceptedPrivacyVersion = instance.AcceptedPrivacyVersion,
							HistoryUpdatedToDate = instance.HistoryUpdatedToDate,
							AppInUseSeconds = instance.AppInUseSeconds
						};
					});
					break;
				}

				// Moves the first old LocalDefaults row into the LocalDefaults singleton. Any
				// saved defaults are deleted first, with errors from that deletion ignored. The
				// row's ID is then reset to 0, the private static _instance field is set by
				// reflection, and the instance is saved with localOnly.
				foreach (var localDefault in localDefaults)
				{
					var field = typeof(LocalDefaults).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static);
					try
					{
						foreach (var item in LocalDefaults.GetAll())
						{
							item.Delete();
						}
					}
					catch (Exception) { }

					localDefault.ID = 0;
					field.SetValue(null, localDefault);
					LocalDefaults.Instance.Save(localOnly: true);
					break;
				}

				// Written even when both tables were empty, so an empty install does not revisit
				// this block.
				userDb.Insert(new TableMigration
				{
					TableName = tableName
				});
			}

			totalCount = keyValueStore.Count();
			Step++;
			currentCount = 0;

			tableName = "KeyValueStore";
			if (tableMigrations.Where(m => m.TableName == tableName).Count() == 0)
			{
				NotifyStartMigrationIfNeeded();
				// Each pair is written through the new KeyValueStore.SetValue, and no id map is
				// recorded for this table.
				foreach (OldModels.KeyValueStore pair in keyValueStore)
				{
					MigrationUpdateListeners.NotifiyListeners(delegate (IMigrationUpdateListener l) { l.UpdateMigrationProgress(Step, TotalSteps, currentCount, totalCount); });

					KeyValueStore.SetValue(pair.Key, pair.Value);
				}

				// Written only after every pair has been set. If SetValue throws partway, the
				// whole table is redone on the next run and the earlier pairs are set again.
				userDb.Insert(new TableMigration
				{
					TableName = tableName
				});
			}

			// Parent of the other PersonalInfo tables. The returned map turns each old
			// PersonalInfoId into the new string id. The serialized pharmacy fields are passed
			// through the constructor and the remaining fields through the initializer.
			Dictionary<int, string> personalInfoIdMapping = await MigrateType<OldModels.PersonalInfo, Models.UserDB.PersonalInfo.PersonalInfo, PersonalInfoTable, PersonalInfoTable.Child>(personalInfo, "PersonalInfo", tableMigrations, userDb, delegate (OldModels.PersonalInfo info) {
				return new PersonalInfo.PersonalInfo(info._serializedSelectedPharmacy, info._serializedPharmacyServicesEnabled, info._serializedConfigurationOptionsSettings, info._serializedPharmacyServicesNotSeenYet, info._serializedPharmacySelectedDates)
				{
					FirstName = info.FirstName,
					MiddleName = info.MiddleName,
					LastName = info.LastName,
					Gender = info.Gender,
					BirthDate = info.BirthDate,
					Email = info.Email,
					Street = info.Street,
					HouseNumber = info.HouseNumber,
					HouseNumberAddition = info.HouseNumberAddition,
					Zipcode = info.Zipcode,
					City = info.City,
					InsuranceName = info.InsuranceName,
					InsuranceNumber = info.InsuranceNumber,
					SentianceId = info.SentianceId,
					SentianceUserToken = info.SentianceUserToken,
					BloodType = info.BloodType,
					Length = info.Length,
					Weight = info.Weight,
					Pregnant = info.Pregnant,
					_serializedNEF_Attack_UserTypes = info._serializedNEF_Attack_UserTypes,
					Notes = info.Notes,
					_userTags = info._userTags
				};
			});
			// The practitioner map is also used by UserProduct below to fill PractitionerId, so
			// this call must stay before it.
			Dictionary<int, string> personalInfoPractitionerIdMapping = await MigrateType<OldModels.PersonalInfoPractitioner, PersonalInfo.PersonalInfoPractitioner, PersonalInfo.PersonalInfoPractitioner, PersonalInfo.PersonalInfoPractitioner.Child>(personalInfoPractitioners, "PersonalInfoPractitioner", tableMigrations, userDb, delegate (OldModels.PersonalInfoPractitioner old) {
				// A child whose old parent id is not in the map gets a null PersonalInfoId instead
				// of failing. The same lookup pattern is used for every reference below.
				string personalInfoId = personalInfoIdMapping.ContainsKey(old.PersonalInfoId) ? personalInfoIdMapping[old.PersonalInfoId] : null;

				return new PersonalInfo.PersonalInfoPractitioner
				{
					Name = old.Name,
					Organisation = old.Organisation,
					PersonalInfoId = personalInfoId,
					Specialism = old.Specialism
				};
			});
			// Emergency contacts stay local models with integer ids. MigrateTypeLocal saves each
			// one directly and neither raises Step nor sends progress.
			await MigrateTypeLocal<OldModels.PersonalInfoEmergencyContact, PersonalInfo.PersonalInfoEmergencyContact>(personalInfoEmergencyContacts, "PersonalInfoEmergencyContact", tableMigrations, userDb, delegate (OldModels.PersonalInfoEmergencyContact old) {
				string personalInfoId = personalInfoIdMapping.ContainsKey(old.PersonalInfoId) ? personalInfoIdMapping[old.PersonalInfoId] : null;

				return new PersonalInfo.PersonalInfoEmergencyContact
				{
					PersonalInfoId = personalInfoId,
					FirstName = old.FirstName,
					LastName = old.LastName,
					PhoneNumber = old.PhoneNumber
				};
			});
			await MigrateType<OldModels.PersonalInfoAllergy, PersonalInfo.PersonalInfoAllergy, PersonalInfo.PersonalInfoAllergy, PersonalInfo.PersonalInfoAllergy.Child>(personalInfoAllergies, "PersonalInfoAllergy", tableMigrations, userDb, delegate (OldModels.PersonalInfoAllergy old) {
				string personalInfoId = personalInfoIdMapping.ContainsKey(old.PersonalInfoId) ? personalInfoIdMapping[old.PersonalInfoId] : null;

				return new PersonalInfo.PersonalInfoAllergy
				{
					PersonalInfoId = personalInfoId,
					Description = old.Description
				};
			});
			await MigrateType<OldModels.PersonalInfoLabResult, PersonalInfo.PersonalInfoLabResult, PersonalInfo.PersonalInfoLabResult, PersonalInfo.PersonalInfoLabResult.Child>(personalInfoLabResults, "PersonalInfoLabResult", tableMigrations, userDb, delegate (OldModels.PersonalInfoLabResult old) {
				string personalInfoId = personalInfoIdMapping.ContainsKey(old.PersonalInfoId) ? personalInfoIdMapping[old.PersonalInfoId] : null;

				return new PersonalInfo.PersonalInfoLabResult
				{
					PersonalInfoId = personalInfoId,
					ResultType = old.ResultType,
					CustomName = old.CustomName,
					CustomUnit = old.CustomUnit,
					_results = old._results
				};
			});
			await MigrateType<OldModels.PersonalInfoIllness, PersonalInfo.PersonalInfoIllness, PersonalInfo.PersonalInfoIllness, PersonalInfo.PersonalInfoIllness.Child>(personalInfoIllnesses, "PersonalInfoIllness", tableMigrations, userDb, delegate (OldModels.PersonalInfoIllness old) {
				string personalInfoId = personalInfoIdMapping.ContainsKey(old.PersonalInfoId) ? personalInfoIdMapping[old.PersonalInfoId] : null;

				return new PersonalInfo.PersonalInfoIllness
				{
					PersonalInfoId = personalInfoId,
					Description = old.Description
				};
			});



			// The medicine map is used later by ProductAmount, IntakeHistoryProduct,
			// NEF_AttackMedicineIntake, OrderProduct and dashboard cards, so this call must stay
			// before all of them.
			Dictionary<int, string> medicineIdMapping = await MigrateType<OldModels.UserProduct, UserProduct, UserProductTable, UserProductTable.Child>(medicines, "UserProduct", tableMigrations, userDb, delegate (OldModels.UserProduct old) {
				string practitionerId = personalInfoPractitionerIdMapping.ContainsKey(old.PractitionerId) ? personalInfoPractitionerIdMapping[old.PractitionerId] : null;
				
				return new UserProduct
				{
					PKBGuid = old.PKBGuid,
					Color = old.Color,
					Ean = old.Ean,
					Nickname = old.Nickname,
					OwnName = old.OwnName,
					OwnStrength = old.OwnStrength,
					OwnBrand = old.OwnBrand,
					OwnForm = old.OwnForm,
					OwnPackingSize = old.OwnPackingSize,
					Stock = old.Stock,
					Note = old.Note,
					PractitionerId = practitionerId,
					ExpirationDate = old.ExpirationDate,
					StartDate = old.StartDate,
					EndDate = old.EndDate,
					Type = old.Type,
					productGuid = old.productGuid,
					articleGuid = old.articleGuid
				};
			});
			Dictionary<int, string> intakeIdMapping = await MigrateType<OldModels.Intake, Intake, IntakeTable, IntakeTable.Child>(intakes, "Intake", tableMigrations, userDb, delegate (OldModels.Intake old) {
				// IconType is converted by enum name, not by number. Enum.Parse throws when an old
				// name is missing from the new enum, which stops the run before Intake is
				// recorded.
				return new Intake
				{
					Name = old.Name,
					IconType = (Models.Intakes.IconType)Enum.Parse(typeof(Models.Intakes.IconType), old.IconType.ToString()),
					NotificationsEnabled = old.NotificationsEnabled,
					IsAskedForAlarms = old.IsAskedForAlarms,
					SavedMedicineCount = old.SavedMedicineCount
				};
			});
			// Needs intakeIdMapping, so Intake must be migrated first.
			Dictionary<int, string> intakeMomentIdMapping = await MigrateType<OldModels.IntakeMoment, IntakeMoment, IntakeMomentTable, IntakeMomentTable.Child>(intakeMoments, "IntakeMoment", tableMigrations, userDb, delegate (OldModels.IntakeMoment old) {
				string intakeId = intakeIdMapping.ContainsKey(old.IntakeId) ? intakeIdMapping[old.IntakeId] : null;

				return new IntakeMoment
				{
					IntakeId = intakeId,
					Day = old.Day,
					Hour = old.Hour,
					Minute = old.Minute
				};
			});
			// A ProductAmount links both a medicine and an intake moment, and either lookup can
			// yield null on its own.
			await MigrateType<OldModels.ProductAmount, ProductAmount, ProductAmountTable, ProductAmountTable.Child>(intakeMedicines, "ProductAmount", tableMigrations, userDb, delegate (OldModels.ProductAmount old) {
				string medicineId = medicineIdMapping.ContainsKey(old.ProductId) ? medicineIdMapping[old.ProductId] : null;
				string intakeMomentId = intakeMomentIdMapping.ContainsKey(old.IntakeMomentId) ? intakeMomentIdMapping[old.IntakeMomentId] : null;

				return new ProductAmount
				{
					UserMedicineId = medicineId,
					IntakeMomentId = intakeMomentId,
					Amount = old.Amount,
					WeekRepeatInterval = old.WeekRepeatInterval,
					_WeekRepeatWeeks = old._WeekRepeatWeeks,
					WeekRepeatStartMonday = old.WeekRepeatStartMonday
				};
			});





			// History days carry no references. Their map feeds history moments and
			// AllFilledInStatus dashboard cards.
			Dictionary<int, string> historyDayIdMapping = await MigrateType<OldModels.IntakeHistoryDay, IntakeHistoryDay, IntakeHistoryDayTable, IntakeHistoryDayTable.Child>(historyDays, "IntakeHistoryDay", tableMigrations, userDb, delegate (OldModels.IntakeHistoryDay old) {
				return new IntakeHistoryDay
				{
					Date = old.Date,
					ElementCount = old.ElementCount
				};
			});
			// Needs both the day map and the intake moment map. A null old Icon falls back to Pill
			// before the name-based Enum.Parse.
			Dictionary<int, string> historyMomentIdMapping = await MigrateType<OldModels.IntakeHistoryMoment, IntakeHistoryMoment, IntakeHistoryMomentTable, IntakeHistoryMomentTable.Child>(historyMoments, "IntakeHistoryMoment", tableMigrations, userDb, delegate (OldModels.IntakeHistoryMoment old) {
				string historyDayId = historyDayIdMapping.ContainsKey(old.IntakeHistoryDayId) ? historyDayIdMapping[old.IntakeHistoryDayId] : null;
				string intakeMomentId = intakeMomentIdMapping.ContainsKey(old.IntakeMomentId) ? intakeMomentIdMapping[old.IntakeMomentId] : null;

				return new IntakeHistoryMoment
				{
					HistoryDayId = historyDayId,
					Name = old.Name,
					Hour = old.Hour,
					Minute = old.Minute,
					Icon = (Models.Intakes.IconType)Enum.Parse(typeof(Models.Intakes.IconType), old.Icon?.ToString() ?? SelmeTia.Models.Intakes.IconType.Pill.ToString()),
					ElementCount = old.ElementCount,
					IntakeMomentId = intakeMomentId
				};
			});
			// The history product map is used only for the medicine content of dashboard cards.
			Dictionary<int, string> historyMedicineIdMapping = await MigrateType<OldModels.IntakeHistoryProduct, IntakeHistoryProduct, IntakeHistoryProductTable, IntakeHistoryProductTable.Child>(historyMedicines, "IntakeHistoryProduct", tableMigrations, userDb, delegate (OldModels.IntakeHistoryProduct old) {
				string medicineId = medicineIdMapping.ContainsKey(old.ProductId) ? medicineIdMapping[old.ProductId] : null;
				string historyMomentId = historyMomentIdMapping.ContainsKey(old.IntakeHistoryMomentId) ? historyMomentIdMapping[old.IntakeHistoryMomentId] : null;

				return new IntakeHistoryProduct
				{
					HistoryMomentId = historyMomentId,
					UserMedicineId = medicineId,
					Amount = old.Amount,
					Taken = old.Taken,
					NotTaken = old.NotTaken,
					FilledInDate = old.FilledInDate,
					FilledInRegistrationDate = old.FilledInRegisterationDate,
					Name = old.Name,
					Brand = old.Brand,
					Color = old.Color,
					UnitType = old.UnitType,
					Strength = old.Strength,
					IsOwnProduct = old.IsOwnProduct
				};
			});



			// Only the first old options row is copied, through Save on the new model. The table
			// is marked done even when no row exists.
			tableName = "FeelingScoreNotificationOptions";
			if (tableMigrations.Where(m => m.TableName == tableName).Count() == 0)
			{
				var option = feelingScoreNotificationOptions.FirstOrDefault();
				if (option != null)
				{
					new SelmeTia.Models.UserDB.FeelingScore.FeelingScoreNotificationOptions
					{
						Value = option.Value,
						Timing = option.Timing,
						Day = option.Day
					}.Save();

				}

				userDb.Insert(new TableMigration
				{
					TableName = tableName
				});
			}











			// Filled by the TimeLineEntry converter below. The first time an entry lists an old
			// media id, that id gets a new GUID; every later entry listing the same id gets the
			// same GUID. For example, entries listing [4, 7] and [7] produce two GUIDs, and both
			// entries share the GUID for 7.
			Dictionary<int, string> timeLineMediaIdMapping = new Dictionary<int, string>();
			Dictionary<int, string> timeLineEntryIdMapping = await MigrateType<OldModels.TimeLineEntry, Models.UserDB.TimeLineEntry, TimeLineEntryTable, TimeLineEntryTable.Child>(timeLineEntries, "TimeLineEntry", tableMigrations, userDb, delegate (OldModels.TimeLineEntry old) {
				List<string> ids = new List<string>();
				foreach (int id in old.MediaIDs)
				{
					if (timeLineMediaIdMapping.ContainsKey(id))
					{
						ids.Add(timeLineMediaIdMapping[id]);
					}
					else
					{
						var newGuid = Guid.NewGuid().ToString();
						ids.Add(newGuid);
						timeLineMediaIdMapping.Add(id, newGuid);
					}
				}

				return new Models.UserDB.TimeLineEntry
				{
					Type = old.Type,
					DateTime = old.DateTime,
					Feeling = old.Feeling,
					_tags = old._tags,
					typeData = old.typeData,
					PKBGuid = old.PKBGuid,
					LegacyType = old.LegacyType,
					_serializedMediaIds = JsonConvert.SerializeObject(ids)
				};
			});

			// Media rows take their Id from the GUIDs handed out above, so they match the ids
			// stored in the entries. MigrateType generates a fresh GUID only when no entry listed
			// a media row, which leaves its Id null. The pre-filled dictionary is only populated
			// when TimeLineEntry is converted in the same run.
			Dictionary<int, string> _timeLineMediaIdMapping = await MigrateType<OldModels.TimeLineEntryMedia, Models.UserDB.TimeLineEntryMedia, Models.UserDB.TimeLineEntryMedia, Models.UserDB.TimeLineEntryMedia.Child>(timeLineEntryMedia, "TimeLineEntryMedia", tableMigrations, userDb, delegate (OldModels.TimeLineEntryMedia old) {
				return new Models.UserDB.TimeLineEntryMedia
				{
					TimeLineEntryId = timeLineEntryIdMapping.ContainsKey(old.TimeLineEntryId) ? timeLineEntryIdMapping[old.TimeLineEntryId] : null,
					TimeLineEntryMediaType = old.TimeLineEntryMediaType,
					Title = old.Title,
					FileName = old.FileName,
					Id = timeLineMediaIdMapping.ContainsKey(old.ID) ? timeLineMediaIdMapping[old.ID] : null
				};
			});
			timeLineMediaIdMapping = _timeLineMediaIdMapping;
			
			// Attack details keep the link to their entry through the entry map. An unmapped entry
			// gives a null TimeLineEntryId.
			await MigrateType<OldModels.TimeLineEntryNEF_Attack, Models.UserDB.TimeLineEntryNEF_Attack, Models.UserDB.TimeLineEntryNEF_AttackTable, Models.UserDB.TimeLineEntryNEF_AttackTable.Child>(timeLineEntryNEF_Attacks, "TimeLineEntryNEF_Attack", tableMigrations, userDb, delegate (OldModels.TimeLineEntryNEF_Attack old) {
				return new Models.UserDB.TimeLineEntryNEF_Attack
				{
					TimeLineEntryId = timeLineEntryIdMapping.ContainsKey(old.TimeLineEntryId) ? timeLineEntryIdMapping[old.TimeLineEntryId] : null,
					NEF_Attack_MainType = old.NEF_Attack_MainType,
					NEF_Attack_PartialType = old.NEF_Attack_PartialType,
					NEF_Attack_GeneralType = old.NEF_Attack_GeneralType,
					NEF_Attack_CustomType = old.NEF_Attack_CustomType,
					NEF_Attack_Intensity = old.NEF_Attack_Intensity,
					NEF_Attack_TimeMinutes = old.NEF_Attack_TimeMinutes,
					NEF_Attack_Aborted = old.NEF_Attack_Aborted,
					NEF_Attack_FeltIt = old.NEF_Attack_FeltIt,
					NEF_Attack_DurationSeconds = old.NEF_Attack_DurationSeconds,
					NEF_Attack_RecoveryPeriod = old.NEF_Attack_RecoveryPeriod,
					NEF_Attack_Note = old.NEF_Attack_Note
				};
			});
			await MigrateType<OldModels.NEF_AttackMedicineIntake, Models.UserDB.NEF_AttackMedicineIntake, Models.UserDB.NEF_AttackMedicineIntake, Models.UserDB.NEF_AttackMedicineIntake.Child>(NEF_AttackMedicineIntakes, "NEF_AttackMedicineIntake", tableMigrations, userDb, delegate (OldModels.NEF_AttackMedicineIntake old) {
				return new Models.UserDB.NEF_AttackMedicineIntake
				{
					Date = old.Date,
					MedicineId = medicineIdMapping.ContainsKey(old.MedicineId) ? medicineIdMapping[old.MedicineId] : null
				};
			});



			// Order history items stay local models. The returned map goes from old integer id to
			// new integer id and is parsed back from stored strings on a rerun.
			Dictionary<int, int> orderHistoryItemIdMapping = await MigrateTypeLocal<OldModels.OrderHistoryItem, Models.UserDB.Order.OrderHistoryItem>(orderHistoryItems, "OrderHistoryItem", tableMigrations, userDb, delegate (OldModels.OrderHistoryItem old) {
				return new Models.UserDB.Order.OrderHistoryItem
				{
					Guid = old.Guid,
					Date = old.Date,
					Comment = old.Comment,
					UserinfoName = old.UserinfoName,
					UserinfoEmail = old.UserinfoEmail,
					UserinfoBirthdate = old.UserinfoBirthdate,
					UserinfoPatientNumber = old.UserinfoPatientNumber,
					_serializedPossibleStatuses = old._serializedPossibleStatuses,
					PatientNumber = old.PatientNumber,
					Email = old.Email,
					SendCopy = old.SendCopy,
					StreetName = old.StreetName,
					HouseNumber = old.HouseNumber,
					HouseNumberAddition = old.HouseNumberAddition,
					ZipCode = old.ZipCode,
					CityName = old.CityName,
					Gender = old.Gender,
					Photo = old.Photo,
					PhotoBase64 = old.PhotoBase64,
					PharmacyGuid = old.PharmacyGuid,
					PharmacyName = old.PharmacyName,
					TypeOfOrder = old.TypeOfOrder
				};
			});

			// HistoryId is an integer here, so a missing history link becomes 0 instead of null.
			await MigrateTypeLocal<OldModels.OrderProduct, Models.UserDB.Order.OrderProduct>(orderProducts, "OrderProduct", tableMigrations, userDb, delegate (OldModels.OrderProduct old) {
				return new Models.UserDB.Order.OrderProduct
				{
					UserProductGuid = medicineIdMapping.ContainsKey(old.UserProductGuid) ? medicineIdMapping[old.UserProductGuid] : null,
					Name = old.Name,
					Brand = old.Brand,
					Strength = old.Strength,
					Color = old.Color,
					Form = old.Form,
					UnitType = old.UnitType,
					productGuid = old.productGuid,
					articleGuid = old.articleGuid,
					HistoryId = orderHistoryItemIdMapping.ContainsKey(old.HistoryId) ? orderHistoryItemIdMapping[old.HistoryId] : 0
				};
			});

			await MigrateTypeLocal<OldModels.OrderStatus, Models.UserDB.Order.OrderStatus>(orderStatuses, "OrderStatus", tableMigrations, userDb, delegate (OldModels.OrderStatus old) {
				return new Models.UserDB.Order.OrderStatus
				{
					Guid = old.Guid,
					StatusId = old.StatusId,
					Status = old.Status,
					State = old.State,
					Date = old.Date,
					HistoryId = orderHistoryItemIdMapping.ContainsKey(old.HistoryId) ? orderHistoryItemIdMapping[old.HistoryId] : 0
				};
			});
			
			// Each field is copied directly; no other converter in this method looks up content
			// modules by id.
			await MigrateType<OldModels.ContentModule, Models.UserDB.ContentModule, ContentModuleTable, ContentModuleTable.Child>(contentModules, "ContentModule", tableMigrations, userDb, delegate (OldModels.ContentModule old) {
				return new Models.UserDB.ContentModule
				{
					Name = old.Name,
					Title = old.Title,
					OnByDefault = old.OnByDefault,
					DescriptionGeneral = old.DescriptionGeneral,
					DescriptionAndroid = old.DescriptionAndroid,
					DescriptionIOS = old.DescriptionIOS,
					Acknowledgement = old.Acknowledgement,
					PrivacyStatement = old.PrivacyStatement,
					PrivacyAnchor = old.PrivacyAnchor,
					NEF_Attack_MedicineID = old.NEF_Attack_MedicineID,
					IsOn = old.IsOn,
					ShareCmlResearchData = old.ShareCmlResearchData,
					IsAlarmOn = old.IsAlarmOn,
					IsAlarmSoundOn = old.IsAlarmSoundOn,
					UseSmartAlarms = old.UseSmartAlarms,
					_serializedLinks = old._serializedLinks,
					_serializedActivationGuids = old._serializedActivationGuids,
					LogoUrl = old.LogoUrl,
					AlarmText = old.AlarmText,
					AlarmVolume = old.AlarmVolume,
					LogoFileName = old.LogoFileName
				};
			});
			
			// Types come first so that entries can map their TypeId.
			Dictionary<int, string> feelingScoreTypeIdMapping = await MigrateType<OldModels.FeelingScoreType, FeelingScoreType, FeelingScoreTypeTable, FeelingScoreTypeTable.Child>(feelingScoreTypes, "FeelingScoreType", tableMigrations, userDb, delegate (OldModels.FeelingScoreType old) {
				return new FeelingScoreType
				{
					Name = old.Name,
					OrderInTable = old.OrderInTable
				};
			});
			await MigrateType<OldModels.FeelingScoreEntry, FeelingScoreEntry, FeelingScoreEntryTable, FeelingScoreEntryTable.Child>(feelingScoreEntries, "FeelingScoreEntry", tableMigrations, userDb, delegate (OldModels.FeelingScoreEntry old) {
				return new FeelingScoreEntry
				{
					TypeId = feelingScoreTypeIdMapping.ContainsKey(old.TypeId) ? feelingScoreTypeIdMapping[old.TypeId] : null,
					Amount = old.Amount,
					Date = old.Date,
					PKBGuid = old.PKBGuid
				};
			});

			// Dashboard cards are migrated last because their ObjectId and their button links can
			// point at history days, history moments, history products and medicines.
			await MigrateType<OldModels.DashboardCard, Models.UserDB.DashboardCard, DashboardCardTable, DashboardCardTable.Child>(dashboardCards, "DashboardCard", tableMigrations, userDb, delegate (OldModels.DashboardCard old) {
				string objectGuid = null;
				// What ObjectId refers to depends on CardType. Card types not listed leave
				// objectGuid null, and old.ObjectGuid is then used instead.
				if (old.ObjectId != null)
				{
					var oldObjectId = (int)old.ObjectId;
					switch (old.CardType)
					{
						case Database.CloudSyncMigration.OldModels.DashboardCardType.AllFilledInStatus:
							objectGuid = historyDayIdMapping.ContainsKey(oldObjectId) ? historyDayIdMapping[oldObjectId] : null;
							break;
						case Database.CloudSyncMigration.OldModels.DashboardCardType.Intake:
							objectGuid = historyMomentIdMapping.ContainsKey(oldObjectId) ? historyMomentIdMapping[oldObjectId] : null;
							break;
						case Database.CloudSyncMigration.OldModels.DashboardCardType.OrderStatus:
							objectGuid = oldObjectId.ToString(); // pk is the order guid, that is still oke.
							break;
						case Database.CloudSyncMigration.OldModels.DashboardCardType.Stock:
							objectGuid = medicineIdMapping.ContainsKey(oldObjectId) ? medicineIdMapping[oldObjectId] : null;
							break;
						case Database.CloudSyncMigration.OldModels.DashboardCardType.Retention:
							// Retention cards store an enum value, and the new id is the name of
							// that value after the cast.
							var retentionCardObjectId = (OldModels.DashboardRetentionCardObjectId)oldObjectId;
							objectGuid = retentionCardObjectId.ToString();
							break;
					}
				}
				
				// CardType is cast through its number, so the old and new enums must keep the same
				// numeric values.
				var newCard = new Models.UserDB.DashboardCard
				{
					Position = old.Position,
					Title = old.Title,
					Origin = old.Origin,
					Icon = old.Icon,
					Seen = old.Seen,
					CardType = (Models.Dashboard.DashboardCardType)(int)old.CardType,
					ShowAt = old.ShowAt,
					Timestamp = old.Timestamp,
					ObjectGuid = objectGuid ?? old.ObjectGuid,
					RelevantUntil = old.RelevantUntil,
					ButtonsHidden = old.ButtonsHidden
				};
				// If reading old.Content throws, the card is dropped. Returning null makes
				// MigrateType skip it without adding an id map entry.
				try
				{
					var contents_not_needed = old.Content;
				}
				catch { return null; }

				// Each content item is copied. Medicine content is re-pointed at the new history
				// product id, or set to null when the old id is unmapped.
				foreach (var content in old.Content)
				{
					DashboardCardContentMedicine medicine = null;
					if (content.Medicine != null)
					{
						int id = content.Medicine.IntakeHistoryProductId;
						string newId = historyMedicineIdMapping.ContainsKey(id) ? historyMedicineIdMapping[id] : null;

						medicine = new DashboardCardContentMedicine
						{
							IntakeHistoryProductId = newId,
							Title = content.Medicine.Title,
							Subtitle = content.Medicine.Subtitle,
							Color = content.Medicine.Color
						};
					}

					// The text style enums are cast by number, like CardType.
					SelmeTiaTextStyle textStyle = null;
					if (content._textStyle != null)
					{
						textStyle = new SelmeTiaTextStyle()
						{
							Alignment = (SelmeTiaTextStyle.TextAlignment)content._textStyle.Alignment,
							Color = (SelmeTiaColor)content._textStyle.Color,
							Type = (SelmeTiaTextStyle.StyleType)content._textStyle.Type,
							Weight = (SelmeTiaTextStyle.FontWeight)content._textStyle.Weight
						};
					}

					newCard.Content.Add(new Models.UserDB.DashboardCardContent
					{
						ContentType = content.ContentType,
						Hidden = content.Hidden,
						Image = content.Image,
						Medicine = medicine,
						Text = content.Text,
						TextStyle = textStyle
					});
				}
				// For each button whose ClickURI parses as an absolute URI, a link that carries an
				// old integer id has that id swapped for the new one. All other URIs are kept
				// unchanged.
				foreach (var button in old.Buttons)
				{
					string uri = button.ClickURI;
					Uri parsedUri;
					if (!uri.IsNullOrWhiteSpace() && Uri.TryCreate(uri, UriKind.Absolute, out parsedUri))
					{
						switch (SelmeTia.Util.AppUri.UriToEnum(uri))
						{
							case PathOptions.IntakeHistoryMoment:
							case PathOptions.SetAllTakenOfHistoryMoment:
							case PathOptions.SetAllNotTakenOfHistoryMoment:
								int id;
								// Example: for a URI whose path is /a/5, Uri.Segments is ["/",
								// "a/", "5"], so segment 2 trimmed is 5. If 5 maps to g1, the text
								// is kept up to the last slash of the slash-trimmed URI and g1 is
								// appended, which drops any trailing slash.
								if (parsedUri.Segments.Length >= 3 && int.TryParse(parsedUri.Segments[2].TrimSlashes(), out id) && historyMomentIdMapping.ContainsKey(id))
								{
									string newId = historyMomentIdMapping[id];
									parsedUri.Segments[2] = newId;
									uri = uri.Substring(0, uri.TrimSlashes().LastIndexOf('/') + 1) + newId;
								}
								break;
							// Medicine links use the same rebuild with the medicine map. The id
							// variable declared in the section above is in scope for every section
							// of the switch.
							case PathOptions.MedicineStock:
							case PathOptions.MedicineDetail:
								if (parsedUri.Segments.Length >= 3 && int.TryParse(parsedUri.Segments[2].TrimSlashes(), out id) && medicineIdMapping.ContainsKey(id))
								{
									string newId = medicineIdMapping[id];
									parsedUri.Segments[2] = newId;
									uri = uri.Substring(0, uri.TrimSlashes().LastIndexOf('/') + 1) + newId;
								}
								break;
						}
					}
					// The button gets the rebuilt uri string, or the original one when no id was
					// swapped.
					newCard.Buttons.Add(new Models.UserDB.DashboardCardButton(button.Title, uri));      
				}

				// A new GUID is always set here, so MigrateType's null-Id branch never applies to
				// cards.
				newCard.Id = Guid.NewGuid().ToString();
				// Called after Content and Buttons are filled and before the card is handed to
				// MigrateType for the bulk insert.
				newCard.SerializeChildsIfNeeded();
				return newCard;
			});

			// Reached only when the early return at the top did not apply.
			MigrationUpdateListeners.NotifiyListeners(delegate (IMigrationUpdateListener l) { l.MigrationCompleted(); });
		}

		/// <summary>
		/// Migrates one table into local models that use integer keys. Each converted object is
		/// saved on its own, and its new ID is read after Save. The TableMigration row stores the
		/// map values as strings, so a rerun parses them back with int.Parse. It sends no progress
		/// and does not change Step.
		/// </summary>
		private static Task<Dictionary<int, int>> MigrateTypeLocal<TOld, TNew>(TableQuery<TOld> oldValues, string tableName, TableQuery<TableMigration> tableMigrations, SQLiteConnection userDb, Func<TOld, TNew> convertToNew) where TOld : OldModels.Base where TNew : Models.UserDB.Base<TNew>, new()
		{
			Dictionary<int, int> idMapping = new Dictionary<int, int>();
			if (tableMigrations.Where(m => m.TableName == tableName).Count() != 0)
			{
				idMapping = GetIdMappingForTable(tableName, tableMigrations).ToDictionary(p => p.Key, p => int.Parse(p.Value));
				return Task.FromResult(idMapping);
			}
			foreach (TOld old in oldValues)
			{
				var obj = convertToNew(old);
				obj.Save();
				// Add throws on a repeated old ID, which aborts the method before the
				// TableMigration row is written.
				idMapping.Add(old.ID, obj.ID);
			}
			userDb.Insert(new TableMigration
			{
				KeyMapping = idMapping.ToDictionary(p => p.Key, p => p.Value.ToString()),
				TableName = tableName
			});
			return Task.FromResult(idMapping);
		}

		/// <summary>
		/// Converts every row of one old table, skips rows whose converter returns null, and
		/// inserts all results in one bulk call before recording the old-to-new map. If the table
		/// is already recorded, the stored map is returned instead, so callers get a map either
		/// way.
		/// </summary>
		private async static Task<Dictionary<int, string>> MigrateType<TOld, O, TNew, C>(TableQuery<TOld> oldValues, string tableName, TableQuery<TableMigration> tableMigrations, SQLiteConnection userDb, Func<TOld, SynchedBase<O, TNew, C>> convertToNew) where TOld : OldModels.Base where O : TNew where TNew : SynchedBase<O, TNew, C>, new() where C : struct, IComparable, IFormattable
		{
			Dictionary<int, string> idMapping = new Dictionary<int, string>();
			var totalCount = oldValues.Count();
			// Step advances before the done-check, so each table keeps the same step number
			// whether or not it is redone.
			Step++;
			int currentCount = 0;

			if (tableMigrations.Where(m => m.TableName == tableName).Count() == 0)
			{
				NotifyStartMigrationIfNeeded();

				List<SynchedBase<O, TNew, C>> newList = new List<SynchedBase<O, TNew, C>>();
				foreach (TOld old in oldValues)
				{
					// currentCount counts converted rows so far; rows skipped because their
					// converter returned null are not counted.
					MigrationUpdateListeners.NotifiyListeners(delegate (IMigrationUpdateListener l) { l.UpdateMigrationProgress(Step, TotalSteps, currentCount, totalCount); });

					var newValue = convertToNew(old);

					if (newValue == null) {
						continue;
					}
					
					// A converter may set Id itself, as the TimeLineEntryMedia and DashboardCard
					// converters do; otherwise a new GUID is assigned here.
					if (newValue.Id == null)
					{
						newValue.Id = Guid.NewGuid().ToString();
					}
					// Add throws on a repeated old ID, which ends the run before anything from
					// this table is written.
					idMapping.Add(old.ID, newValue.Id);
					newList.Add(newValue);
					currentCount++;
				}


				// The target table name comes from a static TableName property on TNew's base
				// type, read by reflection.
				var tableField = typeof(TNew).GetTypeInfo().BaseType.GetProperty("TableName");

				// Nothing reaches the sync store until every row has been converted, so a
				// converter exception leaves this table unrecorded and it is redone in full next
				// time.
				await InsertBulkAsync(newList, tableField.GetValue(null).ToString() ?? tableName);

				// Written only after the bulk insert. If that insert fails, no row is written and
				// the table is converted again on the next run.
				userDb.Insert(new TableMigration
				{
					KeyMapping = idMapping,
					TableName = tableName
				});
			}
			else
			{
				idMapping = GetIdMappingForTable(tableName, tableMigrations);
			}

			return idMapping;
		}

		/// <summary>
		/// Next sequence number for __operations rows; 0 means it has not yet been read from the
		/// store. Each InsertOperation takes the current value when it is constructed, and
		/// InsertBulkAsync advances it by one per item.
		/// </summary>
		static int StartSequence = 0;
		/// <summary>
		/// Shape of a row written to the sync store's __operations table. Every row written here
		/// has version 1, and kind, state and tableKind stay 0.
		/// </summary>
		private class InsertOperation
		{
			public string id { get; set; } = Guid.NewGuid().ToString();
			public int sequence { get; set; } = StartSequence;
			public int version { get; set; } = 1;
			public int kind { get; set; }
			public int state { get; set; }
			public string tableName { get; set; }
			public int tableKind { get; set; }
			public string itemId { get; set; }

			public InsertOperation(string tableName, string itemId)
			{
				this.tableName = tableName;
				this.itemId = itemId;
			}
		}

		/// <summary>
		/// Returns the stored map from the first row named tableName. An empty map is returned when
		/// the table was never recorded or was recorded without a map.
		/// </summary>
		static Dictionary<int, string> GetIdMappingForTable(string tableName, TableQuery<TableMigration> tableMigrations)
		{
			return tableMigrations.Where(m => m.TableName == tableName).FirstOrDefault()?.KeyMapping ?? new Dictionary<int, string>();
		}

		/// <summary>
		/// Removes leading and trailing slashes; a null string stays null.
		/// </summary>
		static string TrimSlashes(this string self)
		{
			return self?.Trim('/');
		}

		/// <summary>
		/// Writes the items and one operation per item straight into the sync store: the items
		/// first, then the __operations rows that point at them through itemId.
		/// </summary>
		public async static Task InsertBulkAsync<O, T, C>(IEnumerable<SynchedBase<O, T, C>> items, string tableName) where O : T where T : SynchedBase<O, T, C>, new() where C : struct, IComparable, IFormattable
		{
			// On first use, the sequence continues after the highest value already in
			// __operations. For example, a highest value of 41 gives 42, three items then get 42,
			// 43 and 44, and 45 is left for the next call. An empty table starts at 1.
			if (StartSequence == 0)
			{
				// Calling .Result on Task.Run blocks this thread until the query finishes.
				var lastOp = Task.Run(() => DatabaseManager.SyncedUserDb.ExecuteQueryAsync("__operations", "select sequence from __operations order by sequence desc limit 1")).Result.FirstOrDefault();
				if (lastOp != null)
				{
					StartSequence = lastOp.Values<JProperty>().ElementAt(0).Value.Value<int>() + 1;
				}
				else
				{
					StartSequence = 1;
				}
			}

			List<JObject> newItems = new List<JObject>();
			List<JObject> operations = new List<JObject>();

			var serializer = GetSerializerFromSettings();
			foreach (var item in items)
			{
				// Items are converted to their table type and serialized with the client's
				// settings, while the operation objects use default serialization.
				newItems.Add(JObject.FromObject(item.ToTableType(), serializer));
				operations.Add(JObject.FromObject(new InsertOperation(tableName, item.Id)));
				// The increment comes after the operation object is built, so each item's
				// operation gets the value from before the increment.
				StartSequence++;
			}

			await DatabaseManager.SyncedUserDb.UpsertAsync(tableName, newItems, true);
			await DatabaseManager.SyncedUserDb.UpsertAsync("__operations", operations, true);
		}

		/// <summary>
		/// Builds a serializer that mirrors DatabaseManager.Client.SerializerSettings, copying the
		/// converters, contract resolver, date and null handling and the other settings one by one.
		/// </summary>
		private static JsonSerializer GetSerializerFromSettings()
		{
			var serializerSettings = DatabaseManager.Client.SerializerSettings;
			JsonSerializer serializer = new JsonSerializer();

			// ReferenceResolverProvider is a factory, so a resolver is created only when one is
			// configured.
			if (serializerSettings.ReferenceResolverProvider != null)
			{
				serializer.ReferenceResolver = serializerSettings.ReferenceResolverProvider();
			}
			foreach (JsonConverter converter in serializerSettings.Converters)
			{
				serializer.Converters.Add(converter);
			}

			serializer.CheckAdditionalContent = serializerSettings.CheckAdditionalContent;
			serializer.ConstructorHandling = serializerSettings.ConstructorHandling;
			serializer.Context = serializerSettings.Context;

			serializer.ContractResolver = DatabaseManager.Client.SerializerSettings.ContractResolver;

			serializer.Culture = serializerSettings.Culture;
			serializer.DateFormatHandling = serializerSettings.DateFormatHandling;
			serializer.DateParseHandling = serializerSettings.DateParseHandling;
			serializer.DateTimeZoneHandling = serializerSettings.DateTimeZoneHandling;
			serializer.DefaultValueHandling = serializerSettings.DefaultValueHandling;
			// The Error handler from the settings is subscribed to the new serializer, not copied.
			serializer.Error += serializerSettings.Error;
			serializer.Formatting = serializerSettings.Formatting;
			serializer.MaxDepth = serializerSettings.MaxDepth;
			serializer.MissingMemberHandling = serializerSettings.MissingMemberHandling;
			serializer.NullValueHandling = serializerSettings.NullValueHandling;
			serializer.ObjectCreationHandling = serializerSettings.ObjectCreationHandling;
			serializer.PreserveReferencesHandling = serializerSettings.PreserveReferencesHandling;
			serializer.ReferenceLoopHandling = serializerSettings.ReferenceLoopHandling;
			serializer.TraceWriter = serializerSettings.TraceWriter;
			serializer.TypeNameHandling = serializerSettings.TypeNameHandling;

			return serializer;
		}

		#endregion
		#region Check migration
		/// <summary>
		/// Repair pass over data already migrated. For each table with a stored map, it finds new
		/// ids that no longer exist and recreates those items from the old rows under the same ids.
		/// It always sends MigrationStarted, touches no order, content module, dashboard, defaults
		/// or key-value tables, and several of its converters return null when a required parent id
		/// is unknown.
		/// </summary>
		public async static Task CheckMigrations(SQLiteConnection userDb)
		{
			userDb.CreateTable<TableMigration>();
			var tableMigrations = userDb.Table<TableMigration>();
			TotalSteps = 19;
			
			// As in Migrate, absent old tables are created so the queries below read them as
			// empty.
			userDb.CreateTable<OldModels.PersonalInfo>();
			userDb.CreateTable<OldModels.PersonalInfoPractitioner>();
			userDb.CreateTable<OldModels.PersonalInfoEmergencyContact>();
			userDb.CreateTable<OldModels.PersonalInfoAllergy>();
			userDb.CreateTable<OldModels.PersonalInfoIllness>();
			userDb.CreateTable<OldModels.PersonalInfoLabResult>();

			userDb.CreateTable<OldModels.UserProduct>();
			

			userDb.CreateTable<OldModels.Intake>();
			userDb.CreateTable<OldModels.IntakeMoment>();
			userDb.CreateTable<OldModels.ProductAmount>();
			userDb.CreateTable<OldModels.IntakeHistoryDay>();
			userDb.CreateTable<OldModels.IntakeHistoryMoment>();
			userDb.CreateTable<OldModels.IntakeHistoryProduct>();

			userDb.CreateTable<OldModels.TimeLineEntry>();
			userDb.CreateTable<OldModels.TimeLineEntryMedia>();
			userDb.CreateTable<OldModels.TimeLineEntryNEF_Attack>();
			userDb.CreateTable<OldModels.NEF_AttackMedicineIntake>();

			userDb.CreateTable<OldModels.FeelingScoreType>();
			userDb.CreateTable<OldModels.FeelingScoreEntry>();
			
			
			// Read existing data from old database.

			var personalInfo = userDb.Table<OldModels.PersonalInfo>();
			var personalInfoPractitioners = userDb.Table<OldModels.PersonalInfoPractitioner>();
			var personalInfoEmergencyContacts = userDb.Table<OldModels.PersonalInfoEmergencyContact>();
			var personalInfoAllergies = userDb.Table<OldModels.PersonalInfoAllergy>();
			var personalInfoIllnesses = userDb.Table<OldModels.PersonalInfoIllness>();
			var personalInfoLabResults = userDb.Table<OldModels.PersonalInfoLabResult>();
			var medicines = userDb.Table<OldModels.UserProduct>();

			var intakes = userDb.Table<OldModels.Intake>();
			var intakeMoments = userDb.Table<OldModels.IntakeMoment>();
			var intakeMedicines = userDb.Table<OldModels.ProductAmount>();
			var historyDays = userDb.Table<OldModels.IntakeHistoryDay>();
			var historyMoments = userDb.Table<OldModels.IntakeHistoryMoment>();
			var historyMedicines = userDb.Table<OldModels.IntakeHistoryProduct>();

			var timeLineEntries = userDb.Table<OldModels.TimeLineEntry>();
			var timeLineEntryMedia = userDb.Table<OldModels.TimeLineEntryMedia>();
			var timeLineEntryNEF_Attacks = userDb.Table<OldModels.TimeLineEntryNEF_Attack>();
			var NEF_AttackMedicineIntakes = userDb.Table<OldModels.NEF_AttackMedicineIntake>();

			var feelingScoreTypes = userDb.Table<OldModels.FeelingScoreType>();
			var feelingScoreEntries = userDb.Table<OldModels.FeelingScoreEntry>();

			Step = 0;
			NotifyStartMigrationIfNeeded();

			// Each map is read from its stored row before the matching table is repaired. The
			// repair reuses the mapped ids, so the maps stay valid afterwards.
			Dictionary<int, string> personalInfoIdMapping = GetIdMappingForTable("PersonalInfo", tableMigrations);
			await RecreateMissingData(personalInfo, "PersonalInfo", tableMigrations, PersonalInfo.PersonalInfoTable.GetAllIDs, delegate (OldModels.PersonalInfo info) {
				return new PersonalInfo.PersonalInfo(info._serializedSelectedPharmacy, info._serializedPharmacyServicesEnabled, info._serializedConfigurationOptionsSettings, info._serializedPharmacyServicesNotSeenYet, info._serializedPharmacySelectedDates)
				{
					FirstName = info.FirstName,
					MiddleName = info.MiddleName,
					LastName = info.LastName,
					Gender = info.Gender,
					BirthDate = info.BirthDate,
					Email = info.Email,
					Street = info.Street,
					HouseNumber = info.HouseNumber,
					HouseNumberAddition = info.HouseNumberAddition,
					Zipcode = info.Zipcode,
					City = info.City,
					InsuranceName = info.InsuranceName,
					InsuranceNumber = info.InsuranceNumber,
					SentianceId = info.SentianceId,
					SentianceUserToken = info.SentianceUserToken,
					BloodType = info.BloodType,
					Length = info.Length,
					Weight = info.Weight,
					Pregnant = info.Pregnant,
					_serializedNEF_Attack_UserTypes = info._serializedNEF_Attack_UserTypes,
					Notes = info.Notes,
					_userTags = info._userTags
				};
			});
			Dictionary<int, string> personalInfoPractitionerIdMapping = GetIdMappingForTable("PersonalInfoPractitioner", tableMigrations);
			// Practitioners must be repaired before UserProduct, whose converter reads the
			// practitioner map.
			await RecreateMissingData(personalInfoPractitioners, "PersonalInfoPractitioner", tableMigrations, PersonalInfo.PersonalInfoPractitioner.GetAllIDs, delegate (OldModels.PersonalInfoPractitioner old) {
				string personalInfoId = personalInfoIdMapping.ContainsKey(old.PersonalInfoId) ? personalInfoIdMapping[old.PersonalInfoId] : null;

				return new PersonalInfo.PersonalInfoPractitioner
				{
					Name = old.Name,
					Organisation = old.Organisation,
					PersonalInfoId = personalInfoId,
					Specialism = old.Specialism
				};
			});
			// Emergency contacts are matched by integer id. Any old row whose ID is not among the
			// new table's IDs is converted and saved.
			await RecreateMissingDataLocal(personalInfoEmergencyContacts, "PersonalInfoEmergencyContact", tableMigrations, PersonalInfo.PersonalInfoEmergencyContact.GetAllIDs, delegate (OldModels.PersonalInfoEmergencyContact old) {
				string personalInfoId = personalInfoIdMapping.ContainsKey(old.PersonalInfoId) ? personalInfoIdMapping[old.PersonalInfoId] : null;

				return new PersonalInfo.PersonalInfoEmergencyContact
				{
					PersonalInfoId = personalInfoId,
					FirstName = old.FirstName,
					LastName = old.LastName,
					PhoneNumber = old.PhoneNumber
				};
			});
			await RecreateMissingData(personalInfoAllergies, "PersonalInfoAllergy", tableMigrations, PersonalInfo.PersonalInfoAllergy.GetAllIDs, delegate (OldModels.PersonalInfoAllergy old) {
				string personalInfoId = personalInfoIdMapping.ContainsKey(old.PersonalInfoId) ? personalInfoIdMapping[old.PersonalInfoId] : null;

				return new PersonalInfo.PersonalInfoAllergy
				{
					PersonalInfoId = personalInfoId,
					Description = old.Description
				};
			});
			await RecreateMissingData(personalInfoLabResults, "PersonalInfoLabResult", tableMigrations, PersonalInfo.PersonalInfoLabResult.GetAllIDs, delegate (OldModels.PersonalInfoLabResult old) {
				string personalInfoId = personalInfoIdMapping.ContainsKey(old.PersonalInfoId) ? personalInfoIdMapping[old.PersonalInfoId] : null;

				return new PersonalInfo.PersonalInfoLabResult
				{
					PersonalInfoId = personalInfoId,
					ResultType = old.ResultType,
					CustomName = old.CustomName,
					CustomUnit = old.CustomUnit,
					_results = old._results
				};
			});
			await RecreateMissingData(personalInfoIllnesses, "PersonalInfoIllness", tableMigrations, PersonalInfo.PersonalInfoIllness.GetAllIDs, delegate (OldModels.PersonalInfoIllness old) {
				string personalInfoId = personalInfoIdMapping.ContainsKey(old.PersonalInfoId) ? personalInfoIdMapping[old.PersonalInfoId] : null;

				return new PersonalInfo.PersonalInfoIllness
				{
					PersonalInfoId = personalInfoId,
					Description = old.Description
				};
			});


			Dictionary<int, string> medicineIdMapping = GetIdMappingForTable("UserProduct", tableMigrations);
			await RecreateMissingData(medicines, "UserProduct", tableMigrations, UserProductTable.GetAllIDs, delegate (OldModels.UserProduct old) {
				string practitionerId = personalInfoPractitionerIdMapping.ContainsKey(old.PractitionerId) ? personalInfoPractitionerIdMapping[old.PractitionerId] : null;
				
				return new UserProduct
				{
					PKBGuid = old.PKBGuid,
					Color = old.Color,
					Ean = old.Ean,
					Nickname = old.Nickname,
					OwnName = old.OwnName,
					OwnStrength = old.OwnStrength,
					OwnBrand = old.OwnBrand,
					OwnForm = old.OwnForm,
					OwnPackingSize = old.OwnPackingSize,
					Stock = old.Stock,
					Note = old.Note,
					PractitionerId = practitionerId,
					ExpirationDate = old.ExpirationDate,
					StartDate = old.StartDate,
					EndDate = old.EndDate,
					Type = old.Type,
					productGuid = old.productGuid,
					articleGuid = old.articleGuid
				};
			});
			Dictionary<int, string> intakeIdMapping = GetIdMappingForTable("Intake", tableMigrations);
			await RecreateMissingData(intakes, "Intake", tableMigrations, IntakeTable.GetAllIDs, delegate (OldModels.Intake old) {
				return new Intake
				{
					Name = old.Name,
					IconType = (SelmeTia.Models.Intakes.IconType)Enum.Parse(typeof(SelmeTia.Models.Intakes.IconType), old.IconType.ToString()),
					NotificationsEnabled = old.NotificationsEnabled,
					IsAskedForAlarms = old.IsAskedForAlarms,
					SavedMedicineCount = old.SavedMedicineCount
				};
			});
			Dictionary<int, string> intakeMomentIdMapping = GetIdMappingForTable("IntakeMoment", tableMigrations);
			await RecreateMissingData(intakeMoments, "IntakeMoment", tableMigrations, IntakeMomentTable.GetAllIDs, delegate (OldModels.IntakeMoment old) {
				string intakeId = intakeIdMapping.ContainsKey(old.IntakeId) ? intakeIdMapping[old.IntakeId] : null;
				// An unmapped parent skips the moment instead of saving it with a null IntakeId.
				if (intakeId == null) { return null; }

				return new IntakeMoment
				{
					IntakeId = intakeId,
					Day = old.Day,
					Hour = old.Hour,
					Minute = old.Minute
				};
			});
			// A product amount without its intake moment is skipped, but a missing medicine only
			// leaves UserMedicineId null.
			await RecreateMissingData(intakeMedicines, "ProductAmount", tableMigrations, ProductAmount.GetAllIDs, delegate (OldModels.ProductAmount old) {
				string medicineId = medicineIdMapping.ContainsKey(old.ProductId) ? medicineIdMapping[old.ProductId] : null;
				string intakeMomentId = intakeMomentIdMapping.ContainsKey(old.IntakeMomentId) ? intakeMomentIdMapping[old.IntakeMomentId] : null;
				if (intakeMomentId == null) { return null; }

				return new ProductAmount
				{
					UserMedicineId = medicineId,
					IntakeMomentId = intakeMomentId,
					Amount = old.Amount,
					WeekRepeatInterval = old.WeekRepeatInterval,
					_WeekRepeatWeeks = old._WeekRepeatWeeks,
					WeekRepeatStartMonday = old.WeekRepeatStartMonday
				};
			});






			// Days recreated here keep their mapped ids, which the history moments below look up.
			Dictionary<int, string> historyDayIdMapping = GetIdMappingForTable("IntakeHistoryDay", tableMigrations);
			await RecreateMissingData(historyDays, "IntakeHistoryDay", tableMigrations, IntakeHistoryDayTable.GetAllIDs, delegate (OldModels.IntakeHistoryDay old) {
				// The window runs from one tick before the start of the old date's date part to
				// the start of the next day, both given in seconds since 1970. The date part is
				// only marked as UTC, not converted. A match means a day for that date already
				// exists.
				DateTime searchDate = DateTime.SpecifyKind(old.Date.Date, DateTimeKind.Utc);
				if (IntakeHistoryDayTable.FirstOrDefault($"Date >= {searchDate.AddTicks(-1).SecondsSince1970()} and Date < {searchDate.AddDays(1).SecondsSince1970()}") != null)
				{ // If we don't this query will fail because there are two entries with the same date!
					if (historyDayIdMapping.ContainsKey(old.ID))
					{ // If the id mapping isn't removed, failing later mappings will cause the program to keep on retrying creating a new entry.
						// Only the in-memory map changes. The stored TableMigration row keeps this
						// entry, so each later CheckMigrations finds the id missing again and
						// skips it the same way.
						historyDayIdMapping.Remove(old.ID);
					}
					return null;
				}

				return new IntakeHistoryDay
				{
					Date = old.Date,
					ElementCount = old.ElementCount
				};
			});
			// History moments whose day was dropped above resolve to a null day id and are
			// skipped.
			Dictionary<int, string> historyMomentIdMapping = GetIdMappingForTable("IntakeHistoryMoment", tableMigrations);
			await RecreateMissingData(historyMoments, "IntakeHistoryMoment", tableMigrations, IntakeHistoryMomentTable.GetAllIDs, delegate (OldModels.IntakeHistoryMoment old) {
				string historyDayId = historyDayIdMapping.ContainsKey(old.IntakeHistoryDayId) ? historyDayIdMapping[old.IntakeHistoryDayId] : null;
				if (historyDayId == null) { return null; }
				string intakeMomentId = intakeMomentIdMapping.ContainsKey(old.IntakeMomentId) ? intakeMomentIdMapping[old.IntakeMomentId] : null;

				return new IntakeHistoryMoment
				{
					HistoryDayId = historyDayId,
					Name = old.Name,
					Hour = old.Hour,
					Minute = old.Minute,
					Icon = (SelmeTia.Models.Intakes.IconType)Enum.Parse(typeof(SelmeTia.Models.Intakes.IconType), old.Icon?.ToString() ?? SelmeTia.Models.Intakes.IconType.Pill.ToString()),
					ElementCount = old.ElementCount,
					IntakeMomentId = intakeMomentId
				};
			});
			// A history product without its moment is skipped; an unmapped medicine only leaves
			// UserMedicineId null.
			await RecreateMissingData(historyMedicines, "IntakeHistoryProduct", tableMigrations, IntakeHistoryProductTable.GetAllIDs, delegate (OldModels.IntakeHistoryProduct old) {
				string medicineId = medicineIdMapping.ContainsKey(old.ProductId) ? medicineIdMapping[old.ProductId] : null;
				string historyMomentId = historyMomentIdMapping.ContainsKey(old.IntakeHistoryMomentId) ? historyMomentIdMapping[old.IntakeHistoryMomentId] : null;
				if (historyMomentId == null) { return null; }

				return new IntakeHistoryProduct
				{
					HistoryMomentId = historyMomentId,
					UserMedicineId = medicineId,
					Amount = old.Amount,
					Taken = old.Taken,
					NotTaken = old.NotTaken,
					FilledInDate = old.FilledInDate,
					FilledInRegistrationDate = old.FilledInRegisterationDate,
					Name = old.Name,
					Brand = old.Brand,
					Color = old.Color,
					UnitType = old.UnitType,
					Strength = old.Strength,
					IsOwnProduct = old.IsOwnProduct
				};
			});

			Dictionary<int, string> timeLineMediaIdMapping = GetIdMappingForTable("TimeLineEntryMedia", tableMigrations);
			Dictionary<int, string> timeLineEntryIdMapping = GetIdMappingForTable("TimeLineEntry", tableMigrations);
			await RecreateMissingData(timeLineEntries, "TimeLineEntry", tableMigrations, TimeLineEntryTable.GetAllIDs, delegate (OldModels.TimeLineEntry old) {
				List<string> ids = new List<string>();
				// Unlike Migrate, media ids without a stored mapping are left out instead of
				// getting new GUIDs.
				foreach (int id in old.MediaIDs)
				{
					if (timeLineMediaIdMapping.ContainsKey(id))
					{
						ids.Add(timeLineMediaIdMapping[id]);
					}
				}

				return new SelmeTia.Models.UserDB.TimeLineEntry
				{
					Type = old.Type,
					DateTime = old.DateTime,
					Feeling = old.Feeling,
					_tags = old._tags,
					typeData = old.typeData,
					PKBGuid = old.PKBGuid,
					LegacyType = old.LegacyType,
					_serializedMediaIds = JsonConvert.SerializeObject(ids)
				};
			});
			
			// RecreateMissingData overwrites whatever Id this converter sets with the id from the
			// TimeLineEntryMedia map.
			await RecreateMissingData(timeLineEntryMedia, "TimeLineEntryMedia", tableMigrations, TimeLineEntryMedia.GetAllIDs, delegate (OldModels.TimeLineEntryMedia old) {
				return new TimeLineEntryMedia
				{
					TimeLineEntryId = timeLineEntryIdMapping.ContainsKey(old.TimeLineEntryId) ? timeLineEntryIdMapping[old.TimeLineEntryId] : null,
					TimeLineEntryMediaType = old.TimeLineEntryMediaType,
					Title = old.Title,
					FileName = old.FileName,
					Id = timeLineEntryIdMapping.ContainsKey(old.ID) ? timeLineEntryIdMapping[old.ID] : null
				};
			});
			
			await RecreateMissingData(timeLineEntryNEF_Attacks, "TimeLineEntryNEF_Attack", tableMigrations, TimeLineEntryNEF_AttackTable.GetAllIDs, delegate (OldModels.TimeLineEntryNEF_Attack old) {
				// Attacks whose entry is unmapped are skipped.
				if (!timeLineEntryIdMapping.ContainsKey(old.TimeLineEntryId)) { return null; }

				return new TimeLineEntryNEF_Attack
				{
					TimeLineEntryId = timeLineEntryIdMapping[old.TimeLineEntryId],
					NEF_Attack_MainType = old.NEF_Attack_MainType,
					NEF_Attack_PartialType = old.NEF_Attack_PartialType,
					NEF_Attack_GeneralType = old.NEF_Attack_GeneralType,
					NEF_Attack_CustomType = old.NEF_Attack_CustomType,
					NEF_Attack_Intensity = old.NEF_Attack_Intensity,
					NEF_Attack_TimeMinutes = old.NEF_Attack_TimeMinutes,
					NEF_Attack_Aborted = old.NEF_Attack_Aborted,
					NEF_Attack_FeltIt = old.NEF_Attack_FeltIt,
					NEF_Attack_DurationSeconds = old.NEF_Attack_DurationSeconds,
					NEF_Attack_RecoveryPeriod = old.NEF_Attack_RecoveryPeriod,
					NEF_Attack_Note = old.NEF_Attack_Note
				};
			});
			// Recreated even when the medicine is unmapped, in which case MedicineId is null.
			await RecreateMissingData(NEF_AttackMedicineIntakes, "NEF_AttackMedicineIntake", tableMigrations, NEF_AttackMedicineIntake.GetAllIDs, delegate (OldModels.NEF_AttackMedicineIntake old) {
				return new NEF_AttackMedicineIntake
				{
					Date = old.Date,
					MedicineId = medicineIdMapping.ContainsKey(old.MedicineId) ? medicineIdMapping[old.MedicineId] : null
				};
			});


			Dictionary<int, string> feelingScoreTypeIdMapping = GetIdMappingForTable("FeelingScoreType", tableMigrations);
			await RecreateMissingData(feelingScoreTypes, "FeelingScoreType", tableMigrations, FeelingScoreTypeTable.GetAllIDs, delegate (OldModels.FeelingScoreType old) {
				return new FeelingScoreType
				{
					Name = old.Name,
					OrderInTable = old.OrderInTable
				};
			});
			await RecreateMissingData(feelingScoreEntries, "FeelingScoreEntry", tableMigrations, FeelingScoreEntryTable.GetAllIDs, delegate (OldModels.FeelingScoreEntry old) {
				return new FeelingScoreEntry
				{
					TypeId = feelingScoreTypeIdMapping.ContainsKey(old.TypeId) ? feelingScoreTypeIdMapping[old.TypeId] : null,
					Amount = old.Amount,
					Date = old.Date,
					PKBGuid = old.PKBGuid
				};
			});
			// Sent after every table has been checked.
			MigrationUpdateListeners.NotifiyListeners(delegate (IMigrationUpdateListener l) { l.MigrationCompleted(); });
		}

		/// <summary>
		/// Finds mapped new ids that are absent from the new table and rebuilds each one from its
		/// old row. Example: the map {1:"a", 2:"b", 3:"c"} with existing ids {"a", "c"} leaves the
		/// pair (2, "b"), so old row 2 is converted and saved with Id "b", and references to "b"
		/// resolve again. A missing old row is skipped, and a null from the converter is only
		/// logged.
		/// </summary>
		private async static Task RecreateMissingData<TOld, O, TNew, C>(TableQuery<TOld> oldValues, string tableName, TableQuery<TableMigration> tableMigrations, Func<IEnumerable<String>> getAllNewIds, Func<TOld, SynchedBase<O, TNew, C>> convertToNew) where TOld : OldModels.Base where O : TNew where TNew : SynchedBase<O, TNew, C>, new() where C : struct, IComparable, IFormattable
		{
			Dictionary<int, string> idMapping = GetIdMappingForTable(tableName, tableMigrations);

			// getAllNewIds is called once, before the loop, so items saved during this loop are
			// not in the set. Each missing pair is still handled only once.
			HashSet<String> existingIds = new HashSet<string>(getAllNewIds());
			var missingIdPairs = idMapping.Where(delegate (KeyValuePair<int, string> pair) { return !existingIds.Contains(pair.Value); }).ToList();

			// Step advances once per call, even when nothing is missing.
			Step++;
			int currentCount = 0;

			foreach (KeyValuePair<int, string> missingIdPair in missingIdPairs)
			{
				MigrationUpdateListeners.NotifiyListeners(delegate (IMigrationUpdateListener l) { l.UpdateMigrationProgress(Step, TotalSteps, currentCount++, missingIdPairs.Count); });

				TOld old;
				try
				{
					// First throws when no old row has this ID, and that pair is skipped.
					old = oldValues.Where(i => i.ID == missingIdPair.Key).Take(1).First();
				}
				catch
				{
					continue;
				}

				var newValue = convertToNew(old);
				if (newValue != null)
				{
					// Reusing the mapped id keeps every stored reference to this item valid. Any
					// Id the converter set is overwritten here.
					newValue.Id = missingIdPair.Value;
					// Items are saved one at a time through SaveAsync, not through the bulk insert
					// that MigrateType uses.
					await newValue.SaveAsync();
					Logger.Log($"New value made for {tableName}, {missingIdPair.Key}");
				}
				else
				{
					Logger.Log($"No new value can be made for {tableName}, {missingIdPair.Key}");
				}
			}

			// This final update reports the step as complete even when some pairs were skipped.
			MigrationUpdateListeners.NotifiyListeners(delegate (IMigrationUpdateListener l) { l.UpdateMigrationProgress(Step, TotalSteps, missingIdPairs.Count, missingIdPairs.Count); });
		}

		/// <summary>
		/// Compares the old integer IDs directly with the new table's IDs, without a stored map,
		/// and saves a converted copy of every old row whose ID is absent. It sends no progress and
		/// does not raise Step.
		/// </summary>
		private static Task RecreateMissingDataLocal<TOld, TNew>(TableQuery<TOld> oldValues, string tableName, TableQuery<TableMigration> tableMigrations, Func<IEnumerable<int>> getAllNewIds, Func<TOld, TNew> convertToNew) where TOld : OldModels.Base where TNew : Models.UserDB.Base<TNew>, new()
		{
			HashSet<int> existingIds = new HashSet<int>(getAllNewIds());

			foreach (TOld old in oldValues)
			{
				if (existingIds.Contains(old.ID)) { continue; }

				var newValue = convertToNew(old);
				newValue.Save();
			}

			return Task.CompletedTask;
		}
		#endregion
	}
}
