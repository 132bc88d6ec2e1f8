/*
 * Describes a row with a title, an optional icon, an optional accessory image and a tap action.
 * Subclasses add a checkbox, a button image or a subtitle.
 */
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
        public readonly bool IconRight;

        public IconText(string title, string titleImageId = null, Action onTap = null, bool active = true, string accessoryImage = null, int? maxLines = null, SelmeTiaTextStyle titleStyle = null, bool iconRight = false)
        {
            Title = new Text(title, titleStyle);

            // On Android the image id is used as given; on any other platform "pt" is appended, so
            // "pill" becomes "pillpt". With no id, Image stays null.
            if (titleImageId != null)
            {
                string imageString = titleImageId;
                Image = Platform == Api.Platform.Android
                    ? imageString
                    : imageString + "pt";
            }
            else
            {
                Image = null;
            }

            ItemTapAction = onTap;
            Active = active;
            AccessoryImage = accessoryImage;
            MaxLines = maxLines;
            IconRight = iconRight;
            // Title and Style both fall back to the same regular, size 17, left-aligned body style
            // when no titleStyle is given.
            Style = titleStyle ?? SelmeTiaTextStyle.BodyStyle(false, SelmeTiaTextStyle.FontWeight.Regular, 17, SelmeTiaTextStyle.TextAlignment.Left);
        }
    }
}
