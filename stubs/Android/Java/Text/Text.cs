// Stands in for Android.Text: spanned/spannable/editable texts (spans kept in a list), Html.FromHtml, the text event args, InputTypes, input filters and SpanTypes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Android.Runtime;
using Java.Lang;

namespace Android.Text
{
    [Flags]
    public enum SpanTypes
    {
        Composing = 256,
        ExclusiveExclusive = 33,
        ExclusiveInclusive = 34,
        InclusiveExclusive = 17,
        InclusiveInclusive = 18,
        MarkMark = 17,
        MarkPoint = 18,
        Paragraph = 51,
        PointMark = 33,
        PointPoint = 34,
    }

    [Flags]
    public enum InputTypes
    {
        Null = 0,
        ClassText = 1,
        ClassNumber = 2,
        ClassPhone = 3,
        ClassDatetime = 4,
        MaskClass = 15,
        MaskVariation = 4080,
        MaskFlags = 16773120,
        NumberVariationNormal = 0,
        NumberVariationPassword = 16,
        NumberFlagSigned = 4096,
        NumberFlagDecimal = 8192,
        TextVariationNormal = 0,
        TextVariationUri = 16,
        TextVariationEmailAddress = 32,
        TextVariationEmailSubject = 48,
        TextVariationShortMessage = 64,
        TextVariationLongMessage = 80,
        TextVariationPersonName = 96,
        TextVariationPostalAddress = 112,
        TextVariationPassword = 128,
        TextVariationVisiblePassword = 144,
        TextVariationWebEditText = 160,
        TextVariationFilter = 176,
        TextVariationPhonetic = 192,
        TextVariationWebEmailAddress = 208,
        TextVariationWebPassword = 224,
        TextFlagCapCharacters = 4096,
        TextFlagCapWords = 8192,
        TextFlagCapSentences = 16384,
        TextFlagAutoCorrect = 32768,
        TextFlagAutoComplete = 65536,
        TextFlagMultiLine = 131072,
        TextFlagImeMultiLine = 262144,
        TextFlagNoSuggestions = 524288,
        DatetimeVariationNormal = 0,
        DatetimeVariationDate = 16,
        DatetimeVariationTime = 32,
    }

    [Flags]
    public enum FromHtmlOptions
    {
        ModeCompact = 63,
        ModeLegacy = 0,
        OptionUseCssColors = 256,
        SeparatorLineBreakBlockquote = 32,
        SeparatorLineBreakDiv = 16,
        SeparatorLineBreakHeading = 2,
        SeparatorLineBreakList = 8,
        SeparatorLineBreakListItem = 4,
        SeparatorLineBreakParagraph = 1,
    }

    /// <summary>A span attached to a range of a text.</summary>
    public sealed class SpanRange
    {
        public SpanRange(Java.Lang.Object what, int start, int end, SpanTypes flags)
        {
            What = what;
            Start = start;
            End = end;
            Flags = flags;
        }

        public Java.Lang.Object What { get; }

        public int Start { get; internal set; }

        public int End { get; internal set; }

        public SpanTypes Flags { get; }
    }

    public partial interface ISpanned : ICharSequence
    {
        int GetSpanStart(Java.Lang.Object tag);

        int GetSpanEnd(Java.Lang.Object tag);

        SpanTypes GetSpanFlags(Java.Lang.Object tag);

        Java.Lang.Object[] GetSpans(int start, int end, Class type);
    }

    public partial interface ISpannable : ISpanned
    {
        void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags);

