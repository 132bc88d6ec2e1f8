/*
 * Rewrites the text around a leading zero as keys reach the edit box. OnCreateInputConnection
 * wraps the box's input connection in CustomInputConnection and hands it the box itself.
 * SendKeyEvent then changes the box's Text before passing each key on to the wrapped connection.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;

namespace SelmeTia.Droid
{
    public class CustomEditText : EditText
    {
        class CustomInputConnection : InputConnectionWrapper
        {
            /// <summary>
            /// SendKeyEvent reads this box, and only the three-argument constructor sets it.
            /// </summary>
            public EditText _etParent;
            public CustomInputConnection(IInputConnection target, bool mutable) : base(target, mutable)
            {
                
            }  
            
            public CustomInputConnection(IInputConnection target, bool mutable, EditText etParent) : base(target, mutable)
            {
                _etParent = etParent;
            }

            public override bool SendKeyEvent(KeyEvent e)
            {
                if(_etParent.Text.Length > 0)
                {
                    // Length of the text before the cursor, up to 1000 characters, which is the
                    // cursor position for short input.
                    int beforeCursorTextLength = GetTextBeforeCursor(1000, 0).Length;
                    if(_etParent.Text[0] == '0')
                    {
                        //123
                        // 0|23 => 2, 1, 0
                        if(beforeCursorTextLength == 2 || beforeCursorTextLength == 1)
                        {
                            // On a printing key press with the cursor after the first or second
                            // character, the leading '0' is dropped and the cursor moved back one
                            // before the key is passed on, so typing 7 into "05|" first leaves
                            // "5|".
                            if (e.Action == KeyEventActions.Down && e.IsPrintingKey && e.KeyCode != KeyEvent.KeyCodeFromString("KEYCODE_DEL"))
                            {
                                _etParent.Text = _etParent.Text.Substring(1, _etParent.Text.Length - 1);
                                _etParent.SetSelection(beforeCursorTextLength - 1);
                            }
                        }
                    }
                }

                //10|.0
                //1|.0
                if (e.Action == KeyEventActions.Down && e.KeyCode == KeyEvent.KeyCodeFromString("KEYCODE_DEL") && _etParent.Text.Length > 1)
                {
                    int beforeCursorTextLength = GetTextBeforeCursor(1000, 0).Length;
                    // Deleting the digit right before a '.' at index 1 swaps that digit for '0'
                    // before the delete key is passed on, so "5|.25" becomes "0.25".
                    if (_etParent.Text.Substring(1, 1) == "." && beforeCursorTextLength == 1)
                    {
                        _etParent.Text = "0" + _etParent.Text.Substring(1, _etParent.Text.Length - 1);
                    }
                }

                return base.SendKeyEvent(e);
            }
        }

        public CustomEditText(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {

        }

        public CustomEditText(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public CustomEditText(Context context) : base(context)
        {
        }

        public override IInputConnection OnCreateInputConnection(EditorInfo outAttrs)
        {
            return new CustomInputConnection(base.OnCreateInputConnection(outAttrs), true, this);
        }
    }
}
