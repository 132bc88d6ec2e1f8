/*
 * Builds a radio group from a radio-buttons view model and writes the chosen option's index back
 * into its SelectedItem. Each bind replaces all buttons and tags each with its option index, which
 * the group's change handler reads back. The model is detached while buttons are rebuilt and
 * checked, so only later changes reach it.
 */
using System;
using Android.Content;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using SelmeTia.ViewModels.ViewModelItems;

namespace SelmeTia.Droid.Components.Generic.ViewHolders
{
    public class RadioButtonViewHolder : Adapters.AbstractViewHolder
    {
        public static Adapters.AbstractViewHolder CreateViewHolder(Context context, ViewGroup parent)
        {
            View itemView = LayoutInflater.From(context).Inflate(Resource.Layout.generic_radiobuttons, parent, false);
            return new RadioButtonViewHolder(itemView);
        }

        private RadioGroup _radioGroup;

        private RadioButtonViewHolder(View itemView) : base(itemView)
        {
            _radioGroup = itemView.FindViewById<RadioGroup>(Resource.Id.RadioGroup);
            _radioGroup.CheckedChange += (sender, args) =>
            {
                if (_radioButtonsModel == null)
                    return;

                var radioButton = _radioGroup.FindViewById(args.CheckedId);
                // The tag holds the option index set in OnBind, so the third option reports 2.
                int index = (int)radioButton.Tag;
                _radioButtonsModel.SelectedItem = index;
            };
        }

        private RadioButtons _radioButtonsModel;

        public override View OnBind(object item)
        {
            // Nulled before the type check, so even a failed bind leaves no model attached to the
            // handler.
            _radioButtonsModel = null;

            if (!(item is RadioButtons viewModel))
                throw new NotSupportedException($"object type {item.GetType().Name} is not supported by AbstractViewHolder");

            if (_radioGroup.ChildCount > 0)
            {
                _radioGroup.RemoveAllViews();
            }

            for (int i = 0; i < viewModel.Options.Length; i++)
            {
                var radioButton = new AppCompatRadioButton(_radioGroup.Context)
                {
                    Text = viewModel.Options[i],
                    Tag = i
                };

                _radioGroup.AddView(radioButton);
            }

            // SelectedItem must be a valid index into Options; its button is found by the index
            // tag and checked while the model is still detached.
            var selectedRadioButton = (AppCompatRadioButton) _radioGroup.FindViewWithTag(viewModel.SelectedItem);
            selectedRadioButton.Checked = true;

            _radioButtonsModel = viewModel;

            return View;
        }
    }
}
