/*
 * Pairs an Image built from base64 data with a title-styled Text. Both factories set Base64, Text
 * and a margin that defaults to Margins.None.
 */
namespace SelmeTia.ViewModels.ViewModelItems
{
    public class ImageWithText : Image
    {
        public Text Text { get; private set; }

        /// <summary>
        /// Leaves Resource and Size null; the factories set the remaining members.
        /// </summary>
        private ImageWithText(string base64)
        {
            this.Base64 = base64;
        }

        /// <summary>
        /// The first argument is stored as Base64 while Resource stays null. This factory also
        /// applies the tint color.
        /// </summary>
        public static ImageWithText FromResource(string base64, string text, SelmeTiaColor color = SelmeTiaColor.Teal, Margin? margin = null)
        {
            var imageWithText = new ImageWithText(base64)
            {
                Text = new Text(text, SelmeTiaTextStyle.Title())
            };
            imageWithText.TintColor = color;
            imageWithText.Margin = margin ?? Margins.None;
            return imageWithText;
        }

        public static ImageWithText FromBase64String(string base64, string text, SelmeTiaColor tintColor = SelmeTiaColor.Teal, Margin? margin = null)
        {
            ImageWithText imageWithText = new ImageWithText(base64)
            {
                Text = new Text(text, SelmeTiaTextStyle.Title())
            };
            imageWithText.Margin = margin ?? Margins.None;
            return imageWithText;
        }
    }
}
