/*
 * Adds a right-hand button image and a show flag to an IconText row. onButtonTap is passed to the
 * base as ItemTapAction, so it is the only tap action the row carries.
 */
using System;

namespace SelmeTia.ViewModels.ViewModelItems
{
    public class IconTextWithImageButton : IconText
    {
        public readonly string ButtonImage;
        public readonly bool ShouldShowIconButton;

        public IconTextWithImageButton(string title, string titleImageId, string rightImageId, Action onButtonTap, bool active = true, bool shouldShowIconButton = true) : base(title, titleImageId, onButtonTap, active)
        {
            ButtonImage = rightImageId;
            ShouldShowIconButton = shouldShowIconButton;
        }
    }
}
