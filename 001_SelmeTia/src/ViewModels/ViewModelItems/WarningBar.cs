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

        public WarningBar(string icon, string title, string message, string action, Action onTap = null, WarningBarStyle style = WarningBarStyle.Yellow)
        {
            Title = new IconText(title, icon, iconRight: true,
                titleStyle: SelmeTiaTextStyle.BodyStyle(isDark: style == WarningBarStyle.Red || style == WarningBarStyle.Peach, fontSize: 17, weight: SelmeTiaTextStyle.FontWeight.Regular));
            Message = new Text(message, SelmeTiaTextStyle.BodyStyle(isDark: style == WarningBarStyle.Red || style == WarningBarStyle.Peach || style == WarningBarStyle.DarkTeal, fontSize: 13, weight: SelmeTiaTextStyle.FontWeight.Regular));
            Action = new Text(action, SelmeTiaTextStyle.BodyStyle(isDark: style == WarningBarStyle.Red || style == WarningBarStyle.Peach || style == WarningBarStyle.DarkTeal, fontSize: 13, weight: SelmeTiaTextStyle.FontWeight.Regular));
            OnTap = onTap;
            Style = style;
        }
    }
}
