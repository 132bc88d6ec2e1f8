/*
 * Binds a progress view-model item to an Android ProgressBar, choosing indeterminate or fixed
 * display from the item's type and tinting the drawable with the item's color.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using SelmeTia.ViewModels.ViewModelItems;

namespace SelmeTia.Droid.Components.Generic.ViewHolders
{
    public class ProgressBarViewHolder : Adapters.AbstractViewHolder
    {
        public static Adapters.AbstractViewHolder CreateViewHolder(Context context, ViewGroup parent)
        {
            View itemView = LayoutInflater.From(context).Inflate(Resource.Layout.generic_progressbar, parent, false);
            return new ProgressBarViewHolder(itemView);
        }

        private ProgressBar progressBar;

        private ProgressBarViewHolder(View itemView) : base(itemView)
        {
            progressBar = itemView.FindViewById<ProgressBar>(Resource.Id.progressBar);
        }

        public override View OnBind(object item)
        {
            if (!(item is Progress viewModel))
                throw new NotSupportedException($"object type {item.GetType().Name} is not supported by AbstractViewHolder");

            // Progressive items spin without a value; Fixed items show one.
            progressBar.Indeterminate = viewModel.Type == Progress.ProgressType.Progressive;

            // Value is scaled by 100 and truncated, so 0.42 becomes 42.
            progressBar.Progress = (int)(viewModel.Value * 100);

            // Mutate gives this bar its own drawable state, so the color filter does not tint
            // other bars built from the same resource.
            Android.Graphics.Drawables.Drawable progressDrawable = viewModel.Type == Progress.ProgressType.Fixed ?
                progressBar.ProgressDrawable.Mutate() :
                progressBar.IndeterminateDrawable.Mutate();

            // SrcIn keeps the drawable's shape and replaces its color with the item's.
            progressDrawable.SetColorFilter(
                Color.ParseColor(viewModel.Color.ToHex()),
                PorterDuff.Mode.SrcIn
                );
            progressBar.ProgressDrawable = progressDrawable;

            return View;
        }
    }
}
