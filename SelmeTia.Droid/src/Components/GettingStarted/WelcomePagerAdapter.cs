/*
 * Supplies the welcome pager with one fragment per entry of a fixed table of title and subtitle
 * pairs. The page count is the table length, and every page gets the same two drawables with its
 * own two texts.
 */
using Android.Support.V4.App;

namespace SelmeTia.Droid.Components.GettingStarted
{
    /// <summary>
    /// The pages of the welcome screen of getting started: what the app does for its user.
    /// </summary>
    public class WelcomePagerAdapter : FragmentPagerAdapter
    {
        /// <summary>
        /// Array order is page order; adding a pair adds a page, because Count and GetItem read
        /// nothing else.
        /// </summary>
        private static readonly (string Title, string Subtitle)[] Pages =
        {
            ("Welkom bij SelmeTia", "Uw persoonlijke medicijnassistent"),
            ("Nooit meer vergeten", "Ontvang een herinnering wanneer het tijd is voor uw medicijnen"),
            ("Alles op één plek", "Uw medicijnen, innamemomenten en dagboek altijd bij de hand"),
            ("Uw apotheek dichtbij", "Bestel herhaalmedicatie eenvoudig bij uw eigen apotheek")
        };

        public WelcomePagerAdapter(FragmentManager fragmentManager) : base(fragmentManager)
        {
        }

        public override int Count => Pages.Length;

        public override Fragment GetItem(int position)
        {
            // The position indexes straight into the array, so a value outside 0..Count-1 would
            // throw.
            var page = Pages[position];
            return GettingStartedWelcomePageFragment.NewInstance(Resource.Drawable.icon_getting_started, Resource.Drawable.logo_in_circle_white, page.Title, page.Subtitle);
        }
    }
}
