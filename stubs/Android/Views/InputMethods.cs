// Stands in for Android.Views.InputMethods: the soft keyboard (shown/hidden state kept) and input connections of text fields.
using System;
using Android.Content;
using Android.Runtime;
using Android.Widget;
using AndroidStandIn;

namespace Android.Views.InputMethods
{
    public enum ImeAction
    {
        ImeNull = 0,
        Unspecified = 0,
        None = 1,
        Go = 2,
        Search = 3,
        Send = 4,
        Next = 5,
        Done = 6,
        Previous = 7,
        ImeMaskAction = 255,
        ImeFlagNoExtractUi = 268435456,
    }

    [Flags]
    public enum ShowFlags
    {
        None = 0,
        Implicit = 1,
        Forced = 2,
    }

    [Flags]
    public enum HideSoftInputFlags
    {
        None = 0,
        ImplicitOnly = 1,
        NotAlways = 2,
    }

    [Flags]
    public enum GetTextFlags
    {
        None = 0,
        WithStyles = 1,
    }

    /// <summary>What an editor tells the input method about itself.</summary>
    public partial class EditorInfo : Java.Lang.Object
    {
        public Android.Text.InputTypes InputType { get; set; }

        public ImeAction ImeOptions { get; set; }

        public int InitialSelStart { get; set; }

        public int InitialSelEnd { get; set; }

        public string PackageName { get; set; }
    }

    public partial interface IInputConnection : IJavaObject
    {
        Java.Lang.ICharSequence GetTextBeforeCursorFormatted(int n, [GeneratedEnum] GetTextFlags flags);

        Java.Lang.ICharSequence GetTextAfterCursorFormatted(int n, [GeneratedEnum] GetTextFlags flags);

        bool CommitText(Java.Lang.ICharSequence text, int newCursorPosition);

        bool DeleteSurroundingText(int beforeLength, int afterLength);

        bool SendKeyEvent(KeyEvent e);

        bool PerformEditorAction([GeneratedEnum] ImeAction editorAction);

        bool FinishComposingText();
    }

    public static partial class IInputConnectionExtensions
    {
        public static string GetTextBeforeCursor(this IInputConnection self, int n, [GeneratedEnum] GetTextFlags flags)
        {
            return self.GetTextBeforeCursorFormatted(n, flags)?.ToString();
        }

        public static string GetTextAfterCursor(this IInputConnection self, int n, [GeneratedEnum] GetTextFlags flags)
        {
            return self.GetTextAfterCursorFormatted(n, flags)?.ToString();
        }

        public static bool CommitText(this IInputConnection self, string text, int newCursorPosition)
        {
            return self.CommitText(new Java.Lang.String(text ?? ""), newCursorPosition);
        }
    }

    /// <summary>The input connection of a text field: reads and edits its text at the cursor.</summary>
    public partial class BaseInputConnection : Java.Lang.Object, IInputConnection
    {
        readonly View view;

        /// <summary>
        /// fullEditor is ignored; the connection edits the view directly when it is a TextView.
        /// </summary>
        public BaseInputConnection(View targetView, bool fullEditor)
        {
            view = targetView;
        }

        TextView Field => view as TextView;

        public virtual Java.Lang.ICharSequence GetTextBeforeCursorFormatted(int n, [GeneratedEnum] GetTextFlags flags)
        {
            TextView field = Field;
            if (field == null)
            {
                return null;
            }
            string text = field.Text ?? "";
            int cursor = Math.Min(Math.Max(field.SelectionStart, 0), text.Length);
            int start = Math.Max(0, cursor - n);
            return new Java.Lang.String(text.Substring(start, cursor - start));
        }

        public virtual Java.Lang.ICharSequence GetTextAfterCursorFormatted(int n, [GeneratedEnum] GetTextFlags flags)
        {
            TextView field = Field;
            if (field == null)
            {
                return null;
            }
            string text = field.Text ?? "";
            int cursor = Math.Min(Math.Max(field.SelectionEnd, 0), text.Length);
            int length = Math.Min(n, text.Length - cursor);
            return new Java.Lang.String(text.Substring(cursor, length));
        }

        public virtual bool CommitText(Java.Lang.ICharSequence text, int newCursorPosition)
        {
            TextView field = Field;
            if (field == null)
            {
                return false;
            }
            // newCursorPosition is ignored here, unlike Android, which places the cursor relative
            // to the committed text.
            field.ReplaceSelection(text?.ToString() ?? "");
            return true;
        }

        public virtual bool DeleteSurroundingText(int beforeLength, int afterLength)
        {
            TextView field = Field;
            if (field == null)
            {
                return false;
            }
            field.DeleteAroundCursor(beforeLength, afterLength);
            return true;
        }

