using System;

namespace SelmeTia.ViewModels.ViewModelItems
{
    public class IconTextWithSubTitle : IconText
    {
        public readonly Text SubTitle;

        public IconTextWithSubTitle(string title, string image, string subTitle, Action itemTapAction, bool active = true, string accessoryImage = null, int? maxLines = null) : base(title, image, itemTapAction, active, accessoryImage, maxLines)
        {
            SubTitle = new Text(subTitle);
        }
    }
}
