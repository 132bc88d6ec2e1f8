using System;

namespace SelmeTia.ViewModels.ViewModelItems
{
    public class IconTextWithImageButton : IconText
    {
        public readonly string ButtonImage;

        public IconTextWithImageButton(string title, string image, string buttonImage, Action itemTapAction, bool active = true) : base(title, image, itemTapAction, active)
        {
            ButtonImage = buttonImage;
        }
    }
}
