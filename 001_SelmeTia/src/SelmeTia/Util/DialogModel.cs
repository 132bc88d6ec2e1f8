using System;

namespace SelmeTia.Util
{
    public struct DialogModel
    {
        public readonly string Title;
        public readonly string Message;
        public readonly DialogButton DismissButton;
        public readonly DialogButton? DoButton;
        public readonly DialogButton[] DialogOptions;
        public readonly bool DismissOnSelect;

        public DialogModel(string title,
            string message,
            DialogButton dismissButton,
            DialogButton? doButton = null,
            DialogButton[] dialogOptions = null,
            bool dismissOnSelect = true)
        {
            Title = title;
            Message = message;
            DismissButton = dismissButton;
            DoButton = doButton;
            DialogOptions = dialogOptions;
            DismissOnSelect = dismissOnSelect;
        }
    }

    public struct DialogButton
    {
        public readonly string ButtonCaption;
        public readonly Action ButtonAction;
        public readonly string ButtonImage;
        public DialogButton(string buttonCaption, Action buttonAction = null, string buttonImage = null)
        {
            ButtonCaption = buttonCaption;
            ButtonAction = buttonAction;
            ButtonImage = buttonImage;
        }
    }
}
