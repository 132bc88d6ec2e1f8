/*
 * Holds a toggle row: title, optional subtitle, selected flag and toggle action.
 */
using System;

namespace SelmeTia.ViewModels.ViewModelItems
{
    public class ToggleWithText
    {
        public readonly Text Title;
        public readonly bool Selected;
        public readonly Action SelectionToggled;
        public readonly Text Subtitle;

        public ToggleWithText(string title, bool selected, Action selectionToggled, string subtitle = null, SelmeTiaTextStyle headerTextStyle = null)
        {
            SelectionToggled = selectionToggled;
            // The toggle action is also each text's tap action, so tapping the title or the
            // subtitle toggles. The title uses HeaderStyle(false) when no header style is given,
            // and a null subtitle leaves Subtitle null.
            Title = new Text(title, headerTextStyle ?? SelmeTiaTextStyle.HeaderStyle(false), itemTapAction: SelectionToggled);
            Selected = selected;
            Subtitle = subtitle == null ? null : new Text(subtitle, itemTapAction: SelectionToggled);
        }
    }
}
