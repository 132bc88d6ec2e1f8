/*
 * Adds a subtitle, wrapped in a default-styled Text, and a chevron flag to an IconText row, which
 * keeps its default title style.
 */
using System;

namespace SelmeTia.ViewModels.ViewModelItems
{
    public class IconTextWithSubTitle : IconText
    {
        public readonly Text SubTitle;
        public readonly bool ShowChevron;

        public IconTextWithSubTitle(string title, string titleImageId, string subTitle, Action onTap, bool active = true, string accessoryImage = null, int? maxLines = null, bool showChevron = false) : base(title, titleImageId, onTap, active, accessoryImage, maxLines)
        {
            SubTitle = new Text(subTitle);
            ShowChevron = showChevron;
        }
    }
}
