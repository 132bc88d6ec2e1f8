using Refit;
using SelmeTia.Api;
using SelmeTia.Models;
using SelmeTia.Models.UserDB.PersonalInfo;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Net;
using System.Linq;

namespace SelmeTia
{
	/// <summary>
	/// This class handles all the currently enabled or disabled services for a selected pharmacy.
	/// It will say which of the currently visible services are enabled defaultly or not, by checking 
	/// user setings, reverting to the default settings of the pharmacy when necessary.
	/// This class also mainains a list of new services that are not yet seen by user.
	/// </summary>
	public static class PharmacyController
	{
		public delegate void RetrievedServicesDelegate(List<PharmacyService> services, Dictionary<string, bool> enabledServices, List<PharmacyService> visibleServices);
		public delegate void LoadedTemporaryServicesDelegate(List<PharmacyService> visibleServices, Dictionary<string, bool> enabledServices, List<PharmacyService> allServices);
		public delegate void FailedRetrievingServicesDelegate(HttpStatusCode statusCode);

		public static List<PharmacyService> PharmacyServices = null;
		public static List<PharmacyService> VisiblePharmacyServices = null;

		private static List<PharmacyService> CachedServices = null;

		public static List<string> ServicesNotSeenYet
		{
			get
			{
				// Null when no pharmacy is selected or when that pharmacy has no entry yet.
				if (PersonalInfo.Instance.SelectedPharmacy?.Guid == null)
					return null;

				List<string> notSeenYet;
				PersonalInfo.Instance.PharmacyServicesNotSeenYet.TryGetValue(PersonalInfo.Instance.SelectedPharmacy.Guid, out notSeenYet);
				return notSeenYet;
			}
		}

		public static Dictionary<string, bool> EnabledServices
		{
			get
			{
				if (PersonalInfo.Instance.SelectedPharmacy?.Guid == null)
					return null;

				// Throws when this pharmacy's services were never retrieved;
				// RetrievePharmacyServices creates the entry.
				return PersonalInfo.Instance.PharmacyServicesEnabled[PersonalInfo.Instance.SelectedPharmacy.Guid];
			}
		}

		public static Dictionary<string, string> ConfigurationOptionsSettings
		{
			get
			{
				if (PersonalInfo.Instance.SelectedPharmacy?.Guid == null)
					return null;

				// Throws until GetConfigurationOptions has created the entry for this pharmacy.
				return PersonalInfo.Instance.ConfigurationOptionsSettings[PersonalInfo.Instance.SelectedPharmacy.Guid];
			}
		}

		public static event Action ServicesUpdated;
		/// <summary>
		/// This methods updates the cached list of Services, of the current Pharmacy. The method queries the website.
		/// </summary>
		public static async Task UpdateServices(FailedRetrievingServicesDelegate failedRetrievingServices)
		{
			// Runs on a pool thread, so ServicesUpdated is raised off the calling thread. A
			// selected pharmacy is required. Retrieval failures go to the delegate, not to the
			// caller.
			await Task.Run(async () =>
			{
				await RetrievePharmacyServices(PersonalInfo.Instance.SelectedPharmacy.Guid, (services, enabledServices, visibleServices) =>
				{
					string currentPharmacyGuid = PersonalInfo.Instance.SelectedPharmacy.Guid;

					PharmacyServices = services;
					VisiblePharmacyServices = visibleServices;
					CachedServices = services;
					if (ServicesUpdated != null)
						ServicesUpdated();
				}, failedRetrievingServices);
			});
		}

		/// <summary>
		/// Leaves the cached lists alone, but RetrievePharmacyServices still saves enabled and
		/// not-seen state for this pharmacy.
		/// </summary>
		public static async Task LoadTemporaryServices(string pharmacyGuid, LoadedTemporaryServicesDelegate loadedTemporaryServices, FailedRetrievingServicesDelegate failedRetrievingServices)
		{
			await Task.Run(async () =>
			{
				await RetrievePharmacyServices(pharmacyGuid, (newServices, enabledServices, visibleServices) =>
				{
					loadedTemporaryServices(visibleServices, enabledServices, newServices);
				}, failedRetrievingServices);
			});
		}

