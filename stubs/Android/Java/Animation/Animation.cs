// Stands in for Android.Animation (Animator, ValueAnimator, ObjectAnimator, listeners, evaluators) and Xamarin.NineOldAndroids' ValueAnimator: animators run frame by frame on the main looper.
using System;
using System.Collections.Generic;
using System.Reflection;
using Android.Runtime;

namespace Android.Animation
{
    public partial interface ITimeInterpolator : IJavaObject
    {
        float GetInterpolation(float input);
    }

    public partial interface ITypeEvaluator : IJavaObject
    {
        Java.Lang.Object Evaluate(float fraction, Java.Lang.Object startValue, Java.Lang.Object endValue);
    }

    public partial class ArgbEvaluator : Java.Lang.Object, ITypeEvaluator
    {
        /// <summary>
        /// Each channel is blended directly on its 0..255 value. Android's ArgbEvaluator since API
        /// 26 blends the colour channels in linear light, so black to white at 0.5 gives 128 here
        /// but a lighter grey on Android.
        /// </summary>
        public Java.Lang.Object Evaluate(float fraction, Java.Lang.Object startValue, Java.Lang.Object endValue)
        {
            int start = (int)startValue;
            int end = (int)endValue;
            int Channel(int shift)
            {
                int a = (start >> shift) & 0xFF;
                int b = (end >> shift) & 0xFF;
                return (int)Math.Round(a + fraction * (b - a)) & 0xFF;
            }
            return (Channel(24) << 24) | (Channel(16) << 16) | (Channel(8) << 8) | Channel(0);
        }
    }

    public abstract partial class Animator : Java.Lang.Object
    {
        public partial interface IAnimatorListener : IJavaObject
        {
            void OnAnimationStart(Animator animation);

            void OnAnimationEnd(Animator animation);

            void OnAnimationCancel(Animator animation);

            void OnAnimationRepeat(Animator animation);
        }

        public partial class AnimationStartEventArgs : EventArgs
        {
            public AnimationStartEventArgs(Animator animation)
            {
                Animation = animation;
            }

            public Animator Animation { get; }
        }

        public partial class AnimationEndEventArgs : EventArgs
        {
            public AnimationEndEventArgs(Animator animation)
            {
                Animation = animation;
            }

            public Animator Animation { get; }
        }

        public partial class AnimationCancelEventArgs : EventArgs
        {
            public AnimationCancelEventArgs(Animator animation)
            {
                Animation = animation;
            }

            public Animator Animation { get; }
        }

        public partial class AnimationRepeatEventArgs : EventArgs
        {
            public AnimationRepeatEventArgs(Animator animation)
            {
                Animation = animation;
            }

            public Animator Animation { get; }
        }

        protected readonly List<IAnimatorListener> listeners = new List<IAnimatorListener>();

        protected Animator()
        {
        }

        protected Animator(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public event EventHandler<AnimationStartEventArgs> AnimationStart;

        public event EventHandler<AnimationEndEventArgs> AnimationEnd;

        public event EventHandler<AnimationCancelEventArgs> AnimationCancel;

        public event EventHandler<AnimationRepeatEventArgs> AnimationRepeat;

        public abstract long Duration { get; }

        public virtual long StartDelay { get; set; }

        public abstract bool IsRunning { get; }

        public virtual bool IsStarted
        {
            get { return IsRunning; }
        }

        public void AddListener(IAnimatorListener listener)
        {
            listeners.Add(listener);
        }

        public void RemoveListener(IAnimatorListener listener)
        {
            listeners.Remove(listener);
        }

        public void RemoveAllListeners()
        {
            listeners.Clear();
        }

        public abstract void SetInterpolator(ITimeInterpolator value);

        public virtual void Start()
        {
        }

        public virtual void Cancel()
        {
        }

        public virtual void End()
        {
        }

        protected void NotifyStart()
        {
            foreach (IAnimatorListener l in listeners.ToArray())
            {
                l.OnAnimationStart(this);
            }
            AnimationStart?.Invoke(this, new AnimationStartEventArgs(this));
        }

        protected void NotifyEnd()
        {
            foreach (IAnimatorListener l in listeners.ToArray())
            {
                l.OnAnimationEnd(this);
            }
            AnimationEnd?.Invoke(this, new AnimationEndEventArgs(this));
        }

        protected void NotifyCancel()
        {
            foreach (IAnimatorListener l in listeners.ToArray())
            {
                l.OnAnimationCancel(this);
            }
            AnimationCancel?.Invoke(this, new AnimationCancelEventArgs(this));
        }

        protected void NotifyRepeat()
        {
            foreach (IAnimatorListener l in listeners.ToArray())
            {
                l.OnAnimationRepeat(this);
            }
            AnimationRepeat?.Invoke(this, new AnimationRepeatEventArgs(this));
        }
    }

