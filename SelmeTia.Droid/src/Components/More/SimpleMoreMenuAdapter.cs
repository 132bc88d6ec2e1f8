/*
 * Shows the entries of a MoreMenuItemList in a RecyclerView, one simple_list_row per entry, and
 * hands taps back to that list by position. OnCreateViewHolder attaches one click handler per
 * holder. The handler reads the holder's position at the moment of the tap, so a recycled row
 * reports the entry it shows now. The context and fragment from the constructor are only passed on
 * to the list's OnClick.
 */
using Android.Content;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using SelmeTia.Droid.Helpers;
using Fragment = Android.Support.V4.App.Fragment;

namespace SelmeTia.Droid.Components.More
{
    /// <summary>
    /// The items of a menu of the More screen (icon, title, subtitle); a tap does what the item stands for.
    /// </summary>
    public class SimpleMoreMenuAdapter : RecyclerView.Adapter
    {
        private readonly Context _context;
        private readonly Fragment _fragment;
        private readonly MoreMenuItemList _menu;

        public SimpleMoreMenuAdapter(Context context, Fragment fragment, MoreMenuItemList menu)
        {
            _context = context;
            _fragment = fragment;
            _menu = menu;
        }

        /// <summary>
        /// A null menu or a null item list counts as zero rows, so the adapter shows an empty list
        /// instead of throwing.
        /// </summary>
        public override int ItemCount => _menu?.MenuItems?.Count ?? 0;

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.simple_list_row, parent, false);
            var holder = new MenuItemViewHolder(view);
            view.Click += (sender, args) =>
            {
                // AdapterPosition is -1 while the row is being removed or the data is being
                // refreshed; such a tap is dropped rather than passing -1 to OnClick.
                if (holder.AdapterPosition >= 0)
                {
                    _menu.OnClick(_context, _fragment, holder.AdapterPosition);
                }
            };
            return holder;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            (holder as MenuItemViewHolder)?.OnBind(_menu.MenuItems[position]);
        }

        class MenuItemViewHolder : RecyclerView.ViewHolder
        {
            private readonly ImageView _imgIcon;
            private readonly TextView _txtTitle;
            private readonly TextView _txtSubtitle;

            public MenuItemViewHolder(View itemView) : base(itemView)
            {
                _imgIcon = itemView.FindViewById<ImageView>(Resource.Id.imgIcon);
                _txtTitle = itemView.FindViewById<TextView>(Resource.Id.txtTitle);
                _txtSubtitle = itemView.FindViewById<TextView>(Resource.Id.txtSubtitle);
            }

            public void OnBind(MoreMenuItem item)
            {
                _txtTitle.Text = item.Title;
                _txtSubtitle.Text = item.SubTitle;
                // Gone rather than Invisible, so a row without a subtitle takes no space for it.
                _txtSubtitle.Visibility = string.IsNullOrEmpty(item.SubTitle) ? ViewStates.Gone : ViewStates.Visible;
                // Both branches set the visibility because holders are recycled: without the else
                // branch, a row that once showed an icon would keep it visible for an entry whose
                // IconResId is 0.
                if (item.IconResId > 0)
                {
                    _imgIcon.SetImageResource(item.IconResId);
                    _imgIcon.Visibility = ViewStates.Visible;
                }
                else
                {
                    _imgIcon.Visibility = ViewStates.Gone;
                }
            }
        }
    }
}