		/// <summary>
		/// Clears the new services array, the services we keep track as 'seen'.
		/// This should be called once the user has confirmed to the user that he saw the new services (on the overview page or by selecting a pharmacy)
		/// </summary>
		public static void ClearServicesNotSeen(string pharmacyGuid = null)
		{
			var guid = pharmacyGuid ?? PersonalInfo.Instance.SelectedPharmacy?.Guid;
			if (guid == null)
				return;

			var cache = PersonalInfo.Instance.PharmacyServicesNotSeenYet;
			// Stores an empty list rather than removing the key, so ServicesNotSeenYet then gives
			// an empty list, not null.
			cache[guid] = new List<string>();
			PersonalInfo.Instance.PharmacyServicesNotSeenYet = cache;

			PersonalInfo.Instance.Save();
		}

		/// <summary>
		/// retrieves pharmacy services based on the selected pharmacy and loads the enabled/disables defaults
		/// </summary>
		public async static Task RetrievePharmacyServices(string pharmacyGuid, RetrievedServicesDelegate retrievedServices, FailedRetrievingServicesDelegate failedRetrievingServices)
		{
			try
			{
				var services = await MedApi.Instance().GetPharmacyServices(pharmacyGuid);
				var visibleServices = new List<PharmacyService>();

				var allEnabled = PersonalInfo.Instance.PharmacyServicesEnabled;
				var allNotSeenYet = PersonalInfo.Instance.PharmacyServicesNotSeenYet;

				// Makes sure both entries exist before they are indexed below.
				if (!allEnabled.ContainsKey(pharmacyGuid))
					allEnabled.Add(pharmacyGuid, new Dictionary<string, bool>());

				if (!allNotSeenYet.ContainsKey(pharmacyGuid))
					allNotSeenYet.Add(pharmacyGuid, new List<string>());

				var enabled = allEnabled[pharmacyGuid];
				var notSeenYet = allNotSeenYet[pharmacyGuid];
				var servicesEnabled = new Dictionary<string, bool>();

				foreach (var service in services)
				{
					// A service ID returned twice is handled only the first time.
					if (!servicesEnabled.ContainsKey(service.ID))
					{
						try
						{
							if (!enabled.ContainsKey(service.ID))
							{
								// user didnt have set a default for this service yet, add it with the pharmacy default
								servicesEnabled.Add(service.ID, service.AlwaysOn || service.OnByDefault);

								if (service.ShowToUser)
									notSeenYet.Add(service.ID);
							}
							else
								servicesEnabled.Add(service.ID, enabled[service.ID]);
						}
						catch (Exception)
						{
							// Same fallback as a service the user never set.
							servicesEnabled.Add(service.ID, service.AlwaysOn || service.OnByDefault);
							if (service.ShowToUser)
								notSeenYet.Add(service.ID);
						}

						if (service.ShowToUser)
							visibleServices.Add(service);
					}
				}

				// AlwaysOn services come first, then the rest by title, compared in the current
				// culture.
				visibleServices.Sort(delegate (PharmacyService x, PharmacyService y)
				{
					if (x.AlwaysOn && !y.AlwaysOn)
					{
						return -1;
					}
					if (!x.AlwaysOn && y.AlwaysOn)
					{
						return 1;
					}
					return string.Compare(x.Title, y.Title);
				});

				// Replaces the stored map, so saved choices for services the pharmacy no longer
				// returns are dropped.
				allEnabled[pharmacyGuid] = servicesEnabled;
				allNotSeenYet[pharmacyGuid] = notSeenYet;

				PersonalInfo.Instance.PharmacyServicesEnabled = allEnabled;
				PersonalInfo.Instance.PharmacyServicesNotSeenYet = allNotSeenYet;
				PersonalInfo.Instance.Save();

				// Gets every service, including hidden ones, while visibleServices holds only
				// those shown to the user.
				if (retrievedServices != null)
					retrievedServices(services, servicesEnabled, visibleServices);
			}
			catch (ApiException apiException)
			{
				// Binds to the Exception overload, which is more specific than object, so it is
				// level-checked and sent to Crashes.
				Logger.Log(apiException);
				if (failedRetrievingServices != null)
					failedRetrievingServices(apiException.StatusCode);
			}
			catch (Exception e)
			{
				Logger.Log(e);
				// Failures other than ApiException carry OK as their status code, since no HTTP
				// code exists.
				if (failedRetrievingServices != null)
					failedRetrievingServices(HttpStatusCode.OK);
			}
		}

