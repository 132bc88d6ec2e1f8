/*
 * View holder for Spacer items that sizes a blank view. It uses the item's absolute space, given
 * in dp, and its relative space as a layout weight.
 */
using System;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using SelmeTia.Droid.Components.Generic.Adapters;
using SelmeTia.Droid.Helpers;
using SelmeTia.ViewModels.ViewModelItems;

namespace SelmeTia.Droid.Components.Generic.ViewHolders
{
    public class SpacerViewHolder : AbstractViewHolder
    {
        readonly View _view;

        public static AbstractViewHolder CreateViewHolder(Android.Content.Context context, ViewGroup parent)
        {
            var view = LayoutInflater.From(context).Inflate(Resource.Layout.Spacer, parent, false);
            return new SpacerViewHolder(view);
        }

        private SpacerViewHolder(View itemView) : base(itemView)
        {
            _view = itemView.FindViewById(Resource.Id.v_spacer);
        }

        public override View OnBind(object item)
        {
            if (!(item is Spacer)) throw new NotSupportedException("object type " + item.GetType().Name + " is not supported by AbstractViewHolder");
            var spacer = item as Spacer;
            // AbsoluteSpace is converted from dp to pixels for this device and used for both width
            // and height. RelativeSpace becomes the weight, so inside a LinearLayoutCompat the
            // spacer can also stretch.
            var pixels = _view.Context.dpToPx(spacer.AbsoluteSpace);

            _view.LayoutParameters = new LinearLayoutCompat.LayoutParams(pixels, pixels, spacer.RelativeSpace);

            return View;
        }
    }
}
