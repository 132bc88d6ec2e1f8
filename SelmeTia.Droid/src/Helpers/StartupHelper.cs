/*
 * Runs checks at app start. These cover crash-reporting setup, a weekly background scan for
 * installed battery-saver apps, detection of a legacy standalone database file, and a one-time
 * warning after a time-zone change. The battery scan keeps its state in the default shared
 * preferences: a last-check timestamp and a flag that hides its dialog for good. The time-zone
 * check keeps its state in the same store under two preference keys.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.IO;
using Android.Support.V7.Preferences;
using Android.Content;
using Android.Content.PM;
using SelmeTia.Api;
using SelmeTia.Droid.Helpers;
using Android.App;
using SelmeTia;

namespace SelmeTia.Droid.Helpers
{
	public static class StartupHelper
	{
		const string KEY_DATETIME_LAST_CHECK_BATTERYSAVERS = "KEY_DATETIME_LAST_CHECK_BATTERYSAVERS";

		public static void InitCrashReporting(Context context)
		{
			// Returns early when IsInitialized is false, so the username is read only when crash
			// reporting reports itself initialized.
			if (!CrashReporting.Instance.IsInitialized(context)) {
				return;
			}

			var preferences = context.GetSharedPreferences("MyApp", FileCreationMode.Private);
			var username = preferences.GetString("ApiUsername_" + MedApi.API_BASE_HOST, null);
		}

		public static void BatterySaverChecks(Activity activity)
		{
			BatteryOptimizationHelper.AskForOptimizationDialog(activity);
			// Runs after the optimization dialog is requested and does not wait for it.
			// DetectBatterySaver is async void, so its work runs in the background and its errors
			// are sent to crash reporting rather than to the caller.
			DetectBatterySaver(activity);
		}

		private static async void DetectBatterySaver(Android.App.Activity activity)
		{
			await Task.Run(() =>
			{
				try
				{								
					ISharedPreferences SP = PreferenceManager.GetDefaultSharedPreferences(activity);
					// Once the user picks the hide button, the scan never runs again.
					if (SP.GetBoolean("DONT_SHOW_BATTERY_IMPACT_DIALOG", false))
					{
						return;
					}
					else
					{								
						// The timestamp is stored in DateTime.Now ticks. If the last check was at
						// tick T, nothing runs until now reaches T plus seven days. The default of
						// 0 lets the first run go ahead.
						if ((SP.GetLong(KEY_DATETIME_LAST_CHECK_BATTERYSAVERS, 0) + TimeSpan.TicksPerDay * 7) > DateTime.Now.Ticks)
						{
							return;
						}
					}

					// The timestamp is saved before scanning, so a scan that fails partway still
					// waits a full week before the next try.
					SP.Edit().PutLong(KEY_DATETIME_LAST_CHECK_BATTERYSAVERS, DateTime.Now.Ticks).Apply();
					// Entries are package-name fragments, and some of them are generic words that
					// match any package containing them.
					List<string> applications_list = new List<string>();
					applications_list.Add("battery");
					applications_list.Add("powersaver");
					applications_list.Add("batterij");
					applications_list.Add("stroom");
					applications_list.Add("saver");
					applications_list.Add("com.oasisfeng.greenify");
					applications_list.Add("com.gsamlabs.bbm");
					applications_list.Add("com.ryansteckler.nlpunbounce");
					applications_list.Add("com.macropinch.pearl");
					applications_list.Add("com.elvison.batterywidget");
					applications_list.Add("com.ijinshan.kbatterydoctor");
					applications_list.Add("com.dianxinos.dxbs");
					applications_list.Add("ch.smalltech.battery.free");
					applications_list.Add("com.geekyouup.android.widgets.battery");
					applications_list.Add("com.lionmobi.battery");
					applications_list.Add("com.antutu.powersaver");
					applications_list.Add("powersaver.master.batterydoctor");
					applications_list.Add("com.BatteryPowerSaver");
					applications_list.Add("com.batterysaver.powersaver");
					applications_list.Add("com.kb.adamsbatterysaver");
					applications_list.Add("com.Battery.Doctor.ProBattery2016");
					applications_list.Add("com.batterysaver.ultimatepower");
					applications_list.Add("com.vilvilad.battery.saver");
					applications_list.Add("hfastsoft.charger.faster.booster.batterysaver");
					applications_list.Add("com.psafe.powerpro");
					applications_list.Add("com.gau.go.launcherex.gowidget.gopowermaster");
					applications_list.Add("com.craftapps.batterydoctor");
					applications_list.Add("com.gomo.battery");
					applications_list.Add("com.ntd.blck.wallpaper");
					applications_list.Add("com.omexteam.battery_saver_fast_charger_hd.battery_doctor_phone_charger_battery_booster");
					applications_list.Add("com.asus.mobilemanager");
					applications_list.Add("com.avast.android.batterysaver");
					applications_list.Add("com.cleanmaster.mguard");
					applications_list.Add("com.rootuninstaller.batrsaver");
					applications_list.Add("com.floriandraschbacher.batterysaver.free");
					applications_list.Add("com.an.prod.networkpowersaver");
					applications_list.Add("org.gpo.greenpower");
					applications_list.Add("com.bh.android.PowerSaveModeEnabler");
					applications_list.Add("com.ggdiam.batterysaver.trial");
					applications_list.Add("apps.ignisamerica.batterysaver");
					applications_list.Add("com.battery.batteryPowerSaver");
					applications_list.Add("com.cleanmaster.battery");
					applications_list.Add("com.azend.SGS6Cpusaver");
					applications_list.Add("cn.menue.batterysave.international");
					applications_list.Add("com.voltup.powermax");
					applications_list.Add("mobi.fastrun.cleaner.security.hi.speed.booster");
					applications_list.Add("com.turboc.cleaner");
					applications_list.Add("com.AKSH.batterylifesaver");
					applications_list.Add("com.kingstudio.purify");
					applications_list.Add("rambooster.phoneboost.speedup");
					applications_list.Add("com.myandroidsweets.batterysaver");
					applications_list.Add("com.appfreeteam.android.apps.batterysaver");
					applications_list.Add("com.fasteasy.battery.deepsaver");
					applications_list.Add("com.jappka.bataria");
					applications_list.Add("com.jappka.batariapro");
					applications_list.Add("niels.van.brakel.batteryglue.lite");
					applications_list.Add("com.mcafee.batteryoptimizer");
					applications_list.Add("com.savingBatteryLife");

					IList<PackageInfo> packages = activity.PackageManager.GetInstalledPackages(PackageInfoFlags.MetaData);
					foreach (var pkg in packages)
					{
						// Every installed package name is logged, matched or not.
						Logger.Log("get packages: " + pkg.PackageName);
						foreach (var app in applications_list)
						{
							// A substring test against the lowercased entry. A package matching
							// several entries yields several dialogs, one for each match.
							if (pkg.PackageName.Contains(app.ToLower()))
							{
								// The list entry serves as the name if the app label lookup
								// throws.
								string applicationName = app;
								try
								{
									//Get Real App Name (not packagename)
									applicationName = activity.PackageManager.GetApplicationLabel(pkg.ApplicationInfo);
								}
								catch (Exception)
								{
								}

								// The dialog has to be built on the UI thread because this code
								// runs inside Task.Run.
								activity.RunOnUiThread(() =>
								{
									AlertDialog.Builder _LessBatteryImpactAlert = new AlertDialog.Builder(activity).SetMessage(activity.GetString(Resource.String.found_battery_saver_part1) + " '" + applicationName + "' " + activity.GetString(Resource.String.found_battery_saver_part2)).SetTitle(Resource.String.found_battery_saver_title);
									_LessBatteryImpactAlert.SetPositiveButton(Resource.String.found_battery_saver_hidemessage, (sender, e) =>
									{
										// Commit writes synchronously and sets the flag that ends
										// all future scans.
										SP.Edit().PutBoolean("DONT_SHOW_BATTERY_IMPACT_DIALOG", true).Commit();
									}).SetNegativeButton(Resource.String.Cancel, (sender, e) =>
									{
										//Just close dialog
									}).Show();
								});

							}
						}
					}
				}
				catch (System.Exception ee)
				{
					// Any failure in the scan, including the package query, is reported with the
					// activity as context.
					CrashReporting.Instance.Report(activity, ee);
				}
			});
		}

		public static bool NeedDatabaseMigration()
		{			
			// Returns true only when a file named SelmeTia.sqlite exists in the personal folder.
			string standaloneDb = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "SelmeTia.sqlite");
			if (File.Exists(standaloneDb))
			{
				return true;
			}

			return false;
		}

		public static void CheckTimezoneChange(Context context)
		{
			ISharedPreferences sharedPreferences = PreferenceManager.GetDefaultSharedPreferences(context);

			string oldTimeZone = sharedPreferences.GetString("PREF_CURRENT_TIMEZONE", null);
			if (oldTimeZone == null)
			{
				// On the first run the current zone id is stored and no warning is shown. This
				// method writes the id only when none is stored yet.
				sharedPreferences.Edit().PutString("PREF_CURRENT_TIMEZONE", TimeZoneInfo.Local.Id).Apply();
			}
			else
			{
				// This method only reads and clears the changed flag and never sets it.
				bool changed = sharedPreferences.GetBoolean("PREF_CURRENT_TIMEZONE_CHANGED", false);
				if (changed)
				{
					EventHandler<DialogClickEventArgs> eventHandler = delegate { };

					new AlertDialog.Builder(context).SetMessage(Resource.String.app_name_short).SetMessage(AppResources.TimeZoneChangeWarning).SetPositiveButton(Resource.String.Cancel, eventHandler).Show();

					// Clearing the flag after showing the dialog means each change triggers the
					// warning once.
					sharedPreferences.Edit().PutBoolean("PREF_CURRENT_TIMEZONE_CHANGED", false).Apply();
				}
			}		
		}
	}
}
