/*
 * The main activity shows one fragment at a time in the content frame and switches it in response
 * to bottom navigation taps, custom-scheme and web deep links, push extras and local-notification
 * extras. OnCreate places the home fragment, or a pharmacy fragment for a pharmacy push, only when
 * the frame is empty. OnResume replays the intent handlers whenever OnNewIntent has stored a fresh
 * intent. Navigate, GoTo, GoToTab and PushAndPop all replace the frame's fragment, and mNavItemId
 * follows the checked menu item and survives recreation through the saved bundle. While resumed,
 * the activity runs startup checks and API calls on database connection changes and passes
 * activity results on to the current fragment by request code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Gms.Common;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Support.V4.Widget;
using Android.Support.V7.App;
using Android.Support.V7.Preferences;
using Android.Text;
using Android.Text.Method;
using Android.Util;
using Android.Views;
using Android.Widget;
using Firebase.RemoteConfig;
using SelmeTia.Controllers.Dashboard;
using SelmeTia.Api;
using SelmeTia.Droid.Helpers;
using Xamarin.Essentials;
using SelmeTia.Models.UserDB;
using SelmeTia.Droid.Components.Generic.Interface;
using SelmeTia.Droid.Components.More.MoreMenu;
using SelmeTia.Droid.Components.MedicalFile.Fragments;
using SelmeTia.Droid.Components.Pharmacy.Fragments;
using SelmeTia.Droid.Components.Intake.Fragments;
using Android.Runtime;
using SelmeTia.Droid.Services;
using SelmeTia.Droid.Components.Pharmacy.Order;
using Firebase.Messaging;
using SelmeTia.Droid.Components.Medicine.Fragments;
using SelmeTia.Droid.App;
using SelmeTia.Droid.Components.Intake.Activities;
using SelmeTia.Droid.Components.MedicalFile.FeelingScore;
using SelmeTia.Droid.Components.GettingStarted;
using SelmeTia.Droid.Components.Generic.Fragments;
using SelmeTia.Models.Helpers;
using SelmeTia.Util;

namespace SelmeTia.Droid.Components.Generic.Activities
{
	// Because the launch mode is SingleTask, a link that arrives while the activity already exists
	// is delivered through OnNewIntent rather than to a new instance. Each filter admits one
	// scheme, host and path prefix, and HandleData later routes the link by host and path.
	[Activity(Label = "SelmeTia", Theme = "@style/MyTheme", Exported = true, ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, LaunchMode = Android.Content.PM.LaunchMode.SingleTask)]
	[IntentFilter(new string[] { Intent.ActionView }, Categories = new[] { Intent.CategoryDefault }, DataScheme = "selmetia", DataHost = "dashboard")]
	[IntentFilter(new string[] { Intent.ActionView }, Categories = new[] { Intent.CategoryDefault }, DataScheme = "selmetia", DataHost = "medication", DataPathPrefix = "/overview")]
	[IntentFilter(new string[] { Intent.ActionView }, Categories = new[] { Intent.CategoryDefault }, DataScheme = "selmetia", DataHost = "intake", DataPathPrefix = "/moment")]
	[IntentFilter(new string[] { Intent.ActionView }, Categories = new[] { Intent.CategoryDefault }, DataScheme = "selmetia", DataHost = "diary")]
	[IntentFilter(new string[] { Intent.ActionView }, Categories = new[] { Intent.CategoryDefault }, DataScheme = "selmetia", DataHost = "medicalrecord")]
	[IntentFilter(new string[] { Intent.ActionView }, Categories = new[] { Intent.CategoryDefault }, DataScheme = "selmetia", DataHost = "pharmacy", DataPathPrefix = "/home")]
	[IntentFilter(new string[] { Intent.ActionView }, Categories = new String[] { Intent.CategoryDefault, Intent.CategoryBrowsable }, DataScheme = "https", DataHost = "open.pillbox.example", DataPathPrefix = "/history/week")]
	[IntentFilter(new string[] { Intent.ActionView }, Categories = new String[] { Intent.CategoryDefault, Intent.CategoryBrowsable }, DataScheme = "http", DataHost = "open.pillbox.example", DataPathPrefix = "/history/week")]
	[IntentFilter(new string[] { Intent.ActionView }, Categories = new String[] { Intent.CategoryDefault, Intent.CategoryBrowsable }, DataScheme = "selmetia", DataHost = "intake", DataPathPrefix = "/historyWeekSchedule")]
	[IntentFilter(new string[] { Intent.ActionView }, Categories = new String[] { Intent.CategoryDefault, Intent.CategoryBrowsable }, DataScheme = "https", DataHost = "open.pillbox.example", DataPathPrefix = "/medicines")]
	[IntentFilter(new string[] { Intent.ActionView }, Categories = new String[] { Intent.CategoryDefault, Intent.CategoryBrowsable }, DataScheme = "http", DataHost = "open.pillbox.example", DataPathPrefix = "/medicines")]
	[IntentFilter(new string[] { Intent.ActionView }, Categories = new String[] { Intent.CategoryDefault, Intent.CategoryBrowsable }, DataScheme = "https", DataHost = "open.pillbox.example", DataPathPrefix = "/add/medicine")]
	[IntentFilter(new string[] { Intent.ActionView }, Categories = new String[] { Intent.CategoryDefault, Intent.CategoryBrowsable }, DataScheme = "http", DataHost = "open.pillbox.example", DataPathPrefix = "/add/medicine")]
	[IntentFilter(new string[] { Intent.ActionView }, Categories = new String[] { Intent.CategoryDefault, Intent.CategoryBrowsable }, DataScheme = "https", DataHost = "open.pillbox.example", DataPathPrefix = "/diary")]
	[IntentFilter(new string[] { Intent.ActionView }, Categories = new String[] { Intent.CategoryDefault, Intent.CategoryBrowsable }, DataScheme = "http", DataHost = "open.pillbox.example", DataPathPrefix = "/diary")]
	[IntentFilter(new string[] { Intent.ActionView }, Categories = new String[] { Intent.CategoryDefault, Intent.CategoryBrowsable }, DataScheme = "https", DataHost = "open.pillbox.example", DataPathPrefix = "/dossier/overview")]
	[IntentFilter(new string[] { Intent.ActionView }, Categories = new String[] { Intent.CategoryDefault, Intent.CategoryBrowsable }, DataScheme = "http", DataHost = "open.pillbox.example", DataPathPrefix = "/dossier/overview")]
	[IntentFilter(new string[] { Intent.ActionView }, Categories = new String[] { Intent.CategoryDefault, Intent.CategoryBrowsable }, DataScheme = "https", DataHost = "open.pillbox.example", DataPathPrefix = "/history/insights")]
	[IntentFilter(new string[] { Intent.ActionView }, Categories = new String[] { Intent.CategoryDefault, Intent.CategoryBrowsable }, DataScheme = "http", DataHost = "open.pillbox.example", DataPathPrefix = "/history/insights")]
	[IntentFilter(new string[] { Intent.ActionView }, Categories = new[] { Intent.CategoryDefault }, DataScheme = "selmetia", DataHost = "insights")]
	[IntentFilter(new string[] { Intent.ActionView }, Categories = new String[] { Intent.CategoryDefault, Intent.CategoryBrowsable }, DataScheme = "https", DataHost = "open.pillbox.example", DataPathPrefix = "/pharmacy/mypharmacy")]
	[IntentFilter(new string[] { Intent.ActionView }, Categories = new String[] { Intent.CategoryDefault, Intent.CategoryBrowsable }, DataScheme = "http", DataHost = "open.pillbox.example", DataPathPrefix = "/pharmacy/mypharmacy")]
	[IntentFilter(new string[] { Intent.ActionView }, Categories = new String[] { Intent.CategoryDefault, Intent.CategoryBrowsable }, DataScheme = "https", DataHost = "open.pillbox.example", DataPathPrefix = "/pharmacy/neworder")]
	[IntentFilter(new string[] { Intent.ActionView }, Categories = new String[] { Intent.CategoryDefault, Intent.CategoryBrowsable }, DataScheme = "http", DataHost = "open.pillbox.example", DataPathPrefix = "/pharmacy/neworder")]
	[IntentFilter(new string[] { Intent.ActionView }, Categories = new String[] { Intent.CategoryDefault, Intent.CategoryBrowsable }, DataScheme = "http", DataHost = "open.pillbox.example", DataPathPrefix = "/timeline")]
	[IntentFilter(new string[] { Intent.ActionView }, Categories = new String[] { Intent.CategoryDefault, Intent.CategoryBrowsable }, DataScheme = "https", DataHost = "open.pillbox.example", DataPathPrefix = "/timeline")]
	[IntentFilter(new string[] { Intent.ActionView }, Categories = new String[] { Intent.CategoryDefault, Intent.CategoryBrowsable }, DataScheme = "http", DataHost = "open.pillbox.example", DataPathPrefix = "/more")]
	[IntentFilter(new string[] { Intent.ActionView }, Categories = new String[] { Intent.CategoryDefault, Intent.CategoryBrowsable }, DataScheme = "https", DataHost = "open.pillbox.example", DataPathPrefix = "/more")]
	[IntentFilter(new string[] { Intent.ActionView }, Categories = new String[] { Intent.CategoryDefault, Intent.CategoryBrowsable }, DataScheme = "http", DataHost = "open.pillbox.example", DataPathPrefix = "/share")]
	[IntentFilter(new string[] { Intent.ActionView }, Categories = new String[] { Intent.CategoryDefault, Intent.CategoryBrowsable }, DataScheme = "https", DataHost = "open.pillbox.example", DataPathPrefix = "/share")]
	public class SelmeTiaActivity : SelmeTiaSecureActivity, BottomNavigationView.IOnNavigationItemSelectedListener, Android.Gms.Tasks.IOnSuccessListener, Android.Gms.Tasks.IOnCompleteListener, Android.Gms.Tasks.IOnFailureListener, Android.Gms.Tasks.IOnCanceledListener, DrawerLayout.IDrawerListener
	{
		// Bundle key used by OnSaveInstanceState to store mNavItemId and by OnCreate to read it
		// back.
		private const string NAV_ITEM_ID = "navItemId";
		public const int VERSION_INIT_DB = 39;
		const int VERSION_GETTING_STARTED = 30;
		public const int VERSION_UPGRADE_DIARY = 45;
		public const int VERSION_NEW_ALARM_SCHEDULING = 75;

		private ProgressDialog progress;
		// Resource id of the bottom navigation item treated as checked; 0 means none yet, which
		// InitDrawer turns into the home item.
		int mNavItemId;
		public int SelectedTab { get; set; }

		// Fragment last placed in or found in the content frame; InitFragment adds it only while
		// the frame is empty.
		public global::Android.Support.V4.App.Fragment MainFragment { get; set; }
		public bool isBound { get; set; }

		BottomNavigationView NavigationView;
		SecurityHelper securityHelper;

		protected override void OnCreate(Bundle bundle)
		{
			securityHelper = new SecurityHelper();
			base.OnCreate(bundle);
			SetContentView(Resource.Layout.Main);
			ResourceHelper.GetInstance.HideMainFabButton(this, false);
			// An empty content frame means a fresh start; after recreation the fragment manager
			// has already restored the fragment, so it is only picked up into MainFragment.
			if (SupportFragmentManager.FindFragmentById(Resource.Id.content_frame) == null)
			{
				// Posting delays StartFirstFragment until after the rest of OnCreate, so a
				// pharmacy push handled by HandlePush below can set MainFragment first; the home
				// fragment is then skipped because MainFragment is no longer null.
				new Handler().Post(() =>
				{
					StartFirstFragment();
				});

				StartupHelper.BatterySaverChecks(this);

				HandleNotificationIntent(Intent);
			}
			else
			{
				MainFragment = SupportFragmentManager.FindFragmentById(Resource.Id.content_frame);
			}

			// A null bundle marks a first creation, so push and deep-link extras are handled only
			// then; on recreation the saved navigation item id is restored instead.
			if(bundle == null)
			{
				HandlePush(Intent);
				HandleData(Intent);
			}
			else 
			{
				mNavItemId = bundle.GetInt(NAV_ITEM_ID);
			}
				
			// Runs after the restore above so that the restored id is the item that gets checked.
			InitDrawer();

			GoogleApiAvailability googleAPI = GoogleApiAvailability.Instance;
			// The Play services status comes from shared preferences with defaults of available
			// and result code 0, so when nothing is stored no dialog is shown.
			bool playServicesAvailable = PreferenceManager.GetDefaultSharedPreferences(this).GetBoolean("play_services_available", true);
			int resultCode = PreferenceManager.GetDefaultSharedPreferences(this).GetInt("play_services_resultcode", 0);
			if (!playServicesAvailable)
			{
				// GetErrorDialog can return null for a code it cannot resolve; only a real dialog
				// is shown, tagged with RequestPlayServices.
				var result = googleAPI.GetErrorDialog(this, resultCode, RequestPlayServices);
				if(result != null)
				{
					PreferenceManager.GetDefaultSharedPreferences(this).Edit().PutBoolean("play_services_available", false).Commit();
					result.Show();
				}
			}
		}
		// Connects the bottom bar to this activity and checks the item for mNavItemId; it returns
		// quietly when the layout has no navView, leaving NavigationView null.
		public void InitDrawer()
		{
			NavigationView = FindViewById<BottomNavigationView>(Resource.Id.navView);
			if (NavigationView == null)
			{
				return;
			}
			BottomNavigationViewHelper.SetShiftMode(NavigationView, false, false);
			NavigationView.SetOnNavigationItemSelectedListener(this);
			if (mNavItemId == 0)
			{
				mNavItemId = Resource.Id.action_home;
			}
			NavigationView.Menu?.FindItem(mNavItemId)?.SetChecked(true);
		}
		// Intents without data are ignored; links on the web host are matched by path, and any
		// other host (the custom scheme) is matched by host.
		private void HandleData(Intent intent)
		{
			if (intent.Data == null)
				return;
			if (intent.Data.Host == "open.pillbox.example")
				HandleDataWebScheme(intent);
			else
				HandleDataScheme(intent);
		}

		private void HandleDataScheme(Intent intent)
		{
			// An optional SelmeTiaEvent query parameter is triggered first, and only a valid event
			// leads on to the getting-started check.
			if (intent.Data.QueryParameterNames.Contains("SelmeTiaEvent"))
			{
				var validEvent = SelmeTiaEvent.TriggerEvent(intent.Data.GetQueryParameter("SelmeTiaEvent"));
				if (validEvent)
					SelmeTiaEvent.CheckGettingStartedActions();
			}

			switch (intent.Data.Host)
			{
				case "medication":
					GoToTab<IntakeOverviewFragment>(IntakeOverviewFragment.MEDICINES_TAB_ID, Resource.Id.action_intake);
					break;
				case "intake":
					GoToTab<IntakeOverviewFragment>(IntakeOverviewFragment.INTAKE_HISTORY_TAB_ID, Resource.Id.action_intake);
					break;
				case "dashboard":
					GoToTab<HomeFragment>(HomeFragment.TIMELINE_TAB_ID, Resource.Id.action_home);
					// The timeline fragment may only just have been committed, so the scroll waits
					// 500 ms and runs only if the activity is still active. It reads the
					// activity's current Intent, needs the first path segment to be "message", and
					// takes the target from messageGuid.
					new Handler().PostDelayed(() =>
					{
						if (IsActive)
						{
							var paths = Intent.Data.PathSegments;
							if (paths.Count > 0)
							{
								if (paths[0] == "message")
									(SupportFragmentManager.FindFragmentById(Resource.Id.content_frame) as HomeFragment)?.ScrollTimelineToMessgae(Intent.Data.GetQueryParameter("messageGuid"));
							}
						}
					}, 500);
					break;
				case "diary":
					GoToTab<ProfileFragment>(ProfileFragment.TabIdDiary, Resource.Id.action_profile);
					break;
				case "medicalrecord":
					GoToTab<ProfileFragment>(ProfileFragment.TabIdDataOverview, Resource.Id.action_profile);
					// The scroll waits 200 ms for the profile fragment to appear and then
					// continues on the UI synchronization context, so the fragment is touched on
					// the main thread; if no ProfileFragment is in the frame the null-conditional
					// makes it a no-op.
					if (intent.Data.QueryParameterNames.Contains(AppUri.Query.ScrollTo))
						Task.Delay(200).ContinueWith(t => (SupportFragmentManager.FindFragmentById(Resource.Id.content_frame) as ProfileFragment)?.ScrollToAccountView(intent.Data.GetQueryParameter(AppUri.Query.ScrollTo)), TaskScheduler.FromCurrentSynchronizationContext());
					break;
				case "pharmacy":
					GoToTab<PharmacyFragment>(PharmacyFragment.TabIdInfo, Resource.Id.action_pharmacy);
					break;
			}
		}
		// The whole path is compared exactly, not by prefix, so a link whose path only starts with
		// a filter prefix, such as /medicines/x, matches no case and changes nothing. Both
		// /medicines and /add/medicine open the same medicines tab.
		private void HandleDataWebScheme(Intent intent)
		{
			var path = intent.Data.Path;
			switch (path)
			{
				case "/timeline":
					this.GoToTab<HomeFragment>(HomeFragment.TIMELINE_TAB_ID, Resource.Id.action_home);
					break;
				case "/moments":
					this.GoToTab<IntakeOverviewFragment>(IntakeOverviewFragment.INTAKE_OVERVIEW_TAB_ID, Resource.Id.action_intake);
					break;
				case "/history/week":
					this.GoToTab<IntakeOverviewFragment>(IntakeOverviewFragment.INTAKE_HISTORY_TAB_ID, Resource.Id.action_intake);
					break;
				case "/medicines":
				case "/add/medicine":
					this.GoToTab<IntakeOverviewFragment>(IntakeOverviewFragment.MEDICINES_TAB_ID, Resource.Id.action_intake);
					break;
				case "/diary":
					this.GoToTab<ProfileFragment>(ProfileFragment.TabIdDiary, Resource.Id.action_profile);
					break;
				case "/dossier/overview":
					this.GoToTab<ProfileFragment>(ProfileFragment.TabIdDataOverview, Resource.Id.action_profile);
					break;
				case "/pharmacy/mypharmacy":
					this.GoToTab<PharmacyFragment>(PharmacyFragment.TabIdInfo, Resource.Id.action_pharmacy);
					break;
				case "/pharmacy/neworder":
					this.GoToTab<PharmacyFragment>(PharmacyFragment.TabIdOrders, Resource.Id.action_pharmacy);
					break;
				case "/more":
					GoTo<MoreMenuFragment>(Resource.Id.action_more);
					break;
				case "/share":
					Share();
					break;
			}
		}

		Android.Support.V4.App.Fragment GetCurrentFragment()
		{
			return SupportFragmentManager.FindFragmentById(Resource.Id.content_frame);
		}

		// The content is replaced only when the current fragment is not already a T, so repeating
		// a link does not recreate the screen.
		void GoTo<T>(int menuItem = 0) where T : Android.Support.V4.App.Fragment, new()
		{
			if (!(SupportFragmentManager.FindFragmentById(Resource.Id.content_frame) is T))
				PushAndPop(new T(), menuItem);
		}

		// If a T is already shown, only its pager moves to page, and nothing happens while the
		// pager is still null. Otherwise a new T is built through NewInstance with page as its
		// starting tab.
		void GoToTab<T>(int page, int menuItem = 0) where T : MedTabbedFragment, new()
		{
			var currentFragment = SupportFragmentManager.FindFragmentById(Resource.Id.content_frame);
			if (!(currentFragment is T))
				PushAndPop(MedTabbedFragment.NewInstance<T>(page), menuItem);
			else
			{
				var pager = (currentFragment as T).Pager;
				if (pager != null)
					pager.CurrentItem = page;
			}
		}

		// Pops one back-stack entry, replaces the content frame and records the fragment as
		// MainFragment. CommitAllowingStateLoss lets this run from deep-link handling even after
		// state has been saved. A menuItem of 0 leaves the bottom bar selection as it was.
		void PushAndPop(Android.Support.V4.App.Fragment fragment, int menuItem = 0)
		{
			if (SupportFragmentManager.BackStackEntryCount > 0)
			{
				SupportFragmentManager.PopBackStack();
			}
			var transaction = SupportFragmentManager.BeginTransaction();
			transaction.Replace(Resource.Id.content_frame, fragment);
			transaction.CommitAllowingStateLoss();
			MainFragment = fragment;

			if (menuItem != 0)
			{
				if (NavigationView?.Menu != null)
				{
					// The previous item is unchecked before the new one is checked, and the new id
					// is then stored so that the next call unchecks it in turn.
					if (mNavItemId != 0)
						NavigationView.Menu.FindItem(mNavItemId).SetChecked(false);
					NavigationView.Menu.FindItem(menuItem).SetChecked(true);
				}
				mNavItemId = menuItem;
			}
		}

		// Acts only on intents flagged from_push and removes that flag at the end, so a later
		// resume with the same intent does not handle it again. With startup true (from OnCreate)
		// a PharmacyFragment is installed directly as the first fragment; with false (from
		// OnResume) the code navigates as if the tab had been tapped.
		private void HandlePush(Intent Intent, bool startup = true)
		{
			if (Intent.GetBooleanExtra("from_push", false))
			{
				var type = Intent.GetStringExtra("type");
				if (type.Equals("PharmacyStatus") 
				    || type.Equals("pharmacy_order_status") 
				    || type.Equals("recept_locatie")
				    || type.Equals("pharmacy")
				    || type.Equals("PharmacyPage"))
				{
					// Removes the notification that led here, when its id was passed along.
					if (Intent.HasExtra("notificationId"))
					{
						var notificationId = Intent.GetIntExtra("notificationId", 0);
						var nm = (NotificationManager)GetSystemService(NotificationService);
						nm.Cancel(notificationId);
					}
					// The static initialTab is set before the fragment is created:
					// pharmacy_order_status selects 2, recept_locatie or pharmacy select 1, and
					// the other pharmacy types leave it as it was.
					if (type.Equals("pharmacy_order_status"))
					{
						PharmacyFragment.initialTab = 2;
					}
					else if (type.Equals("recept_locatie") || type.Equals("pharmacy"))
						PharmacyFragment.initialTab = 1;
					if (startup)
					{
						mNavItemId = Resource.Id.action_pharmacy;
						MainFragment = new PharmacyFragment();
						InitFragment();
					}
					else
					{
						Navigate(Resource.Id.action_pharmacy);
					}
				}
				else if (type.Equals("message") || type.Equals("actionable"))
				{
					// A dialog appears only when both message and title are present; the message
					// is parsed as HTML with clickable links, and OK simply dismisses it.
					if (Intent.HasExtra("message") && Intent.HasExtra("title"))
					{
						var messageText = Intent.GetStringExtra("message");
						var messageView = LayoutInflater.Inflate(Resource.Layout.dash_push_message, null);
						var message = messageView.FindViewById<TextView>(Resource.Id.message);
						message.TextFormatted = Html.FromHtml(messageText);
						message.MovementMethod = LinkMovementMethod.Instance;
						var dialog = new Android.Support.V7.App.AlertDialog.Builder(this)
								.SetTitle(Intent.GetStringExtra("title"))
										.SetView(messageView);
						dialog.SetPositiveButton(Resource.String.ok, delegate { });
						dialog.Show();
					}
				}
				Intent.RemoveExtra("from_push");
			}
		}
		// Handles local-notification extras. Intake and feeling notifications open their detail
		// activities with a copy of all extras, POST_TRIGGER_KEY selects a screen, and
		// NavigateToTab "pharmacy" switches to the pharmacy tab. Each flag is reset on the
		// activity's Intent, the same object both callers pass, so a later resume does not repeat
		// it.
		private void HandleNotificationIntent(Intent intent)
		{
			if (intent.GetBooleanExtra("from_notification", false))
			{
				var intakeIntent = new Intent(this, typeof(IntakeDetailsActivity));
				intakeIntent.PutExtras(intent.Extras);
				// Request code 0 is the same as RequestUpdateIntake, so the result of this
				// activity is forwarded to an IntakeOverviewFragment if one is shown; the feeling
				// activity below uses the same code.
				StartActivityForResult(intakeIntent, 0);
				Intent.PutExtra("from_notification", false);
			}
			if (intent.GetBooleanExtra("from_feel_notification", false))
			{
				var feelingIntent = new Intent(this, typeof(NewFeelingScoreActivity));
				feelingIntent.PutExtras(intent.Extras);
				Intent.PutExtra("from_feel_notification", false);
				StartActivityForResult(feelingIntent, 0);
			}
			if (intent.HasExtra("POST_TRIGGER_KEY"))
			{
				// The int extra is cast to RetentionPtad; a value of None returns from the method
				// at once, which also skips the NavigateToTab check further down.
				var postKey = (RetentionPtad)intent.GetIntExtra("POST_TRIGGER_KEY", 0);
				if (postKey == RetentionPtad.None)
					return;
				Intent i = null;
				var fragment = SupportFragmentManager.FindFragmentById(Resource.Id.content_frame);
				// Each case navigates only when its target fragment is not already shown;
				// PillIntakeResult on a visible intake overview only moves its pager to the
				// overview tab. Dialog builds an intent for this activity class, which is started
				// after the key is reset.
				switch (postKey)
				{
					case RetentionPtad.PillIntakeResult:
						if (fragment is IntakeOverviewFragment)
							(fragment as MedTabbedFragment).Pager.CurrentItem = IntakeOverviewFragment.INTAKE_OVERVIEW_TAB_ID;
						else
							Navigate(Resource.Id.action_intake);
						break;
					case RetentionPtad.MorePage:
						if (!(fragment is MoreMenuFragment))
							Navigate(Resource.Id.action_more);
						break;
					case RetentionPtad.Dialog:
						i = new Intent(this, typeof(SelmeTiaActivity));
						break;
					case RetentionPtad.PharmacyPage:
						if(!(fragment is PharmacyFragment))
							Navigate(Resource.Id.action_pharmacy);
						break;
					case RetentionPtad.ProfilePage:
						if (!(fragment is ProfileFragment))
							Navigate(Resource.Id.action_profile);
						break;
				}
				// Resetting the key to None before any activity starts keeps a later resume from
				// acting on it again.
				Intent.PutExtra("POST_TRIGGER_KEY", (int)RetentionPtad.None);
				if (i != null)
					StartActivity(i);
			}
			// Checks the pharmacy item, has the helper switch to pharmacy tab 2, and then removes
			// the extra so it acts only once.
			if (this.Intent.HasExtra("NavigateToTab") && this.Intent.GetStringExtra("NavigateToTab").Equals("pharmacy"))
			{
				SetBottomNavCheckedView(Resource.Id.action_pharmacy);
				TransitiveNavigationHelper.GetInstance.SelmeTiaActivitySwitchToPharmacyFragmentTab(this, 2);
				this.Intent.RemoveExtra("NavigateToTab");
			}
		}
		// Swaps in the new Intent so that the Intent-based handlers see the fresh link, and sets
		// newIntent; the handlers themselves run in OnResume.
		protected override void OnNewIntent(Intent intent)
		{
			this.Intent = intent;
			newIntent = true;
			base.OnNewIntent(intent);
		}
		// Set by OnNewIntent and cleared by OnResume once the new intent has been handled.
		bool newIntent;
		// Handlers run in a fixed order: notification, then push (in non-startup mode, so it
		// navigates), then deep link. If the database is already connected the startup work runs
		// now. The subscription added here is removed in OnPause, so each resume adds exactly one
		// handler.
		protected override void OnResume()
		{
			base.OnResume();

			if (newIntent)
			{
				HandleNotificationIntent(Intent);
				HandlePush(Intent, false);
				HandleData(Intent);
				newIntent = false;
			}

			// The static stack-trace getter is set only if nothing has set it yet.
			if (Statics._stackTraceGetter == null)
				Statics._stackTraceGetter = MedApplication.GetStackTrace;

			if (IsDatabaseConnected)
				OnDatabaseConnectionChanged(true);
			
			ShowGeneralNotificationWork.DismissMomentNotification(this);

			DatabaseConnectionChanged += OnDatabaseConnectionChanged;
		}

		protected override void OnPostResume()
		{
			base.OnPostResume();
		}

		protected override void OnPause()
		{
			DatabaseConnectionChanged -= OnDatabaseConnectionChanged;
			base.OnPause();
		}

		// Runs the startup work on every call, whatever isConnected says. Each step has its own
		// try, so one failing step is reported and the rest still run; the timezone check at the
		// end is outside any try. A privacy version below 4 opens getting started with
		// privacyPolicyKey.
		void OnDatabaseConnectionChanged(bool isConnected)
		{
			try {
				if (SyncedDefaults.Instance.AcceptedPrivacyVersion < 4)
				{
					var gettingStarted = new Intent(this, typeof(GettingStartedActivity));
					gettingStarted.PutExtra("privacyPolicyKey", true);
					StartActivity(gettingStarted);
				}
			} catch (Exception e) {
				CrashReporting.Instance.Report(this, e, new Dictionary<string, string> { { "problem", "check privacy version" }});
			}

			try
			{
				// The catch covers only the start of the task; exceptions thrown inside
				// UpdateNotificationCards stay in the returned task.
				System.Threading.Tasks.Task.Run(() => DashboardCardFactory.UpdateNotificationCards());
			} catch (Exception e) {
				CrashReporting.Instance.Report(this, e, new Dictionary<string, string> { { "problem", "update notification cards" } });
			}

			try
			{
				StartupApiCalls();
			}
			catch (Exception e)
			{
				CrashReporting.Instance.Report(this, e, new Dictionary<string, string> { { "problem", "Startup API calls" } });
			}

			try
			{
				// Records database version 4 plus the app version name and code from the package
				// info, and Save then persists them.
				LocalDefaults.Instance.DataBaseVersion = 4;
				LocalDefaults.Instance.AppVersion = PackageManager.GetPackageInfo(PackageName, 0).VersionName;
				LocalDefaults.Instance.AppVersionCode = PackageManager.GetPackageInfo(PackageName, 0).VersionCode;
				LocalDefaults.Instance.Save();
			}
			catch (Exception e)
			{
				CrashReporting.Instance.Report(this, e, new Dictionary<string, string> { { "problem", "Set app version constants" } });
			}

			StartupHelper.CheckTimezoneChange(this);
		}

		// The background task runs its three calls one after another, so a throwing step skips the
		// steps after it. The caller's try sees only errors raised while scheduling the task.
		void StartupApiCalls()
		{
			Task.Run(async () =>
			{
				await InviteHelper.GetInstance().PostInstallDynamicLinkFetch(this);

				await FcmHelper.Instance.TryForGcmToken(this);

				await GetModules();
			});
		}
		// Runs only when the application context is a MedApplication, passes its ModulesRetrieved
		// along, and logs any exception instead of rethrowing it.
		async Task GetModules()
		{
			try
			{
				if (ApplicationContext is MedApplication appContext)
				{
					await MedApi.GetModulesOnStartup(appContext.ModulesRetrieved, null);
				}
			}
			catch (Exception ex)
			{
				Logger.Log(ex);
			}
		}

		// Back works in three levels: pop a back-stack entry if there is one; otherwise return to
		// home from any other screen; only on home does the base back behaviour run.
		public override void OnBackPressed()
		{
			var fragment = SupportFragmentManager.FindFragmentById(Resource.Id.content_frame);
			if (SupportFragmentManager.BackStackEntryCount > 0)
			{
				SupportFragmentManager.PopBackStack();
			}
			else if (!(fragment is HomeFragment))
			{
				SetBottomNavCheckedView(Resource.Id.action_home);
				SupportFragmentManager.PopBackStack();
				var transaction = SupportFragmentManager.BeginTransaction();
				transaction.Replace(Resource.Id.content_frame, new HomeFragment());
				transaction.CommitAllowingStateLoss();
			}
			else
			{
				base.OnBackPressed();
			}
		}
		// Unchecks the item for the current mNavItemId, stores navItem, and then checks it.
		private void SetBottomNavCheckedView(int navItem)
		{
			NavigationView.Menu.FindItem(mNavItemId).SetChecked(false);
			mNavItemId = navItem;
			NavigationView.Menu.FindItem(mNavItemId).SetChecked(true);
		}
		// The change-order item opens CustomOrderActivity; every other item goes to the base
		// handling.
		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			switch (item.ItemId)
			{
				case Resource.Id.action_change_order:
					Intent intent = new Intent(this, typeof(CustomOrderActivity));
					StartActivity(intent);
					return true;
			}
			return base.OnOptionsItemSelected(item);
		}

		// Taps are passed with fromBottomNav true so that the analytics event is logged; returning
		// true keeps the tapped item shown as selected.
		public bool OnNavigationItemSelected(IMenuItem menuItem)
		{
			Navigate(menuItem.ItemId, true);
			return true;
		}

		void LogFromBottomNav(string tag, bool fromBottomNav)
		{
			if(fromBottomNav)
				Fb.Log(tag);
		}

		// mNavItemId is set first, even when no fragment is replaced. A fragment is created only
		// when the current one is of a different type, and tapping home while on home scrolls the
		// timeline to the top instead. Share opens the chooser without changing the fragment. A
		// replacement pops one back-stack entry and commits with Commit, and MainFragment is not
		// updated here.
		public void Navigate(int id, bool fromBottomNav = false)
		{
			mNavItemId = id;
			var fragment = SupportFragmentManager.FindFragmentById(Resource.Id.content_frame);
			Android.Support.V4.App.Fragment nextFragment = null;
			switch (id)
			{
				case Resource.Id.action_intake:
					if (!(fragment is IntakeOverviewFragment)) {
						nextFragment = new IntakeOverviewFragment();
						LogFromBottomNav("bottom_nav_intakes", fromBottomNav);
					}
					break;
				case Resource.Id.action_profile:
					if (!(fragment is ProfileFragment)){
						nextFragment = new ProfileFragment();
						LogFromBottomNav("bottom_nav_profile", fromBottomNav);
					}
					break;
				case Resource.Id.action_my_products:
					if(!(fragment is MyProductsFragment))
						nextFragment = MyProductsFragment.NewInstance();
					break;
				case Resource.Id.action_pharmacy:
					if (!(fragment is PharmacyFragment))
					{
						// The locale country check runs before the pharmacy fragment is created.
						LocaleHelper.GetInstance.CheckLocaleCountry(this);
						nextFragment = new PharmacyFragment();
						LogFromBottomNav("bottom_nav_pharmacy", fromBottomNav);
					}
					break;
				case Resource.Id.action_home:
					if (!(fragment is HomeFragment))
					{
						nextFragment = new HomeFragment();
						LogFromBottomNav("bottom_nav_home", fromBottomNav);
					}
					else
					{
						(fragment as HomeFragment).ScrollTimelineToTop();
					}
					break;
				case Resource.Id.action_more:
					if (!(fragment is MoreMenuFragment))
					{
						nextFragment = MoreMenuFragment.NewInstance();
						LogFromBottomNav("bottom_nav_more", fromBottomNav);
					}
					break;
				case Resource.Id.action_share:
					Share();
					break;
			}
			if (nextFragment != null)
			{
				SupportFragmentManager.PopBackStack();
				var transaction = SupportFragmentManager.BeginTransaction();
				transaction.Replace(Resource.Id.content_frame, nextFragment);
				transaction.Commit();
			}
		}

		// Logs the click, then offers a plain-text subject and body through a system chooser.
		void Share()
		{
			Helpers.AnalyticsSDkHelper.Instance.LogEvent("share_selmetia_clicked");
			var intent = new Intent(Intent.ActionSend);
			intent.SetType("text/plain");
			intent.PutExtra(Intent.ExtraSubject, GetString(Resource.String.Share_Subject));
			intent.PutExtra(Intent.ExtraText, GetString(Resource.String.Share_text));
			StartActivity(Intent.CreateChooser(intent, GetString(Resource.String.Share_chooser_title)));
		}

		// Saves the checked item so that OnCreate can restore it in the bundle branch.
		protected override void OnSaveInstanceState(Bundle outstate)
		{
			base.OnSaveInstanceState(outstate);
			outstate.PutInt(NAV_ITEM_ID, mNavItemId);
		}

		// Calls the intake fragment's result handler directly with RequestUpdateIntake and result
		// code 0, the same path an intake result takes; it does nothing when another fragment is
		// shown.
		public void RefreshIntakeOverview()
		{
			var fragment = SupportFragmentManager.FindFragmentById(Resource.Id.content_frame);
			if (fragment is IntakeOverviewFragment)
			{
				fragment.OnActivityResult(RequestUpdateIntake, 0, null);
			}
		}

		// Each request code is forwarded only when the current fragment is the expected type; for
		// example RequestCodeScan (13) reaches only MyProductsFragment, and RequestOrderMedicine
		// calls RefreshAfterOrder instead. The base handler is called afterwards in every case.
		protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
			var fragment = SupportFragmentManager.FindFragmentById(Resource.Id.content_frame);

			if (requestCode == RequestUpdateIntake || requestCode == RequestUpdateStock)
			{
				if(fragment is IntakeOverviewFragment)
				{
					fragment.OnActivityResult(requestCode, (int)resultCode, data);
				}
			}
			else if (requestCode == RequestOrderMedicine)
			{
				if(fragment is PharmacyFragment)
				{
					(fragment as PharmacyFragment).RefreshAfterOrder();
				}
			}
			else if (requestCode == RequestMedicineListUpdate)
			{
				if(fragment is IntakeOverviewFragment)
				{
					fragment.OnActivityResult(requestCode, (int)resultCode, data);
				}
			}
			else if (requestCode == RequestUpdateDiary)
			{
				if(fragment is ProfileFragment)
				{
					fragment.OnActivityResult(requestCode, (int)resultCode, data);
				}
			}
			else if (requestCode == RequestCodeScan)
			{
				if(fragment is MyProductsFragment)
				{
					fragment.OnActivityResult(requestCode, (int)resultCode, data);
				}
			}
			base.OnActivityResult(requestCode, resultCode, data);
		}


		// MainFragment is added with Add rather than Replace, and only while the frame is empty,
		// so a second call from StartFirstFragment after HandlePush already installed a fragment
		// does nothing.
		void InitFragment()
		{
			RunOnUiThread(() =>
			{
				if (MainFragment != null)
				{
					if (SupportFragmentManager.FindFragmentById(Resource.Id.content_frame) == null)
					{
						var current = MainFragment;
						var transaction = SupportFragmentManager.BeginTransaction();
						transaction.Add(Resource.Id.content_frame, current);
						transaction.CommitAllowingStateLoss();
					}
				}
			});
		}

		// OnActivityResult compares against these codes, so their values must stay distinct; 0 is
		// also the code HandleNotificationIntent uses when it starts activities.
		public const int RequestUpdateIntake = 0;
		public const int RequestOrderMedicine = 1;
		public const int RequestMedicineListUpdate = 2;
		public const int RequestPlayServices = 3;
		public const int RequestUpdateDiary = 4;
		public const int RequestUpdateLabMeasurements = 5;
		public const int RequestUpdateLabMeasurementInstances = 6;
		public const int RequestUpdateDiaryEntryImages = 7;
		public const int RequestUpdateDiaryEntryAudio = 8;
		public const int RequestUpdateDiaryEntryTags = 9;
		public const int RequestUpdateDiaryEntryMedicines = 10;
		public const int RequestUpdatePharmacyView = 11;
		public const int RequestContextualCardUpdate = 12;
		public const int RequestCodeScan = 13;
		public const int RequestUpdateStock = 14;

		// On a successful remote config fetch, the fetched values are activated and the config
		// group is logged; the other task callbacks only log.
		public void OnSuccess(Java.Lang.Object result)
		{
			Android.Util.Log.Debug("RemoteConfig", "FireBaseFetch Success");
			FirebaseRemoteConfig.Instance.ActivateFetched();
			RemoteconfigHelper.LogRemoteconfigGroup();
		}

		public void OnComplete(Android.Gms.Tasks.Task task)
		{
			Android.Util.Log.Debug("RemoteConfig", "FireBaseFetch Complete");
		}

		public void OnCanceled()
		{
			Android.Util.Log.Error("RemoteConfig", "FireBaseFetch canceled ");
		}

		public void OnFailure(Java.Lang.Exception e)
		{
			Android.Util.Log.Error("RemoteConfig", "FireBaseFetch Failed " + e?.ToString());
		}

		// Falls back to the home fragment only when nothing, such as a pharmacy push, has set
		// MainFragment yet.
		private void StartFirstFragment()
		{
            if (MainFragment == null)
			{
				MainFragment = new HomeFragment();
				InitFragment();
			}
		}

		// Kept up to date by the drawer open and close callbacks and read by OnDrawerStateChanged.
		private bool drawerOpen = false;
		public void OnDrawerClosed(View drawerView)
		{
			drawerOpen = false;
		}

		public void OnDrawerOpened(View drawerView)
		{
			drawerOpen = true;
		}

		public void OnDrawerSlide(View drawerView, float slideOffset)
		{
			
		}

		// A settling state while the drawer is still marked closed is taken as the drawer opening
		// and logged as hamburger_clicked; settling while it closes is skipped because drawerOpen
		// is still true then.
		public void OnDrawerStateChanged(int newState)
		{
			if(newState == DrawerLayout.StateSettling && !drawerOpen)
				Helpers.AnalyticsSDkHelper.Instance.LogEvent("hamburger_clicked");
		}
	}

}
