using Android.Support.V7.Widget;
using Android.Views;
using SelmeTia.Droid.Components.Generic.Abstracts;

namespace SelmeTia.Droid.Components.Generic.Adapters
{
    /// <summary>
    /// A RecyclerView adapter that leaves its items, their views and their binding to a Populator.
    /// </summary>
    public class GeneralItemAdapter : RecyclerView.Adapter
    {
        private readonly Populator _populator;

        public GeneralItemAdapter(Populator populator)
        {
            _populator = populator;
        }

        /// <summary>
        /// The count is asked of the populator on every call, so it always follows the populator's
        /// current items.
        /// </summary>
        public override int ItemCount => _populator.GetItemCount();

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            return _populator.InflateViewHolder(parent, viewType);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            _populator.Bind(holder, position);
        }

        /// <summary>
        /// Reads the items again and shows them.
        /// </summary>
        public void Refresh()
        {
            // The populator reloads first, so the count and bindings RecyclerView asks for after
            // the notification come from the new items.
            _populator.Refresh();
            NotifyDataSetChanged();
        }
    }
}
