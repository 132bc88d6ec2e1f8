/*
 * View holder for IconText list items and for its subtypes with an image button, a checkbox or a
 * subtitle. Each static factory inflates a different layout but builds the same holder. OnBind
 * fills only the views that the item's subtype calls for, and a tap on the row runs the action
 * from the most recently bound item.
 */
using System;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using SelmeTia.Droid.Components.Generic.Abstracts;
using SelmeTia.Droid.Components.Generic.Adapters;
using SelmeTia.Droid.Components.Generic.Interface;
using SelmeTia.Droid.Helpers;
using SelmeTia.ViewModels.ViewModelItems;

namespace SelmeTia.Droid.Components.Generic.ViewHolders
{
    public class IconTextViewHolder : AbstractViewHolder
    {
        /// <summary>
        /// FindViewById returns null for ids the inflated layout lacks, so fields for absent views
        /// stay null. OnBind touches these optional views only for the matching item subtype.
        /// </summary>
        readonly ImageView imgIcon;
        readonly ImageView btnAction;
        readonly TextView txtTitle;
        readonly TextView txtSubTitle;
        readonly CheckBox checkBox;


        /// <summary>
        /// This is the plain icon-and-title layout, and the other factories differ only in the
        /// layout resource.
        /// </summary>
        public static AbstractViewHolder CreateViewHolder(Android.Content.Context context, ViewGroup parent)
        {
            var view = LayoutInflater.From(context).Inflate(Resource.Layout.IconText_SmallIcon, parent, false);
            return new IconTextViewHolder(view);
        }

        public static AbstractViewHolder CreateViewHolderWithImageButton(Android.Content.Context context, ViewGroup parent)
        {
            var view = LayoutInflater.From(context).Inflate(Resource.Layout.IconText_Image, parent, false);
            return new IconTextViewHolder(view);
        }

        public static AbstractViewHolder CreateViewHolderWithSubTitle(Android.Content.Context context, ViewGroup parent)
        {
            var view = LayoutInflater.From(context).Inflate(Resource.Layout.IconText_SubTitle, parent, false);
            return new IconTextViewHolder(view);
        }

        public static AbstractViewHolder CreateViewHolderWithCheckBox(Android.Content.Context context, ViewGroup parent)
        {
            var view = LayoutInflater.From(context).Inflate(Resource.Layout.IconText_SmallIcon_CheckBox, parent, false);
            return new IconTextViewHolder(view);
        }

        /// <summary>
        /// This is replaced on every bind, and the click handler reads it at tap time. A recycled
        /// holder therefore runs the current item's action without subscribing again.
        /// </summary>
        System.Action clickAction;

        public override View TargetView => txtTitle;

        internal IconTextViewHolder(View itemView, bool clickable = true) : base(itemView)
        {
            imgIcon = itemView.FindViewById<ImageView>(Resource.Id.iv_icon);
            txtTitle = itemView.FindViewById<TextView>(Resource.Id.tv_title);
            txtSubTitle = itemView.FindViewById<TextView>(Resource.Id.tv_subtitle);
            btnAction = itemView.FindViewById<ImageView>(Resource.Id.btn_image_action);
            checkBox = itemView.FindViewById<CheckBox>(Resource.Id.checkBox);

            // The handler is subscribed once per holder, and passing false leaves the row with no
            // click handler. Every factory here uses the default of true.
            if (clickable)
                itemView.Click += (sender, args) =>
                {
                    clickAction?.Invoke();
                };
        }

        public override View OnBind(object item)
        {
            if (!(item is IconText))
                throw new NotSupportedException("object type " + item.GetType().Name + " is not supported by AbstractViewHolder");

            var obj = item as IconText;
            // The icon tint follows Active, using selmetiaIconActive when true and
            // selmetiaIconInactive otherwise.
            imgIcon.SetResourceDrawable(obj.Image, obj.Active ? Resource.Color.selmetiaIconActive : Resource.Color.selmetiaIconInactive);
            txtTitle.Text = obj.Title.Content;
            txtTitle.SetStyle(obj.Style);
            clickAction = obj.ItemTapAction;

            // These checks are independent, so an item type that matches more than one gets each
            // matching view filled.
            if (item is IconTextWithImageButton)
                btnAction.SetResourceDrawable(((IconTextWithImageButton)item).ButtonImage, Resource.Color.selmetiaIconActive);

            if (item is IconTextWithCheckBox)
                checkBox.Checked = ((IconTextWithCheckBox)item).IsChecked;

            if (item is IconTextWithSubTitle)
                txtSubTitle.Text = ((IconTextWithSubTitle)item).SubTitle.Content;

            return View;
        }
    }
}
