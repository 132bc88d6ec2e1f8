/*
 * Binds an AccountProfilePicture item to a row with a circular photo, title, subtitle, overlay
 * text and an optional button. The constructor is private, so CreateViewHolder is the only way to
 * build one, and it inflates account_profile_picture_item. Click handlers are attached once in the
 * constructor and invoke whatever actions the latest OnBind stored. A recycled holder therefore
 * fires the current item's actions, and a null action makes the tap do nothing.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using System;
using SelmeTia.Droid.Components.Generic.Adapters;
using SelmeTia.ViewModels.ViewModelItems;
using SelmeTia.Droid.Helpers;
using Android.Graphics.Drawables;
using Android.Support.V4.Content;
using Android.Graphics;
using Button = Android.Widget.Button;

namespace SelmeTia.Droid.Components.Generic.ViewHolders
{
    public class AccountProfilePictureViewHolder: AbstractViewHolder
    {
        private TextView txtTitle, txtSubtitle, txtOverlay;
        private De.Hdodenhof.CircleImageView.CircleImageView imgPhoto;
        private Button button;

        Action buttonTapAction, photoTapAction;


        public static AbstractViewHolder CreateViewHolder(Context context, ViewGroup parent)
        {
            return new AccountProfilePictureViewHolder(LayoutInflater.From(context).Inflate(Resource.Layout.account_profile_picture_item, parent, false));
        }

        private AccountProfilePictureViewHolder(View itemView) : base(itemView)
        {
            imgPhoto = itemView.FindViewById<De.Hdodenhof.CircleImageView.CircleImageView>(Resource.Id.account_profile_picture_item_imgPhoto);
            imgPhoto.Click += delegate (object sender, EventArgs args)
            {
                photoTapAction?.Invoke();
            };
            txtTitle = itemView.FindViewById<TextView>(Resource.Id.account_profile_picture_item_txtTitle);
            txtSubtitle = itemView.FindViewById<TextView>(Resource.Id.account_profile_picture_item_txtSubtitle);
            txtOverlay = itemView.FindViewById<TextView>(Resource.Id.account_profile_picture_item_txtOverlay);
            button = itemView.FindViewById<Button>(Resource.Id.accountProfile_picture_item_btnDynamicLink);
            button.Click += delegate (object sender, EventArgs args)
            {
                buttonTapAction?.Invoke();
            };
        }

        public override View OnBind(object item)
        {
            var model = item as AccountProfilePicture;
            if (model == null)
                throw new NotSupportedException("object type " + item.GetType().Name + " is not supported by " + GetType().Name);

            // The title is hidden only when its content is null; an empty string keeps it visible.
            // The subtitle and overlay are always set, with no visibility change.
            txtTitle.Visibility = model.Title.Content != null ? ViewStates.Visible : ViewStates.Gone;
            txtTitle.Text = model.Title.Content;

            txtSubtitle.Text = model.Description.Content;

            txtOverlay.Text = model.PhotoOverlay;

            // The button is shown only when ButtonTitle is non-null, so an empty title still gives
            // a visible, blank button.
            button.Visibility = model.ButtonTitle != null ? ViewStates.Visible : ViewStates.Gone;
            button.Text = model.ButtonTitle;

            buttonTapAction = model.ButtonTapAction;
            photoTapAction = model.PhotoTapAction;

            // With a background value, loading goes through ImageHelper with the male drawable and
            // 100, 100 passed in. Without one, the photo is filled with the primary colour, which
            // also replaces any image left from an earlier bind.
            if (model.PhotoBackground != null)
            {
                ImageHelper.LoadOrShowLocal(model.PhotoBackground, imgPhoto, false, Resource.Drawable.male, null, 100, 100);
            }
            else
            {
                imgPhoto.SetImageDrawable(new ColorDrawable(new Android.Graphics.Color(ContextCompat.GetColor(imgPhoto.Context, Resource.Color.primary))));
            }

            return View;
        }
    }
}
