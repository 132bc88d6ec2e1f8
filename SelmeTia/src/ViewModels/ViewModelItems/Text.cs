/*
 * Describes a piece of text: content, style, line limit, tap action, margin and a markdown flag.
 */
using System;

namespace SelmeTia.ViewModels.ViewModelItems
{
    public class Text
    {
        public readonly string Content;
        public SelmeTiaTextStyle Style;
        public readonly int? MaxLines;
        public readonly Action ItemTapAction;
        public readonly Margin Margin;
        public readonly bool ParseMarkdown;

        public Text(string content, SelmeTiaTextStyle style = null, int? maxLines = null, Action itemTapAction = null, Margin? margin = null, bool parseMarkdown = false)
        {
            Content = content;
            // Without a style, the text uses the regular, size 17, left-aligned body style.
            Style = style ?? SelmeTiaTextStyle.BodyStyle(false, SelmeTiaTextStyle.FontWeight.Regular, 17, SelmeTiaTextStyle.TextAlignment.Left);
            MaxLines = maxLines;
            ItemTapAction = itemTapAction ?? null;
            ItemTapAction = itemTapAction;
            // Without a margin, Margins.Default applies: 16 at the sides and 8 at the top and
            // bottom.
            Margin = margin ?? Margins.Default;
            ParseMarkdown = parseMarkdown;
        }
    }
}
