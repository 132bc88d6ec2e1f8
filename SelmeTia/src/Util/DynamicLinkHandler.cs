/*
 * Processes a dynamic link whose payload is Base64-encoded JSON placed after a /download/ marker.
 * HandleLink queues itself in RunningState.ActionQueue until the app is running. It then decodes
 * and parses the payload, starts HandlePrefill without awaiting it, and reports any
 * install_details object to the backend and to analytics. HandlePrefill may switch the pharmacy
 * and open a configuration option screen, clear the getting-started cards, and create dashboard
 * cards from the cards array.
 */
using SelmeTia.Api;
using SelmeTia.Controllers;
using SelmeTia.Controllers.Dashboard;
using SelmeTia.Models;
using SelmeTia.Models.Dashboard;
using SelmeTia.Models.UserDB;
using SelmeTia.State.App;
using SelmeTia.ViewModels.DynamicLink;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using static SelmeTia.ViewModels.DynamicLink.DynamicLinkConfigurationOptionViewModel;

namespace SelmeTia.Util
{
	public static class DynamicLinkHandler
	{
		public static void HandleLink(string url, DynamicLinkMatchConfidence confidence)
		{
			if (url == null)
				return;
			// Until the app reaches RunningState, the call is queued as a closure that repeats it
			// later with the same arguments.
			if (AppState.Current is RunningState == false)
			{
				RunningState.ActionQueue.Add(() => HandleLink(url, confidence));
				return;
			}

			string json = null;
			try
			{
				// Takes everything after "/download/", which is 10 characters long. If the marker
				// is missing, IndexOf gives -1 and decoding starts at index 9. A URL that is too
				// short, or text that is not valid Base64, throws; the exception is logged and
				// handling ends.
				var jsonBytes = Convert.FromBase64String(url?.Substring(url.IndexOf("/download/", StringComparison.InvariantCultureIgnoreCase) + 10) ?? "");
				json = Encoding.UTF8.GetString(jsonBytes, 0, jsonBytes.Length);
			}
			catch (Exception ex)
			{
				Logger.Log(ex);
				return;
			}

			JToken dynamicLinkJson = null;

			try
			{
				dynamicLinkJson = JObject.Parse(json);
			}
			catch (Exception ex)
			{
				Logger.Log(ex);
				return;
			}

			Logger.Log("SelmeTia dynamic link json: " + dynamicLinkJson);

			// HandlePrefill is async void, so it is not awaited. The install details below may be
			// posted before prefill finishes.
			HandlePrefill(dynamicLinkJson["prefill"], dynamicLinkJson["prefill_object"]);

			var install_details = dynamicLinkJson["install_details"];
			if (install_details != null && install_details is JObject)
			{
				try
				{
					// The OnlyOnFaulted continuation observes a failed post and otherwise ignores
					// it. A synchronous throw is swallowed by the empty catch.
					MedApi.Instance().PostDynamicLink(install_details).ContinueWith(task => { }, System.Threading.Tasks.TaskContinuationOptions.OnlyOnFaulted);
				}
				catch { }
				AnalyticsLoggerDelegate.LogEvent?.Invoke("dynamic_link_install", null, install_details.ToObject<Dictionary<string, string>>());
			}
		}

		/// <summary>
		/// An async void method has no Task to carry exceptions, so the whole body sits in a try
		/// that logs failures. A failed pharmacy fetch or switch is logged inside the Task.Run, and
		/// the configuration option view is still opened afterwards if the payload contains one.
		/// </summary>
		private static async void HandlePrefill(JToken prefill, JToken prefillObjects) //If prefill is null it will not break the code
		{
			try
			{
			if (prefill?["pharmacy_guid"] != null)
			{
				Pharmacy pharmacy = null;
				await Task.Run(async () =>
				{
					try
					{
						pharmacy = await MedApi.Instance().GetPharmacy(prefill["pharmacy_guid"].Value<string>());
						await PharmacyController.SetNewPharmacy(pharmacy);
					}
					catch (Exception ex)
					{
						Logger.Log(ex);
					}
				});

				if (prefillObjects != null && prefillObjects["pharmacy_configuration_option"] != null)
				{
					await OpenConfigurationOptionView(prefillObjects["pharmacy_configuration_option"]);
				}
			}

			if (prefillObjects?["clear_gettingstarted_cards"] is JValue clearGettingStartedCardsVal && clearGettingStartedCardsVal != null)//Needed to correctly cast to JValue then to bool
			{
				// Only a JSON boolean true clears the cards. A string value or any other token
				// type counts as false.
				bool clearGettingStartedCards = clearGettingStartedCardsVal?.Type == JTokenType.Boolean ? clearGettingStartedCardsVal.Value<bool>() : false;
				if (clearGettingStartedCards)
				{
					DashboardCardFactory.ClearGettingStartedCards();
				}
			}

			if (prefillObjects?["cards"] is JArray cards)
			{
				// Cards are handed to HandlePrefillCard from last to first.
				foreach (var card in cards.Reverse())
				{
					HandlePrefillCard(card);
				}
			}
			}
			catch (Exception ex)
			{
				Logger.Log(ex);
			}
		}

		/// <summary>
		/// Reads at most two buttons, taken from the first two array entries; any further entries
		/// are ignored. Missing fields become null, and a missing delay becomes 0. A delay that
		/// cannot be converted to int throws, which HandlePrefill catches. Every card is generated
		/// as SimpleMessage.
		/// </summary>
		private static void HandlePrefillCard(JToken card)
		{
			DashboardCardButton button1 = null;
			DashboardCardButton button2 = null;

			if (card["buttons"] is JArray buttons)
			{
				if (buttons.Count > 0)
					button1 = new DashboardCardButton(buttons[0]["title"]?.ToString(), buttons[0]["uri"]?.ToString());

				if (buttons.Count > 1)
					button2 = new DashboardCardButton(buttons[1]["title"]?.ToString(), buttons[1]["uri"]?.ToString());
			}

			var cardType = DashboardCardType.SimpleMessage;

			string title = card["title"]?.ToString();
			string origin = card["origin"]?.ToString();
			string message = card["body"]?.ToString();
			string iconUrl = card["icon_url"]?.ToString();
			string imageUrl = card["image_url"]?.ToString();
			int delayInMinutes = card["delay"]?.Value<int>() ?? 0;

			DashboardCardFactory.GeneratePrefillCard(cardType, title, origin, message, iconUrl, imageUrl, delayInMinutes, button1, button2);
		}
		private static async Task OpenConfigurationOptionView(JToken configOption)
		{
			// Both ids must be JSON values. Value as string yields null for non-string JSON such
			// as numbers. The view model is reloaded before the screen opens on the main thread,
			// and nothing opens if either delegate is unset.
			var option_id = configOption["option_id"] as JValue;
			var service_id = configOption["service_id"] as JValue;

			if (option_id != null && service_id != null)
			{
				var viewModel = new DynamicLinkConfigurationOptionViewModel(option_id.Value as string, service_id.Value as string);
				await viewModel.Reload();
				ThreadingDelegate.InvokeOnMainThread?.Invoke(() =>
				{
					DynamicLinkConfigurationOptionDelegate.OpenConfigurationScreen?.Invoke(viewModel);
				});
			}
		}
	}
}
