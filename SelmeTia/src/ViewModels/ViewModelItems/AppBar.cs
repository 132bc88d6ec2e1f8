/*
 * Carries what an app bar shows: title and subtitle texts, an inverted flag, and an optional icon
 * with a tap action on each side.
 */
namespace SelmeTia.ViewModels.ViewModelItems
{
    public class AppBar
    {
        public readonly Text Title;
        public readonly Text Subtitle;
        public readonly bool Inverted;
        public readonly string IconLeft;
        public readonly System.Action ActionLeft;
        public readonly string IconRight;
        public readonly System.Action ActionRight;

        public AppBar(Text title, Text subtitle, bool inverted = false, string iconLeft = null, System.Action actionLeft = null, string iconRight = null, System.Action actionRight = null)
        {
            // The passed-in title and subtitle are restyled in place, so any style the caller gave
            // them is overwritten and the caller's Text objects change too.
            title.Style = SelmeTiaTextStyle.AppBarTitle();
            Title = title;
            Subtitle = subtitle;
            subtitle.Style = SelmeTiaTextStyle.AppBarSubtitle();
            Inverted = inverted;
            IconLeft = iconLeft;
            ActionLeft = actionLeft;
            IconRight = iconRight;
            ActionRight = actionRight;
        }
    }
}
