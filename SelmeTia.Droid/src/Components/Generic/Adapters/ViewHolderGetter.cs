/*
 * Maps each ViewTypes value to the factory of the holder that draws it. GenericRecyclerViewAdapter
 * calls this from OnCreateViewHolder with the value cast back from GetItemViewType. Several types
 * share one holder class and differ by factory method or by a ButtonViewHolder.Type, and a few
 * share the very same call. Any value not listed throws, so each ViewTypes value shown on Android
 * needs a case here.
 */
using System;
using Android.Content;
using Android.Views;
using SelmeTia.Droid.Components.Generic.ViewHolders;
using SelmeTia.Droid.Components.Medicine.Adapters;
using SelmeTia.ViewModels.ViewModelItems;

namespace SelmeTia.Droid.Components.Generic.Adapters
{
    /// <summary>
    /// Makes the view holder that shows a view item of the given type.
    /// </summary>
    public static class ViewHolderGetter
    {
        /// <summary>
        /// Context and parent are passed unchanged to the chosen factory.
        /// </summary>
        public static AbstractViewHolder CreateViewHolder(Context context, ViewGroup parent, ViewTypes viewType)
        {
            switch (viewType)
            {
                case ViewTypes.AppBarViewTransparent:
                    return AppBarViewHolder.CreateViewHolder(context, parent);
                case ViewTypes.DaySelection:
                    return DaySelectionViewHolder.CreateViewHolder(context, parent);
                case ViewTypes.ListHeader:
                    return ListHeaderViewHolder.CreateViewHolder(context, parent);
                case ViewTypes.Text:
                    return TextViewHolder.CreateViewHolder(context, parent);
                case ViewTypes.ToggleWithTitle:
                    return ToggleViewHolder.CreateViewHolder(context, parent);
                case ViewTypes.MedicineEditAmount:
                    return MedicineEditAmountViewHolder.CreateViewHolder(context, parent);
                // The four moment types use one holder class with four factories, so the holder
                // knows its variant from how it was made.
                case ViewTypes.Moment:
                    return MomentViewHolder.CreateViewHolder(context, parent);
                case ViewTypes.MomentSelectable:
                    return MomentViewHolder.CreateViewHolderSelectable(context, parent);
                case ViewTypes.MomentSetAmounts:
                    return MomentViewHolder.CreateViewHolderSetAmounts(context, parent);
                case ViewTypes.MomentWithSummary:
                    return MomentViewHolder.CreateViewHolderWithSummary(context, parent);
                case ViewTypes.AccountProfilePicture:
                    return AccountProfilePictureViewHolder.CreateViewHolder(context, parent);
                // The four icon-text variants likewise use one holder and four factories.
                case ViewTypes.IconText:
                    return IconTextViewHolder.CreateViewHolder(context, parent);
                case ViewTypes.IconTextWithSubtitle:
                    return IconTextViewHolder.CreateViewHolderWithSubTitle(context, parent);
                case ViewTypes.IconTextWithImageButton:
                    return IconTextViewHolder.CreateViewHolderWithImageButton(context, parent);
                case ViewTypes.IconTextWithCheckBox:
                    return IconTextViewHolder.CreateViewHolderWithCheckBox(context, parent);
                // The plain and icon input fields share InputFieldViewHolder.
                case ViewTypes.InputField:
                    return InputFieldViewHolder.CreateViewHolder(context, parent);
                case ViewTypes.InputFieldWithIcon:
                    return InputFieldViewHolder.CreateViewHolderWithIcon(context, parent);
                case ViewTypes.ViewBar:
                    return VerticalBarViewHolder.CreateViewHolder(context, parent);
                case ViewTypes.Spacer:
                    return SpacerViewHolder.CreateViewHolder(context, parent);
                // The six button types use one factory, and the style comes only from the Type
                // argument.
                case ViewTypes.ButtonPrimary:
                    return ButtonViewHolder.CreateViewHolder(context, parent, ButtonViewHolder.Type.Primary);
                case ViewTypes.ButtonSecondary:
                    return ButtonViewHolder.CreateViewHolder(context, parent, ButtonViewHolder.Type.Secondary);
                case ViewTypes.ButtonTertiary:
                    return ButtonViewHolder.CreateViewHolder(context, parent, ButtonViewHolder.Type.Tertiary);
                case ViewTypes.ButtonTertiaryInverted:
                    return ButtonViewHolder.CreateViewHolder(context, parent, ButtonViewHolder.Type.TertiaryInverted);
                case ViewTypes.ButtonFlat:
                    return ButtonViewHolder.CreateViewHolder(context, parent, ButtonViewHolder.Type.Flat);
                case ViewTypes.ButtonFlatInverted:
                    return ButtonViewHolder.CreateViewHolder(context, parent, ButtonViewHolder.Type.FlatInverted);
                case ViewTypes.ProgressBar:
                    return ProgressBarViewHolder.CreateViewHolder(context, parent);
                // Both types get the same holder from the same call, so any difference between
                // them must come from the bound item.
                case ViewTypes.ProgressStepper:
                case ViewTypes.ProgressActive:
                    return ProgressStepperViewHolder.CreateViewHolder(context, parent);
                case ViewTypes.Picker:
                    return PickerViewHolder.CreateViewHolder(context, parent);
                case ViewTypes.DatePicker:
                    return DatePickerViewHolder.CreateViewHolder(context, parent);
                case ViewTypes.InputFieldWithSurroundingText:
                    return InputFieldWithSurroundingTextViewHolder.CreateViewHolder(context, parent);
                case ViewTypes.RadioButtons:
                    return RadioButtonViewHolder.CreateViewHolder(context, parent);
                case ViewTypes.WarningBar:
                    // Named by its full path; this holder class is called WarningBar, without the
                    // ViewHolder suffix.
                    return global::SelmeTia.Droid.Components.Generic.ViewHolders.WarningBar.CreateViewHolder(context, parent);
                // Image and ImageWithText share one holder and one call.
                case ViewTypes.Image:
                case ViewTypes.ImageWithText:
                    return ImageViewHolder.CreateViewHolder(context, parent);
                case ViewTypes.CheckBoxWithText:
                    return CheckBoxViewHolder.CreateViewHolder(context, parent);
                default:
                    // Thrown from inside OnCreateViewHolder, so an unmapped type stops the list
                    // from being created.
                    throw new NotSupportedException("view type " + viewType + " has no view holder on Android");
            }
        }
    }
}
