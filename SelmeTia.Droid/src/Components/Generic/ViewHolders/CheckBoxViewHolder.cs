using System;
using Android.Content;
using Android.Support.V4.Content;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using SelmeTia.ViewModels.ViewModelItems;
using static SelmeTia.Droid.Components.Generic.Abstracts.SelmeTiaStyleExtensions;

namespace SelmeTia.Droid.Components.Generic.ViewHolders
{
    /// <summary>
    /// Shows a CheckBoxWithText. A user toggle runs ItemTapAction; IsChecked in the model is not
    /// changed here.
    /// </summary>
    public class CheckBoxViewHolder : Adapters.AbstractViewHolder
    {
        public static Adapters.AbstractViewHolder CreateViewHolder(Context context, ViewGroup parent)
        {
            View itemView = LayoutInflater.From(context).Inflate(Resource.Layout.generic_checkbox, parent, false);
            return new CheckBoxViewHolder(itemView);
        }

        private AppCompatCheckBox _checkBox;

        private CheckBoxViewHolder(View itemView) : base(itemView)
        {
            _checkBox = itemView.FindViewById<AppCompatCheckBox>(Resource.Id.CheckBox);
            _checkBox.CheckedChange += (sender, args) =>
            {
                if (_checkBoxModel == null)
                    return;

                // Invoke the ItemTapAction when the CheckedChange was a user triggered event, not just
                // response to the event the user triggered. Without this check, a CheckedChange event
                // will be invoked when the item is recycled and the AppCompatCheckbox is set to the CheckBoxModel.IsChecked value.
                if (_checkBoxModel.IsChecked != _checkBox.Checked)
                    _checkBoxModel.ItemTapAction?.Invoke();
            };
        }

        private CheckBoxWithText _checkBoxModel;

        public override View OnBind(object item)
        {
            if (!(item is CheckBoxWithText viewModel))
                throw new NotSupportedException($"object type {item.GetType().Name} is not supported by CheckBoxViewHolder");

            // Set box model to null so the CheckedChange event won't be invoked in response to the data set
            _checkBoxModel = null;

            _checkBox.Text = viewModel.Title.Content;
            _checkBox.SetTextColor(viewModel.Title.Style.Color.ToColor());

            if (viewModel.IsInverted)
                _checkBox.SupportButtonTintList = ContextCompat.GetColorStateList(_checkBox.Context, Resource.Color.contrasting_primary_dark);

            _checkBox.Checked = viewModel.IsChecked;

            // From here on, any change that differs from IsChecked counts as a user tap.
            _checkBoxModel = viewModel;

            return View;
        }
    }
}
