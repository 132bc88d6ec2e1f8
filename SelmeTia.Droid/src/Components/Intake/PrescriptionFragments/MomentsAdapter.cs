/*
 * Binds a list of MomentData to RecyclerView rows built by MomentViewHolder. The adapter hands
 * each holder three callbacks that report row positions back to its owner.
 */
using System.Collections.Generic;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using SelmeTia.Services;
using static Android.Support.V7.Widget.RecyclerView;

namespace SelmeTia.Droid.Components.Intake.PrescriptionFragments
{
    public class MomentsAdapter : Adapter
    {
        private MomentClick _momentClick;
        private SetAmountDelegate _setAmount;
        private EditMoment _editMoment;

        List<MomentData> momentData;

        public MomentsAdapter(MomentClick momentClick, SetAmountDelegate setAmount, EditMoment editMoment)
        {
            momentData = new List<MomentData>();
            _momentClick = momentClick;
            _setAmount = setAmount;
            _editMoment = editMoment;
        }

        /// <summary>
        /// Copies the items into a new list, so later changes to the caller's list do not affect
        /// the adapter. It then redraws every row.
        /// </summary>
        public void SetData(List<MomentData> newData)
        {
            momentData = new List<MomentData>();
            momentData.AddRange(newData);
            NotifyDataSetChanged();
        }

        /// <summary>
        /// Inserts the item at the given index and notifies only that row, so the RecyclerView can
        /// animate the insertion.
        /// </summary>
        public void AddItem(int position, MomentData newData)
        {
            momentData.Insert(position, newData);
            NotifyItemInserted(position);
        }

        public override ViewHolder OnCreateViewHolder (ViewGroup parent, int viewType)
        {
            // Each row gets the same three callbacks. The holder passes the row position to them.
            return new MomentViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.row_set_moment, parent, false), _setAmount, _momentClick, _editMoment);
        }

        public override void OnBindViewHolder (ViewHolder holder, int position)
        {
            var momentHolder = holder as MomentViewHolder;
            // Holders of any other type are left unbound.
            momentHolder?.Bind(momentData[position]);
        }

        public override int ItemCount => momentData.Count;

        public delegate void MomentClick(int position);
        public delegate void SetAmountDelegate(int position, float newAmount);
        public delegate void EditMoment(int position);
    }
}
