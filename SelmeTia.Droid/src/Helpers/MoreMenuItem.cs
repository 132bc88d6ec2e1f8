/*
 * Read-only holder for one entry in the more menu. It carries a display title, subtitle and icon
 * resource. It also carries a target that tells the owning list which action to run, and an
 * optional string dictionary for per-item values such as a module id or text to copy.
 */
using System.Collections.Generic;
using Android.Graphics;
using Android.Util;
using Android.Widget;
using SelmeTia.Droid.Components.More.MoreMenu;
using SelmeTia.Models.Helpers;
using SelmeTia.Util;

namespace SelmeTia.Droid.Helpers
{
    public class MoreMenuItem
    {
        /// <summary>
        /// MoreMenuItemList compares an item's target against these values to choose what a tap
        /// does; None is the constructor default.
        /// </summary>
        public enum MenuItemTarget
        {
            None,
            ModuleItem,
            OnlineLogin,
            Report,
            Insights,
            Medipedia,
            Share,
            Donate,
            PharmacyService,
            PrivacySettings,
            PincodeSettings,
            NotificationSettings,
            SubscribePharmacy,
            SendAppInfo,
            Rate,
            Survey,
            About,
            Website,
            PrivacyDeclaration,
            Disclaimer,
            FAQ,
            SelmeTiaVersion,
            SelmeTiaDbVersion,
            SwitchEndpoint,
            URL,
            CopyToClipboard,
            Dashboard,
            GettingStarted,
            SendTestlabData,
            StartIntakeTour,
            StartProfileTour,
            GoToYoutube,
        }

        /// <summary>
        /// Every argument is optional. The icon id defaults to -1 when none is given, and data
        /// stays null unless passed, so readers of Data must expect null.
        /// </summary>
        public MoreMenuItem(string title = null, string subTitle = null, int iconResId = -1, MenuItemTarget target = MenuItemTarget.None, Dictionary<string, string> data = null)
        {
            _title = title;
            _subTitle = subTitle;
            _iconResId = iconResId;
            _target = target;
            _data = data;
        }

        public const string MORE_MENU_ITEM_URL_KEY = "MORE_MENU_ITEM_URL_KEY";

        private readonly string _title;
        private readonly string _subTitle;
        private readonly int _iconResId;
        MenuItemTarget _target;
        Dictionary<string, string> _data;

        public string Title
        {
            get { return _title; }
        }

        public string SubTitle
        {
            get { return _subTitle; }
        }

        public int IconResId
        {
            get { return _iconResId; }
        }

        public MenuItemTarget Target
        {
            get { return _target; }
        }

        /// <summary>
        /// Returns the dictionary given to the constructor, so changes made through it are seen by
        /// every holder of this item.
        /// </summary>
        public Dictionary<string, string> Data
        {
            get { return _data; }
        }
    }
}
