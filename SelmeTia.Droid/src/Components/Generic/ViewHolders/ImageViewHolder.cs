/*
 * Binds an image view-model item to a single inflated ImageView. The constructor looks up the view
 * once. Each bind passes the item's Resource to the LoadOrShowLocal extension.
 */
using System;
using Android.Content;
using Android.Views;
using Android.Widget;
using SelmeTia.ViewModels.ViewModelItems;
using static SelmeTia.Droid.Components.Generic.Abstracts.SelmeTiaViewExtensions;

namespace SelmeTia.Droid.Components.Generic.ViewHolders
{
    public class ImageViewHolder : Adapters.AbstractViewHolder
    {
        public static Adapters.AbstractViewHolder CreateViewHolder(Context context, ViewGroup parent)
        {
            View itemView = LayoutInflater.From(context).Inflate(Resource.Layout.generic_image, parent, false);
            return new ImageViewHolder(itemView);
        }

        private ImageView _imageView;

        private ImageViewHolder(View itemView) : base(itemView)
        {
            _imageView = itemView.FindViewById<ImageView>(Resource.Id.ImageView);
        }

        public override View OnBind(object item)
        {
            if (!(item is Image viewModel))
                throw new NotSupportedException($"object type {item.GetType().Name} is not supported by AbstractViewHolder");

            // Runs on every bind with no check against the Resource shown before.
            _imageView.LoadOrShowLocal(viewModel.Resource);

            return View;
        }
    }
}