        void RemoveSpan(Java.Lang.Object what);
    }

    public partial interface IEditable : ISpannable
    {
        IEditable Append(ICharSequence text);

        IEditable Append(string text);

        IEditable Insert(int where, string text);

        IEditable Delete(int st, int en);

        IEditable Replace(int st, int en, string text);

        void Clear();
    }

    /// <summary>The common body of the stand-in's texts: characters and the spans set on them.</summary>
    public abstract partial class SpannedText : Java.Lang.Object, ISpannable
    {
        protected readonly StringBuilder text;
        protected readonly List<SpanRange> spans = new List<SpanRange>();

        protected SpannedText(string source)
        {
            text = new StringBuilder(source ?? string.Empty);
        }

        protected SpannedText(ICharSequence source, int start, int end)
        {
            string s = source == null ? string.Empty : source.ToString();
            text = new StringBuilder(s.Substring(start, end - start));
            if (source is SpannedText spanned)
            {
                foreach (SpanRange r in spanned.spans)
                {
                    int st = System.Math.Max(r.Start, start) - start;
                    int en = System.Math.Min(r.End, end) - start;
                    if (st <= en && r.End >= start && r.Start <= end)
                    {
                        spans.Add(new SpanRange(r.What, st, en, r.Flags));
                    }
                }
            }
        }

        /// <summary>The spans set on this text, in the order they were set.</summary>
        public IReadOnlyList<SpanRange> Spans
        {
            get { return spans; }
        }

        public char CharAt(int index)
        {
            return text[index];
        }

        public int Length()
        {
            return text.Length;
        }

        public ICharSequence SubSequenceFormatted(int start, int end)
        {
            return new SpannableString(this, start, end);
        }

        /// <summary>
        /// Unlike Android, which throws IndexOutOfBoundsException, a bad range here throws
        /// IndexOutOfRangeException. Android also checks paragraph spans against line boundaries,
        /// and this stub does not.
        /// </summary>
        public void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags)
        {
            if (start < 0 || end > text.Length || start > end)
            {
                throw new IndexOutOfRangeException("setSpan (" + start + " ... " + end + ") ends beyond length " + text.Length);
            }
            spans.RemoveAll(s => ReferenceEquals(s.What, what));
            spans.Add(new SpanRange(what, start, end, flags));
        }

        public void RemoveSpan(Java.Lang.Object what)
        {
            spans.RemoveAll(s => ReferenceEquals(s.What, what));
        }

        SpanRange Find(Java.Lang.Object tag)
        {
            return spans.FirstOrDefault(s => ReferenceEquals(s.What, tag));
        }

        public int GetSpanStart(Java.Lang.Object tag)
        {
            SpanRange r = Find(tag);
            return r == null ? -1 : r.Start;
        }

        public int GetSpanEnd(Java.Lang.Object tag)
        {
            SpanRange r = Find(tag);
            return r == null ? -1 : r.End;
        }

        public SpanTypes GetSpanFlags(Java.Lang.Object tag)
        {
            SpanRange r = Find(tag);
            return r == null ? 0 : r.Flags;
        }

        /// <summary>
        /// Spans that only touch the query range at one end are returned here. Android leaves such
        /// spans out when both the span and the query are non-empty.
        /// </summary>
        public Java.Lang.Object[] GetSpans(int start, int end, Class type)
        {
            return spans.Where(s => s.Start <= end && s.End >= start && (type == null || type.Type.IsInstanceOfType(s.What)))
                .Select(s => s.What).ToArray();
        }

        public IEnumerator<char> GetEnumerator()
        {
            return text.ToString().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public override string ToString()
        {
            return text.ToString();
        }
    }

    public partial class SpannableString : SpannedText
    {
        public SpannableString(string source) : base(source)
        {
        }

        public SpannableString(ICharSequence source) : base(source, 0, source == null ? 0 : source.Length())
        {
        }

        internal SpannableString(ICharSequence source, int start, int end) : base(source, start, end)
        {
        }
    }

    /// <summary>An editable text (what an EditText holds): changes move the spans after them.</summary>
    public partial class SpannableStringBuilder : SpannedText, IEditable
    {
        public SpannableStringBuilder() : base(string.Empty)
        {
        }

        public SpannableStringBuilder(string text) : base(text)
        {
        }

        public SpannableStringBuilder(ICharSequence text) : base(text, 0, text == null ? 0 : text.Length())
        {
        }

        public SpannableStringBuilder(ICharSequence text, int start, int end) : base(text, start, end)
        {
        }

        /// <summary>
        /// The span flags are ignored. For an insertion at a span's start, the start moves past the
        /// new text. For an insertion at a span's end, the end grows to cover it. So every span
        /// acts as ExclusiveInclusive. Unlike Android, this stub applies no input filters and does
        /// not drop spans that become empty.
        /// </summary>
        public IEditable Replace(int st, int en, string tb)
        {
            tb = tb ?? string.Empty;
            text.Remove(st, en - st);
            text.Insert(st, tb);
            int delta = tb.Length - (en - st);
            foreach (SpanRange r in spans)
            {
                if (r.Start >= en)
                {
                    r.Start += delta;
                }
                else if (r.Start > st)
                {
                    r.Start = st;
                }
                if (r.End >= en)
                {
                    r.End += delta;
                }
                else if (r.End > st)
                {
                    r.End = st + tb.Length;
                }
            }
            return this;
        }

        /// <summary>
        /// The argument becomes a plain string, so its spans are not copied. Android's
        /// SpannableStringBuilder copies spans from appended Spanned text.
        /// </summary>
        public IEditable Append(ICharSequence text)
        {
            return Append(text == null ? "null" : text.ToString());
        }

        public IEditable Append(string text)
        {
            return Replace(this.text.Length, this.text.Length, text);
        }

        public IEditable Insert(int where, string text)
        {
            return Replace(where, where, text);
        }

        public IEditable Delete(int st, int en)
        {
            return Replace(st, en, string.Empty);
        }

        public void Clear()
        {
            Replace(0, text.Length, string.Empty);
        }
    }

    public static partial class Html
    {
        static readonly Regex lineBreak = new Regex(@"<br\s*/?>", RegexOptions.IgnoreCase);
        static readonly Regex blockEnd = new Regex(@"</?(p|div|h[1-6]|ul|ol|blockquote)(\s[^>]*)?>", RegexOptions.IgnoreCase);
        static readonly Regex listItem = new Regex(@"<li(\s[^>]*)?>", RegexOptions.IgnoreCase);
        static readonly Regex link = new Regex("<a\\s[^>]*href\\s*=\\s*[\"']([^\"']*)[\"'][^>]*>(.*?)</a>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        static readonly Regex tag = new Regex(@"<[^>]*>", RegexOptions.Singleline);
        static readonly Regex space = new Regex(@"\s+");

        public static ISpanned FromHtml(string source)
        {
            return FromHtml(source, FromHtmlOptions.ModeLegacy);
        }

        /// <summary>The text of the HTML with its tags stripped: white space collapses, &lt;br&gt; breaks the line, block elements (legacy mode) leave an empty line, entities are decoded; links become URLSpans.</summary>
        public static ISpanned FromHtml(string source, FromHtmlOptions flags)
        {
            string html = source ?? string.Empty;
            html = space.Replace(html, " ");
            string blockBreak = flags == FromHtmlOptions.ModeLegacy ? "\n\n" : "\n";
            var marks = new List<KeyValuePair<string, string>>();
            html = link.Replace(html, m =>
            {
                marks.Add(new KeyValuePair<string, string>(m.Groups[1].Value, m.Groups[2].Value));
                return "\u0001" + m.Groups[2].Value + "\u0002";
            });
            html = lineBreak.Replace(html, "\n");
            html = listItem.Replace(html, "\n• ");
            html = blockEnd.Replace(html, blockBreak);
            html = tag.Replace(html, string.Empty);
            html = WebUtility.HtmlDecode(html);
            // Collapse the breaks: no leading breaks, at most one empty line, none at the end.
            html = Regex.Replace(html, @" *\n *", "\n");
            html = Regex.Replace(html, @"\n{3,}", "\n\n").Trim('\n');
            var builder = new StringBuilder();
            var ranges = new List<int[]>();
            int open = -1;
            foreach (char c in html)
            {
                if (c == '\u0001')
                {
                    open = builder.Length;
                }
                else if (c == '\u0002')
                {
                    ranges.Add(new[] { open, builder.Length });
                }
                else
                {
                    builder.Append(c);
                }
            }
            var result = new SpannableString(builder.ToString());
            for (int i = 0; i < ranges.Count && i < marks.Count; i++)
            {
                result.SetSpan(new Android.Text.Style.URLSpan(marks[i].Key), ranges[i][0], ranges[i][1], SpanTypes.ExclusiveExclusive);
            }
            return result;
        }
    }

    public partial interface ITextWatcher : IJavaObject
    {
        void AfterTextChanged(IEditable s);

        void BeforeTextChanged(ICharSequence s, int start, int count, int after);

        void OnTextChanged(ICharSequence s, int start, int before, int count);
    }

    public partial class AfterTextChangedEventArgs : EventArgs
    {
        public AfterTextChangedEventArgs(IEditable editable)
        {
            Editable = editable;
        }

        public IEditable Editable { get; }
    }

    public partial class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(IEnumerable<char> text, int start, int before, int after)
        {
            Text = text;
            Start = start;
            BeforeCount = before;
            AfterCount = after;
        }

        /// <summary>The whole new text (a char sequence: ToString() gives the string).</summary>
        public IEnumerable<char> Text { get; }

        public int Start { get; }

        public int BeforeCount { get; }

        public int AfterCount { get; }
    }

    public partial interface IInputFilter : IJavaObject
    {
        /// <summary>Null to accept the replacement as is, else what to put instead.</summary>
        ICharSequence FilterFormatted(ICharSequence source, int start, int end, ISpanned dest, int dstart, int dend);
    }

    /// <summary>Android's InputFilter.LengthFilter: keeps the text at most Max characters long.</summary>
    public partial class InputFilterLengthFilter : Java.Lang.Object, IInputFilter
    {
        public InputFilterLengthFilter(int max)
        {
            Max = max;
        }

        public int Max { get; }

        public virtual ICharSequence FilterFormatted(ICharSequence source, int start, int end, ISpanned dest, int dstart, int dend)
        {
            int keep = Max - (dest.Length() - (dend - dstart));
            if (keep <= 0)
            {
                return new Java.Lang.String(string.Empty);
            }
            if (keep >= end - start)
            {
                return null;
            }
            keep += start;
            if (char.IsHighSurrogate(source.CharAt(keep - 1)))
            {
                --keep;
                if (keep == start)
                {
                    return new Java.Lang.String(string.Empty);
                }
            }
            return source.SubSequenceFormatted(start, keep);
        }
    }
}

