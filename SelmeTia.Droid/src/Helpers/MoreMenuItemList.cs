/*
 * Routes taps in a more menu to actions. Each list holds its items and a MenuType, and OnClick
 * picks the tapped item by position and dispatches to the simple, module or developer-option
 * handler for that type. Simple items open web pages, activities, share and store intents, or
 * drive a tap counter that unlocks developer options. Module items open a content module for a
 * result. Developer items switch API endpoints, copy values or open a dashboard. The counter, the
 * last toast and the endpoint dialog's views are instance fields, so they last across clicks on
 * the same list object.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using SelmeTia.Droid.Components.Generic.Activities;
using SelmeTia.Droid.Components.Intake.Activities;
using SelmeTia.Droid.Components.More.Modules;
using SelmeTia.Droid.Components.More.MoreMenu;
using SelmeTia.Models.Helpers;
using SelmeTia.Models.UserDB;
using SelmeTia.Services;
using SelmeTia.Util;
using Android.Net;
using SelmeTia.Droid.Components.Medicine.Medipedia;
using SelmeTia.Droid.Components.Pharmacy;
using SelmeTia.Droid.Components.Dashboard;
using SelmeTia.Droid.Components.More.Security;

namespace SelmeTia.Droid.Helpers
{
    public class MoreMenuItemList
    {
        public enum MenuType
        {
            Simple,
            Modules,
            DeveloperOptions
        }

        /// <summary>
        /// Request code passed to StartActivityForResult when a content module is opened, so the
        /// fragment's result handling can tell that return apart.
        /// </summary>
        public const int MORE_MENU_UPDATE = 1337;
        private string _menuTitle;

        /// <summary>
        /// A list is built with a single MenuType, which decides how every item in it reacts to a
        /// tap.
        /// </summary>
        public MoreMenuItemList(string menuTitle, List<MoreMenuItem> menuItems, MenuType type)
        {
            _menuTitle = menuTitle;
            _menuItems = menuItems;
            _type = type;
        }

        MenuType _type;

        public MenuType Type
        {
            get { return _type; }
        }

        public string MenuTitle
        {
            get { return _menuTitle; }
        }

        List<MoreMenuItem> _menuItems;

        public List<MoreMenuItem> MenuItems
        {
            get { return _menuItems; }
        }

        /// <summary>
        /// Signature matches OnClick, so OnClick can be supplied wherever this delegate is
        /// expected.
        /// </summary>
        public delegate void OnMenuItemClick(Context context, Android.Support.V4.App.Fragment fragment, int position);

        /// <summary>
        /// Looks up the tapped item by its position, which must lie within MenuItems or the indexer
        /// throws. It then dispatches on the list's type rather than on the item's target.
        /// </summary>
        public void OnClick(Context context, Android.Support.V4.App.Fragment fragment, int position)
        {
            var menuItem = _menuItems[position];

            switch (Type)
            {
                case MenuType.Simple:
                    {
                        OnSimpleClick(context, fragment, menuItem);
                        break;
                    }
                case MenuType.Modules:
                    {
                        OnModuleClick(context, fragment, menuItem);
                        break;
                    }
                case MenuType.DeveloperOptions:
                    {
                        OnDeveloperOptionClick(context, fragment, menuItem);
                        break;
                    }
            }
        }

        /// <summary>
        /// Taps on the version entry add up here for as long as this list object lives; only the
        /// dialogs' Nee buttons reset the count.
        /// </summary>
        int devOptionClickCount = 0;
        /// <summary>
        /// With a bound of 10 and a goal of 16, taps 11 to 15 show a countdown toast and tap 16
        /// opens the dialog.
        /// </summary>
        const int DEV_OP_CLICKS = 16;
        const int DEV_OP_BOUND = 10;
        /// <summary>
        /// Kept so that a new countdown toast can cancel the previous one instead of stacking on
        /// it.
        /// </summary>
        Toast devOptionToast = null;

        /// <summary>
        /// Runs the action for a plain menu item by testing its target against each supported value
        /// in turn; targets with no branch do nothing.
        /// </summary>
        void OnSimpleClick(Context context, Android.Support.V4.App.Fragment fragment, MoreMenuItem item)
        {
            var target = item.Target;

            if (target == MoreMenuItem.MenuItemTarget.About)
            {
                ShowWebView(fragment, "https://selmetia.nl/over-selmetia/?utm_campaign=inapp&utm_medium=app&utm_source=selmetia_v1", context.GetString(Resource.String.AppResources__about));
            }
            else if (target == MoreMenuItem.MenuItemTarget.OnlineLogin)
            {
                LaunchActivity(fragment, typeof(OnlineLoginActivity));
            }
            else if (target == MoreMenuItem.MenuItemTarget.Medipedia)
            {
                // Opens the encyclopedia activity with FromMedicat set to false, started through
                // the fragment.
                var i = new Intent(context, typeof(MediPediaActivity));
                i.PutExtra("FromMedicat", false);
                LaunchActivity(fragment, i);
            }
            else if (target == MoreMenuItem.MenuItemTarget.Share)
            {
                // Builds a plain-text send intent with a localized subject and body, and wraps it
                // in a chooser so the user picks the sharing app.
                Intent sendIntent = new Intent();
                sendIntent.SetAction(Intent.ActionSend);
                sendIntent.SetType("text/plain");
                sendIntent.PutExtra(Intent.ExtraSubject, context.GetString(Resource.String.CouldYouUseSelmeTia_Title));
                sendIntent.PutExtra(Intent.ExtraText, context.GetString(Resource.String.CouldYouUseSelmeTia_Text));
                fragment.StartActivity(Intent.CreateChooser(sendIntent, context.GetString(Resource.String.CouldYouUseSelmeTia_ShareResource)));
            }
            else if (target == MoreMenuItem.MenuItemTarget.Donate)
            {
                // The event is logged before the external view intent is started.
                AnalyticsSDkHelper.Instance.LogEvent("donate_clicked");

                var intent = new Intent(Intent.ActionView);
                intent.SetData(Android.Net.Uri.Parse("https://bit.ly/2Awd3RS"));
                fragment.StartActivity(intent);
            }
            else if (target == MoreMenuItem.MenuItemTarget.PharmacyService)
            {
                // The same location parameter goes with the analytics event and into the landing
                // page address shown in the web view.
                AnalyticsSDkHelper.Instance.LogEvent("pharmacy_service_advert_clicked", null, new Dictionary<string, string>() { { "location", "meer_menu" } });
                ShowWebView(fragment, SharedFirebaseConfigService.Instance.GenerateLandingPageUrl("more_menu", null, new Dictionary<string, string>() { { "location", "meer_menu" } }), "SelmeTia Apotheek");
            }
            else if (target == MoreMenuItem.MenuItemTarget.PrivacySettings)
            {
                LaunchActivity(fragment, typeof(SelmeTia.Droid.Components.Generic.Activities.PrivacyActivity));
            }
            else if (target == MoreMenuItem.MenuItemTarget.PincodeSettings)
            {
                // Goes through the lock-screen helper instead of opening the settings directly,
                // passing the pincode-settings target constant.
                SecurityHelper security = new SecurityHelper();
                security.NavigateToActivityThroughLock(context, PincodeActivity.TARGET_PINCODE_SETTINGS);
            }
            else if (target == MoreMenuItem.MenuItemTarget.NotificationSettings)
            {
                LaunchActivity(fragment, typeof(NotificationActivity));
            }
            else if (target == MoreMenuItem.MenuItemTarget.SubscribePharmacy)
            {
                Intent intent = new Intent(context, typeof(PharmacySubscriptionActivity));
                fragment.StartActivity(intent);
            }
            else if (target == MoreMenuItem.MenuItemTarget.Rate)
            {
                AnalyticsSDkHelper.Instance.LogEvent("rate_selmetia_tapped");

                // Opens the store listing through a view intent on a store details URI.
                var intent = new Intent(Intent.ActionView);
                intent.SetData(Android.Net.Uri.Parse("market://details?id=nl.gartaNia.selmeTia"));
                fragment.StartActivity(intent);
            }
            else if (target == MoreMenuItem.MenuItemTarget.About)
            {
                ShowWebView(fragment, "https://selmetia.nl/over-selmetia/?utm_campaign=inapp&utm_medium=app&utm_source=selmetia_v1", context.GetString(Resource.String.AppResources__about));
            }
            else if (target == MoreMenuItem.MenuItemTarget.Website)
            {
                ShowWebView(fragment, "https://selmetia.nu", "SelmeTia website");
            }
            else if (target == MoreMenuItem.MenuItemTarget.PrivacyDeclaration)
            {
                ShowWebView(fragment, "https://selmetia.nl/privacy?utm_campaign=inapp&utm_medium=app&utm_source=selmetia_v1", context.GetString(Resource.String.AppResources__privacy));
            }
            else if (target == MoreMenuItem.MenuItemTarget.Disclaimer)
            {
                ShowWebView(fragment, "https://selmetia.nl/disclaimer?utm_campaign=inapp&utm_medium=app&utm_source=selmetia_v1", context.GetString(Resource.String.AppResources__disclaimer));
            }
            else if (target == MoreMenuItem.MenuItemTarget.FAQ)
            {
                ShowWebView(fragment, "https://selmetia.nu/static/veelgestelde-vragen-android?utm_campaign=inapp&utm_medium=app&utm_source=selmetia_v1", context.GetString(Resource.String.AppResources__faq));
            }
            else if (target == MoreMenuItem.MenuItemTarget.SelmeTiaVersion)
            {
                // For example, tap 11 shows a toast counting 5 more taps and tap 15 shows 1. Each
                // toast is built on the UI thread and replaces any earlier one.
                devOptionClickCount++;
                if (devOptionClickCount > DEV_OP_BOUND && devOptionClickCount < DEV_OP_CLICKS)
                {
                    fragment.Activity.RunOnUiThread(() =>
                    {
                        if (devOptionToast != null)
                            devOptionToast.Cancel();
                        devOptionToast = Toast.MakeText(fragment.Activity, "Klik nog " + (DEV_OP_CLICKS - devOptionClickCount).ToString() + " keer om developer options te activeren.", ToastLength.Short);
                        devOptionToast.Show();
                    });
                }

                // Only the exact 16th tap opens the dialog. After Ja the count is not reset, so
                // later taps go past 16 and do nothing until a Nee resets it.
                if (devOptionClickCount == DEV_OP_CLICKS)
                {
                    ShowActivateDeveloperOptionsDialog(context, fragment);
                }
            }
            else if (target == MoreMenuItem.MenuItemTarget.GettingStarted)
            {
                LaunchActivity(fragment, typeof(TourActivity));
            }
            else if (target == MoreMenuItem.MenuItemTarget.StartIntakeTour)
            {
                // Builds a deep link from the scheme path, the tour action's enum name and the
                // force-tour query parameter. LaunchActivity turns it into a view intent, and the
                // tour start is logged afterwards.
                var uriString = "selmetia://intake/historyWeekSchedule/" + RetentionActionEnum.ShowAppHistoryWeekScheduleTour.ToString() + "?" + MoreMenuHelper.FORCE_TOUR_PARAMETER;
                LaunchActivity(fragment, typeof(SelmeTiaActivity), uriString);

                Fb.Log("more_tour", null, new Dictionary<string, string>() { { "tour", "intakes" } });
            }
            else if (target == MoreMenuItem.MenuItemTarget.StartProfileTour)
            {
                // Same as the intake tour, but the path comes from AppUri for the pharmacy
                // section.
                var uriString = AppUri.EnumToPath(PathOptions.Pharmacy) + "/" + RetentionActionEnum.ShowAppPharmacyTour.ToString() + "?" + MoreMenuHelper.FORCE_TOUR_PARAMETER;
                LaunchActivity(fragment, typeof(SelmeTiaActivity), uriString);

                Fb.Log("more_tour", null, new Dictionary<string, string>() { { "tour", "profile" } });
            }
        }

        /// <summary>
        /// Chooses which dialog to show from the developer options state kept by MoreMenuHelper.
        /// </summary>
        void ShowActivateDeveloperOptionsDialog(Context context, Android.Support.V4.App.Fragment fragment)
        {
            if (MoreMenuHelper.Instance.IsDevOptionsOn(context))
            {
                ShowDeveloperOptionsAlreadyOnDialog(fragment);
            }

            else
            {
                ShowDeveloperOptionsNotYetOnDialog(fragment);
            }
        }

        /// <summary>
        /// Built on the UI thread and not cancelable, so back or an outside tap cannot dismiss it
        /// and the user must answer. Ja asks the SimpleMenuFragment to turn the options on; Nee
        /// clears the counter and toast so the 16-tap sequence starts over.
        /// </summary>
        void ShowDeveloperOptionsNotYetOnDialog(Android.Support.V4.App.Fragment fragment)
        {
            fragment.Activity.RunOnUiThread(() =>
            {
                Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder(fragment.Activity);
                builder.SetMessage("Wil je de developer opties van SelmeTia activeren?")
                    .SetTitle("Developer options activeren")
                    .SetPositiveButton("Ja", delegate
                    {
                        (fragment as SimpleMenuFragment).ActivateDeveloperOptions(true);
                    })
                    .SetNegativeButton("Nee", delegate
                    {
                        devOptionClickCount = 0;
                        devOptionToast = null;
                    });
                builder.SetCancelable(false)
                    .Show();
            });
        }

        /// <summary>
        /// Ja turns the options off and also clears the custom API flag on LocalDefaults; Nee
        /// resets the tap sequence as in the other dialog.
        /// </summary>
        void ShowDeveloperOptionsAlreadyOnDialog(Android.Support.V4.App.Fragment fragment)
        {
            fragment.Activity.RunOnUiThread(() =>
            {
                Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder(fragment.Activity);
                builder.SetMessage("Developer options staan al aan, wil je ze deactiveren?")
                    .SetTitle("Developer options")
                    .SetPositiveButton("Ja", delegate
                    {
                        (fragment as SimpleMenuFragment).ActivateDeveloperOptions(false);
                        LocalDefaults.Instance.CustomApiEnabled = false;
                    })
                    .SetNegativeButton("Nee", delegate
                    {
                        devOptionClickCount = 0;
                        devOptionToast = null;
                    });
                builder.SetCancelable(false)
                    .Show();
            });
        }

        /// <summary>
        /// Opens the content module named by the item's ModuleId entry; a missing key throws
        /// KeyNotFoundException. The result comes back with the request code MORE_MENU_UPDATE.
        /// </summary>
        void OnModuleClick(Context context, Android.Support.V4.App.Fragment fragment, MoreMenuItem item)
        {
            Intent intent = new Intent(context, typeof(ContentModuleActivity));

            intent.PutExtra("ModuleId", item.Data["ModuleId"]);

            fragment.StartActivityForResult(intent, MORE_MENU_UPDATE);
        }

        /// <summary>
        /// Developer items are dispatched on their target like simple items; targets not listed
        /// here do nothing.
        /// </summary>
        void OnDeveloperOptionClick(Context context, Android.Support.V4.App.Fragment fragment, MoreMenuItem item)
        {
            var target = item.Target;
            if (target == MoreMenuItem.MenuItemTarget.SwitchEndpoint)
            {
                ShowEndpointDialog(context, fragment);
            }
            else if (target == MoreMenuItem.MenuItemTarget.CopyToClipboard)
            {
                // Puts the item's clip entry on the system clipboard as plain text labelled with
                // its title, then confirms with a toast on the UI thread. A missing clip key
                // throws.
                var cm = (ClipboardManager)context.GetSystemService(Context.ClipboardService);
                var rtf = ClipData.NewPlainText(item.Title, item.Data["clip"]);
                cm.PrimaryClip = rtf;

                fragment.Activity.RunOnUiThread(() =>
                {
                    Toast.MakeText(context, item.Title + " was copied to clipboard ", ToastLength.Short).Show();
                });
            }
            else if (target == MoreMenuItem.MenuItemTarget.Dashboard)
            {
                LaunchActivity(fragment, typeof(DashboardActivity));
            }
        }

        /// <summary>
        /// Every web page goes through AppUriHandler with the fixed request code 993 and the given
        /// title.
        /// </summary>
        void ShowWebView(Android.Support.V4.App.Fragment fragment, string url, string title)
        {
            AppUriHandler.StartActivityForResult(fragment, url, 993, title);
        }

        /// <summary>
        /// Starts the activity from the fragment's activity. When a URI string is given, the intent
        /// becomes a view action that carries that URI as its data.
        /// </summary>
        void LaunchActivity(Android.Support.V4.App.Fragment parentFragment, Type activityType, string uriString = null)
        {
            Intent intent = new Intent(parentFragment.Activity, activityType);
            if (uriString != null)
            {
                intent.SetAction(Intent.ActionView);
                var uri = Android.Net.Uri.Parse(uriString);
                intent.SetData(uri);
            }
            parentFragment.Activity.StartActivity(intent);
        }

        /// <summary>
        /// This overload starts the prepared intent from the fragment itself.
        /// </summary>
        void LaunchActivity(Android.Support.V4.App.Fragment parentFragment, Intent intent)
        {
            parentFragment.StartActivity(intent);
        }

        /// <summary>
        /// Shows the endpoint form and fills it from LocalDefaults. The OK handler reads the view
        /// fields assigned further down; this works because the handler runs only on a later tap,
        /// after Show has returned and the views have been found.
        /// </summary>
        void ShowEndpointDialog(Context context, Android.Support.V4.App.Fragment fragment)
        {
            var defaults = LocalDefaults.Instance;

            Android.Support.V7.App.AlertDialog.Builder builder = new Android.Support.V7.App.AlertDialog.Builder(context);
            builder.SetView(Resource.Layout.onlineApi);
            builder.SetNegativeButton("Annuleer", delegate {});
            builder.SetPositiveButton(AppResources.DialogOk, delegate
            {
                // For example, choosing Beta at position 1 stores 2 under the endpoint preference
                // key.
                var selected = endpointSpinner.SelectedItemPosition + 1; // conversion cause items are index 0- 2
                DefaultPreferenceManager.Put(context, "PREFS_KEY_ENDPOINT_SWITCHING_API", selected);

                // An empty field stores null, which clears any earlier custom value. The custom
                // API is then switched on and saved whatever was entered.
                defaults.CustomApiUrl = etUrl.Text.Length > 0 ? etUrl.Text : null;
                defaults.CustomApiId = etOauthId.Text.Length > 0 ? etOauthId.Text : null;
                defaults.CustomApiSecret = etOauthSecret.Text.Length > 0 ? etOauthSecret.Text : null;
                defaults.CustomApiEnabled = true;
                defaults.Save();

                (fragment as SimpleMenuFragment).SetMenuContent();

                // After the menu refresh, a dialog that has no buttons and cannot be cancelled is
                // shown over it.
                new Android.App.AlertDialog.Builder(context).SetMessage("kill it").SetCancelable(false).Show();
            });
            // The layout passed to SetView is inflated when the dialog is shown, so the views are
            // looked up only after Show.
            Android.Support.V7.App.AlertDialog alert = builder.Show();

            endpointSpinner = alert.FindViewById<Spinner>(Resource.Id.devOpOnlineSpinner);
            var spinnerArrayAdapter = new ArrayAdapter(context, Android.Resource.Layout.SimpleSpinnerItem, new string[] { "Alpha", "Beta", "Live" });
            endpointSpinner.Adapter = spinnerArrayAdapter;
            // The reverse of the mapping on OK: if the current API version converts to 3, position
            // 2, Live, is selected.
            endpointSpinner.SetSelection((int)AppVersionConstants.CurrentAppApiVersion - 1);

            etUrl = alert.FindViewById<EditText>(Resource.Id.devOpOnlineApi);
            // Each field is filled only when a stored value exists; otherwise it keeps its initial
            // text.
            if(defaults.CustomApiUrl != null)
                etUrl.Text = defaults.CustomApiUrl;
            
            etOauthId = alert.FindViewById<EditText>(Resource.Id.devOpOnlineId);
            if(defaults.CustomApiId != null)
                etOauthId.Text = defaults.CustomApiId;
            etOauthSecret = alert.FindViewById<EditText>(Resource.Id.devOpOnlieSecret);
            if(defaults.CustomApiSecret != null)
                etOauthSecret.Text = defaults.CustomApiSecret;
                
        }


        /// <summary>
        /// Shared between ShowEndpointDialog and its OK handler; each opening of the dialog
        /// replaces them with that dialog's views.
        /// </summary>
        Spinner endpointSpinner;
        EditText etUrl;
        EditText etOauthId;
        EditText etOauthSecret;
    }
}
