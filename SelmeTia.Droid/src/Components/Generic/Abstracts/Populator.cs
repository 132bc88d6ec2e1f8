/*
 * A contract for feeding a RecyclerView: item count, view holder creation per view type, binding
 * by position, and a refresh hook.
 */
using Android.Support.V7.Widget;
using Android.Views;

namespace SelmeTia.Droid.Components.Generic.Abstracts
{
    public abstract class Populator
    {
        public abstract void Bind(RecyclerView.ViewHolder holder, int position);
        public abstract RecyclerView.ViewHolder InflateViewHolder(ViewGroup parent, int viewType);

        public abstract int GetItemCount();

        public abstract void Refresh();
    }
}
