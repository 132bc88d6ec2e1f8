/*
 * Immutable value types that describe a dialog. DialogModel holds the title, message, buttons and
 * dismissal flags, and DialogButton pairs a caption with an optional action and image.
 */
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
        public readonly bool IsCancelable;

        /// <summary>
        /// The positive button is stored in DismissButton and the negative one in DoButton. An
        /// omitted positive button is default(DialogButton), whose caption, action and image are
        /// all null. dismissOnSelect defaults to true and isCancelable to false.
        /// </summary>
        public DialogModel(string title,
            string message = null,
            DialogButton positiveButton = default,
            DialogButton? negativeButton = null,
            DialogButton[] buttons = null,
            bool dismissOnSelect = true,
            bool isCancelable = false)
        {
            Title = title;
            Message = message;
            DismissButton = positiveButton;
            DoButton = negativeButton;
            DialogOptions = buttons;
            DismissOnSelect = dismissOnSelect;
            IsCancelable = isCancelable;
        }
    }

    public struct DialogButton
    {
        public readonly string ButtonCaption;
        public readonly Action ButtonAction;
        public readonly string ButtonImage;
        public DialogButton(string caption, Action buttonAction = null, string buttonImage = null)
        {
            ButtonCaption = caption;
            ButtonAction = buttonAction;
            ButtonImage = buttonImage;
        }
    }
}
