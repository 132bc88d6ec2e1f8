// Stands in for android.support.v4.widget.DrawerLayout: drawers opened and closed by gravity or view, with the listener's calls.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Support.V4.Widget
{
    using View = Android.Views.View;

    [AndroidStandIn.JavaName("android.support.v4.widget.DrawerLayout")]
    public partial class DrawerLayout : ViewGroup
    {
        public const int StateIdle = 0;
        public const int StateDragging = 1;
        public const int StateSettling = 2;
        public const int LockModeUnlocked = 0;
        public const int LockModeLockedClosed = 1;
        public const int LockModeLockedOpen = 2;
        public const int LockModeUndefined = 3;

        const int LeftSide = 3;
        const int RightSide = 5;

        readonly HashSet<int> openSides = new HashSet<int>();
        readonly List<IDrawerListener> listeners = new List<IDrawerListener>();
        readonly Dictionary<int, int> lockModes = new Dictionary<int, int>();
        IDrawerListener drawerListener;

        public DrawerLayout(Context context) : base(context)
        {
        }

        public DrawerLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        /// <summary>
        /// The defStyle argument is dropped here, unlike the real class, which passes it on to its
        /// base view.
        /// </summary>
        public DrawerLayout(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs)
        {
        }

        protected DrawerLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// Start and End are taken as left and right whatever the layout direction, where the real
        /// class resolves them by direction; any gravity without the right bits, zero included,
        /// counts as left.
        /// </summary>
        static int Side(int gravity)
        {
            // Start/End (relative) are left/right in a left-to-right layout.
            int absolute = gravity & 0x7;
            return absolute == RightSide ? RightSide : LeftSide;
        }

        // A drawer is the child whose layout gravity is a side; headless the first child is the content, the second the start drawer, a third the end drawer.
        View DrawerView(int side)
        {
            // The drawer is picked by child index, not by its layout gravity as in the real class.
            int index = side == LeftSide ? 1 : 2;
            return index < ChildCount ? GetChildAt(index) : null;
        }

        int SideOf(View drawer)
        {
            for (int i = 0; i < ChildCount; i++)
            {
                if (GetChildAt(i) == drawer)
                {
                    return i == 2 ? RightSide : LeftSide;
                }
            }
            // A view that is not a drawer counts as the left one here; the real class throws for
            // it.
            return LeftSide;
        }

        public void AddDrawerListener(IDrawerListener listener)
        {
            if (listener != null)
            {
                listeners.Add(listener);
            }
        }

        public void RemoveDrawerListener(IDrawerListener listener)
        {
            listeners.Remove(listener);
        }

        public void SetDrawerListener(IDrawerListener listener)
        {
            drawerListener = listener;
        }

        public event EventHandler<DrawerOpenedEventArgs> DrawerOpened;

        public event EventHandler<DrawerClosedEventArgs> DrawerClosed;

        public event EventHandler<DrawerStateChangedEventArgs> DrawerStateChanged;

        public void SetDrawerLockMode(int lockMode)
        {
            lockModes[LeftSide] = lockMode;
            lockModes[RightSide] = lockMode;
        }

        public void SetDrawerLockMode(int lockMode, int edgeGravity)
        {
            lockModes[Side(edgeGravity)] = lockMode;
        }

        public int GetDrawerLockMode(int edgeGravity)
        {
            return lockModes.TryGetValue(Side(edgeGravity), out int mode) ? mode : LockModeUnlocked;
        }

        public bool IsDrawerOpen(int drawerGravity)
        {
            return openSides.Contains(Side(drawerGravity));
        }

        public bool IsDrawerOpen(View drawer)
        {
            return openSides.Contains(SideOf(drawer));
        }

        public bool IsDrawerVisible(int drawerGravity)
        {
            return IsDrawerOpen(drawerGravity);
        }

        public void OpenDrawer(int gravity)
        {
            SetOpen(Side(gravity), true);
        }

        public void OpenDrawer(int gravity, bool animate)
        {
            // The animate flag is ignored, so both overloads act at once.
            SetOpen(Side(gravity), true);
        }

        public void OpenDrawer(View drawerView)
        {
            SetOpen(SideOf(drawerView), true);
        }

        public void CloseDrawer(int gravity)
        {
            SetOpen(Side(gravity), false);
        }

        public void CloseDrawer(int gravity, bool animate)
        {
            SetOpen(Side(gravity), false);
        }

        public void CloseDrawer(View drawerView)
        {
            SetOpen(SideOf(drawerView), false);
        }

        public void CloseDrawers()
        {
            SetOpen(LeftSide, false);
            SetOpen(RightSide, false);
        }

        void SetOpen(int side, bool open)
        {
            if (openSides.Contains(side) == open)
            {
                return;
            }
            var view = DrawerView(side);
            // There is no motion: settling, a slide of exactly 1 or 0, then idle are sent at once,
            // even with a null drawer view where the real class throws.
            DispatchState(StateSettling);
            if (open)
            {
                openSides.Add(side);
            }
            else
            {
                openSides.Remove(side);
            }
            foreach (var l in AllListeners())
            {
                l.OnDrawerSlide(view, open ? 1f : 0f);
            }
            foreach (var l in AllListeners())
            {
                if (open)
                {
                    l.OnDrawerOpened(view);
                }
                else
                {
                    l.OnDrawerClosed(view);
                }
            }
            if (open)
            {
                DrawerOpened?.Invoke(this, new DrawerOpenedEventArgs(view));
            }
            else
            {
                DrawerClosed?.Invoke(this, new DrawerClosedEventArgs(view));
            }
            DispatchState(StateIdle);
        }

        void DispatchState(int state)
        {
            foreach (var l in AllListeners())
            {
                l.OnDrawerStateChanged(state);
            }
            DrawerStateChanged?.Invoke(this, new DrawerStateChangedEventArgs(state));
        }

        List<IDrawerListener> AllListeners()
        {
            var all = new List<IDrawerListener>(listeners);
            if (drawerListener != null)
            {
                all.Add(drawerListener);
            }
            return all;
        }

        public partial interface IDrawerListener : IJavaObject
        {
            void OnDrawerClosed(View drawerView);

            void OnDrawerOpened(View drawerView);

            void OnDrawerSlide(View drawerView, float slideOffset);

            void OnDrawerStateChanged(int newState);
        }

        public partial class SimpleDrawerListener : Java.Lang.Object, IDrawerListener
        {
            public virtual void OnDrawerClosed(View drawerView)
            {
            }

            public virtual void OnDrawerOpened(View drawerView)
            {
            }

            public virtual void OnDrawerSlide(View drawerView, float slideOffset)
            {
            }

            public virtual void OnDrawerStateChanged(int newState)
            {
            }
        }

        public partial class DrawerOpenedEventArgs : EventArgs
        {
            public DrawerOpenedEventArgs(View drawerView)
            {
                DrawerView = drawerView;
            }

            public View DrawerView { get; }
        }

        public partial class DrawerClosedEventArgs : EventArgs
        {
            public DrawerClosedEventArgs(View drawerView)
            {
                DrawerView = drawerView;
            }

            public View DrawerView { get; }
        }

        public partial class DrawerStateChangedEventArgs : EventArgs
        {
            public DrawerStateChangedEventArgs(int newState)
            {
                NewState = newState;
            }

            public int NewState { get; }
        }
    }
}
