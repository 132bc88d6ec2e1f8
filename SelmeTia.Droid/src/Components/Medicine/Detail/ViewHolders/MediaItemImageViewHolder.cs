/*
 * Extends the text media row with a thumbnail, plus a play overlay for videos. It binds the base
 * title and subtitle with the base divider hidden, then loads the thumbnail into a
 * placeholder-backed image view. The row shows its own image divider in place of the base one.
 */
using System;
using Android.Content;
using Android.Views;
using Android.Widget;
using SelmeTia.Droid.Helpers;
using SelmeTia.ViewModels.MedicationDetail;

namespace SelmeTia.Droid.Components.Medicine.Detail.ViewHolders
{
    public class MediaItemImageViewHolder : MediaItemViewHolder
    {
        private readonly View _dividerImage;
        private readonly ImageView imgThumbnail;
        private readonly ImageView imgPlay;

        public MediaItemImageViewHolder(Context context, View view, EventHandler<int> onClick) : base(context, view, onClick)
        {
            _dividerImage = view.FindViewById(Resource.Id.dividerImage);
            imgThumbnail = view.FindViewById<ImageView>(Resource.Id.imgThumbnail);
            imgPlay = view.FindViewById<ImageView>(Resource.Id.imgPlay);
        }

        public override void OnBind(MediaItem item, bool showDivider = true)
        {
            // False hides the base divider, because this layout uses _dividerImage for the same
            // purpose.
            base.OnBind(item, false);

            imgPlay.Visibility = item.Type == MediaItemType.Video ? ViewStates.Visible : ViewStates.Gone;
            
            // For images, Content is used directly as the image location.
            var url = item.Media.Content;
            if (item.Type == MediaItemType.Video)
            {
                // For videos, Content is taken as a YouTube video id and turned into that video's
                // medium-size thumbnail address on the YouTube image host.
                url = $"https://img.youtube.com/vi/{url}/mqdefault.jpg";
            }

            // Loads the thumbnail at 100 by 100, showing the noimage drawable as placeholder or
            // fallback.
            ImageHelper.LoadOrShowLocal(url, imgThumbnail, false, Resource.Drawable.noimage, null, 100, 100);

            _dividerImage.Visibility = showDivider ? ViewStates.Visible : ViewStates.Invisible;
        }
    }
}