    public abstract partial class AnimatorListenerAdapter : Java.Lang.Object, Animator.IAnimatorListener
    {
        protected AnimatorListenerAdapter()
        {
        }

        protected AnimatorListenerAdapter(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        // As Android's adapter: every callback does nothing unless overridden.
        public virtual void OnAnimationStart(Animator animation)
        {
        }

        public virtual void OnAnimationEnd(Animator animation)
        {
        }

        public virtual void OnAnimationCancel(Animator animation)
        {
        }

        public virtual void OnAnimationRepeat(Animator animation)
        {
        }
    }

    public enum ValueAnimatorRepeatMode
    {
        Restart = 1,
        Reverse = 2,
    }

    /// <summary>Animates values over time: each frame (16 ms on the main looper) computes the fraction, applies the interpolator and raises Update.</summary>
    public partial class ValueAnimator : Animator
    {
        public const int Infinite = -1;
        const long FrameMs = 16;

        public partial interface IAnimatorUpdateListener : IJavaObject
        {
            void OnAnimationUpdate(ValueAnimator animation);
        }

        public partial class AnimatorUpdateEventArgs : EventArgs
        {
            public AnimatorUpdateEventArgs(ValueAnimator animation)
            {
                Animation = animation;
            }

            public ValueAnimator Animation { get; }
        }

        readonly List<IAnimatorUpdateListener> updateListeners = new List<IAnimatorUpdateListener>();
        int[] intValues;
        float[] floatValues;
        Java.Lang.Object[] objectValues;
        ITypeEvaluator evaluator;
        ITimeInterpolator interpolator;
        long duration = 300;
        bool running;
        bool reversed;
        long startTime;
        int iteration;
        float fraction;
        int generation;

        public ValueAnimator()
        {
        }

