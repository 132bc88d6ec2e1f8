/*
 * A RecyclerView row for a media item showing its title and subtitle, with an optional divider. A
 * tap is reported to the supplied handler along with the row's current adapter position.
 * Subclasses override OnBind and call this one for the shared text fields.
 */
using System;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using SelmeTia.Droid.Helpers;
using SelmeTia.ViewModels.MedicationDetail;

namespace SelmeTia.Droid.Components.Medicine.Detail.ViewHolders
{
    public class MediaItemViewHolder : RecyclerView.ViewHolder
    {
        private readonly TextView _title;
        private readonly TextView _subTitle;
        private readonly View _divider;

        public MediaItemViewHolder(Android.Content.Context context, View view, EventHandler<int> onClick)
            : base(view)
        {
            _title = view.FindViewById<TextView>(Resource.Id.title);
            _subTitle = view.FindViewById<TextView>(Resource.Id.subTitle);
            _divider = view.FindViewById(Resource.Id.divider);

            // onClick is invoked without a null check, so a handler must always be supplied.
            // AdapterPosition is read at tap time, so it reflects later moves of the row.
            view.Click += (sender, args) => onClick.Invoke(sender, AdapterPosition);
        }

        public virtual void OnBind(MediaItem item, bool showDivider = true)
        {
            _title.Text = item.Title;
            _subTitle.Text = item.Subtitle;
            // Invisible keeps the divider's space, so row height does not change with showDivider.
            _divider.Visibility = showDivider ? ViewStates.Visible : ViewStates.Invisible;
        }
    }
}
