/*
 * The base class offers a click event carrying the tapped position, and ProductInfoViewHolder gets
 * OnItemClick as its callback. The generic subclass shows a List<T> in one medicine-row layout. It
 * picks the ProductInfoViewHolder.OnBind overload by each element's runtime type and passes the
 * same row type and data to every row.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Android.App;
using Android.Support.V7.Widget;
using Android.Views;
using SelmeTia.Droid.Components.Medicine.Adapters;
using SelmeTia.Models.Helpers;
using SelmeTia.Models.MedicineDB;
using SelmeTia.Models.UserDB;
using SelmeTia.Models.UserDB.Schedule;

namespace SelmeTia.Droid.Components.Generic.Adapters
{
    /// <summary>
    /// Base of the lists that tell which item was tapped.
    /// </summary>
    public abstract class FlexibleRecyclerViewAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// How a medicine row is shown: plain, or with the amount taken.
        /// </summary>
        public enum Types
        {
            Normal,
            Amount
        }

        /// <summary>
        /// The position of the tapped item.
        /// </summary>
        public event EventHandler<int> ItemClick;

        /// <summary>
        /// Negative positions are dropped, so handlers only see valid ones. The adapter itself, not
        /// the sender, is raised as the source.
        /// </summary>
        protected void OnItemClick(object sender, int position)
        {
            if (position >= 0)
            {
                ItemClick?.Invoke(this, position);
            }
        }
    }

    /// <summary>
    /// A list of medicines (products, user products, medicines of a moment…), one medicine row each.
    /// </summary>
    public class FlexibleRecyclerViewAdapter<T> : FlexibleRecyclerViewAdapter
    {
        private readonly Activity _activity;
        private readonly Types _type;
        /// <summary>
        /// Passed unchanged, with _type, to every row's OnBind; the adapter never reads it.
        /// </summary>
        private readonly ICollection _data;

        /// <summary>
        /// ItemCount reads it live, so callers that change its contents must notify the adapter.
        /// </summary>
        public List<T> _model;

        public FlexibleRecyclerViewAdapter(Activity activity, List<T> model, Types type = Types.Normal, ICollection data = null)
        {
            _activity = activity;
            _model = model ?? new List<T>();
            _type = type;
            _data = data;
        }

        public override int ItemCount => _model?.Count ?? 0;

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // Every view type gets this same layout and holder.
            var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.medicinecabinet_item_medicine, parent, false);
            return new ProductInfoViewHolder(view, OnItemClick);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            if (!(holder is ProductInfoViewHolder viewHolder))
            {
                return;
            }

            object item = _model[position];
            // Cases are tried in order, so an element that matches several types binds by the
            // first.
            switch (item)
            {
                case MomentDoses momentDoses:
                    // Only moment rows get the extra flag, which is true just for the last
                    // position.
                    viewHolder.OnBind(momentDoses, position == ItemCount - 1, false, _type, _data);
                    break;
                case UserProduct userProduct:
                    viewHolder.OnBind(userProduct, false, _type, _data);
                    break;
                case Product product:
                    viewHolder.OnBind(product, false, _type, _data);
                    break;
                case MedicineListObject medicine:
                    viewHolder.OnBind(medicine, false, _type, _data);
                    break;
                default:
                    // Any other type, null included, throws, so T must be one of these.
                    throw new NotSupportedException("object type " + item?.GetType().Name + " is not supported by FlexibleRecyclerViewAdapter");
            }
        }
    }
}
