/*
 * Binds an AppBar item to a row with a title, an optional subtitle, and optional left and right
 * icon buttons. The constructor wires each button's click once, and OnBind swaps in the current
 * item's actions, so recycled holders stay correct. The Inverted flag picks white or text_primary
 * for both texts and both icons. For example, Inverted true renders everything white.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using System;
using Android.Graphics.Drawables;
using Android.Support.V4.Content;
using Android.Graphics;
using SelmeTia.Droid.Components.Generic.Adapters;
using SelmeTia.ViewModels.ViewModelItems;
using SelmeTia.Droid.Helpers;

namespace SelmeTia.Droid.Components.Generic.ViewHolders
{

    public class AppBarViewHolder : AbstractViewHolder
    {
        private TextView txtTitle, txtSubtitle;
        private ImageButton imgLeft, imgRight;

        private Action actionLeft, actionRight;

        /// <summary>
        /// Inflates app_bar_item without attaching it to the parent; the parent is used only for
        /// layout parameters.
        /// </summary>
        public static AbstractViewHolder CreateViewHolder(Context context, ViewGroup parent)
        {
            return new AppBarViewHolder(LayoutInflater.From(context).Inflate(Resource.Layout.app_bar_item, parent, false));
        }


        internal AppBarViewHolder(View itemView) : base(itemView)
        {
            txtTitle = itemView.FindViewById<TextView>(Resource.Id.app_bar_item_txtTitle);
            txtSubtitle = itemView.FindViewById<TextView>(Resource.Id.app_bar_item_txtSubtitle);
            imgLeft = itemView.FindViewById<ImageButton>(Resource.Id.app_bar_item_imgLeft);
            imgLeft.Click += delegate (object sender, EventArgs args)
            {
                actionLeft?.Invoke();
            };
            imgRight = itemView.FindViewById<ImageButton>(Resource.Id.app_bar_item_imgRight);
            imgRight.Click += delegate (object sender, EventArgs args)
            {
                actionRight?.Invoke();
            };
        }

        public override View OnBind(object item)
        {
            var model = item as AppBar;
            // The message always says AbstractViewHolder, whatever the concrete holder type.
            if (model == null)
                throw new System.NotSupportedException("object type " + item.GetType().Name + " is not supported by AbstractViewHolder");

            txtTitle.Text = model.Title.Content;
            txtTitle.SetTextColor(new Color(ContextCompat.GetColor(txtTitle.Context, model.Inverted ? Resource.Color.white : Resource.Color.text_primary)));
            txtSubtitle.Text = model.Subtitle.Content;
            txtSubtitle.SetTextColor(new Color(ContextCompat.GetColor(txtSubtitle.Context, model.Inverted ? Resource.Color.white : Resource.Color.text_primary)));
            // A null, empty or whitespace-only subtitle removes the view from layout, while the
            // title is shown in every case.
            txtSubtitle.Visibility = model.Subtitle.Content.IsNullOrWhiteSpace() ? ViewStates.Gone : ViewStates.Visible;
            
            // A null icon hides its button; otherwise the drawable is applied with the same colour
            // choice as the text.
            if (model.IconLeft != null)
            {
                imgLeft.Visibility = ViewStates.Visible;
                imgLeft.SetResourceDrawable(model.IconLeft, model.Inverted
                    ? Resource.Color.white : Resource.Color.text_primary);
            }
            else
            {
                imgLeft.Visibility = ViewStates.Gone;
            }
            // The action is stored even when its icon is hidden; a Gone button receives no clicks,
            // so it cannot fire.
            actionLeft = model.ActionLeft;
            if (model.IconRight != null)
            {
                imgRight.Visibility = ViewStates.Visible;
                imgRight.SetResourceDrawable(model.IconRight, model.Inverted
                    ? Resource.Color.white : Resource.Color.text_primary);
            }
            else
            {
                imgRight.Visibility = ViewStates.Gone;
            }
            actionRight = model.ActionRight;

            return View;
        }
    }
}
