/*
 * View holder that renders a Text item's Markdown content as HTML in a TextView and applies its
 * line limit, style and margins.
 */
using System;
using Android.Arch.Lifecycle;
using Android.Content.Res;
using Android.Support.V7.Widget;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using Markdig;
using SelmeTia.Droid.Components.Generic.Abstracts;
using SelmeTia.Droid.Components.Generic.Adapters;
using SelmeTia.Droid.Components.Generic.Fragments;
using SelmeTia.Droid.Helpers;
using SelmeTia.ViewModels.ViewModelItems;

namespace SelmeTia.Droid.Components.Generic.ViewHolders
{
    public class TextViewHolder : AbstractViewHolder
    {
        readonly TextView textView;

        public static AbstractViewHolder CreateViewHolder(Android.Content.Context context, ViewGroup parent)
        {
            var view = LayoutInflater.From(context).Inflate(Resource.Layout.Content_TextView, parent, false);
            return new TextViewHolder(view);
        }

        internal TextViewHolder(View itemView) : base(itemView)
        {
            textView = itemView.FindViewById<TextView>(Resource.Id.textview);
        }

        public override Android.Views.View OnBind(object item)
        {
            if (!(item is Text))
                throw new NotSupportedException("object type " + item.GetType().Name + " is not supported by AbstractViewHolder");

            var text = item as Text;

            // This strips the paragraph wrapping that Markdown adds. For two paragraphs a and b,
            // the HTML <p>a</p>, newline, <p>b</p>, newline first loses its trailing newline, then
            // its outer tags, and the inner break becomes a<br><br>b. Empty output skips the
            // trimming.
            var html = Markdown.ToHtml(text.Content);
            if (html.Length > 0)
                html = html.Substring(0, html.Length - 1);

            if (html.StartsWith("<p>"))
                html = html.Substring("<p>".Length);
            if (html.EndsWith("</p>"))
                html = html.Substring(0, html.Length - "</p>".Length);
            html = html.Replace("</p>\n<p>", "<br><br>");

            textView.TextFormatted = HtmlCompat.FromHtml(html);

            // A null MaxLines means no line limit.
            textView.SetMaxLines(text.MaxLines ?? int.MaxValue);
            textView.SetStyle(text.Style);
            textView.SetMargins(text.Margin);

            return View;
        }
    }
}