namespace Android.Text.Style
{
    public abstract partial class CharacterStyle : Java.Lang.Object
    {
    }

    public abstract partial class ClickableSpan : CharacterStyle
    {
        public abstract void OnClick(Android.Views.View widget);
    }

    public partial class URLSpan : ClickableSpan
    {
        public URLSpan(string url)
        {
            URL = url;
        }

        public string URL { get; }

        /// <summary>Opens the link as Android does: an ACTION_VIEW intent with the URL.</summary>
        public override void OnClick(Android.Views.View widget)
        {
            var intent = new Android.Content.Intent(Android.Content.Intent.ActionView, Android.Net.Uri.Parse(URL));
            widget.Context.StartActivity(intent);
        }
    }

    public partial class ForegroundColorSpan : CharacterStyle
    {
        public ForegroundColorSpan(int color)
        {
            ForegroundColor = color;
        }

        public ForegroundColorSpan(Android.Graphics.Color color) : this(color.ToArgb())
        {
        }

        public int ForegroundColor { get; }
    }

    public partial class BulletSpan : Java.Lang.Object
    {
        public const int StandardGapWidth = 2;

        public BulletSpan() : this(StandardGapWidth)
        {
        }

        public BulletSpan(int gapWidth)
        {
            GapWidth = gapWidth;
        }

        public BulletSpan(int gapWidth, int color)
        {
            GapWidth = gapWidth;
            Color = color;
        }

        public BulletSpan(int gapWidth, Android.Graphics.Color color) : this(gapWidth, color.ToArgb())
        {
        }

        public int GapWidth { get; }

        public int Color { get; }
    }
}
