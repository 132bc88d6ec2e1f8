/*
 * Describes a text's style as plain values (kind, alignment, weight, colour, auto-fit and bullet)
 * and gives factory methods for the styles used on screens. Each factory builds a new object, so
 * changing one result does not affect another. A dark or light background only chooses the colour,
 * white or off-black.
 */
namespace SelmeTia.ViewModels
{
    /// <summary>
    ///     How a text is shown; the platform maps it onto its own fonts and colours.
    ///     The first members of each enum keep the numbers of the old stored cards (see the CloudSyncMigration OldModels).
    /// </summary>
    public class SelmeTiaTextStyle
    {
        public enum StyleType { Body, Title3, Footer, Header2, H1, H3, Headline, Subhead, Sublabel, Quote }

        public enum TextAlignment { Left, Right, Center }

        public enum FontWeight { Regular, Medium, Bold, Light, Demi_Bold }

        public StyleType Type { get; set; }
        public TextAlignment Alignment { get; set; }
        public FontWeight Weight { get; set; }
        public SelmeTiaColor Color { get; set; }
        public bool AutoFit { get; set; }
        public bool HasBulletPoint { get; set; }

        /// <param name="isDark">The text stands on a dark background.</param>
        public static SelmeTiaTextStyle BodyStyle(bool isDark = false, FontWeight weight = FontWeight.Regular, int fontSize = 17, TextAlignment alignment = TextAlignment.Left, bool centered = false)
        {
            // fontSize only picks the kind, not a size: below 15 gives Footer, so 14 gives Footer,
            // while 15 or the default 17 give Body. centered wins over alignment, so centered true
            // with Right still gives Center. AutoFit and bullet stay false.
            return new SelmeTiaTextStyle
            {
                Type = fontSize < 15 ? StyleType.Footer : StyleType.Body,
                Weight = weight,
                Alignment = centered ? TextAlignment.Center : alignment,
                Color = TextColor(isDark)
            };
        }

        public static SelmeTiaTextStyle Title(bool isDark = false)
        {
            // Weight and centre alignment are fixed here; only the colour follows isDark.
            return new SelmeTiaTextStyle { Type = StyleType.Title3, Weight = FontWeight.Medium, Alignment = TextAlignment.Center, Color = TextColor(isDark) };
        }

        public static SelmeTiaTextStyle HeaderStyle(bool isDark = false)
        {
            return new SelmeTiaTextStyle { Type = StyleType.Header2, Weight = FontWeight.Bold, Color = TextColor(isDark) };
        }

        public static SelmeTiaTextStyle InputFieldStyle()
        {
            // Always off-black, with no dark variant, unlike the body style.
            return new SelmeTiaTextStyle { Type = StyleType.Body, Color = SelmeTiaColor.OffBlack };
        }

        public static SelmeTiaTextStyle AppBarTitle()
        {
            // Same as Title, but always white whatever the background.
            return new SelmeTiaTextStyle { Type = StyleType.Title3, Weight = FontWeight.Medium, Alignment = TextAlignment.Center, Color = SelmeTiaColor.White };
        }

        public static SelmeTiaTextStyle AppBarSubtitle()
        {
            return new SelmeTiaTextStyle { Type = StyleType.Footer, Alignment = TextAlignment.Center, Color = SelmeTiaColor.White };
        }

        public static SelmeTiaTextStyle LargeTitleLight()
        {
            return new SelmeTiaTextStyle { Type = StyleType.H1, Weight = FontWeight.Light, Color = SelmeTiaColor.OffBlack };
        }

        private static SelmeTiaColor TextColor(bool isDark) => isDark ? SelmeTiaColor.White : SelmeTiaColor.OffBlack;
    }
}
