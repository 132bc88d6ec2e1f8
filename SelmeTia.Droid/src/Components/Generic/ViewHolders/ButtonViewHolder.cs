/*
 * Inflates one of six button layouts chosen by a style enum and binds a button view-model item to
 * it. The static factory picks the layout and builds the holder, the constructor finds the button
 * and wires its click once, and OnBind copies caption, enabled state, margins and the tap callback
 * from each item. A recycled holder therefore acts on whichever item it was last bound to.
 */
using System;
using Android.Views;
using Android.Widget;
using SelmeTia.ViewModels.ViewModelItems;
using static SelmeTia.Droid.Components.Generic.Abstracts.SelmeTiaViewExtensions;

namespace SelmeTia.Droid.Components.Generic.ViewHolders
{
    public class ButtonViewHolder : Adapters.AbstractViewHolder
    {
        public enum Type
        {
            Primary,
            Secondary,
            Tertiary,
            TertiaryInverted,
            Flat,
            FlatInverted
        }

        /// <summary>
        /// Each enum value maps to exactly one layout resource; a value outside the enum, such as a
        /// cast integer, reaches the default branch and throws.
        /// </summary>
        public static ButtonViewHolder CreateViewHolder(Android.Content.Context context, ViewGroup parent, Type type)
        {
            int layout;
            switch (type)
            {
                case Type.Primary:
                    layout = Resource.Layout.generic_button_primary;
                    break;
                case Type.Secondary:
                    layout = Resource.Layout.generic_button_secondary;
                    break;
                case Type.Tertiary:
                    layout = Resource.Layout.generic_button_tertiary;
                    break;
                case Type.TertiaryInverted:
                    layout = Resource.Layout.generic_button_tertiary_inverted;
                    break;
                case Type.Flat:
                    layout = Resource.Layout.generic_button_flat;
                    break;
                case Type.FlatInverted:
                    layout = Resource.Layout.generic_button_flat_inverted;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }

            // Inflating with attachToRoot false leaves it to the list to add the view to the
            // parent.
            View itemView = LayoutInflater.From(context).Inflate(layout, parent, false);
            return new ButtonViewHolder(itemView);
        }

        private Android.Widget.Button _button;

        private ButtonViewHolder(View itemView) : base(itemView)
        {
            _button = itemView.FindViewById<Android.Widget.Button>(Resource.Id.Button);
            // The handler reads _tapAction at click time, so it is registered once here and later
            // binds only swap the field.
            _button.Click += (sender, args) => _tapAction?.Invoke();
        }

        private Action _tapAction;

        public override View OnBind(object item)
        {
            if (!(item is SelmeTia.ViewModels.ViewModelItems.Button viewModel))
                throw new NotSupportedException($"object type {item.GetType().Name} is not supported by AbstractViewHolder");

            _button.Text = viewModel.Caption;
            _tapAction = viewModel.TapAction;
            _button.Enabled = viewModel.Enabled;

            // Margins come from the model on every bind, so a recycled view never keeps the
            // previous item's spacing.
            _button.SetMargins(viewModel.Margin);

            return View;
        }
    }
}
