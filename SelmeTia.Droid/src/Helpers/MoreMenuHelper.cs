/*
 * Builds the sections of the "more" screen. GetSegment maps each MoreMenuSegment to a builder that
 * returns a freshly made MoreMenuItemList with a title, an item list and a menu type. Each item
 * carries a label, an optional subtitle, a drawable id or -1, a target and an optional parameter
 * dictionary that the tap handler receives. Several sections depend on outside state: the remote
 * advertising flag for the page, the stored content modules, the remote config group, the FCM
 * token saved by FcmHelper and the API username. Whether the developer options are visible is
 * stored as a boolean in the default shared preferences.
 */
using Android.Content;
using Android.OS;
using SelmeTia.Api;
using SelmeTia.Models.UserDB;
using SelmeTia.Services;
using SelmeTia.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Preferences;
using Android.App;

namespace SelmeTia.Droid.Helpers
{
    /// <summary>
    /// Use cases for the more menu, create the entries that are shown on the screen
    /// </summary>
    public class MoreMenuHelper
    {
        static readonly object locker = new object();
        /// <summary>
        /// Produces a query fragment of the form key=true, built from AppUri.Query.ForceTour.
        /// </summary>
        public static string FORCE_TOUR_PARAMETER = $"{AppUri.Query.ForceTour}=true";

        /// <summary>
        /// Key of the boolean in the default shared preferences that shows or hides the developer
        /// options.
        /// </summary>
        private const string PREF_KEY_SHOW_DEV = "PREF_KEY_SHOW_DEV";

        private static MoreMenuHelper _instance;
        /// <summary>
        /// The lock makes the lazy creation happen at most once across threads.
        /// </summary>
        public static MoreMenuHelper Instance
        {
            get
            {
                lock (locker)
                {
                    if (_instance == null)
                    {
                        _instance = new MoreMenuHelper();
                    }
                    return _instance;
                }
            }
        }

        public enum MoreMenuSegment
        {
            MoreFunctionality,
            Modules,
            Settings,
            PharmacySubscription,
            AboutSelmeTia,
            DeveloperOptions,
        }

        public bool IsDevOptionsOn(Context context)
        {
            // Returns false when the flag was never written.
            return PreferenceManager.GetDefaultSharedPreferences(context).GetBoolean(PREF_KEY_SHOW_DEV, false);
        }

        public void SetDevOptions(Context context, bool setOn)
        {
            // Commit writes synchronously and returns only after the change is stored.
            PreferenceManager.GetDefaultSharedPreferences(context).Edit().PutBoolean(PREF_KEY_SHOW_DEV, setOn).Commit();
        }

        /// <summary>
        /// pageName is used only by the MoreFunctionality segment; any enum value not listed throws
        /// NotSupportedException.
        /// </summary>
        public MoreMenuItemList GetSegment(Context context, MoreMenuSegment segment, string pageName)
        {
            switch (segment)
            {
                case MoreMenuSegment.MoreFunctionality:
                    return CreateMoreFunctionalityList(context, pageName);

                case MoreMenuSegment.Modules:
                    return CreateModulesList(context);

                case MoreMenuSegment.Settings:
                    return CreateSettingsList(context);

                case MoreMenuSegment.PharmacySubscription:
                    // The PharmacySubscription segment is built by CreateFeedbackList, so its
                    // title comes from more_title_feedback.
                    return CreateFeedbackList(context);

                case MoreMenuSegment.DeveloperOptions:
                    return CreateDeveloperOptionsList(context);

                case MoreMenuSegment.AboutSelmeTia:
                    return CreateAboutSelmeTiaList(context);

                default:
                    throw new NotSupportedException();
            }
        }

