/*
 * Binds an editable text field, with a text holder before and after it, to an input-field view
 * model and writes typed text back into the model's Value. The _editingProperties flag is raised
 * for the whole of OnBind so text the holder sets itself is not echoed back. Outside a bind, each
 * text change is copied to the currently bound model. The keyboard input type is reset only when
 * the model's field type differs from the previously bound item's.
 */
using System;
using Android.Content;
using Android.Text;
using Android.Views;
using Android.Widget;
using SelmeTia.ViewModels.ViewModelItems;
using static SelmeTia.Droid.Components.Generic.Abstracts.SelmeTiaStyleExtensions;

namespace SelmeTia.Droid.Components.Generic.ViewHolders
{
    public class InputFieldWithSurroundingTextViewHolder : Adapters.AbstractViewHolder
    {
        public static Adapters.AbstractViewHolder CreateViewHolder(Context context, ViewGroup parent)
        {
            View itemView = LayoutInflater.From(context).Inflate(Resource.Layout.input_field_with_surrounding_text, parent, false);
            return new InputFieldWithSurroundingTextViewHolder(itemView);
        }

        private EditText editText;
        /// <summary>
        /// The model last bound; null until the first bind, which also forces the input type to be
        /// set.
        /// </summary>
        private InputFieldWithSurroundingText inputField;

        private TextViewHolder PreText;
        private TextViewHolder PostText;

        private InputFieldWithSurroundingTextViewHolder(View itemView) : base(itemView)
        {
            PreText = new TextViewHolder(itemView.FindViewById(Resource.Id.PreText));
            PostText = new TextViewHolder(itemView.FindViewById(Resource.Id.PostText));

            editText = itemView.FindViewById<EditText>(Resource.Id.EditText);
            // Registered once; after OnBind has run, each change, including typing, sets Value on
            // whichever model is bound at that moment.
            editText.TextChanged += (sender, args) =>
            {
                if (_editingProperties)
                    return;

                if (inputField != null)
                    inputField.Value = args.Text.ToString();
            };
        }

        private bool _editingProperties;

        public override View OnBind(object item)
        {
            if (!(item is InputFieldWithSurroundingText viewModel))
                throw new NotSupportedException($"object type {item.GetType().Name} is not supported by AbstractViewHolder");

            // Must be raised before any property is written below, since setting the text raises
            // TextChanged.
            _editingProperties = true;

            // Computed before inputField is replaced because it compares against the previous
            // item; two Email fields bound in a row skip the switch.
            var updateInputType = inputField == null || inputField.Type != viewModel.Type;
            inputField = viewModel;

            editText.SetStyle(viewModel.TextStyle);

            if (updateInputType)
            {
                // Types without a case fall back to plain text, the same as Text.
                switch (inputField.Type)
                {
                    case InputFieldType.Text:
                        editText.InputType = InputTypes.ClassText;
                        break;
                    case InputFieldType.Phone:
                        editText.InputType = InputTypes.ClassPhone;
                        break;
                    case InputFieldType.Email:
                        editText.InputType = InputTypes.ClassText | InputTypes.TextVariationEmailAddress;
                        break;
                    case InputFieldType.Password:
                        editText.InputType = InputTypes.ClassText | InputTypes.TextVariationPassword;
                        break;
                    case InputFieldType.Number:
                        editText.InputType = InputTypes.ClassNumber;
                        break;
                    case InputFieldType.Decimal:
                        editText.InputType = InputTypes.ClassNumber | InputTypes.NumberFlagDecimal;
                        break;
                    default:
                        editText.InputType = InputTypes.ClassText;
                        break;
                }
            }

            // Writing only on a difference leaves the field untouched when it already holds the
            // model's value.
            if (editText.Text != inputField.Value)
            {
                editText.Text = inputField.Value;
            }

            PreText.OnBind(inputField.PreText);
            PostText.OnBind(inputField.PostText);

            // Cleared last so the handler resumes only once all views match the new model.
            _editingProperties = false;
            return View;
        }
    }
}
