/*
 * Builds the styled texts for a warning banner from plain strings: a title with its icon on the
 * right, a message and an action link. It also keeps the optional tap handler and the colour
 * style, which defaults to Yellow.
 */
using System;

namespace SelmeTia.ViewModels.ViewModelItems
{
    public class WarningBar
    {
        public readonly IconText Title;
        public readonly Text Message;
        public readonly Text Action;
        public readonly Action OnTap;
        public readonly WarningBarStyle Style;

        public WarningBar(string imageName, string title, string message, string linkTitle, Action onTap = null, WarningBarStyle style = WarningBarStyle.Yellow)
        {
            // Title text is dark only for Red and Peach, while the 13-point message and action
            // texts below are also dark for DarkTeal. The title itself is 17 points.
            Title = new IconText(title, imageName, iconRight: true,
                titleStyle: SelmeTiaTextStyle.BodyStyle(isDark: style == WarningBarStyle.Red || style == WarningBarStyle.Peach, fontSize: 17, weight: SelmeTiaTextStyle.FontWeight.Regular));
            Message = new Text(message, SelmeTiaTextStyle.BodyStyle(isDark: style == WarningBarStyle.Red || style == WarningBarStyle.Peach || style == WarningBarStyle.DarkTeal, fontSize: 13, weight: SelmeTiaTextStyle.FontWeight.Regular));
            Action = new Text(linkTitle, SelmeTiaTextStyle.BodyStyle(isDark: style == WarningBarStyle.Red || style == WarningBarStyle.Peach || style == WarningBarStyle.DarkTeal, fontSize: 13, weight: SelmeTiaTextStyle.FontWeight.Regular));
            OnTap = onTap;
            Style = style;
        }
    }
}