        private MoreMenuItemList CreateMoreFunctionalityList(Context context, string pageName)
        {
            var items = new List<MoreMenuItem>();

            // The pharmacy service entry appears only when advertising is enabled for this page,
            // while sharing is always present, so the list has one or two items.
            if (SharedFirebaseConfigService.Instance.IsAdvertisingEnabled(pageName))
            {
                items.Add(new MoreMenuItem(AppResources.PharmacyServiceButtonTitle, null, Resource.Drawable.icon_begeleid_zelfzorg, MoreMenuItem.MenuItemTarget.PharmacyService, null));
            }

            items.Add(new MoreMenuItem(AppResources.ShareSelmeTiaTitle, null, Resource.Drawable.icon_share, MoreMenuItem.MenuItemTarget.Share, null));

            return new MoreMenuItemList(context.GetString(Resource.String.more_title_more_functionality), items, MoreMenuItemList.MenuType.Simple);
        }

        private MoreMenuItemList CreateModulesList(Context context)
        {
            var items = new List<MoreMenuItem>();


            // Yields one item per stored module, in the order GetAll returns them; with no modules
            // the section still has its title but no items.
            var modules = ContentModule.GetAll().ToList();

            foreach (var module in modules)
            {
                // The module id travels with the item so the tap handler knows which module was
                // chosen.
                var params_ = new Dictionary<string, string>() { { "ModuleId", module.Id } };
                // The subtitle shows the module's current state, picking the positive or negative
                // string from IsOn; -1 is passed in place of a drawable id.
                items.Add(new MoreMenuItem(module.Title, module.IsOn ? context.GetString(Resource.String.module_positive_state) : context.GetString(Resource.String.module_negative_state), -1, MoreMenuItem.MenuItemTarget.ModuleItem, params_));
            }

            return new MoreMenuItemList(context.GetString(Resource.String.more_title_modules), items, MoreMenuItemList.MenuType.Modules);
        }

        private MoreMenuItemList CreateSettingsList(Context context)
        {
            var items = new List<MoreMenuItem>();

            items.Add(new MoreMenuItem(context.GetString(Resource.String.more_title_privacy), null, Resource.Drawable.icon_privacy, MoreMenuItem.MenuItemTarget.PrivacySettings, null));
            items.Add(new MoreMenuItem(context.GetString(Resource.String.more_title_notifications), null, Resource.Drawable.icon_notification, MoreMenuItem.MenuItemTarget.NotificationSettings, null));
            items.Add(new MoreMenuItem(context.GetString(Resource.String.more_title_pincode), null, Resource.Drawable.icon_pincode, MoreMenuItem.MenuItemTarget.PincodeSettings, null));

            return new MoreMenuItemList(context.GetString(Resource.String.more_title_settings), items, MoreMenuItemList.MenuType.Simple);
        }


        private MoreMenuItemList CreateFeedbackList(Context context)
        {
            var items = new List<MoreMenuItem>();

            items.Add(new MoreMenuItem(context.GetString(Resource.String.more_title_pharmacy_subscription), null, Resource.Drawable.icon_subscribe_pharmacy, MoreMenuItem.MenuItemTarget.SubscribePharmacy, null));
            items.Add(new MoreMenuItem(context.GetString(Resource.String.more_title_rate), null, Resource.Drawable.icon_star, MoreMenuItem.MenuItemTarget.Rate, null));

            return new MoreMenuItemList(context.GetString(Resource.String.more_title_feedback), items, MoreMenuItemList.MenuType.Simple);
        }

