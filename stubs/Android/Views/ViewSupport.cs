// Stands in for Android.Views helpers: ViewTreeObserver, ViewPropertyAnimator, MotionEvent, KeyEvent, GestureDetector, GravityFlags.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Runtime;
using AndroidStandIn;

namespace Android.Views
{
    [Flags]
    public enum GravityFlags
    {
        NoGravity = 0,
        CenterHorizontal = 1,
        Left = 3,
        Right = 5,
        ClipHorizontal = 8,
        CenterVertical = 16,
        Top = 48,
        Bottom = 80,
        FillVertical = 112,
        Center = 17,
        Fill = 119,
        ClipVertical = 128,
        FillHorizontal = 7,
        Start = 8388611,
        End = 8388613,
    }

    /// <summary>The listeners of a view tree's layout passes (the stand-in runs one pass after inflation and after views are added).</summary>
    public partial class ViewTreeObserver : Java.Lang.Object
    {
        readonly List<IOnGlobalLayoutListener> globalLayoutListeners = new List<IOnGlobalLayoutListener>();
        readonly List<IOnPreDrawListener> preDrawListeners = new List<IOnPreDrawListener>();
        readonly View owner;
        bool alive = true;

        internal ViewTreeObserver(View owner)
        {
            this.owner = owner;
        }

        public bool IsAlive => alive;

        public interface IOnGlobalLayoutListener : IJavaObject
        {
            void OnGlobalLayout();
        }

        public interface IOnPreDrawListener : IJavaObject
        {
            bool OnPreDraw();
        }

        public event EventHandler GlobalLayout
        {
            add => AddOnGlobalLayoutListener(new GlobalLayoutHandler(value));
            remove
            {
                lock (globalLayoutListeners)
                {
                    globalLayoutListeners.RemoveAll(l => l is GlobalLayoutHandler h && h.Handler == value);
                }
            }
        }

        public event EventHandler<PreDrawEventArgs> PreDraw
        {
            add => AddOnPreDrawListener(new PreDrawHandler(value, this));
            remove
            {
                lock (preDrawListeners)
                {
                    preDrawListeners.RemoveAll(l => l is PreDrawHandler h && h.Handler == value);
                }
            }
        }

        public partial class PreDrawEventArgs : EventArgs
        {
            public PreDrawEventArgs(bool handled)
            {
                Handled = handled;
            }

            public bool Handled { get; set; }
        }

        void CheckAlive()
        {
            if (!alive)
            {
                throw new Java.Lang.IllegalStateException("This ViewTreeObserver is not alive, call getViewTreeObserver() again");
            }
        }

        public void AddOnGlobalLayoutListener(IOnGlobalLayoutListener listener)
        {
            CheckAlive();
            lock (globalLayoutListeners)
            {
                globalLayoutListeners.Add(listener);
            }
            // Adding a listener also asks the owner view for a layout pass, so the listener gets
            // called soon; on Android, adding a listener only records it and schedules nothing.
            owner.ScheduleGlobalLayout();
        }

        public void RemoveOnGlobalLayoutListener(IOnGlobalLayoutListener victim)
        {
            // Unlike Android, which throws IllegalStateException when a listener is removed from
            // an observer that is no longer alive, this stub removes without checking.
            lock (globalLayoutListeners)
            {
                globalLayoutListeners.Remove(victim);
            }
        }

        [Obsolete]
        public void RemoveGlobalOnLayoutListener(IOnGlobalLayoutListener victim)
        {
            RemoveOnGlobalLayoutListener(victim);
        }

        public void AddOnPreDrawListener(IOnPreDrawListener listener)
        {
            CheckAlive();
            lock (preDrawListeners)
            {
                preDrawListeners.Add(listener);
            }
            owner.ScheduleGlobalLayout();
        }

        public void RemoveOnPreDrawListener(IOnPreDrawListener victim)
        {
            lock (preDrawListeners)
            {
                preDrawListeners.Remove(victim);
            }
        }

        /// <summary>Moves the listeners of a detached view's observer into this (its new tree's) one; the old one dies.</summary>
        internal void Merge(ViewTreeObserver other)
        {
            if (other == null || other == this)
            {
                return;
            }
            lock (other.globalLayoutListeners)
            {
                lock (globalLayoutListeners)
                {
                    globalLayoutListeners.AddRange(other.globalLayoutListeners);
                }
                other.globalLayoutListeners.Clear();
            }
            lock (other.preDrawListeners)
            {
                lock (preDrawListeners)
                {
                    preDrawListeners.AddRange(other.preDrawListeners);
                }
                other.preDrawListeners.Clear();
            }
            other.alive = false;
        }

