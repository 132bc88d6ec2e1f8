// Stands in for Android.Views.Animations: view animations end at once (their listeners run on the main looper).
using System;
using System.IO;
using System.Xml;
using Android.Content;
using Android.Runtime;
using AndroidStandIn;

namespace Android.Views.Animations
{
    public partial interface IInterpolator : Android.Animation.ITimeInterpolator
    {
    }

    public partial class AccelerateInterpolator : Java.Lang.Object, IInterpolator
    {
        readonly float factor;

        public AccelerateInterpolator()
        {
            factor = 1f;
        }

        public AccelerateInterpolator(float factor)
        {
            this.factor = factor;
        }

        public float GetInterpolation(float input)
        {
            return factor == 1f ? input * input : (float)Math.Pow(input, 2 * factor);
        }
    }

    public partial class DecelerateInterpolator : Java.Lang.Object, IInterpolator
    {
        public float GetInterpolation(float input)
        {
            return 1f - (1f - input) * (1f - input);
        }
    }

    public partial class LinearInterpolator : Java.Lang.Object, IInterpolator
    {
        public float GetInterpolation(float input)
        {
            return input;
        }
    }

    public enum RepeatMode
    {
        Restart = 1,
        Reverse = 2,
    }

    /// <summary>A view animation: it starts when a view starts it and ends at once (start and end run on the main looper).</summary>
    public partial class Animation : Java.Lang.Object
    {
        IAnimationListener listener;
        bool started;
        bool ended;
        int runId;

        public Animation()
        {
        }

        public Animation(Context context, Android.Util.IAttributeSet attrs)
        {
        }

        protected Animation(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public interface IAnimationListener : IJavaObject
        {
            void OnAnimationEnd(Animation animation);

            void OnAnimationRepeat(Animation animation);

            void OnAnimationStart(Animation animation);
        }

        public partial class AnimationStartEventArgs : EventArgs
        {
            public AnimationStartEventArgs(Animation animation)
            {
                Animation = animation;
            }

            public Animation Animation { get; }
        }

        public partial class AnimationEndEventArgs : EventArgs
        {
            public AnimationEndEventArgs(Animation animation)
            {
                Animation = animation;
            }

            public Animation Animation { get; }
        }

        public partial class AnimationRepeatEventArgs : EventArgs
        {
            public AnimationRepeatEventArgs(Animation animation)
            {
                Animation = animation;
            }

            public Animation Animation { get; }
        }

        public event EventHandler<AnimationStartEventArgs> AnimationStart;

        public event EventHandler<AnimationEndEventArgs> AnimationEnd;

        public event EventHandler<AnimationRepeatEventArgs> AnimationRepeat;

        public virtual long Duration { get; set; }

        public virtual long StartOffset { get; set; }

        public virtual bool FillAfter { get; set; }

        public virtual bool FillBefore { get; set; } = true;

        public virtual bool FillEnabled { get; set; }

        public virtual int RepeatCount { get; set; }

        public virtual RepeatMode RepeatMode { get; set; } = RepeatMode.Restart;

        public virtual IInterpolator Interpolator { get; set; }

        /// <summary>
        /// The resource is not loaded, so Interpolator keeps its value, unlike Android, which
        /// inflates the interpolator from resID.
        /// </summary>
        public virtual void SetInterpolator(Context context, int resID)
        {
        }

        public void SetAnimationListener(IAnimationListener listener)
        {
            this.listener = listener;
        }

        public bool HasStarted => started;

        public bool HasEnded => ended;

        /// <summary>
        /// Start and StartNow do nothing in this stub; an animation runs only through StartOn,
        /// whereas Android's Start marks it to begin on the next frame.
        /// </summary>
        public virtual void Start()
        {
        }

        public virtual void StartNow()
        {
        }

        public virtual void Reset()
        {
            started = false;
            ended = false;
        }

        public virtual void Cancel()
        {
            if (started && !ended)
            {
                runId++;
                ended = true;
                OnEnd();
            }
        }

        public virtual void Initialize(int width, int height, int parentWidth, int parentHeight)
        {
        }

        /// <summary>Runs the animation on a view: start, then end, on the main looper.</summary>
        internal void StartOn(View view)
        {
            started = false;
            ended = false;
            int id = ++runId;
            Host.Post(() =>
            {
                if (id != runId)
                {
                    return;
                }
                started = true;
                listener?.OnAnimationStart(this);
                AnimationStart?.Invoke(this, new AnimationStartEventArgs(this));
                if (id != runId)
                {
                    return;
                }
                ended = true;
                OnEnd();
            });
        }

        void OnEnd()
        {
            listener?.OnAnimationEnd(this);
            AnimationEnd?.Invoke(this, new AnimationEndEventArgs(this));
        }
    }

    public partial class AlphaAnimation : Animation
    {
        public AlphaAnimation(float fromAlpha, float toAlpha)
        {
            FromAlpha = fromAlpha;
            ToAlpha = toAlpha;
        }

        public AlphaAnimation(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs)
        {
        }

        public float FromAlpha { get; }

        public float ToAlpha { get; }
    }

