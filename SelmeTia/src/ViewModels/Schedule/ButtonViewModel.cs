/*
 * A button's title plus the Action to invoke for clicks.
 */
using System;

namespace SelmeTia.ViewModels.Schedule
{
    public struct ButtonViewModel
    {
        public string Title;
        public Action ClickAction;
    }
}
