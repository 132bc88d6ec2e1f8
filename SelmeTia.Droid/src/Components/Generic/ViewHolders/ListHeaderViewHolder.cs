/*
 * View holder that inflates the ListHeader layout and shows a Text item's Content in its title
 * view.
 */
using System;
using Android.Views;
using Android.Widget;
using SelmeTia.Droid.Components.Generic.Abstracts;
using SelmeTia.Droid.Components.Generic.Adapters;
using SelmeTia.ViewModels.ViewModelItems;

namespace SelmeTia.Droid.Components.Generic.ViewHolders
{
    public class ListHeaderViewHolder : AbstractViewHolder
    {
        private readonly TextView txtTitle;

        public static AbstractViewHolder CreateViewHolder(Android.Content.Context context, ViewGroup parent)
        {
            var view = LayoutInflater.From(context).Inflate(Resource.Layout.ListHeader, parent, false);
            return new ListHeaderViewHolder(view);
        }

        private ListHeaderViewHolder(View itemView) : base(itemView)
        {
            txtTitle = itemView.FindViewById<TextView>(Resource.Id.tv_title);
        }

        public override View OnBind(object item)
        {
            // Only Text items are accepted, and anything else throws NotSupportedException. Only
            // Content is copied, with no style, margin or Markdown applied.
            if (!(item is Text))
                throw new NotSupportedException("object type " + item.GetType().Name + " is not supported by AbstractViewHolder");

            var obj = item as Text;
            txtTitle.Text = obj.Content;

            return View;
        }
    }
}
