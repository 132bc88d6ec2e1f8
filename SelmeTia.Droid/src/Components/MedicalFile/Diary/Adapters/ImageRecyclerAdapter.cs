/*
 * Shows image media items in a RecyclerView with one trailing add row, and tracks which items are
 * selected by their Id. Positions holding Image-type media use the image layout and holder; the
 * last position, and any item of another media type, use the add layout. The selection is a list
 * of ids that ToggleItem, SelectItem and DeSelectItem change before redrawing all rows, and each
 * bind reads it to show the check mark and highlight. Item clicks go to ItemClick and add-row
 * clicks to ItemNewClick, both with the current adapter position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using SelmeTia.Droid.Helpers;
using SelmeTia.Models.UserDB;
using static Android.Support.V7.Widget.RecyclerView;

namespace SelmeTia.Droid.Components.MedicalFile.Diary.Adapters
{
    public class ImageRecyclerAdapter : RecyclerView.Adapter
    {
        Context _context;
        List<TimeLineEntryMedia> _items;
        List<string> _selectedItems;

        public EventHandler<int> ItemClick;
        public EventHandler<int> ItemLongClick;
        public EventHandler<int> ItemNewClick;

        enum Type
        {
            Image,
            New
        }

        public ImageRecyclerAdapter(Context context, List<TimeLineEntryMedia> allItems, List<string> selectedItems = null)
        {
            _context = context;
            _items = allItems;

            // Without a list, a private empty one is used. A list passed in is kept by reference,
            // so selection changes also appear in the caller's list.
            if (selectedItems == null)
                selectedItems = new List<string>();

            _selectedItems = selectedItems;
        }

        public void UpdateModel(List<TimeLineEntryMedia> items)
        {
            this._items = items;
            NotifyDataSetChanged();
        }

        public void ToggleItem(string id)
        {
            if (_selectedItems.Contains(id))
            {
                _selectedItems.Remove(id);
            }
            else
            {
                _selectedItems.Add(id);
            }

            NotifyDataSetChanged();
        }

        /// <summary>
        /// Never adds the same id twice, so the single Remove in DeSelectItem or ToggleItem clears
        /// it completely.
        /// </summary>
        public void SelectItem(string id)
        {
            if (!_selectedItems.Contains(id))
            {
                _selectedItems.Add(id);
            }

            NotifyDataSetChanged();
        }

        public void DeSelectItem(string id)
        {
            if (_selectedItems.Contains(id))
            {
                _selectedItems.Remove(id);
            }

            NotifyDataSetChanged();
        }

        public override int ItemCount
        {
            get
            {
                // One extra position for the add row.
                return _items.Count + 1;
            }
        }

        public override int GetItemViewType(int position)
        {
            // With 3 items, positions 0 to 2 map by media type and position 3 is the add row.
            if (position == _items.Count)
                return (int)Type.New;
            else
                return _items[position].TimeLineEntryMediaType == TimeLineEntryMediaType.Image ? (int)Type.Image : (int)Type.New;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            RecyclerView.ViewHolder vh;

            if (viewType == (int)Type.Image)
            {
                var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.rcrv_img_item, parent, false);
                // Image cells report plain clicks only; no long-click handler is passed.
                vh = new ImageItemViewholder(_context, view, ItemClick, null);
            }
            else
            {
                var frame = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.rcrv_img_new_item, parent, false);
                // Items that are not images also land here, so they are drawn with the add layout
                // and report through ItemNewClick.
                vh = new NewItemViewholder(_context, frame, ItemNewClick, null);
            }
            return vh;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // Add-layout holders have nothing to bind.
            if (holder is ImageItemViewholder)
            {
                var imagePhotoViewHolder = holder as ImageItemViewholder;
                var selected = _selectedItems.Contains(_items[position].Id);
                imagePhotoViewHolder.OnBind(_items[position], selected);
            }
        }

        public class ImageItemViewholder : RecyclerView.ViewHolder
        {
            public ImageView imgPhoto;
            ImageView imgCheck;
            Context _context;
            Color color;

            TextView txtTitle;

            public ImageItemViewholder(Context context, View view, EventHandler<int> onClick, EventHandler<int> onLongClick) : base(view)
            {
                imgPhoto = view.FindViewById<ImageView>(Resource.Id.img_item_img);
                imgCheck = view.FindViewById<ImageView>(Resource.Id.img_item_check);
                // The green colour is looked up once per holder and used both to tint the check
                // icon and as the selected background.
                color = ResourceHelper.GetInstance.GetColor(context, Resource.Color.green600);
                imgCheck.SetColorFilter(color);
                txtTitle = view.FindViewById<TextView>(Resource.Id.imgtitle_img_item);
                _context = context;

                if (onClick != null)
                    view.Click += (sender, args) => onClick(sender, AdapterPosition);
                if (onLongClick != null)
                    view.LongClick += (sender, args) => onLongClick(sender, AdapterPosition);
            }

            public void OnBind(TimeLineEntryMedia entry, bool selected)
            {
                // The Universal Image Loader singleton loads the file named by entry.FileName into
                // the view asynchronously.
                Com.Nostra13.Universalimageloader.Core.ImageLoader.Instance.DisplayImage(entry.FileName, imgPhoto);
                imgCheck.Visibility = selected ? ViewStates.Visible : ViewStates.Gone;
                if (selected)
                {
                    imgPhoto.SetBackgroundColor(color);
                }
                else
                {
                    imgPhoto.SetBackgroundResource(global::Android.Resource.Color.Transparent);
                }

                // A null title shows as empty. Titles longer than 10 characters are cut to 10 plus
                // "...", so "Holiday photos" becomes "Holiday ph...".
                string title = entry.Title ?? "";
                if (title.Length > 10)
                    title = title.Substring(0, 10) + "...";

                txtTitle.Text = title;
            }
        }

        public class NewItemViewholder : RecyclerView.ViewHolder
        {
            public NewItemViewholder(Context context, View view, EventHandler<int> onClick, EventHandler<int> onLongClick) : base(view)
            {
                if (onClick != null)
                    view.Click += (sender, args) => onClick(sender, AdapterPosition);
                if (onLongClick != null)
                    view.LongClick += (sender, args) => onLongClick(sender, AdapterPosition);
            }
        }
    }
}
