/*
 * Decides whether the dashboard shows a red warning bar listing the user's products flagged for
 * driving ability, and builds that bar's text. The titles and an on/off flag are kept in a
 * DrivingAbilityCache on LocalDefaults. ShouldShow and Message read that cache and, when it is
 * missing, rebuild it through BuildCache, which also saves it. WarningViewItem combines Title,
 * Message and the link into one warning bar, and tapping it opens the link through the router when
 * one was given.
 */
using Autofac;
using SelmeTia.Api;
using SelmeTia.DI;
using SelmeTia.Models.UserDB;
using SelmeTia.ViewModels.ViewModelItems;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using WarningBar = SelmeTia.ViewModels.ViewModelItems.WarningBar;

namespace SelmeTia.ViewModels.Dashboard
{
    /// <summary>
    /// Snapshot of the warning's inputs, kept on LocalDefaults so the user products and the content
    /// module are not queried on every read.
    /// </summary>
    public class DrivingAbilityCache
    {
        public DrivingAbilityCache()
        {
            ProductTitles = new List<string>();
        }

        private DrivingAbilityCache(List<string> productTitles)
        {
            this.ProductTitles = productTitles;
        }

        /// <summary>
        /// Copies the sequence into a new list, so a lazy query such as the Select in BuildCache is
        /// evaluated once, here.
        /// </summary>
        public DrivingAbilityCache(IEnumerable<string> productTitles)
            : this(productTitles: new List<string>(productTitles))
        {
        }

        public List<string> ProductTitles { get; set; }

        /// <summary>
        /// Null means the cache has not been built yet; ShouldShow treats null as a reason to
        /// rebuild.
        /// </summary>
        public bool? DrivabilityEnabled { get; set; }
    }

    public class DrivabilityHeaderViewModel
    {
        /// <summary>
        /// Stays null with the parameterless constructor, and then the warning bar's tap does
        /// nothing.
        /// </summary>
        private readonly Interfaces.IRouter? _router;

        public readonly string Title = MedicineResources.DrivabilityHeaderTitle;

        public DrivabilityHeaderViewModel()
        {
        }

        public DrivabilityHeaderViewModel(Interfaces.IRouter router)
        {
            _router = router;
        }

        public bool ShouldShow
        {
            get
            {
                var cache = LocalDefaults.Instance.DrivingAbilityCache;
                // Rebuilds when there is no cache or its flag was never set. Once a cache with a
                // flag is stored, it is reused as is and not refreshed here.
                if (cache?.DrivabilityEnabled == null)
                    BuildCache(out cache);

                // A disabled or unknown flag hides the bar even when matching products exist.
                if (!cache.DrivabilityEnabled.GetValueOrDefault())
                    return false;

                return cache.ProductTitles.Count > 0;
            }
        }

        public string Message
        {
            get
            {
                var builder = new StringBuilder();
                // Unlike ShouldShow, this rebuilds only when the cache object itself is missing,
                // not when its flag is null.
                var productTitles = LocalDefaults.Instance.DrivingAbilityCache;
                if (productTitles == null)
                    BuildCache(out productTitles);

                List<string> productNames = productTitles.ProductTitles;
                // Exactly one title picks the singular body text; zero or several pick the plural
                // one.
                builder.Append(productNames.Count == 1
                    ? MedicineResources.DrivabilityHeaderBodySingle
                    : MedicineResources.DrivabilityHeaderBodyMultiple);

                // Joins titles as a spoken list: for A, B, C it appends "A", then ", B", then the
                // localized " and " plus "C", and finally ".".
                for (int index = 0; index < productNames.Count; index++)
                {
                    if (index > 0)
                        builder.Append(index == productNames.Count - 1 ? $" {AppResources.and} " : ", ");

                    builder.Append(productNames[index]);
                }

                builder.Append(".");

                return builder.ToString();
            }
        }

        /// <summary>
        /// Built anew on every access, so it reads Message, and possibly rebuilds the cache, each
        /// time.
        /// </summary>
        public ViewItem WarningViewItem => new ViewItem(ViewTypes.WarningBar, new WarningBar(
            "baseline_warning_black_24",
            Title,
            Message,
            LinkTitle,
            () => _router?.OpenUri(LinkUrl),
            WarningBarStyle.Red));

        public static string LinkTitle => DashboardResources.DrivabilityLinkTitle;
        public static string LinkUrl => $"https://rijveiligmetmedicijnen.nl";

        /// <summary>
        /// Collects the matching product titles and takes the flag from the named content module,
        /// using false when no such module exists. It stores the new cache on LocalDefaults and
        /// saves immediately.
        /// </summary>
        private void BuildCache(out DrivingAbilityCache cache)
        {
            cache = new DrivingAbilityCache(
                DrivingAbilityUserProducts.Select(p => p.Title));

            cache.DrivabilityEnabled =
                ContentModule.FirstOrDefault("Name = 'rijvaardigheidscheck'")?.IsOn
                ?? false;

            LocalDefaults.Instance.DrivingAbilityCache = cache;
            LocalDefaults.Instance.Save(true);
        }

        /// <summary>
        /// Keeps, in the order UserProduct.GetAll returns them, only products whose Product is
        /// non-null, whose DrivingAbility equals 1 and which are active medication.
        /// </summary>
        private List<UserProduct> DrivingAbilityUserProducts
        {
            get
            {
                List<UserProduct> products = new List<UserProduct>();

                foreach (UserProduct userProduct in UserProduct.GetAll())
                    if (userProduct.Product?.DrivingAbility == 1 && userProduct.IsActiveMedication)
                        products.Add(userProduct);

                return products;
            }
        }
    }
}