        protected ValueAnimator(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public event EventHandler<AnimatorUpdateEventArgs> Update;

        public static ValueAnimator OfInt(params int[] values)
        {
            var a = new ValueAnimator();
            a.SetIntValues(values);
            return a;
        }

        public static ValueAnimator OfFloat(params float[] values)
        {
            var a = new ValueAnimator();
            a.SetFloatValues(values);
            return a;
        }

        public static ValueAnimator OfObject(ITypeEvaluator evaluator, params Java.Lang.Object[] values)
        {
            var a = new ValueAnimator();
            a.objectValues = values;
            a.evaluator = evaluator;
            return a;
        }

        public void SetIntValues(params int[] values)
        {
            intValues = values;
            floatValues = null;
            objectValues = null;
        }

        public void SetFloatValues(params float[] values)
        {
            floatValues = values;
            intValues = null;
            objectValues = null;
        }

        public void SetEvaluator(ITypeEvaluator value)
        {
            evaluator = value;
        }

        public override long Duration
        {
            get { return duration; }
        }

        public virtual ValueAnimator SetDuration(long duration)
        {
            if (duration < 0)
            {
                throw new Java.Lang.IllegalArgumentException("Animators cannot have negative duration: " + duration);
            }
            this.duration = duration;
            return this;
        }

        public int RepeatCount { get; set; }

        public ValueAnimatorRepeatMode RepeatMode { get; set; } = ValueAnimatorRepeatMode.Restart;

        /// <summary>
        /// This returns null until an interpolator is set, whereas Android's getter gives its
        /// default AccelerateDecelerateInterpolator. Passing null to SetInterpolator here brings
        /// back that default curve, where Android switches to a linear one.
        /// </summary>
        public ITimeInterpolator Interpolator
        {
            get { return interpolator; }
        }

        public override void SetInterpolator(ITimeInterpolator value)
        {
            interpolator = value;
        }

        public override bool IsRunning
        {
            get { return running; }
        }

        /// <summary>The fraction of the current iteration, 0..1, before the interpolator.</summary>
        public float AnimatedFraction
        {
            // Android's getAnimatedFraction gives the fraction after the interpolator. With the
            // default curve at 0.25, Android reports about 0.15 and this stub reports 0.25.
            get { return fraction; }
        }

        public void AddUpdateListener(IAnimatorUpdateListener listener)
        {
            updateListeners.Add(listener);
        }

        public void RemoveAllUpdateListeners()
        {
            updateListeners.Clear();
        }

        float Interpolated
        {
            get
            {
                if (interpolator != null)
                {
                    return interpolator.GetInterpolation(fraction);
                }
                // Android's default: AccelerateDecelerateInterpolator.
                return (float)(Math.Cos((fraction + 1) * Math.PI) / 2.0) + 0.5f;
            }
        }

        /// <summary>The value at the current fraction (an Integer, Float or the evaluator's object).</summary>
        public Java.Lang.Object AnimatedValue
        {
            get
            {
                float f = Interpolated;
                if (intValues != null && intValues.Length > 0)
                {
                    // Int values are rounded here, while Android's int keyframes truncate toward
                    // zero: 0 to 10 at 0.55 gives 6 here and 5 on Android.
                    return ValueAt(intValues.Length, f, (a, b, t) => (float)Math.Round(intValues[a] + t * (intValues[b] - intValues[a])), v => (int)v);
                }
                if (floatValues != null && floatValues.Length > 0)
                {
                    return ValueAt(floatValues.Length, f, (a, b, t) => floatValues[a] + t * (floatValues[b] - floatValues[a]), v => v);
                }
                if (objectValues != null && objectValues.Length > 0 && evaluator != null)
                {
                    if (objectValues.Length == 1)
                    {
                        return objectValues[0];
                    }
                    float scaled = f * (objectValues.Length - 1);
                    int i = Math.Min(objectValues.Length - 2, Math.Max(0, (int)Math.Floor(scaled)));
                    return evaluator.Evaluate(scaled - i, objectValues[i], objectValues[i + 1]);
                }
                return null;
            }
        }

        static Java.Lang.Object ValueAt(int count, float f, Func<int, int, float, float> between, Func<float, Java.Lang.Object> box)
        {
            if (count == 1)
            {
                return box(between(0, 0, 0));
            }
            float scaled = f * (count - 1);
            int i = Math.Min(count - 2, Math.Max(0, (int)Math.Floor(scaled)));
            return box(between(i, i + 1, scaled - i));
        }

        public void SetCurrentFraction(float fraction)
        {
            this.fraction = Math.Max(0, Math.Min(1, fraction));
            if (running)
            {
                startTime = AndroidStandIn.Host.Uptime - (long)(this.fraction * duration) - StartDelay;
            }
            NotifyUpdate();
        }

        public long CurrentPlayTime
        {
            get { return running ? AndroidStandIn.Host.Uptime - startTime : (long)(fraction * duration); }
        }

        /// <summary>
        /// No looper check is made here; Android throws AndroidRuntimeException when Start is
        /// called on a thread without a Looper.
        /// </summary>
        public override void Start()
        {
            StartAnimation(false);
        }

        public void Reverse()
        {
            if (running)
            {
                // Continue from where it is, the other way.
                float at = fraction;
                reversed = !reversed;
                startTime = AndroidStandIn.Host.Uptime - (long)((1 - at) * duration) - StartDelay;
                return;
            }
            StartAnimation(true);
        }

        void StartAnimation(bool backwards)
        {
            if (running)
            {
                Cancel();
            }
            reversed = backwards;
            running = true;
            iteration = 0;
            startTime = AndroidStandIn.Host.Uptime;
            fraction = backwards ? 1 : 0;
            int g = ++generation;
            NotifyStart();
            NotifyUpdate();
            AndroidStandIn.Host.PostDelayed(() => Frame(g), FrameMs);
        }

        void Frame(int g)
        {
            if (!running || g != generation)
            {
                return;
            }
            long elapsed = AndroidStandIn.Host.Uptime - startTime - StartDelay;
            if (elapsed < 0)
            {
                AndroidStandIn.Host.PostDelayed(() => Frame(g), FrameMs);
                return;
            }
            long d = Math.Max(1, duration);
            int it = (int)(elapsed / d);
            bool last = RepeatCount != Infinite && it > RepeatCount;
            if (last)
            {
                it = RepeatCount;
            }
            while (iteration < it)
            {
                iteration++;
                NotifyRepeat();
            }
            float t = last ? 1 : (float)(elapsed - (long)it * d) / d;
            bool backwards = reversed ^ (RepeatMode == ValueAnimatorRepeatMode.Reverse && it % 2 == 1);
            fraction = backwards ? 1 - t : t;
            NotifyUpdate();
            if (last)
            {
                running = false;
                NotifyEnd();
                return;
            }
            AndroidStandIn.Host.PostDelayed(() => Frame(g), FrameMs);
        }

        public override void Cancel()
        {
            if (!running)
            {
                return;
            }
            running = false;
            generation++;
            NotifyCancel();
            NotifyEnd();
        }

        public override void End()
        {
            if (!running)
            {
                Start();
            }
            running = false;
            generation++;
            bool backwards = reversed ^ (RepeatMode == ValueAnimatorRepeatMode.Reverse && RepeatCount > 0 && RepeatCount % 2 == 1);
            fraction = backwards ? 0 : 1;
            NotifyUpdate();
            NotifyEnd();
        }

        protected virtual void NotifyUpdate()
        {
            foreach (IAnimatorUpdateListener l in updateListeners.ToArray())
            {
                l.OnAnimationUpdate(this);
            }
            Update?.Invoke(this, new AnimatorUpdateEventArgs(this));
        }
    }

