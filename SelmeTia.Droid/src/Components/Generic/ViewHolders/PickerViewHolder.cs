/*
 * Builds a row of NumberPicker wheels, one for each item of a picker view model, and keeps each
 * wheel and its item in step both ways. Scrolling a wheel stores the new index as the item's
 * SelectedItem, and the item's PossibleItemsUpdated callback refills that wheel. Every bind
 * removes the old wheels and creates new ones.
 */
using System;
using Android.Content;
using Android.Views;
using Android.Widget;
using SelmeTia.ViewModels.ViewModelItems;

namespace SelmeTia.Droid.Components.Generic.ViewHolders
{
    public class PickerViewHolder : Adapters.AbstractViewHolder
    {
        private Android.Support.V7.Widget.LinearLayoutCompat llPickerBar;

        public static Adapters.AbstractViewHolder CreateViewHolder(Context context, ViewGroup parent)
        {
            View itemView = LayoutInflater.From(context).Inflate(Resource.Layout.pickerbar, parent, false);
            return new PickerViewHolder(itemView);
        }

        private PickerViewHolder(View itemView) : base(itemView)
        {
            llPickerBar = itemView.FindViewById<Android.Support.V7.Widget.LinearLayoutCompat>(Resource.Id.llPickerItems);
        }

        public override View OnBind(object item)
        {
            if (!(item is Picker picker))
                throw new NotSupportedException($"object type {item.GetType().Name} is not supported by AbstractViewHolder");

            // one wheel per picker item, showing its options when the other wheel changes them
            llPickerBar.RemoveAllViews();
            foreach (var pickerItem in picker.Items)
            {
                var numberPicker = new NumberPicker(llPickerBar.Context);
                ShowOptions(numberPicker, pickerItem);
                // The new index is stored directly as the selection, so wheel position 0 means the
                // first option.
                numberPicker.ValueChanged += (sender, args) => pickerItem.SelectedItem = args.NewVal;
                // Assigned, not added, so each bind replaces the callback left by the previous
                // bind with one for the new wheel.
                pickerItem.PossibleItemsUpdated = () => ShowOptions(numberPicker, pickerItem);
                llPickerBar.AddView(numberPicker);
            }

            return View;
        }

        private static void ShowOptions(NumberPicker numberPicker, PickerItem pickerItem)
        {
            // Clearing the labels before changing MaxValue avoids a moment where the old label
            // array is shorter than the new range; 3 options then give indices 0 to 2.
            numberPicker.SetDisplayedValues(null);
            numberPicker.MaxValue = pickerItem.PossibleOptions.Length - 1;
            numberPicker.SetDisplayedValues(pickerItem.PossibleOptions);
            numberPicker.Value = pickerItem.SelectedItem;
        }
    }
}