        /// <summary>A key typed: Del deletes before the cursor, Enter runs the editor action, a character is inserted.</summary>
        public virtual bool SendKeyEvent(KeyEvent e)
        {
            // Android dispatches the event through the view's window; here the field is edited
            // directly, and Enter sends Done when ImeOptions is Unspecified.
            TextView field = Field;
            if (field == null || e == null || e.Action != KeyEventActions.Down)
            {
                return field != null;
            }
            if (e.KeyCode == Keycode.Del)
            {
                field.DeleteAroundCursor(1, 0);
                return true;
            }
            if (e.KeyCode == Keycode.Enter || e.KeyCode == Keycode.NumpadEnter)
            {
                field.OnEditorAction(field.ImeOptions == ImeAction.Unspecified ? ImeAction.Done : field.ImeOptions & ImeAction.ImeMaskAction);
                return true;
            }
            int c = e.UnicodeChar;
            if (c != 0)
            {
                field.ReplaceSelection(((char)c).ToString());
            }
            return true;
        }

        public virtual bool PerformEditorAction([GeneratedEnum] ImeAction editorAction)
        {
            Field?.OnEditorAction(editorAction);
            return true;
        }

        public virtual bool FinishComposingText()
        {
            return true;
        }
    }

    /// <summary>An input connection that hands every call to its target.</summary>
    public partial class InputConnectionWrapper : Java.Lang.Object, IInputConnection
    {
        IInputConnection target;

        /// <summary>
        /// mutable is ignored, so SetTarget always replaces the target, while Android throws
        /// SecurityException when a target is set again on a wrapper made immutable.
        /// </summary>
        public InputConnectionWrapper(IInputConnection target, bool mutable)
        {
            this.target = target;
        }

        public void SetTarget(IInputConnection target)
        {
            this.target = target;
        }

        public virtual Java.Lang.ICharSequence GetTextBeforeCursorFormatted(int n, [GeneratedEnum] GetTextFlags flags)
        {
            return target?.GetTextBeforeCursorFormatted(n, flags);
        }

        public string GetTextBeforeCursor(int n, [GeneratedEnum] GetTextFlags flags)
        {
            return GetTextBeforeCursorFormatted(n, flags)?.ToString();
        }

        public virtual Java.Lang.ICharSequence GetTextAfterCursorFormatted(int n, [GeneratedEnum] GetTextFlags flags)
        {
            return target?.GetTextAfterCursorFormatted(n, flags);
        }

        public string GetTextAfterCursor(int n, [GeneratedEnum] GetTextFlags flags)
        {
            return GetTextAfterCursorFormatted(n, flags)?.ToString();
        }

        public virtual bool CommitText(Java.Lang.ICharSequence text, int newCursorPosition)
        {
            return target != null && target.CommitText(text, newCursorPosition);
        }

        public virtual bool DeleteSurroundingText(int beforeLength, int afterLength)
        {
            return target != null && target.DeleteSurroundingText(beforeLength, afterLength);
        }

        public virtual bool SendKeyEvent(KeyEvent e)
        {
            return target != null && target.SendKeyEvent(e);
        }

        public virtual bool PerformEditorAction([GeneratedEnum] ImeAction editorAction)
        {
            return target != null && target.PerformEditorAction(editorAction);
        }

        public virtual bool FinishComposingText()
        {
            return target == null || target.FinishComposingText();
        }
    }

    /// <summary>The soft keyboard: keeps which view it is shown for.</summary>
    public partial class InputMethodManager : Java.Lang.Object
    {
        public InputMethodManager(Context context)
        {
        }

        static View shownFor;

        /// <summary>The view the (one) soft keyboard is shown for, or null when hidden (for the device).</summary>
        public View ShownFor
        {
            get => shownFor;
            private set => shownFor = value;
        }

        public bool IsSoftInputShown => ShownFor != null;

        public bool IsActive()
        {
            return ShownFor != null;
        }

        public bool IsActive(View view)
        {
            return ShownFor == view;
        }

        public bool IsAcceptingText => ShownFor is EditText;

        public bool ShowSoftInput(View view, [GeneratedEnum] ShowFlags flags)
        {
            if (view == null || !view.IsAttachedToWindow && view.Parent == null)
            {
                return false;
            }
            ShownFor = view;
            return true;
        }

        public bool HideSoftInputFromWindow(Android.OS.IBinder windowToken, [GeneratedEnum] HideSoftInputFlags flags)
        {
            // Any non-null token hides the keyboard here, whereas Android hides it only when the
            // token belongs to the window it serves.
            if (ShownFor == null || windowToken == null)
            {
                return false;
            }
            ShownFor = null;
            return true;
        }

        public void ToggleSoftInput([GeneratedEnum] ShowFlags showFlags, [GeneratedEnum] HideSoftInputFlags hideFlags)
        {
            if (ShownFor != null)
            {
                ShownFor = null;
            }
            else
            {
                ShownFor = (Host.TopActivity?.Window?.CurrentFocus) ?? Host.TopActivity?.Window?.DecorView;
            }
        }

        /// <summary>
        /// Does nothing in this stub; Android restarts the input connection of the view.
        /// </summary>
        public void RestartInput(View view)
        {
        }
    }
}
