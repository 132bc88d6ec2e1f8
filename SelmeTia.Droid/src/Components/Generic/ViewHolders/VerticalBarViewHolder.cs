/*
 * View holder that places a VerticalBar's child items in one LinearLayoutCompat. Each bind clears
 * the container and builds a fresh child holder per item through ViewHolderGetter, with spacer
 * dividers in between. The children then get equal shares of the space or their natural width,
 * depending on FillParent.
 */
using System;
using Android.Support.V7.Widget;
using Android.Views;
using SelmeTia.Droid.Components.Generic.Abstracts;
using SelmeTia.Droid.Components.Generic.Adapters;
using SelmeTia.ViewModels.ViewModelItems;
using System.Collections.Generic;

namespace SelmeTia.Droid.Components.Generic.ViewHolders
{
    public class VerticalBarViewHolder : AbstractViewHolder
    {
        readonly LinearLayoutCompat llVerticalBar;

        /// <summary>
        /// Creates the view holder.
        /// </summary>
        /// <returns>The view holder.</returns>
        /// <param name="context">Context.</param>
        /// <param name="parent">Parent.</param>
        public static AbstractViewHolder CreateViewHolder(Android.Content.Context context, ViewGroup parent)
        {
            var view = LayoutInflater.From(context).Inflate(Resource.Layout.VerticalBarListItem, parent, false);
            return new VerticalBarViewHolder(view);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="VerticalBarViewHolder"/> class.
        /// </summary>
        /// <param name="itemView">Item view.</param>
        VerticalBarViewHolder(View itemView) : base(itemView)
        {
            llVerticalBar = itemView.FindViewById<LinearLayoutCompat>(Resource.Id.ll_vertical_bar);
        }

        /// <summary>
        /// Binds the item to the view.
        /// </summary>
        /// <returns>The bound view.</returns>
        /// <param name="item">Item.</param>
        public override View OnBind(object item)
        {
            if (!(item is VerticalBar))
                throw new NotSupportedException("object type " + item.GetType().Name + " is not supported by AbstractViewHolder");

            var bar = item as VerticalBar;
            // A recycled holder would otherwise keep the previous item's children. Child holders
            // are built anew on every bind rather than reused.
            llVerticalBar.RemoveAllViews();

            var viewItemViews = new List<View>();
            foreach (var viewItem in bar.ViewItems)
            {
                // A divider goes before every item except the first, so n items get n - 1
                // dividers.
                if (viewItemViews.Count > 0)
                {
                    llVerticalBar.AddView(DividerView(llVerticalBar.Context));
                }

                // The child view is added to the bar before OnBind, so it is already attached when
                // bound.
                var holder = ViewHolderGetter.CreateViewHolder(llVerticalBar.Context, null, viewItem.ViewType);
                llVerticalBar.AddView(holder.ItemView);
                holder.OnBind(viewItem.Item);
                viewItemViews.Add(holder.ItemView);
            }

            // Only item views get these parameters, and dividers keep the ones their spacer set.
            // With FillParent each item gets width 0 and weight 1, so three items each take a
            // third of the space left after the dividers.
            foreach (var view in viewItemViews)
            {
                var width = bar.FillParent ? 0 : ViewGroup.LayoutParams.WrapContent;
                var weight = bar.FillParent ? 1 : 0;
                view.LayoutParameters = new LinearLayoutCompat.LayoutParams(width, ViewGroup.LayoutParams.WrapContent, weight);
            }

            // The item's Margin is applied as padding of the container, not as margins of the
            // holder's view.
            llVerticalBar.SetPadding(bar.Margin);

            return View;
        }

        /// <summary>
        /// This returns whatever the spacer holder's OnBind returns, built with no parent.
        /// </summary>
        static View DividerView(Android.Content.Context context)
        {
            return SpacerViewHolder.CreateViewHolder(context, null)
                                   .OnBind(new Spacer(0, 16));
        }
    }
}
