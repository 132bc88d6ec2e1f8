/*
 * Draws a step indicator as a row of equal rounded segments, one per step, with completed steps at
 * full opacity and the rest at half. The factory builds the 4dp-high horizontal container in code
 * rather than inflating a layout. Each bind discards the previous segments and creates Total new
 * ones.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Support.V7.Widget;
using Android.Views;
using SelmeTia.Droid.Components.Generic.Abstracts;
using SelmeTia.Droid.Helpers;
using SelmeTia.ViewModels.ViewModelItems;

namespace SelmeTia.Droid.Components.Generic.ViewHolders
{
    public class ProgressStepperViewHolder : Adapters.AbstractViewHolder
    {
        public static Adapters.AbstractViewHolder CreateViewHolder(Context context, ViewGroup parent)
        {
            var layoutParams = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent,
                SelmeTiaViewExtensions.ToPx(4, context));
            return new ProgressStepperViewHolder(
                new LinearLayoutCompat(context)
                {
                    LayoutParameters = layoutParams,
                    Orientation = LinearLayoutCompat.Horizontal,
                });

        }

        private LinearLayoutCompat linearLayout;

        private ProgressStepperViewHolder(View itemView) : base(itemView)
        {
            linearLayout = itemView as LinearLayoutCompat;
        }

        public override View OnBind(object item)
        {
            if (!(item is Progress viewModel))
                throw new NotSupportedException($"object type {item.GetType().Name} is not supported by AbstractViewHolder");

            if(linearLayout.ChildCount > 0)
            {
                linearLayout.RemoveAllViews();
            }
            var context = linearLayout.Context;

            // Segments with an index below Step are opaque, so Total 5 and Step 2 give two full
            // and three faded segments; a Total of 0 leaves the row empty.
            for (var i = 0; i < viewModel.Total; i++)
            {
                View view = new View(context);
                Color color = Color.ParseColor(viewModel.Color.ToHex());
                color = new Color(ResourceHelper.AdjustAlpha(color, i < viewModel.Step ? 1 : 0.5f));

                // The background must be a GradientDrawable for the cast below, which sets each
                // segment's fill color.
                view.SetBackgroundResource(Resource.Drawable.medappbasic_rounded_rectangle_shape);
                ((GradientDrawable)view.Background).SetColor(color);
                // Width wrap with weight 1 makes the segments share the row width equally, with
                // 2dp margins on each side.
                view.LayoutParameters = new LinearLayoutCompat.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent, 1.0f);

                view.SetMargins(2.ToPx(context),0,2.ToPx(context),0);
                linearLayout.AddView(view);
            }

            return View;
        }
    }
}