        public void DispatchOnGlobalLayout()
        {
            IOnGlobalLayoutListener[] listeners;
            lock (globalLayoutListeners)
            {
                listeners = globalLayoutListeners.ToArray();
            }
            foreach (IOnGlobalLayoutListener l in listeners)
            {
                l.OnGlobalLayout();
            }
        }

        public bool DispatchOnPreDraw()
        {
            IOnPreDrawListener[] listeners;
            lock (preDrawListeners)
            {
                listeners = preDrawListeners.ToArray();
            }
            bool cancel = false;
            foreach (IOnPreDrawListener l in listeners)
            {
                cancel |= !l.OnPreDraw();
            }
            return cancel;
        }

        sealed class GlobalLayoutHandler : Java.Lang.Object, IOnGlobalLayoutListener
        {
            internal readonly EventHandler Handler;

            internal GlobalLayoutHandler(EventHandler handler)
            {
                Handler = handler;
            }

            public void OnGlobalLayout()
            {
                Handler?.Invoke(this, EventArgs.Empty);
            }
        }

        sealed class PreDrawHandler : Java.Lang.Object, IOnPreDrawListener
        {
            internal readonly EventHandler<PreDrawEventArgs> Handler;
            readonly ViewTreeObserver observer;

            internal PreDrawHandler(EventHandler<PreDrawEventArgs> handler, ViewTreeObserver observer)
            {
                Handler = handler;
                this.observer = observer;
            }

            public bool OnPreDraw()
            {
                var args = new PreDrawEventArgs(true);
                Handler?.Invoke(observer, args);
                return args.Handled;
            }
        }
    }

    /// <summary>View property animations: the end values are applied at once; the listeners and end action run on the main looper.</summary>
    public partial class ViewPropertyAnimator : Java.Lang.Object
    {
        readonly View view;
        readonly List<Action<View>> pending = new List<Action<View>>();
        Action startAction;
        Action endAction;
        bool scheduled;

        internal ViewPropertyAnimator(View view)
        {
            this.view = view;
        }

        /// <summary>
        /// Duration is only stored here: Run sets the end values in one step, where Android
        /// animates over this time.
        /// </summary>
        public long Duration { get; private set; } = 300;

        /// <summary>
        /// StartDelay is only stored as well; Run never waits for it, while Android holds back the
        /// animation's start by this delay.
        /// </summary>
        public long StartDelay { get; private set; }

        ViewPropertyAnimator Set(Action<View> apply)
        {
            pending.Add(apply);
            Schedule();
            return this;
        }

        void Schedule()
        {
            if (scheduled)
            {
                return;
            }
            scheduled = true;
            Host.Post(Run);
        }

        void Run()
        {
            if (!scheduled)
            {
                return;
            }
            scheduled = false;
            Action start = startAction;
            Action end = endAction;
            startAction = null;
            endAction = null;
            Action<View>[] apply = pending.ToArray();
            pending.Clear();
            start?.Invoke();
            foreach (Action<View> a in apply)
            {
                a(view);
            }
            end?.Invoke();
        }

        public ViewPropertyAnimator Alpha(float value)
        {
            return Set(v => v.Alpha = value);
        }

        public ViewPropertyAnimator AlphaBy(float value)
        {
            return Set(v => v.Alpha += value);
        }

        public ViewPropertyAnimator TranslationX(float value)
        {
            return Set(v => v.TranslationX = value);
        }

        public ViewPropertyAnimator TranslationY(float value)
        {
            return Set(v => v.TranslationY = value);
        }

        public ViewPropertyAnimator TranslationXBy(float value)
        {
            return Set(v => v.TranslationX += value);
        }

        public ViewPropertyAnimator TranslationYBy(float value)
        {
            return Set(v => v.TranslationY += value);
        }

        public ViewPropertyAnimator X(float value)
        {
            return Set(v => v.SetX(value));
        }

        public ViewPropertyAnimator Y(float value)
        {
            return Set(v => v.SetY(value));
        }

        public ViewPropertyAnimator ScaleX(float value)
        {
            return Set(v => v.ScaleX = value);
        }

