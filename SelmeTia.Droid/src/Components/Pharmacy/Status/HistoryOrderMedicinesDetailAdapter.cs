/*
 * Lays out one past order as a single list: a medicines header and one row per product, then an
 * optional comment header and comment text, then a status header and one row per status. The
 * constructor computes the start position of each block once from the item. GetItemViewType,
 * OnCreateViewHolder and OnBindViewHolder all rely on those offsets. Headers and the comment share
 * TextViewHolder, while products and statuses use their own holders.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using SelmeTia.Droid.Components.Generic.Adapters;
using SelmeTia.Droid.Components.Medicine.Adapters;
using SelmeTia.Droid.Helpers;
using SelmeTia.Models;
using SelmeTia.Models.UserDB.Order;

namespace SelmeTia.Droid.Components.Pharmacy.Status
{
    public class HistoryOrderMedicinesDetailAdapter : Android.Support.V7.Widget.RecyclerView.Adapter
    {
        public OrderHistoryItem mOrderHistoryItem;
        Context mContext;
        /// <summary>
        /// Start positions of the blocks. startComment is 0 when there is no comment, which also
        /// serves as the no-comment marker, since position 0 is always the medicines header.
        /// </summary>
        int startProducts, startComment, startStatusses;

        enum Types
        {
            Product,
            Status,
            Comment,
            Header
        }

        public HistoryOrderMedicinesDetailAdapter(Context context, OrderHistoryItem item)
        {
            mOrderHistoryItem = item;
            mContext = context;

            startProducts = 0;
            // With 3 products and a comment, startComment is 4 (its header), the comment text sits
            // at 5 and startStatusses is 6. Without a comment, startStatusses is 4.
            startComment = mOrderHistoryItem.Comment != null && mOrderHistoryItem.Comment.Length > 0 ? mOrderHistoryItem.Products.Count + 1 : startComment = 0;
            startStatusses = startComment == 0 ? mOrderHistoryItem.Products.Count + 1 : startComment + 2;
        }

        /// <summary>
        /// Statuses follow their header, so with 3 products, a comment and 2 statuses the count is
        /// 6 + 2 + 1 = 9.
        /// </summary>
        public override int ItemCount => startStatusses + mOrderHistoryItem.Statuses.Count + 1;

        public override int GetItemViewType(int position)
        {
            // Position 0 is caught here as a header even when startComment is 0.
            if (position == startProducts || position == startComment || position == startStatusses)
            {
                return (int)Types.Header;
            }
            else if (position < startComment || (startComment == 0 && position < startStatusses))
            {
                return (int)Types.Product;
            }
            else if(position < startStatusses)
            {
                return (int)Types.Comment;
            }
            else
            {
                return (int)Types.Status;
            }
        }

        public override Android.Support.V7.Widget.RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            switch (viewType)
            {
                case (int)Types.Header:
                    View header = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.recyclerview_item_header, parent, false);
                    return new TextViewHolder(header, header.FindViewById<TextView>(Resource.Id.txt_title));
                case (int)Types.Comment:
                    View comment = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.recyclerview_item_text, parent, false);
                    return new TextViewHolder(comment, comment.FindViewById<TextView>(Resource.Id.txt_info));
                case (int)Types.Product:
                    View product = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.medicinecabinet_item_medicine, parent, false);
                    return new ProductInfoViewHolder(product);
                default:
                    View status = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.pharmacy_orderstatus, parent, false);
                    return new StatusViewHolder(status);
            }

        }

        public override void OnBindViewHolder(Android.Support.V7.Widget.RecyclerView.ViewHolder holder, int position)
        {
            if(holder is TextViewHolder)
            {
                TextViewHolder viewHolder = holder as TextViewHolder;
                string txt = null;

                if (position == startProducts) {
                    txt =  Statics.UppercaseFirst(mContext.GetString(Resource.String.Medicines));
                }
                // The startComment != 0 checks keep the comment cases from matching the medicines
                // header at position 0 when there is no comment.
                if (position == startComment && startComment != 0) {
                    txt = Statics.UppercaseFirst(mContext.GetString(Resource.String.Comment));
                }
                if(position == startComment+1 && startComment != 0) {
                    txt = mOrderHistoryItem.Comment;
                }
                if (position == startStatusses) {
                    txt = Statics.UppercaseFirst(mContext.GetString(Resource.String.Status));
                }
                // Along with the text, passes whether the order has a photo and whether this row
                // is the first header.
                viewHolder.OnBind(txt, mOrderHistoryItem.PhotoBase64 != null, position == startProducts);
            }
            if (holder is ProductInfoViewHolder)
            {
                (holder as ProductInfoViewHolder).OnBind(mOrderHistoryItem.Products[position - 1]);
            }
            if(holder is StatusViewHolder)
            {
                StatusViewHolder viewHolder = holder as StatusViewHolder;
                //Start at 0, not start + 1
                int statusPosition = position - startStatusses - 1;
                // With startStatusses at 6, position 7 binds Statuses[0].
                viewHolder.OnBind(mOrderHistoryItem.Statuses[statusPosition]);
            }
        }

        /// <summary>
        /// Row for one status, with the date converted to local time and the month written out in
        /// full.
        /// </summary>
        public class StatusViewHolder : RecyclerView.ViewHolder
        {
            TextView txtStatus, txtDate;

            public StatusViewHolder(View view) : base(view)
            {
                txtStatus = view.FindViewById<TextView>(Resource.Id.txtStatus);
                txtDate = view.FindViewById<TextView>(Resource.Id.txtDate);
            }

            public void OnBind(OrderStatus status)
            {
                txtStatus.Text = status.Status;
                txtDate.Text = status.Date.ToLocalTime().ToString("dd MMMM yyyy");
            }
        }
    }
}
