/*
 * Describes an image either by resource name, with a tint and a size, or by base64 data with a
 * margin.
 */
using Drawing = System.Drawing;

namespace SelmeTia.ViewModels.ViewModelItems
{
    public class Image
    {
        public readonly string Resource;
        public Drawing.Size? Size { get; }
        public SelmeTiaColor TintColor { get; protected set; }
        public Margin? Margin;
        public string Base64 { get; protected set; }

        public Image(string resource, SelmeTiaColor color = SelmeTiaColor.Teal, Drawing.Size? size = null)
        {
            Resource = resource;
            TintColor = color;
            // Without a size the image is 30 by 30. Margin stays null on this path.
            Size = size ?? new Drawing.Size(30, 30);
        }

        protected Image()
        {
        }

        /// <summary>
        /// The protected constructor leaves Resource and Size null and TintColor at the enum's
        /// default. Margin defaults to Margins.Minimal.
        /// </summary>
        protected static Image FromBase64String(string base64, Margin? margin = null)
        {
            var image = new Image
            {
                Base64 = base64,
            };
            image.Margin = margin ?? Margins.Minimal;
            return image;
        }
    }
}
