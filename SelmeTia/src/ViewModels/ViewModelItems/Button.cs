/*
 * Holds a button's caption, tap action, enabled flag and margin.
 */
using System;

namespace SelmeTia.ViewModels.ViewModelItems
{
    public class Button
    {
        public readonly string Caption;
        public readonly Action TapAction;
        public readonly bool Enabled;
        public readonly Margin Margin;

        public Button(string caption, Action tapAction, bool enabled = true, Margin? margin = null)
        {
            TapAction = tapAction;
            Caption = caption;
            Enabled = enabled;
            // Without a margin the button gets Margins.Only(top: 8): 8 above and 0 on the other
            // sides.
            Margin = margin ?? Margins.Only(top: 8);
        }
    }
}
