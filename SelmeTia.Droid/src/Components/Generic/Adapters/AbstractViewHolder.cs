using Android.Support.V7.Widget;
using Android.Views;

namespace SelmeTia.Droid.Components.Generic.Adapters
{
    /// <summary>
    /// A view holder that shows one item of a view model (a <see cref="SelmeTia.ViewModels.ViewModelItems.ViewItem"/>'s Item).
    /// </summary>
    public abstract class AbstractViewHolder : RecyclerView.ViewHolder
    {
        protected AbstractViewHolder(View itemView) : base(itemView)
        {
        }

        /// <summary>
        /// The view this holder fills.
        /// </summary>
        public View View => ItemView;

        /// <summary>
        /// The view to point at when the view model asks for this item (scrolling to it, highlighting it).
        /// </summary>
        public virtual View TargetView => ItemView;

        /// <summary>
        /// Shows the item in the view; returns the view. A holder whose view shows no item data keeps the view as inflated.
        /// </summary>
        public virtual View OnBind(object item)
        {
            // The base ignores the item, so holders for rows without data need not override this.
            return View;
        }
    }
}