    /// <summary>A ValueAnimator that sets a property of its target on each frame.</summary>
    public sealed partial class ObjectAnimator : ValueAnimator
    {
        Java.Lang.Object target;
        Android.Util.Property property;
        string propertyName;

        public ObjectAnimator()
        {
        }

        public Java.Lang.Object Target
        {
            get { return target; }
        }

        public string PropertyName
        {
            get { return property != null ? property.Name : propertyName; }
        }

        public static ObjectAnimator OfFloat(Java.Lang.Object target, Android.Util.Property property, params float[] values)
        {
            var a = new ObjectAnimator { target = target, property = property };
            a.SetFloatValues(values);
            return a;
        }

        public static ObjectAnimator OfFloat(Java.Lang.Object target, string propertyName, params float[] values)
        {
            var a = new ObjectAnimator { target = target, propertyName = propertyName };
            a.SetFloatValues(values);
            return a;
        }

        public static ObjectAnimator OfInt(Java.Lang.Object target, string propertyName, params int[] values)
        {
            var a = new ObjectAnimator { target = target, propertyName = propertyName };
            a.SetIntValues(values);
            return a;
        }

        public new ObjectAnimator SetDuration(long duration)
        {
            base.SetDuration(duration);
            return this;
        }

        protected override void NotifyUpdate()
        {
            Java.Lang.Object value = AnimatedValue;
            if (target != null && value != null)
            {
                if (property != null)
                {
                    property.Set(target, value);
                }
                else if (!string.IsNullOrEmpty(propertyName))
                {
                    // "alpha" → the target's Alpha property, or its SetAlpha method.
                    string name = char.ToUpperInvariant(propertyName[0]) + propertyName.Substring(1);
                    PropertyInfo p = target.GetType().GetProperty(name);
                    object boxed = value is Java.Lang.Integer ? (object)(int)value : (float)value;
                    if (p != null && p.CanWrite)
                    {
                        p.SetValue(target, Convert.ChangeType(boxed, p.PropertyType));
                    }
                    else
                    {
                        // A target with neither a writable property nor a matching Set method is
                        // skipped silently here; Android logs a message when it can't find the
                        // setter.
                        MethodInfo m = target.GetType().GetMethod("Set" + name, new[] { boxed.GetType() });
                        m?.Invoke(target, new[] { boxed });
                    }
                }
            }
            base.NotifyUpdate();
        }
    }
}

namespace Xamarin.NineOldAndroids.Animations
{
    /// <summary>NineOldAndroids' ValueAnimator (the pre-Honeycomb back-port): the platform's animator with the back-port's event args.</summary>
    public partial class ValueAnimator : Java.Lang.Object
    {
        readonly Android.Animation.ValueAnimator inner;

        public partial class AnimatorUpdateEventArgs : EventArgs
        {
            public AnimatorUpdateEventArgs(ValueAnimator p0)
            {
                P0 = p0;
            }

            public ValueAnimator P0 { get; }
        }

        ValueAnimator(Android.Animation.ValueAnimator inner)
        {
            this.inner = inner;
            inner.Update += (sender, e) => Update?.Invoke(this, new AnimatorUpdateEventArgs(this));
        }

        public event EventHandler<AnimatorUpdateEventArgs> Update;

        public static ValueAnimator OfFloat(params float[] values)
        {
            return new ValueAnimator(Android.Animation.ValueAnimator.OfFloat(values));
        }

        public static ValueAnimator OfInt(params int[] values)
        {
            return new ValueAnimator(Android.Animation.ValueAnimator.OfInt(values));
        }

        public Java.Lang.Object AnimatedValue
        {
            get { return inner.AnimatedValue; }
        }

        public float AnimatedFraction
        {
            get { return inner.AnimatedFraction; }
        }

        public bool IsRunning
        {
            get { return inner.IsRunning; }
        }

        public ValueAnimator SetDuration(long duration)
        {
            inner.SetDuration(duration);
            return this;
        }

        public void Start()
        {
            inner.Start();
        }

        public void Cancel()
        {
            inner.Cancel();
        }
    }
}
