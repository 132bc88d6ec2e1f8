/*
 * Handles RecyclerView drag and swipe gestures and forwards them to an ItemTouchHelperAdapter.
 * Moves call onItemMove with the two adapter positions, and swipes call onItemDismiss. View
 * holders that implement ItemTouchHelperViewHolder are told when a gesture selects them and when
 * it ends. While an item is swiped it fades out in step with its horizontal offset.
 */
using Android.Support.V7.Widget;
using SelmeTia.Droid.Components.Generic.Interface;
using Android.Graphics;
using Android.Support.V7.Widget.Helper;
using Android.Views;

namespace SelmeTia.Droid.Helpers
{
	public class SimpleItemTouchHelperCallback : ItemTouchHelper.Callback
	{
		private ItemTouchHelperAdapter mAdapter;

		public static float ALPHA_FULL = 1.0f;
		/// <summary>
		/// Protected so that subclasses can limit swiping to one side. It applies only to non-grid
		/// layouts.
		/// </summary>
		protected int SwipeFlags = ItemTouchHelper.Start | ItemTouchHelper.End;

		public SimpleItemTouchHelperCallback(ItemTouchHelperAdapter adapter)
		{
			mAdapter = adapter;
		}

		/// <summary>
		/// Long-press dragging is off, so a drag has to be started by calling the ItemTouchHelper
		/// directly.
		/// </summary>
		public override bool IsLongPressDragEnabled => false;

		public override bool IsItemViewSwipeEnabled => true;

		public override int GetMovementFlags(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder)
		{
			int dragFlags;
			int swipeFlags;

			//check for grid manager
			if (recyclerView.GetLayoutManager() is GridLayoutManager)
			{
				dragFlags = ItemTouchHelper.Left | ItemTouchHelper.Right | ItemTouchHelper.Up | ItemTouchHelper.Down;
				swipeFlags = 0;
			}
			else
			{
				dragFlags = ItemTouchHelper.Up | ItemTouchHelper.Down;
				swipeFlags = SwipeFlags;
			}

			return MakeMovementFlags(dragFlags, swipeFlags);
		}

		public override bool OnMove(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, RecyclerView.ViewHolder target)
		{
			mAdapter.onItemMove(viewHolder.AdapterPosition, target.AdapterPosition);
			// Returning true tells ItemTouchHelper that the move was accepted.
			return true;
		}

		public override void OnSwiped(RecyclerView.ViewHolder viewHolder, int direction)
		{
			mAdapter.onItemDismiss(viewHolder.AdapterPosition);
		}

		public override void OnChildDraw(Canvas c, RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, float dX, float dY, int actionState, bool isCurrentlyActive)
		{
			if (actionState == ItemTouchHelper.ActionStateSwipe)
			{
				// Opacity falls linearly with the swipe distance. With a width of 400 and dX of
				// -100 it is 1 - 100/400 = 0.75, and it reaches 0 at a full-width swipe.
				float alpha = ALPHA_FULL - Java.Lang.Math.Abs(dX) / viewHolder.ItemView.Width;
				viewHolder.ItemView.Alpha = alpha;
				viewHolder.ItemView.TranslationX = dX;
			}
			else
			{
				base.OnChildDraw(c, recyclerView, viewHolder, dX, dY, actionState, isCurrentlyActive);
			}
		}


		public override void OnSelectedChanged(RecyclerView.ViewHolder viewHolder, int actionState)
		{
			// Idle means the gesture has ended, and ClearView handles that case instead.
			if (actionState != ItemTouchHelper.ActionStateIdle)
			{
				if (viewHolder is ItemTouchHelperViewHolder)
				{
					ItemTouchHelperViewHolder itemViewHolder = (ItemTouchHelperViewHolder)viewHolder;
					itemViewHolder.OnItemSelected();
				}
			}

			base.OnSelectedChanged(viewHolder, actionState);
		}

		public override void ClearView(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder)
		{
			base.ClearView(recyclerView, viewHolder);
			// Restores the opacity that OnChildDraw lowered, so a recycled view does not stay
			// faded.
			viewHolder.ItemView.Alpha = ALPHA_FULL;

			if (viewHolder is ItemTouchHelperViewHolder)
			{
				ItemTouchHelperViewHolder itemViewHolder = (ItemTouchHelperViewHolder)viewHolder;
				itemViewHolder.OnItemClear();
			}
		}
	}
}