        private MoreMenuItemList CreateAboutSelmeTiaList(Context context)
        {
            var items = new List<MoreMenuItem>();

            items.Add(new MoreMenuItem(context.GetString(Resource.String.more_title_getting_started), null, Resource.Drawable.icon_getting_started, MoreMenuItem.MenuItemTarget.GettingStarted, null));
            items.Add(new MoreMenuItem(context.GetString(Resource.String.more_title_about), null, Resource.Drawable.icon_about, MoreMenuItem.MenuItemTarget.About, null));
            items.Add(new MoreMenuItem(context.GetString(Resource.String.more_title_faq), null, Resource.Drawable.icon_faq, MoreMenuItem.MenuItemTarget.FAQ, null));
            items.Add(new MoreMenuItem(context.GetString(Resource.String.more_title_privacy_declaration), null, Resource.Drawable.icon_launch, MoreMenuItem.MenuItemTarget.PrivacyDeclaration, null));
            items.Add(new MoreMenuItem(context.GetString(Resource.String.more_title_disclaimer), null, Resource.Drawable.icon_privacy, MoreMenuItem.MenuItemTarget.Disclaimer, null));
            // The remote config group is appended to the version text; for example, app version
            // 1.0 and group test give "1.0(RC group: test)".
            var remoteconfigGroupName = RemoteconfigHelper.GetStringConfig("remoteconfig_group");
            items.Add(new MoreMenuItem(context.GetString(Resource.String.more_title_app_version), $"{LocalDefaults.Instance.AppVersion}(RC group: {remoteconfigGroupName})", -1, MoreMenuItem.MenuItemTarget.SelmeTiaVersion, null));
            // The list title reuses more_title_about, the same string as the About item.
            return new MoreMenuItemList(context.GetString(Resource.String.more_title_about), items, MoreMenuItemList.MenuType.Simple);
        }

        private MoreMenuItemList CreateDeveloperOptionsList(Context context)
        {
            var items = new List<MoreMenuItem>();

            // List is filled each time it's asked, simpler 
            items.Add(new MoreMenuItem(context.GetString(Resource.String.more_title_switch_endpoint), CurrentApiVersionAsString(), Resource.Drawable.icon_explore, MoreMenuItem.MenuItemTarget.SwitchEndpoint, null));

            // Reads the token FcmHelper stores after a successful registration; when none has been
            // saved, the fallback text is copied instead.
            var fcmTokenParams = new Dictionary<string, string>() { { "clip", Application.Context.GetSharedPreferences("MyApp", FileCreationMode.Private).GetString(FcmHelper.KEY_SELMETIA_PUSH_TOKEN, "Geen token beschikbaar") } };
            items.Add(new MoreMenuItem("GCM token", "Copy to clipboard", Resource.Drawable.icon_copy_clipboard, MoreMenuItem.MenuItemTarget.CopyToClipboard, fcmTokenParams));

            // The "clip" value is the text that the CopyToClipboard target copies.
            var apiUserNameParams = new Dictionary<string, string>() { { "clip", MedApi.Username } };
            items.Add(new MoreMenuItem("Api Username", "Copy to clipboard", Resource.Drawable.icon_copy_clipboard, MoreMenuItem.MenuItemTarget.CopyToClipboard, apiUserNameParams));
            // Shows the numeric version code as its subtitle, with target None.
            items.Add(new MoreMenuItem("Version code", LocalDefaults.Instance.AppVersionCode.ToString(), Resource.Drawable.icon_explore, MoreMenuItem.MenuItemTarget.None, apiUserNameParams));

            items.Add(new MoreMenuItem(context.GetString(Resource.String.dashboard), null, Resource.Drawable.icon_subscribe_pharmacy, MoreMenuItem.MenuItemTarget.Dashboard, null));

            return new MoreMenuItemList(context.GetString(Resource.String.more_title_developer_options), items, MoreMenuItemList.MenuType.DeveloperOptions);
        }

        /// <summary>
        /// Reports the API version the app is currently set to use, as shown on the switch endpoint
        /// item.
        /// </summary>
        private string CurrentApiVersionAsString()
        {
            return ApiVersionToString(AppVersionConstants.CurrentAppApiVersion);
        }


        private string ApiVersionToString(ApiVersion version)
        {
            // Default and any value not listed both map to "Default".
            switch (version)
            {
                case ApiVersion.Alpha:
                    return "Alpha";

                case ApiVersion.Beta:
                    return "Beta";

                case ApiVersion.Live:
                    return "Live";

                case ApiVersion.Default:
                default:
                    return "Default";
            }
        }

    }
}