        public ViewPropertyAnimator ScaleY(float value)
        {
            return Set(v => v.ScaleY = value);
        }

        public ViewPropertyAnimator Rotation(float value)
        {
            return Set(v => v.Rotation = value);
        }

        public ViewPropertyAnimator RotationBy(float value)
        {
            return Set(v => v.Rotation += value);
        }

        public ViewPropertyAnimator SetDuration(long duration)
        {
            Duration = duration;
            return this;
        }

        public ViewPropertyAnimator SetStartDelay(long startDelay)
        {
            StartDelay = startDelay;
            return this;
        }

        public ViewPropertyAnimator WithStartAction(Action runnable)
        {
            startAction += runnable;
            Schedule();
            return this;
        }

        public ViewPropertyAnimator WithEndAction(Action runnable)
        {
            endAction += runnable;
            Schedule();
            return this;
        }

        /// <summary>
        /// WithLayer does nothing here; Android renders the view into a hardware layer for the
        /// length of the animation.
        /// </summary>
        public ViewPropertyAnimator WithLayer()
        {
            return this;
        }

        public void Start()
        {
            Schedule();
        }

        public void Cancel()
        {
            scheduled = false;
            pending.Clear();
            startAction = null;
            endAction = null;
        }
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Cancel = 3,
        Outside = 4,
        PointerDown = 5,
        PointerUp = 6,
        HoverMove = 7,
        Scroll = 8,
        HoverEnter = 9,
        HoverExit = 10,
        Mask = 255,
    }

    /// <summary>A touch: action, position and time.</summary>
    public sealed partial class MotionEvent : Java.Lang.Object
    {
        float x;
        float y;

        MotionEvent()
        {
        }

        public static MotionEvent Obtain(long downTime, long eventTime, [GeneratedEnum] MotionEventActions action, float x, float y, int metaState)
        {
            return new MotionEvent { DownTime = downTime, EventTime = eventTime, Action = action, x = x, y = y, MetaState = metaState };
        }

        public MotionEventActions Action { get; private set; }

        public MotionEventActions ActionMasked => Action & MotionEventActions.Mask;

        public long DownTime { get; private set; }

        public long EventTime { get; private set; }

        public int MetaState { get; private set; }

        /// <summary>
        /// Only one pointer is ever reported: the count is fixed at 1 and GetX/GetY below ignore
        /// the pointer index, whereas Android reports every touching pointer.
        /// </summary>
        public int PointerCount => 1;

        /// <summary>
        /// RawX and RawY equal the local position here, so SetLocation moves them too; on Android
        /// they are screen coordinates that SetLocation leaves unchanged.
        /// </summary>
        public float RawX => x;

        public float RawY => y;

        public float GetX()
        {
            return x;
        }

        public float GetY()
        {
            return y;
        }

        public float GetX(int pointerIndex)
        {
            return x;
        }

        public float GetY(int pointerIndex)
        {
            return y;
        }

        public void SetLocation(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        /// <summary>
        /// Recycle is empty in this stub; Android returns the event to a pool, and the event must
        /// not be used afterwards.
        /// </summary>
        public void Recycle()
        {
        }
    }

    public enum KeyEventActions
    {
        Down = 0,
        Up = 1,
        Multiple = 2,
    }

    public enum Keycode
    {
        Unknown = 0,
        Back = 4,
        Num0 = 7,
        Num1 = 8,
        Num2 = 9,
        Num3 = 10,
        Num4 = 11,
        Num5 = 12,
        Num6 = 13,
        Num7 = 14,
        Num8 = 15,
        Num9 = 16,
        Comma = 55,
        Period = 56,
        Tab = 61,
        Space = 62,
        Enter = 66,
        Del = 67,
        Menu = 82,
        Search = 84,
        NumpadEnter = 160,
    }

    /// <summary>A key press: action and key code.</summary>
    public partial class KeyEvent : Java.Lang.Object
    {
        public KeyEvent([GeneratedEnum] KeyEventActions action, [GeneratedEnum] Keycode code)
        {
            Action = action;
            KeyCode = code;
        }

        public KeyEventActions Action { get; }

        public Keycode KeyCode { get; }

