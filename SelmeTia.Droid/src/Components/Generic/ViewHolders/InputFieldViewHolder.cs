/*
 * View holder that binds an InputField view model to a TextInputLayout and EditText, with text
 * kept in sync both ways. Edits flow back into the bound item's Value. OnBind pushes the item's
 * title, placeholder, error and value into the views, and also the keyboard type and password
 * toggle when the field type changes. In hint mode, focusing the field calls a RequestHint
 * callback instead of opening the keyboard. SetRequestHintCallback switches to hint mode, while
 * ForceFocus and SetInput switch to keyboard mode.
 */
using System;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V7.App;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Java.Interop;
using SelmeTia.Droid.Components.Generic.Adapters;
using SelmeTia.Droid.Components.Generic.Interface;
using SelmeTia.Droid.Helpers;
using SelmeTia.ViewModels.ViewModelItems;

namespace SelmeTia.Droid.Components.Generic.ViewHolders
{
    public class InputFieldViewHolder : AbstractViewHolder
    {
        readonly TextInputLayout textInputLayout;
        readonly EditText editText;
        readonly ImageView imgIcon;

        /// <summary>
        /// This holds the item last passed to OnBind and is null until the first bind, which is why
        /// the handlers below check it.
        /// </summary>
        InputField inputField = null;
        public delegate void RequestHint(InputFieldType type, InputFieldViewHolder viewHolder);
        RequestHint _requestHint;

        /// <summary>
        /// This selects hint mode when a callback exists. OnBind does not reset it, so a recycled
        /// holder keeps the mode from its last SetRequestHintCallback, ForceFocus or SetInput call.
        /// </summary>
        bool _showHintDialog = true;

        public static AbstractViewHolder CreateViewHolder(Android.Content.Context context, ViewGroup parent)
        {
            var view = LayoutInflater.From(context).Inflate(Resource.Layout.InputField, parent, false);
            return new InputFieldViewHolder(view);
        }

        public static AbstractViewHolder CreateViewHolderWithIcon(Android.Content.Context context, ViewGroup parent)
        {
            var view = LayoutInflater.From(context).Inflate(Resource.Layout.InputField_WithIcon, parent, false);
            return new InputFieldViewHolder(view);
        }

        InputFieldViewHolder(View itemView) : base(itemView)
        {
            imgIcon = itemView.FindViewById<ImageView>(Resource.Id.iv_icon);
            editText = itemView.FindViewById<EditText>(Resource.Id.input_text);
            textInputLayout = itemView.FindViewById<TextInputLayout>(Resource.Id.text_input_layout);

            // listen to field changes
            editText.TextChanged += (sender, args) =>
            {
                // Every change is written into the currently bound item, including changes OnBind
                // makes itself.
                if (inputField != null)
                    inputField.Value = args.Text.ToString();
            };

            // listen to focus changes in order to show the correct picker
            editText.FocusChange += (sender, args) =>
            {
                // Only gaining focus matters, and losing focus does nothing.
                if (!args.HasFocus)
                {
                    return;
                }

                if (inputField != null && _requestHint != null && _showHintDialog)
                {
                    // In hint mode the caller receives the field type and this holder. Focus is
                    // then cleared, so focusing the field again asks for the hint again.
                    _requestHint(inputField.Type, this);
                    editText.ClearFocus();
                }
                else
                {
                    // We need to give the OnTouch event some time otherwise the program thinks the edittext has been touched which will call this method twice
                    new Handler().PostDelayed(() =>
                    {
                        var inputMethodManager = (InputMethodManager)editText.Context.GetSystemService(Android.Content.Context.InputMethodService);
                        inputMethodManager.ShowSoftInput(editText, ShowFlags.Forced);
                    }, 200);
                }
            };
        }

        public void SetRequestHintCallback(RequestHint requestHintCallback)
        {
            _requestHint = requestHintCallback;
            // This stops the system keyboard from opening by itself on focus, since hint mode uses
            // the callback instead.
            editText.ShowSoftInputOnFocus = false;
            _showHintDialog = true;
        }

        public void ForceFocus()
        {
            // In keyboard mode, the focus request below reaches the else branch of the focus
            // handler, which opens the keyboard after its 200 ms delay.
            _showHintDialog = false;
            editText.ShowSoftInputOnFocus = true;
            editText.RequestFocus();
        }

        public void SetInput(string text)
        {
            // Setting the text fires TextChanged, so the bound item's Value is updated too. The
            // field then stays in keyboard mode for later taps.
            editText.Text = text;
            _showHintDialog = false;
            editText.ShowSoftInputOnFocus = true;
        }

        public override View OnBind(object item)
        {
            if (!(item is InputField))
                throw new NotSupportedException("object type " + item.GetType().Name + " is not supported by AbstractViewHolder");

            // This is computed before inputField is replaced. It is true on the first bind or when
            // the new item's Type differs, and only then are the input type and password toggle
            // re-applied.
            bool inputFieldTypeChanged = inputField == null || !(inputField.Type == ((InputField)item).Type);
            var obj = inputField = item as InputField;

            // With a title, the title is the floating label and the placeholder sits inside the
            // field. Without one, the placeholder becomes the label and the field's own hint is
            // cleared.
            if (!inputField.Title.Content.IsNullOrEmpty())
            {
                textInputLayout.Hint = inputField.Title.Content;
                editText.Hint = inputField.Placeholder;
            }
            else
            {
                editText.Hint = null;
                textInputLayout.Hint = inputField.Placeholder;
            }

            // The error is set on every bind, so an item whose ErrorText is null clears an error
            // left by the previous item.
            textInputLayout.Error = inputField.ErrorText;

            if (inputFieldTypeChanged)
            {
                #region Inputtype
                switch (inputField.Type)
                {
                    case InputFieldType.PersonInitials:
                        editText.InputType = InputTypes.ClassText;
                        break;



                    case InputFieldType.PhoneNumber:
                        editText.InputType = InputTypes.ClassPhone;
                        break;
                    case InputFieldType.Email:
                        editText.InputType = InputTypes.ClassText | InputTypes.TextVariationEmailAddress;
                        break;

                    case InputFieldType.Password:
                        editText.InputType = InputTypes.ClassText | InputTypes.TextVariationPassword | InputTypes.NumberVariationNormal;
                        break;

                    // Numeric and Number share the same numeric keyboard.
                    case InputFieldType.Numeric:
                    case InputFieldType.Number:
                        editText.InputType = InputTypes.ClassNumber;
                        break;

                    default:
                        editText.InputType = InputTypes.ClassText;
                        break;
                }
                #endregion

                #region Show or hide password visibility
                switch (inputField.Type)
                {
                    case InputFieldType.Password:
                        textInputLayout.PasswordVisibilityToggleEnabled = true;
                        break;

                    default:
                        textInputLayout.PasswordVisibilityToggleEnabled = false;
                        break;
                }
                #endregion
            }

            // The text is written only when it differs, because the write fires TextChanged.
            // inputField already points to the new item here, so that handler stores the value
            // back into the same item rather than the previous one.
            if (editText.Text != inputField.Value)
                editText.Text = inputField.Value;

            // The icon is tinted with selmetiaPrimary and is set only for items that carry an
            // icon.
            if (item is InputFieldWithIcon)
                imgIcon.SetResourceDrawable(((InputFieldWithIcon)item).Icon, Resource.Color.selmetiaPrimary);

            return View;
        }
    }
}
