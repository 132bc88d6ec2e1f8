/*
 * Changes single rows of a fragment whose rows sit directly in llView. It keeps three lists in
 * step: ViewItems, _viewHolders and llView's children, where index i of each is the same row.
 * Insert and remove run on the UI thread because they touch views; GetView reads the lists on the
 * calling thread.
 */
using System.Threading.Tasks;
using Android.Views;
using SelmeTia.Droid.Components.Generic.Adapters;
using SelmeTia.ViewModels.ViewModelItems;

namespace SelmeTia.Droid.Components.Generic.Abstracts
{
    /// <summary>
    /// The single view items of the linear list: as the recycler-view fragments do through their adapter, but on the
    /// rows of the linear layout itself (every row is laid out, so nothing has to be scrolled to).
    /// </summary>
    public abstract partial class AbstractLinearViewFragment
    {
        public override void InsertBelow(string identifier, ViewItem viewItem)
        {
            Activity.RunOnUiThread(() =>
            {
                if (ViewItems == null || _viewHolders == null)
                {
                    return;
                }

                var index = ViewItems.FindIndex(v => v.Identifier == identifier);
                // An unknown identifier appends. For example, with three items and the identifier
                // found at 1, the new row goes to 2.
                var position = index < 0 ? ViewItems.Count : index + 1;

                var holder = ConvertToView(viewItem);
                // The same position is used in all three lists, so the indices keep matching.
                ViewItems.Insert(position, viewItem);
                _viewHolders.Insert(position, holder);
                llView.AddView(holder.ItemView, position);
                // Bound after it is in the layout.
                holder.OnBind(viewItem.Item);
            });
        }

        public override void RemoveViewItem(string identifier)
        {
            Activity.RunOnUiThread(() =>
            {
                var index = ViewItems?.FindIndex(v => v.Identifier == identifier) ?? -1;
                // The holder count is checked too, so a shorter _viewHolders list cannot throw.
                if (index < 0 || _viewHolders == null || index >= _viewHolders.Count)
                {
                    return;
                }

                ViewItems.RemoveAt(index);
                _viewHolders.RemoveAt(index);
                llView.RemoveViewAt(index);
            });
        }

        public override Task<View> GetView(string identifier)
        {
            // Returns an already completed task, with null when no row has the identifier.
            var index = ViewItems?.FindIndex(v => v.Identifier == identifier) ?? -1;
            if (index < 0 || _viewHolders == null || index >= _viewHolders.Count)
            {
                return Task.FromResult<View>(null);
            }

            AbstractViewHolder holder = _viewHolders[index];
            return Task.FromResult(holder.TargetView);
        }
    }
}