        /// <summary>
        /// Only digits, comma, period, space and Enter give a character in this stub, and every
        /// other key gives 0, whereas Android resolves the character through the device's key
        /// character map.
        /// </summary>
        public int UnicodeChar
        {
            get
            {
                if (KeyCode >= Keycode.Num0 && KeyCode <= Keycode.Num9)
                {
                    return '0' + (KeyCode - Keycode.Num0);
                }
                switch (KeyCode)
                {
                    case Keycode.Comma:
                        return ',';
                    case Keycode.Period:
                        return '.';
                    case Keycode.Space:
                        return ' ';
                    case Keycode.Enter:
                        return '\n';
                    default:
                        return 0;
                }
            }
        }

        public bool IsPrintingKey => UnicodeChar != 0 && !char.IsControl((char)UnicodeChar);

        /// <summary>The key code of a name such as "KEYCODE_DEL".</summary>
        public static Keycode KeyCodeFromString(string symbolicName)
        {
            if (symbolicName == null)
            {
                return Keycode.Unknown;
            }
            string name = symbolicName.StartsWith("KEYCODE_", StringComparison.Ordinal) ? symbolicName.Substring(8) : symbolicName;
            if (int.TryParse(name, out int number))
            {
                return (Keycode)number;
            }
            string pascal = "";
            foreach (string part in name.Split('_'))
            {
                if (part.Length > 0)
                {
                    pascal += char.ToUpperInvariant(part[0]) + part.Substring(1).ToLowerInvariant();
                }
            }
            if (pascal.Length == 1 && char.IsDigit(pascal[0]))
            {
                pascal = "Num" + pascal;
            }
            return Enum.TryParse(pascal, out Keycode code) ? code : Keycode.Unknown;
        }
    }

    /// <summary>Detects gestures from touches: a fling is a down followed by an up far enough away.</summary>
    public partial class GestureDetector : Java.Lang.Object
    {
        readonly IOnGestureListener listener;
        MotionEvent down;

        public GestureDetector(Context context, IOnGestureListener listener)
        {
            this.listener = listener;
        }

        public GestureDetector(IOnGestureListener listener)
        {
            this.listener = listener;
        }

        public interface IOnGestureListener : IJavaObject
        {
            bool OnDown(MotionEvent e);

            bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY);

            void OnLongPress(MotionEvent e);

            bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY);

            void OnShowPress(MotionEvent e);

            bool OnSingleTapUp(MotionEvent e);
        }

        public partial class SimpleOnGestureListener : Java.Lang.Object, IOnGestureListener
        {
            public virtual bool OnDown(MotionEvent e)
            {
                return false;
            }

            public virtual bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
            {
                return false;
            }

            public virtual void OnLongPress(MotionEvent e)
            {
            }

            public virtual bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY)
            {
                return false;
            }

            public virtual void OnShowPress(MotionEvent e)
            {
            }

            public virtual bool OnSingleTapUp(MotionEvent e)
            {
                return false;
            }
        }

        public bool OnTouchEvent(MotionEvent e)
        {
            switch (e.ActionMasked)
            {
                case MotionEventActions.Down:
                    down = e;
                    return listener.OnDown(e);
                case MotionEventActions.Move:
                    // The distances are measured from the down event to the current one; Android
                    // passes the distance scrolled since the last OnScroll call instead.
                    return down != null && listener.OnScroll(down, e, down.GetX() - e.GetX(), down.GetY() - e.GetY());
                case MotionEventActions.Up:
                    if (down == null)
                    {
                        return false;
                    }
                    MotionEvent start = down;
                    down = null;
                    float dx = e.GetX() - start.GetX();
                    float dy = e.GetY() - start.GetY();
                    // A fixed 10-pixel limit separates a tap from a fling here, and the context is
                    // ignored, where Android uses the context's touch slop. OnLongPress and
                    // OnShowPress are never called.
                    if (Math.Abs(dx) < 10 && Math.Abs(dy) < 10)
                    {
                        return listener.OnSingleTapUp(e);
                    }
                    // Velocity comes only from the two end events, in pixels per second, with at
                    // least 1 ms elapsed. For example, 200 pixels in 100 ms gives 2000. There is
                    // no minimum fling velocity, unlike Android, which tracks velocity across the
                    // moves and needs a minimum speed.
                    float seconds = Math.Max(1, e.EventTime - start.EventTime) / 1000f;
                    return listener.OnFling(start, e, dx / seconds, dy / seconds);
                default:
                    return false;
            }
        }
    }
}
