/*
 * View holder for a collapsible warning banner bound to the view-model WarningBar. The constructor
 * sets the background colour and wires two taps. The title row toggles the subtitle area and swaps
 * the collapse icon, while the subtitle area runs the bound item's OnTap. OnBind fills the title,
 * icon, message and link text and stores that tap action.
 */
using System;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Support.V4.Content;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using SelmeTia.Droid.Components.Generic.Abstracts;
using SelmeTia.Droid.Components.Generic.Adapters;
using SelmeTia.Droid.Helpers;
using SelmeTia.ViewModels.ViewModelItems;

namespace SelmeTia.Droid.Components.Generic.ViewHolders
{
    public class WarningBar : AbstractViewHolder
    {
        private ImageView collapseButton;
        private ImageView imageViewIcon;
        private ViewGroup layoutSubtitle;
        private TextView textViewTitle;
        private TextView textViewSubtitle;
        private TextView textViewLink;

        /// <summary>
        /// The expanded state belongs to the holder, not the item, and OnBind does not reset it, so
        /// a recycled holder keeps the state left by its last tap. It starts true, so the first tap
        /// shows the subtitle and sets the ic_close_alert icon.
        /// </summary>
        bool _collapsed = true;

        public static AbstractViewHolder CreateViewHolder(Android.Content.Context context, ViewGroup parent)
        {
            var view = LayoutInflater.From(context).Inflate(Resource.Layout.Content_WarningBar, parent, false);
            return new WarningBar(view);
        }

        private WarningBar(View itemView) : base(itemView)
        {
            itemView.SetBackgroundColor(new Color(ContextCompat.GetColor(itemView.Context, Resource.Color.warning_background)));
            collapseButton = itemView.FindViewById<ImageView>(Resource.Id.ic_alert_collapse);
            imageViewIcon = itemView.FindViewById<ImageView>(Resource.Id.ic_alert);

            layoutSubtitle = itemView.FindViewById<ViewGroup>(Resource.Id.alert_subtitle);
            textViewTitle = itemView.FindViewById<TextView>(Resource.Id.textview_alert);
            textViewSubtitle = itemView.FindViewById<TextView>(Resource.Id.textview_alert_description);
            textViewLink = itemView.FindViewById<TextView>(Resource.Id.textview_alert_link);

            itemView.FindViewById(Resource.Id.alert_title).Click += delegate (object sender, EventArgs e)
            {
                Drawable drawable;
                if (this._collapsed)
                {
                    this.layoutSubtitle.Visibility = ViewStates.Visible;
                    drawable = ContextCompat.GetDrawable(itemView.Context, Resource.Drawable.ic_close_alert);
                }
                else
                {
                    this.layoutSubtitle.Visibility = ViewStates.Gone;
                    drawable = ContextCompat.GetDrawable(itemView.Context, Resource.Drawable.ic_open_alert);
                }
                collapseButton.SetImageDrawable(drawable);
                // The flag is flipped after the views change, so the next tap takes the other
                // branch.
                this._collapsed = !this._collapsed;
            };
            layoutSubtitle.Click += delegate (object sender, EventArgs e)
            {
                // _onTap is read at tap time, so the tap runs the most recently bound item's
                // action, or nothing if that action was null.
                _onTap?.Invoke();
            };
        }

        System.Action _onTap;

        public override View OnBind(object item)
        {
            // The type is fully qualified because this holder shares the name WarningBar with the
            // view-model type.
            if (!(item is global::SelmeTia.ViewModels.ViewModelItems.WarningBar workItem))
                throw new NotSupportedException("object type " + item.GetType().Name + " is not supported by AbstractViewHolder");

            textViewTitle.Text = workItem.Title.Title.Content;
            textViewTitle.SetStyle(workItem.Title.Title.Style);
            // The collapse arrow is tinted with the title text colour, converted to a hex string
            // and parsed into an Android Color.
            collapseButton.SetColorFilter(Color.ParseColor(workItem.Title.Title.Style.Color.ToHex()));

            ImageHelper.LoadOrShowLocal(workItem.Title.Image, imageViewIcon, false, Resource.Color.selmetiaIconActive, null, 100, 100);

            textViewSubtitle.Text = workItem.Message.Content;
            textViewSubtitle.SetStyle(workItem.Message.Style);

            textViewLink.Text = workItem.Action.Content;
            textViewLink.SetStyle(workItem.Action.Style);

            // This replaces the action the subtitle tap handler will run, with no need to
            // subscribe again.
            _onTap = workItem.OnTap;

            return View;
        }
    }
}
