// Stands in for android.support.v7.widget.helper.ItemTouchHelper: the device's swipes and drags of RecyclerView items reach its callback.
using System;
using Android.Graphics;
using Android.Runtime;
using Android.Views;

namespace Android.Support.V7.Widget.Helper
{
    public partial class ItemTouchHelper : RecyclerView.ItemDecoration
    {
        public const int Up = 1;
        public const int Down = 1 << 1;
        public const int Left = 1 << 2;
        public const int Right = 1 << 3;
        public const int Start = Left << 2;
        public const int End = Right << 2;
        public const int ActionStateIdle = 0;
        public const int ActionStateSwipe = 1;
        public const int ActionStateDrag = 2;
        public const int AnimationTypeSwipeSuccess = 1 << 1;
        public const int AnimationTypeSwipeCancel = 1 << 2;
        public const int AnimationTypeDrag = 1 << 3;

        const int DirectionFlagCount = 8;
        const int ActionModeIdleMask = (1 << DirectionFlagCount) - 1;

        readonly Callback callback;
        RecyclerView recyclerView;

        public ItemTouchHelper(Callback callback)
        {
            this.callback = callback;
        }

        protected ItemTouchHelper(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public Callback TouchCallback => callback;

        public RecyclerView RecyclerView => recyclerView;

        /// <summary>The holder selected by StartDrag and not released yet.</summary>
        public RecyclerView.ViewHolder Selected { get; private set; }

        public int ActionState { get; private set; } = ActionStateIdle;

        public void AttachToRecyclerView(RecyclerView rv)
        {
            if (recyclerView == rv)
            {
                return;
            }
            if (recyclerView != null)
            {
                recyclerView.RemoveItemDecoration(this);
                if (recyclerView.TouchHelper == this)
                {
                    recyclerView.TouchHelper = null;
                }
            }
            recyclerView = rv;
            if (rv != null)
            {
                rv.AddItemDecoration(this);
                rv.TouchHelper = this;
            }
        }

        // A finger went down on a drag handle: the item is selected for dragging; with no move following it is released again.
        public void StartDrag(RecyclerView.ViewHolder viewHolder)
        {
            if (recyclerView == null || viewHolder == null || viewHolder.ItemView.Parent != recyclerView)
            {
                return;
            }
            if (!callback.HasDragFlag(recyclerView, viewHolder))
            {
                return;
            }
            Select(viewHolder, ActionStateDrag);
            var held = viewHolder;
            Action release = () =>
            {
                if (Selected == held && ActionState == ActionStateDrag)
                {
                    Select(null, ActionStateIdle);
                }
            };
            if (AndroidStandIn.Host.IsStarted)
            {
                AndroidStandIn.Host.Post(release);
            }
        }

        /// <summary>
        /// The library's StartSwipe only selects the holder and lets the finger finish the swipe.
        /// This stub swipes the item away at once through Swipe with direction 0, so the first
        /// allowed of Right, Left, Up and Down is taken, and OnSwiped runs before the call returns.
        /// </summary>
        public void StartSwipe(RecyclerView.ViewHolder viewHolder)
        {
            if (recyclerView == null || viewHolder == null || viewHolder.ItemView.Parent != recyclerView)
            {
                return;
            }
            int flags = callback.GetAbsoluteMovementFlags(recyclerView, viewHolder);
            int swipe = (flags >> (ActionStateSwipe * DirectionFlagCount)) & ActionModeIdleMask;
            if (swipe == 0)
            {
                return;
            }
            Swipe(viewHolder.AdapterPosition, 0, false);
        }

        void Select(RecyclerView.ViewHolder holder, int actionState)
        {
            var previous = Selected;
            Selected = holder;
            ActionState = actionState;
            callback.OnSelectedChanged(holder, actionState);
            if (holder == null && previous != null)
            {
                callback.ClearView(recyclerView, previous);
            }
        }

        static int Relative(int absoluteDirection)
        {
            if (absoluteDirection == Left)
            {
                return Start;
            }
            if (absoluteDirection == Right)
            {
                return End;
            }
            return absoluteDirection;
        }

        static int Absolute(int direction)
        {
            if (direction == Start)
            {
                return Left;
            }
            if (direction == End)
            {
                return Right;
            }
            return direction;
        }

        /// <summary>The device swipes item <paramref name="position"/> away; false if the callback does not allow it.</summary>
        public bool Swipe(int position, int direction)
        {
            return Swipe(position, direction, true);
        }

        bool Swipe(int position, int direction, bool byFinger)
        {
            if (recyclerView == null)
            {
                return false;
            }
            var holder = recyclerView.FindViewHolderForAdapterPosition(position);
            if (holder == null || (byFinger && !callback.IsItemViewSwipeEnabled))
            {
                return false;
            }
            int flags = callback.GetMovementFlags(recyclerView, holder);
            int relativeSwipe = (flags >> (ActionStateSwipe * DirectionFlagCount)) & ActionModeIdleMask;
            int absoluteSwipe = callback.ConvertToAbsoluteDirection(relativeSwipe, 0);
            int wanted = 0;
            int[] order = direction == 0 ? new[] { Right, Left, Up, Down } : new[] { Absolute(direction) };
            foreach (int dir in order)
            {
                if ((absoluteSwipe & dir) != 0)
                {
                    wanted = dir;
                    break;
                }
            }
            if (wanted == 0)
            {
                return false;
            }
            // As ItemTouchHelper reports it: relative if the callback asked for Start/End, absolute otherwise.
            int reported = (relativeSwipe & wanted) == 0 ? Relative(wanted) : wanted;
            float width = Math.Max(1, holder.ItemView.Width);
            float height = Math.Max(1, holder.ItemView.Height);
            float dx = wanted == Right ? width : wanted == Left ? -width : 0;
            float dy = wanted == Down ? height : wanted == Up ? -height : 0;
            Select(holder, ActionStateSwipe);
            Draw(holder, dx / 2, dy / 2, ActionStateSwipe, true);
            Selected = null;
            ActionState = ActionStateIdle;
            callback.OnSelectedChanged(null, ActionStateIdle);
            Draw(holder, dx, dy, ActionStateSwipe, false);
            callback.OnSwiped(holder, reported);
            callback.ClearView(recyclerView, holder);
            return true;
        }

        /// <summary>The device drags item <paramref name="from"/> to <paramref name="to"/>; OnMove is asked one neighbour at a time.</summary>
        public bool Drag(int from, int to)
        {
            if (recyclerView == null || from == to)
            {
                return false;
            }
            var holder = recyclerView.FindViewHolderForAdapterPosition(from);
            if (holder == null)
            {
                return false;
            }
            int flags = callback.GetMovementFlags(recyclerView, holder);
            int drag = callback.ConvertToAbsoluteDirection((flags >> (ActionStateDrag * DirectionFlagCount)) & ActionModeIdleMask, 0);
            int needed = to > from ? (Down | Right) : (Up | Left);
            if ((drag & needed) == 0)
            {
                return false;
            }
            if (Selected != holder)
            {
                Select(holder, ActionStateDrag);
            }
            bool moved = false;
            int current = from;
            int step = to > from ? 1 : -1;
            while (current != to)
            {
                var target = recyclerView.FindViewHolderForAdapterPosition(current + step);
                if (target == null || !callback.CanDropOver(recyclerView, holder, target))
                {
                    break;
                }
                Draw(holder, 0, step * Math.Max(1, holder.ItemView.Height), ActionStateDrag, true);
                if (!callback.OnMove(recyclerView, holder, target))
                {
                    break;
                }
                callback.OnMoved(recyclerView, holder, current, target, current + step, 0, 0);
                moved = true;
                // The adapter moved the item (NotifyItemMoved); if it did not, the finger stays over the same target.
                int now = holder.AdapterPosition;
                if (now == RecyclerView.NoPosition || now == current)
                {
                    break;
                }
                current = now;
            }
            Select(null, ActionStateIdle);
            return moved;
        }

        void Draw(RecyclerView.ViewHolder holder, float dx, float dy, int actionState, bool active)
        {
            callback.OnChildDraw(new Canvas(), recyclerView, holder, dx, dy, actionState, active);
        }

        public abstract partial class Callback : Java.Lang.Object
        {
            public const int DefaultDragAnimationDuration = 200;
            public const int DefaultSwipeAnimationDuration = 250;

            protected Callback()
            {
            }

            protected Callback(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
            {
            }

            public static int MakeMovementFlags(int dragFlags, int swipeFlags)
            {
                return MakeFlag(ActionStateIdle, swipeFlags | dragFlags)
                    | MakeFlag(ActionStateSwipe, swipeFlags)
                    | MakeFlag(ActionStateDrag, dragFlags);
            }

            public static int MakeFlag(int actionState, int directions)
            {
                return directions << (actionState * DirectionFlagCount);
            }

            /// <summary>
            /// The layoutDirection argument is ignored, and only the low eight bits are converted,
            /// Left to Start and Right to End. The library mirrors the mapping for right-to-left
            /// layouts and converts the bits of all three action states.
            /// </summary>
            public static int ConvertToRelativeDirection(int flags, int layoutDirection)
            {
                int masked = flags & (Left | Right);
                if (masked == 0)
                {
                    return flags;
                }
                flags &= ~masked;
                return flags | (masked << 2);
            }

            public virtual int ConvertToAbsoluteDirection(int flags, int layoutDirection)
            {
                return ToAbsolute(flags);
            }

            /// <summary>
            /// Start and End become Left and Right only in the low eight bits, always as
            /// left-to-right. ConvertToAbsoluteDirection, which calls this, ignores its
            /// layoutDirection, while the library mirrors for right-to-left layouts and converts
            /// all three action states.
            /// </summary>
            internal static int ToAbsolute(int flags)
            {
                int masked = flags & (Start | End);
                if (masked == 0)
                {
                    return flags;
                }
                flags &= ~masked;
                return flags | (masked >> 2);
            }

            internal int GetAbsoluteMovementFlags(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder)
            {
                int flags = GetMovementFlags(recyclerView, viewHolder);
                return ConvertToAbsoluteDirection(flags, 0);
            }

            internal bool HasDragFlag(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder)
            {
                int flags = GetAbsoluteMovementFlags(recyclerView, viewHolder);
                return (flags & (ActionModeIdleMask << (ActionStateDrag * DirectionFlagCount))) != 0;
            }

            public abstract int GetMovementFlags(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder);

            public abstract bool OnMove(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, RecyclerView.ViewHolder target);

            public abstract void OnSwiped(RecyclerView.ViewHolder viewHolder, int direction);

            public virtual bool IsLongPressDragEnabled => true;

            public virtual bool IsItemViewSwipeEnabled => true;

            public virtual int BoundingBoxMargin => 0;

            public virtual bool CanDropOver(RecyclerView recyclerView, RecyclerView.ViewHolder current, RecyclerView.ViewHolder target)
            {
                return true;
            }

            public virtual float GetSwipeThreshold(RecyclerView.ViewHolder viewHolder)
            {
                return .5f;
            }

            public virtual float GetMoveThreshold(RecyclerView.ViewHolder viewHolder)
            {
                return .5f;
            }

            public virtual float GetSwipeEscapeVelocity(float defaultValue)
            {
                return defaultValue;
            }

            public virtual float GetSwipeVelocityThreshold(float defaultValue)
            {
                return defaultValue;
            }

            public virtual void OnSelectedChanged(RecyclerView.ViewHolder viewHolder, int actionState)
            {
            }

            /// <summary>
            /// Empty in this stub. The library's default hands the drop to a layout manager that
            /// handles drops, or else scrolls the RecyclerView to toPos when the target lies at its
            /// edge.
            /// </summary>
            public virtual void OnMoved(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, int fromPos, RecyclerView.ViewHolder target, int toPos, int x, int y)
            {
            }

            public virtual void ClearView(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder)
            {
                viewHolder.ItemView.TranslationX = 0;
                viewHolder.ItemView.TranslationY = 0;
            }

            /// <summary>
            /// Sets only the translation. On API 21 and later the library's default also lifts the
            /// item's elevation above its siblings while it is active.
            /// </summary>
            public virtual void OnChildDraw(Canvas c, RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, float dX, float dY, int actionState, bool isCurrentlyActive)
            {
                viewHolder.ItemView.TranslationX = dX;
                viewHolder.ItemView.TranslationY = dY;
            }

            public virtual void OnChildDrawOver(Canvas c, RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, float dX, float dY, int actionState, bool isCurrentlyActive)
            {
            }

            /// <summary>
            /// Always the fixed defaults here. The library's default takes the move or remove
            /// duration of the RecyclerView's item animator and uses these constants only when it
            /// has none.
            /// </summary>
            public virtual long GetAnimationDuration(RecyclerView recyclerView, int animationType, float animateDx, float animateDy)
            {
                return animationType == AnimationTypeDrag ? DefaultDragAnimationDuration : DefaultSwipeAnimationDuration;
            }
        }

        public abstract partial class SimpleCallback : Callback
        {
            int defaultDragDirs;
            int defaultSwipeDirs;

            protected SimpleCallback(int dragDirs, int swipeDirs)
            {
                defaultDragDirs = dragDirs;
                defaultSwipeDirs = swipeDirs;
            }

            protected SimpleCallback(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
            {
            }

            public void SetDefaultDragDirs(int dragDirs)
            {
                defaultDragDirs = dragDirs;
            }

            public void SetDefaultSwipeDirs(int swipeDirs)
            {
                defaultSwipeDirs = swipeDirs;
            }

            public virtual int GetDragDirs(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder)
            {
                return defaultDragDirs;
            }

            public virtual int GetSwipeDirs(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder)
            {
                return defaultSwipeDirs;
            }

            public override int GetMovementFlags(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder)
            {
                return MakeMovementFlags(GetDragDirs(recyclerView, viewHolder), GetSwipeDirs(recyclerView, viewHolder));
            }
        }
    }
}