    public partial class TranslateAnimation : Animation
    {
        public TranslateAnimation(float fromXDelta, float toXDelta, float fromYDelta, float toYDelta)
        {
            FromXDelta = fromXDelta;
            ToXDelta = toXDelta;
            FromYDelta = fromYDelta;
            ToYDelta = toYDelta;
        }

        public TranslateAnimation(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs)
        {
        }

        public float FromXDelta { get; }

        public float ToXDelta { get; }

        public float FromYDelta { get; }

        public float ToYDelta { get; }
    }

    public partial class ScaleAnimation : Animation
    {
        /// <summary>
        /// The scales are dropped here, unlike Android, which keeps them for the transformation;
        /// RotateAnimation drops its degrees the same way.
        /// </summary>
        public ScaleAnimation(float fromX, float toX, float fromY, float toY)
        {
        }

        public ScaleAnimation(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public partial class RotateAnimation : Animation
    {
        public RotateAnimation(float fromDegrees, float toDegrees)
        {
        }

        public RotateAnimation(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public partial class AnimationSet : Animation
    {
        readonly System.Collections.Generic.List<Animation> animations = new System.Collections.Generic.List<Animation>();

        public AnimationSet(bool shareInterpolator)
        {
        }

        public AnimationSet(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs)
        {
        }

        public void AddAnimation(Animation a)
        {
            animations.Add(a);
            Duration = Math.Max(Duration, a.StartOffset + a.Duration);
        }

        public System.Collections.Generic.IList<Animation> Animations => animations;
    }

    public static partial class AnimationUtils
    {
        /// <summary>An animation of Resources/anim (its kind, duration, offset and fill read from the file; framework ones by name).</summary>
        public static Animation LoadAnimation(Context context, int id)
        {
            // A resource with no file becomes a 300 ms alpha or translate animation picked by
            // "fade", "slide" and "out" in its name, or an InvalidOperationException, while
            // Android reads framework animations from their own resources and throws
            // Resources.NotFoundException for an unknown id.
            string path = Res.FilePath(id);
            if (path != null && File.Exists(path))
            {
                var doc = new XmlDocument();
                doc.Load(path);
                return FromElement(doc.DocumentElement);
            }
            string name = Res.NameOf(id) ?? "";
            Animation fallback;
            if (name.Contains("fade"))
            {
                fallback = name.Contains("out") ? new AlphaAnimation(1f, 0f) : new AlphaAnimation(0f, 1f);
            }
            else if (name.Contains("slide"))
            {
                fallback = name.Contains("out") ? new TranslateAnimation(0f, 1f, 0f, 0f) : new TranslateAnimation(-1f, 0f, 0f, 0f);
            }
            else
            {
                throw new InvalidOperationException("Animation resource ID #0x" + id.ToString("x") + " (" + name + ") has no file");
            }
            fallback.Duration = 300;
            return fallback;
        }

        static Animation FromElement(XmlElement element)
        {
            Animation animation;
            switch (element.LocalName)
            {
                case "set":
                    var set = new AnimationSet(true);
                    foreach (XmlNode node in element.ChildNodes)
                    {
                        if (node is XmlElement child)
                        {
                            set.AddAnimation(FromElement(child));
                        }
                    }
                    animation = set;
                    break;
                case "alpha":
                    animation = new AlphaAnimation(Float(element, "fromAlpha", 1f), Float(element, "toAlpha", 1f));
                    break;
                case "translate":
                    animation = new TranslateAnimation(Float(element, "fromXDelta", 0f), Float(element, "toXDelta", 0f), Float(element, "fromYDelta", 0f), Float(element, "toYDelta", 0f));
                    break;
                case "scale":
                    animation = new ScaleAnimation(Float(element, "fromXScale", 1f), Float(element, "toXScale", 1f), Float(element, "fromYScale", 1f), Float(element, "toYScale", 1f));
                    break;
                case "rotate":
                    animation = new RotateAnimation(Float(element, "fromDegrees", 0f), Float(element, "toDegrees", 0f));
                    break;
                default:
                    // An unknown element gives an empty set here, while Android throws a
                    // RuntimeException.
                    animation = new AnimationSet(true);
                    break;
            }
            long duration = (long)Float(element, "duration", -1f);
            if (duration >= 0)
            {
                animation.Duration = duration;
            }
            animation.StartOffset = (long)Float(element, "startOffset", 0f);
            animation.RepeatCount = (int)Float(element, "repeatCount", 0f);
            string fillAfter = Attr(element, "fillAfter");
            if (fillAfter != null)
            {
                animation.FillAfter = fillAfter == "true";
            }
            return animation;
        }

        static string Attr(XmlElement element, string name)
        {
            foreach (XmlAttribute a in element.Attributes)
            {
                if (a.LocalName == name && a.Prefix != "xmlns")
                {
                    return a.Value;
                }
            }
            return null;
        }

        static float Float(XmlElement element, string name, float fallback)
        {
            string value = Attr(element, name);
            if (value == null)
            {
                return fallback;
            }
            value = Res.Resolve(value) ?? value;
            // Percent suffixes are cut, so "50%p" yields 50 as a plain value, while Android reads
            // it as half of the parent's size.
            value = value.TrimEnd('%', 'p');
            return float.TryParse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float f) ? f : fallback;
        }
    }
}
