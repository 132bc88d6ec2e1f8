using System;
using static SelmeTia.Api.MedApi;

namespace SelmeTia.ViewModels.ViewModelItems
{
    public class IconText
    {
        public readonly Text Title;
        public readonly string Image;
        public readonly Action ItemTapAction;
        public readonly bool Active;
        public readonly string AccessoryImage;
        public readonly int? MaxLines;
        public readonly SelmeTiaTextStyle Style;

        public IconText(string title, string image = null, Action itemTapAction = null, bool active = true, string accessoryImage = null, int? maxLines = null, SelmeTiaTextStyle textStyle = null)
        {
            Title = new Text(title, textStyle);

            if (image != null)
            {
                string imageString = image;
                Image = Platform == Api.Platform.Android
                    ? imageString
                    : imageString + "pt";
            }
            else
            {
                Image = null;
            }

            ItemTapAction = itemTapAction;
            Active = active;
            AccessoryImage = accessoryImage;
            MaxLines = maxLines;
            Style = textStyle ?? SelmeTiaTextStyle.BodyStyle(false, SelmeTiaTextStyle.FontWeight.Regular, 17, SelmeTiaTextStyle.TextAlignment.Left);
        }
    }
}
