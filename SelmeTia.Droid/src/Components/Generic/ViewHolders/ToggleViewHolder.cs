/*
 * Binds a titled switch to a toggle view model and reports each change of the switch through the
 * model's SelectionToggled callback. The title is bound through a TextViewHolder built on the
 * whole row view.
 */
using System;
using Android.Content;
using Android.Views;
using Android.Widget;
using SelmeTia.ViewModels.ViewModelItems;

namespace SelmeTia.Droid.Components.Generic.ViewHolders
{
    public class ToggleViewHolder : Adapters.AbstractViewHolder
    {
        public static Adapters.AbstractViewHolder CreateViewHolder(Context context, ViewGroup parent)
        {
            View itemView = LayoutInflater.From(context).Inflate(Resource.Layout.generic_toggle, parent, false);
            return new ToggleViewHolder(itemView);
        }

        private readonly TextViewHolder _text;
        private Switch _switch;

        internal ToggleViewHolder(View itemView) : base(itemView)
        {
            _text = new TextViewHolder(itemView);
            _switch = itemView.FindViewById<Switch>(Resource.Id.Switch);

            // The handler reads the field at event time, so each bind can swap or clear it.
            _switch.CheckedChange += (sender, args) => _selectionToggled?.Invoke();
        }

        private Action _selectionToggled;

        public override View OnBind(object item)
        {
            if (!(item is ToggleWithText viewModel))
                throw new NotSupportedException($"object type {item.GetType().Name} is not supported by AbstractViewHolder");

            _text.OnBind(viewModel.Title);

            // Clearing the callback first keeps the checked value set from the model from being
            // reported as a user toggle.
            _selectionToggled = null;
            _switch.Checked = viewModel.Selected;
            _selectionToggled = viewModel.SelectionToggled;

            return View;
        }
    }
}