		/// <summary>
		/// Can be used to get configutation options for a pharmacy, retrieved from previously retrieved Services.
		/// 
		/// This method can be used during obtaining Pharmacy Servies for new services in a new pharmacy.
		/// If this method is called twice, without any retrieving of new services between 
		/// those two calles, the list of Optionals will be the same, and no new option strings will be added to the user defaults.
		/// 
		/// </summary>
		/// <param name="pharmacyGuid">If no pharmacy guid is supplied, the selected pharmacy is used instead.</param>
		/// <returns>The list of configuration options</returns>
		public static List<PharmacyConfigurationOption> GetConfigurationOptions(string pharmacyGuid = null, List<PharmacyService> optionalServices = null)
		{
			// Options shared by several services are kept once, first one wins.
			var options = new List<PharmacyConfigurationOption>();
			List<PharmacyService> cachedServices = null;
			// if no services set supplied, look in the cache
			if (optionalServices != null)
				cachedServices = optionalServices;
			else
				cachedServices = CachedServices;

			// get all options from the list
			if (cachedServices != null)
			{
				foreach (var service in cachedServices)
				{
					// services can have configuration options (WithReminders)
					if (service.ConfigurationOptions != null)
					{
						foreach (var option in service.ConfigurationOptions)
						{
							// no need to add the same option multiple times when multiple services can use that same option
							if (options.Exists((o) => o.ID == option.ID))
								continue;

							options.Add(option);
						}
					}
				}
			}

			// get the list af all options within the user defaults
			string pharmacyIDToCheck = pharmacyGuid ?? PersonalInfo.Instance.SelectedPharmacy?.Guid;
			// New option IDs are stored with an empty value and existing values are kept. Settings
			// are saved on every call, even when nothing changed.
			if (pharmacyIDToCheck != null)
			{
				var configSettings = PersonalInfo.Instance.ConfigurationOptionsSettings;
				if (!configSettings.ContainsKey(pharmacyIDToCheck))
					configSettings.Add(pharmacyIDToCheck, new Dictionary<string, string>());

				var existingOptions = configSettings[pharmacyIDToCheck];
				if (existingOptions == null)
					existingOptions = new Dictionary<string, string>();

				// add optional without are not in the local storage already
				foreach (var option in options)
				{
					if (!existingOptions.ContainsKey(option.ID))
						existingOptions.Add(option.ID, "");
				}
				configSettings[pharmacyIDToCheck] = existingOptions;
				PersonalInfo.Instance.ConfigurationOptionsSettings = configSettings;

				// save the new options for the settings to be saved
				PersonalInfo.Instance.Save();
			}

			return options;
		}

		public static async Task SetNewPharmacy(Api.Pharmacy pharmacy)
		{
			PersonalInfo.Instance.SelectedPharmacy = pharmacy;
			PersonalInfo.Instance.Save();

			// restore the optional settings and send the new pharamcy to the webservice when ready.
			Action updatedServices = null;
			// The handler removes itself, so it runs once on the next ServicesUpdated. It is
			// declared first so the lambda can refer to itself. If retrieval fails it stays
			// subscribed until a later update succeeds.
			updatedServices = () =>
			{
				ServicesUpdated -= updatedServices;
				GetConfigurationOptions();

				// Not awaited; failures are only logged.
				Task.Run(async () =>
				{
					try
					{
						var userInfo = new UserInfo();
						await MedApi.Instance().UpdateUserInfo(userInfo);
					}
					catch (Exception e)
					{
						Logger.Log(e);
					}
				});
			};

			ServicesUpdated += updatedServices;
			await UpdateServices(null);
		}
	}

	public static class Logger
	{
		public static void Log(Exception exception, Dictionary<string, string> info = null)
		{
			// Exceptions logged without a level count as Verbose and must pass the level check.
			Log(LogLevel.Verbose, exception, info);
		}

		public static void Log(LogLevel logLevel, Exception exception, Dictionary<string, string> info = null)
		{
			if (logLevel < AppVersionConstants.LogLevel)
				return;

			// forward central logging interface here.
			Microsoft.AppCenter.Crashes.Crashes.TrackError(exception, info);
			LogLocal(logLevel, exception);
		}

		public static void Log(Object o)
		{
			LogLocal(LogLevel.Verbose, o);
		}

		public static void LogLocal(LogLevel logLevel, Object o)
		{
		}
	}
}
