using System;
using System.Collections.Generic;
using Android.Support.V7.Widget;
using Android.Views;
using SelmeTia.ViewModels.ViewModelItems;

namespace SelmeTia.Droid.Components.Generic.Adapters
{
    /// <summary>
    /// Shows the view items of a view model in a RecyclerView, each through the view holder of its ViewTypes.
    /// </summary>
    public class GenericRecyclerViewAdapter : RecyclerView.Adapter
    {
        private List<ViewItem> _viewItems;

        public GenericRecyclerViewAdapter() : this(null)
        {
        }

        public GenericRecyclerViewAdapter(List<ViewItem> viewItems)
        {
            // The list is copied, so later changes to the caller's list never reach the adapter
            // without a notification.
            _viewItems = viewItems != null ? new List<ViewItem>(viewItems) : new List<ViewItem>();
        }

        public override int ItemCount => _viewItems.Count;

        public override int GetItemViewType(int position)
        {
            // The enum's number is the RecyclerView view type, and OnCreateViewHolder casts it
            // back.
            return (int)_viewItems[position].ViewType;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            return ViewHolderGetter.CreateViewHolder(parent.Context, parent, (ViewTypes)viewType);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            (holder as AbstractViewHolder)?.OnBind(_viewItems[position].Item);
        }

        public void UpdateView(List<ViewItem> viewItems)
        {
            // Replacing everything needs the full redraw of NotifyDataSetChanged, because no
            // single positions changed.
            _viewItems = viewItems != null ? new List<ViewItem>(viewItems) : new List<ViewItem>();
            NotifyDataSetChanged();
        }

        public void UpdateViewItem(ViewItem viewItem)
        {
            // A null view item or identifier, or an identifier not in the list, changes nothing.
            var index = IndexOf(viewItem?.Identifier);
            if (index < 0)
            {
                return;
            }

            _viewItems[index] = viewItem;
            NotifyItemChanged(index);
        }

        /// <summary>
        /// Inserts the view item below the item with the given identifier (at the end when there is none).
        /// </summary>
        /// <returns>The position of the inserted item.</returns>
        public int InsertViewItem(string identifier, ViewItem viewItem)
        {
            var index = IndexOf(identifier);
            // For example, with three items and the identifier at index 1, the new item goes to
            // position 2. With an unknown or null identifier it goes to position 3, the end.
            var position = index < 0 ? _viewItems.Count : index + 1;

            _viewItems.Insert(position, viewItem);
            // Each list change is followed by its matching notification, so RecyclerView's
            // positions stay in step with the list.
            NotifyItemInserted(position);

            return position;
        }

        public void RemoveViewItem(string identifier)
        {
            var index = IndexOf(identifier);
            if (index < 0)
            {
                return;
            }

            _viewItems.RemoveAt(index);
            NotifyItemRemoved(index);
        }

        public ViewItem GetViewItemFromId(string identifier)
        {
            var index = IndexOf(identifier);
            return index < 0 ? null : _viewItems[index];
        }

        /// <summary>
        /// The position of the item with the given identifier.
        /// </summary>
        /// <exception cref="ArgumentNullException">No item of this adapter has that identifier.</exception>
        public int GetIndexFromId(string identifier)
        {
            var index = IndexOf(identifier);
            if (index < 0)
            {
                throw new ArgumentNullException(nameof(identifier), "No view item with identifier " + identifier);
            }

            return index;
        }

        private int IndexOf(string identifier)
        {
            if (identifier == null)
            {
                return -1;
            }

            // With duplicate identifiers, only the first match is ever found, updated or removed.
            return _viewItems.FindIndex(v => v.Identifier == identifier);
        }
    }
}
