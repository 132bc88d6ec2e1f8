/*
 * Lets the user turn analytics and crash reporting on or off, storing each choice in the default
 * shared preferences. Both switches start on when nothing has been stored yet. Changing the
 * analytics switch also turns the analytics SDK and logger on or off right away; the crash-report
 * switch only records the preference.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using SelmeTia.Droid.Helpers;
using SelmeTia.Util;
using Android.Content;
using Android.Support.V4.App;

namespace SelmeTia.Droid.Fragments
{
	public class PrivacyFragment : Fragment
	{
		private ListView LogList;
		private ISharedPreferences prefs;
		public const string KEY_WANT_ANALYTICS = "wants_analytics_gdpr";
		public const string KEY_WANT_CRASH_REPORTS = "wants_crash_reports_gdpr";

		public PrivacyFragment() 
		{
		}

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			View v = inflater.Inflate(Resource.Layout.fragment_privacy, null, false);

			prefs = DefaultPreferenceManager.Prefs(this.Context);
			Switch analytics = v.FindViewById<Switch>(Resource.Id.switch_analytics);
			Switch crashReports = v.FindViewById<Switch>(Resource.Id.switch_crash_reports);

			analytics.Checked = prefs.GetBoolean(KEY_WANT_ANALYTICS, true);
			crashReports.Checked = prefs.GetBoolean(KEY_WANT_CRASH_REPORTS, true);

			// On enable, the SDK is turned on before logging is allowed; on disable, logging stops
			// before the SDK is turned off.
			analytics.CheckedChange += (s, e) =>
			{
				if(analytics.Checked)
				{
					AnalyticsSDkHelper.Instance.TurnOn();
					AnalyticsLogger.ToggleAnalytics(true);
				}
				else
				{
					AnalyticsLogger.ToggleAnalytics(false);
					AnalyticsSDkHelper.Instance.TurnOff();
				}
				prefs.Edit().PutBoolean(KEY_WANT_ANALYTICS, analytics.Checked).Apply();
			};

			crashReports.CheckedChange += (s, e) =>
			{
				prefs.Edit().PutBoolean(KEY_WANT_CRASH_REPORTS, crashReports.Checked).Apply();
			};

			return v;
		}
	}
}
