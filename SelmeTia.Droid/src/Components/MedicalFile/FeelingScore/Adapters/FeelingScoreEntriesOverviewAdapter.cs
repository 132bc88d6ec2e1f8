/*
 * Lists feeling score types in a RecyclerView that supports clicking, long-click deletion and drag
 * reordering. Row holders forward click and long click as adapter positions, and the adapter maps
 * each position to a type. A click passes the type to the OnItemClick delegate, while a long click
 * asks to confirm deletion. Pressing a row's drag handle starts a drag through
 * OnStartDragListener, and the ItemTouchHelperAdapter callbacks then move or dismiss items. Every
 * swap during a move is written to FeelingScoreType storage as well as the in-memory list, and
 * deleting the last type fires OnEmpty.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Support.V4.View;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using SelmeTia.Droid.Components.Generic.Interface;
using SelmeTia.Models.UserDB.FeelingScore;

namespace SelmeTia.Droid.Components.MedicalFile.FeelingScore.Adapters
{
    public class FeelingScoreEntriesOverviewAdapter : RecyclerView.Adapter, ItemTouchHelperAdapter
    {
        private class FeelingScoreTypeViewHolder : RecyclerView.ViewHolder, View.IOnTouchListener
        {
            private TextView txtTitle;
            private OnStartDragListener DragListener;
            public FeelingScoreTypeViewHolder(View itemView, Action<int> onClick, Action<int> onLongClick, OnStartDragListener dragListener) : base(itemView)
            {
                itemView.Click += (sender, args) => { onClick.Invoke(this.AdapterPosition); };
                itemView.LongClick += (sender, args) => { onLongClick.Invoke(this.AdapterPosition); };
                txtTitle = itemView.FindViewById<TextView>(Resource.Id.txtTitle);
                DragListener = dragListener;
                itemView.FindViewById(Resource.Id.feelingTypeDragHandle).SetOnTouchListener(this);
            }

            public void OnBind(FeelingScoreType type)
            {
                txtTitle.Text = type.Name;
            }

            public bool OnTouch(View v, MotionEvent e)
            {
                // The drag starts as soon as the handle is pressed down. Returning false leaves
                // the event unconsumed.
                if (MotionEventCompat.GetActionMasked(e) == MotionEventActions.Down)
                    DragListener.OnStartDrag(this);
                return false;
            }
        }

        public delegate void OnItemClick(FeelingScoreType type);
        public delegate void OnEmpty();

        private List<FeelingScoreType> _types;
        private OnItemClick OnClickDelegate;
        private Context _Context;
        private OnStartDragListener _onStartDragListener;
        private OnEmpty _onEmpty;

        public FeelingScoreEntriesOverviewAdapter(Context context, List<FeelingScoreType> types, OnItemClick onClick, OnStartDragListener dragStartListener, OnEmpty onEmpty)
        {
            _types = types;
            OnClickDelegate = onClick;
            _Context = context;
            _onStartDragListener = dragStartListener;
            _onEmpty = onEmpty;
            
        }

        /// <summary>
        /// Returns the adapter's own list, not a copy, so callers see later moves and deletions.
        /// </summary>
        public List<FeelingScoreType> GetTypes()
        {
            return _types;
        }

        public void AddType(FeelingScoreType type)
        {
            _types.Add(type);
            // New types are always appended, so the inserted position is the last index.
            NotifyItemInserted(_types.Count - 1);
        }

        public override int ItemCount => _types.Count;

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            View itemLayoutView = LayoutInflater.From(parent.Context)
                .Inflate(Resource.Layout.row_feeling_score_entry_overview, parent, false);
            // Long click is wired to DeleteItem, so a long press opens the delete confirmation.
            return new FeelingScoreTypeViewHolder(itemLayoutView, OnClick, DeleteItem, _onStartDragListener);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            if (holder is FeelingScoreTypeViewHolder)
            {
                (holder as FeelingScoreTypeViewHolder).OnBind(_types[position]);
            }
        }

        public void OnClick(int position)
        {
            OnClickDelegate.Invoke(_types[position]);
        }

        public void DeleteItem(int position)
        {
            // The type is captured now because the dialog handler runs later, after the user
            // answers.
            FeelingScoreType toDelete = _types[position];
            new AlertDialog.Builder(_Context)
                .SetTitle(Resource.String.delete)
                .SetMessage(Resource.String.feelings_type_delete)
                .SetPositiveButton(Resource.String.delete, (sender, args) =>
                {
                    // The type is removed from the list and the view before it is deleted from
                    // storage.
                    _types.Remove(toDelete);
                    NotifyItemRemoved(position);
                    toDelete.Delete();
                    if (_types.Count == 0)
                    {
                        _onEmpty.Invoke();
                    }
                })
                .SetNegativeButton(Resource.String.cancel, (sender, args) => { NotifyDataSetChanged(); })
                .SetCancelable(false)
                .Create().Show();
        }

        /// <summary>
        /// Moves the item one neighbour at a time. For example, moving from 1 to 4 swaps (1,2),
        /// (2,3) and (3,4), so the item ends at 4 and the old items 2 to 4 shift up by one. Each
        /// swap also updates storage.
        /// </summary>
        public void onItemMove(int fromPosition, int toPosition)
        {
            if (fromPosition < toPosition)
            {
                for (int i = fromPosition; i < toPosition; i++)
                {
                    Swap(_types, i, i +1);
                }
            }
            else
            {
                for (int i = fromPosition; i > toPosition; i--)
                {
                    Swap(_types, i, i -1);
                }
            }
            NotifyItemMoved(fromPosition, toPosition);
        }

        public void onItemDismiss(int position)
        {
            DeleteItem(position);
        }

        /// <summary>
        /// Whatever T is, each swap also calls FeelingScoreType.MoveFeelingScoreTypeFromTo with the
        /// same two indices, so the stored order tracks the list.
        /// </summary>
        public static void Swap<T>(List<T> list, int index1, int index2)
        {
            T tempVal = list[index1];
            list[index1] = list[index2];
            list[index2] = tempVal;

            FeelingScoreType.MoveFeelingScoreTypeFromTo(index1, index2);
        }
    }
}
