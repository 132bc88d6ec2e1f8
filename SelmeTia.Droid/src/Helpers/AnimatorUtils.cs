/*
 * Provides reusable animation pieces, some of them tied to AlarmActivity. Static helpers set an
 * animator's fraction, reverse animators in place and change a view's background alpha.
 * Android.Util.Property subclasses let ObjectAnimator read and write alpha, tint and translation
 * on views and image drawables. AnimatorListenerAdapter subclasses run follow-up steps when
 * animations start or end. The static property instances, the ArgbEvaluator and the interpolator
 * are single objects shared by all callers.
 */
using System;
using Android.Animation;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Support.V4.Graphics.Drawable;
using Android.Views;
using Android.Widget;
using Java.Lang;
using SelmeTia.Droid.Components.Intake.Activities;
using SelmeTia.Droid.Helpers.Resources;

namespace SelmeTia.Droid.Helpers
{
    internal class AnimatorUtils
    {
        public static void SetAnimatedFraction(ValueAnimator animator, float fraction)
        {
            // ValueAnimator.SetCurrentFraction needs API 22 or later.
            animator.SetCurrentFraction(fraction);
        }

        public static void SetBackgroundAlpha(View view, int value)
        {
            Drawable drawable = view.Background;

            // For a layered background, only the first layer's alpha changes. The other layers
            // keep their own alpha.
            if (drawable is LayerDrawable && ((LayerDrawable)drawable).NumberOfLayers > 0)
            {
                drawable = ((LayerDrawable)drawable).GetDrawable(0);
            }

            // A view with no background has a null drawable, and this call then throws.
            drawable.SetAlpha(value);
        }

        public static void Reverse(ValueAnimator[] animators)
        {
            foreach (ValueAnimator anim in animators)
            {
                float fraction = anim.AnimatedFraction;
                // Animators that have not started (fraction 0) are left alone.
                if (fraction > 0)
                {
                    anim.Reverse();
                    // The fraction is mirrored after reversing. For example, an animator at 0.3 is
                    // set to 0.7.
                    SetAnimatedFraction(anim, 1 - fraction);
                }
            }
        }

        /**
         * Property implementation of {@link ColorDrawable#ALPHA}
         */
        public static BackgroundAlphaProperty BACKGROUND_ALPHA = new BackgroundAlphaProperty(Integer.Type, "background.alpha");
        /// <summary>
        /// These instances are shared across all animations. The type and name passed in go to
        /// Android.Util.Property.
        /// </summary>
        public static DrawableAlphaProperty DRAWABLE_ALPHA = new DrawableAlphaProperty(Integer.Type, "drawable.alpha");
        public static DrawableTintProperty DRAWABLE_TINT = new DrawableTintProperty(Integer.Type, "drawable.tint");
        public static ViewTranslationXProperty TRANSLATION_X = new ViewTranslationXProperty(Float.Type, "translationX");
        /// <summary>
        /// ArgbEvaluator interpolates packed colour ints channel by channel, so it suits
        /// DRAWABLE_TINT values.
        /// </summary>
        public static ITypeEvaluator ARGB_EVALUATOR = new ArgbEvaluator();
        /// <summary>
        /// This interpolator's curve is described at GetInterpolation below.
        /// </summary>
        public static MyInterpolator NEW_INTERPOLATOR = new MyInterpolator();

        /// <summary>
        /// Property implementation of Background.Alpha
        /// </summary>
        public class BackgroundAlphaProperty : Android.Util.Property
        {

            public BackgroundAlphaProperty(Java.Lang.Class type, string name) : base(type, name)
            {
            }

            public override Java.Lang.Object Get(Java.Lang.Object @object)
            {
                // The getter picks the same first layer as SetBackgroundAlpha, so reads and writes
                // stay consistent.
                Drawable drawable = ((View)@object).Background;

                if (drawable is LayerDrawable && ((LayerDrawable)drawable).NumberOfLayers > 0)
                {
                    drawable = ((LayerDrawable)drawable).GetDrawable(0);
                }
                // Drawable.Alpha is read back as an int from 0 to 255, matching the range that Set
                // writes.
                return drawable.Alpha;
            }

            public override void Set(Java.Lang.Object @object, Java.Lang.Object value)
            {
                AnimatorUtils.SetBackgroundAlpha((View)@object, (int)value);
            }
        }

        public class DrawableAlphaProperty : Android.Util.Property
        {
            public DrawableAlphaProperty(Java.Lang.Class type, string name) : base(type, name)
            {
            }

            public override Java.Lang.Object Get(Java.Lang.Object @object)
            {
                // The target must be an ImageView that has a drawable, or the cast or the property
                // access throws.
                return ((ImageView)@object).Drawable.Alpha;
            }

            public override void Set(Java.Lang.Object @object, Java.Lang.Object value)
            {
                ((ImageView)@object).Drawable.SetAlpha((int)value);
            }
        }

        public class DrawableTintProperty : Android.Util.Property
        {
            public DrawableTintProperty(Java.Lang.Class type, string name) : base(type, name)
            {
            }

            public override Java.Lang.Object Get(Java.Lang.Object @object)
            {
                // The getter always returns null, so an animator using this property needs
                // explicit start and end values.
                return null;
            }

            public override void Set(Java.Lang.Object @object, Java.Lang.Object value)
            {
                ImageView imageView = (ImageView)@object;
                Drawable drawable = imageView.Drawable;
                // DrawableCompat.Wrap may return a new wrapper object rather than the original
                // drawable.
                Drawable wrapped = DrawableCompat.Wrap(drawable);

                // A new wrapper is put on the view, because a tint on a wrapper that is not
                // displayed would have no visible effect.
                if (wrapped != drawable)
                {
                    imageView.SetImageDrawable(wrapped);
                }

                // The value is a packed ARGB colour int, such as one produced by ARGB_EVALUATOR.
                DrawableCompat.SetTint(wrapped, (int)value);
            }
        }

        public class ViewTranslationXProperty : Android.Util.Property
        {
            public ViewTranslationXProperty(Java.Lang.Class type, string name) : base(type, name)
            {
            }

            public override Java.Lang.Object Get(Java.Lang.Object @object)
            {
                // Returns the view's current TranslationX as the start value for the animation.
                return ((View)@object).TranslationX;
            }

            public override void Set(Java.Lang.Object @object, Java.Lang.Object value)
            {
                ((View)@object).TranslationX = (int)value;
            }
        }

        public class ViewAlphaProperty : Android.Util.Property
        {
            public ViewAlphaProperty(Java.Lang.Class type, string name) : base(type, name)
            {
            }

            public override Java.Lang.Object Get(Java.Lang.Object @object)
            {
                // Reads the view's current Alpha.
                return ((View)@object).Alpha;
            }

            public override void Set(Java.Lang.Object @object, Java.Lang.Object value)
            {
                ((View)@object).Alpha = (int)value;
            }
        }

        public class HintViewAnimatorListener : AnimatorListenerAdapter
        {

            /// <summary>
            /// The target hint view and the text it receives each time the animation starts.
            /// </summary>
            TextView mHintView;
            string hintText;

            /**
             * A listener that's called when the "Next Page" hint view appears
             */
            public HintViewAnimatorListener(TextView hintView, string hintText)
            {
                mHintView = hintView;
                this.hintText = hintText;
            }

            public override void OnAnimationStart(Android.Animation.Animator animation)
            {
                // The text is set on every start, even when the view is already visible.
                mHintView.Text = hintText;
                // The fade-in runs only when the hint was hidden, so repeated starts do not
                // restart it from zero.
                if (mHintView.Visibility != ViewStates.Visible)
                {
                    mHintView.Visibility = ViewStates.Visible;
                    // The fade takes alpha from 0 to 1 through ViewAlphaProperty.
                    ObjectAnimator slideUpHintAnim = ObjectAnimator.OfFloat(mHintView, new ViewAlphaProperty(Float.Type, "alpha"), 0, 1);
                    slideUpHintAnim.Start();
                }
            }

        }

        public class ContainerViewAnimatorListener : AnimatorListenerAdapter
        {
            ViewGroup mContainerView;
            CircleView mRevealView;

            /**
             * A listener removes the mRevealView from mContainerView when the reveal animation is complete
             */
            public ContainerViewAnimatorListener(ViewGroup containerView, CircleView revealView)
            {

                mContainerView = containerView;
                mRevealView = revealView;

            }

            public override void OnAnimationEnd(Android.Animation.Animator animation)
            {
                // The reveal view is removed only when the animation ends, so it stays on screen
                // for the whole reveal.
                mContainerView.RemoveView(mRevealView);
            }
        }

        public class FinishViewAnimatorListener : AnimatorListenerAdapter
        {
            AlarmActivity mActivity;
            Android.OS.Handler mHandler;
            bool mDismissed;

            /**
             * A listener that loads the details fragment, or snoozes the alarm and finishes the activity, after the finish drawer animation ends
             */
            public FinishViewAnimatorListener(Android.OS.Handler handler, Activity activity, bool dismissed)
            {
                
                // The cast throws InvalidCastException for any activity that is not an
                // AlarmActivity.
                this.mActivity = (AlarmActivity)activity;
                this.mHandler = handler;
                this.mDismissed = dismissed;
            }

            public override void OnAnimationEnd(Android.Animation.Animator animation)
            {
                // The follow-up work runs on the handler's thread after the delay below, not
                // inside the end callback.
                Action r = () =>
                {
                    if (mDismissed)
                    {
                        mActivity.LoadDetailsFragment();
                    }
                    else
                    {
                        mActivity.SnoozeAlarm();
                        mActivity.Finish();
                    }
                };

                // When dismissed, the details fragment loads after 100 ms. Otherwise the alarm is
                // snoozed and the activity closes after 2000 ms.
                long delay = (mDismissed ? 100 : 2000);

                mHandler.PostDelayed(r, delay);

            }
        }

        public class AlertViewAnimatorListener : AnimatorListenerAdapter
        {
            private ViewGroup mContentView;
            private ViewGroup mAlertView;

            private TextView mAlertTitleView;
            private TextView mAlertInfoView;

            private string titleText;
            private string infoText;

            private Activity activity;
            private int backgroundColor;

            /**
             * a listener that sets the alertView and alertParagraphView to visible after the animation
             */
            public AlertViewAnimatorListener(ViewGroup contentView, ViewGroup alertView, string titleResText, string infoText, Activity activity, int backgroundColor)
            {
                mContentView = contentView;
                mAlertView = alertView;

                // Both child views are looked up once here, so alertView must contain the
                // alertTitle and alertInfo ids when the listener is built.
                mAlertTitleView = (TextView)mAlertView.FindViewById(Resource.Id.alertTitle);
                mAlertInfoView = (TextView)mAlertView.FindViewById(Resource.Id.alertInfo);
            
                this.titleText = titleResText;
                this.infoText = infoText;
                this.activity = activity;

                this.backgroundColor = backgroundColor;
            }

            public override void OnAnimationEnd(Android.Animation.Animator animation)
            {
                mAlertView.Visibility = ViewStates.Visible;
                mAlertTitleView.Text = titleText;
                // When infoText is null, the info view keeps its previous text and visibility.
                if (infoText != null)
                {
                    mAlertInfoView.Text = infoText.ToString();
                    mAlertInfoView.Visibility = ViewStates.Visible;
                }

                // The content view is hidden and the window background takes the given colour, so
                // the alert appears over a plain coloured window.
                mContentView.Visibility = ViewStates.Gone;
                activity.Window.SetBackgroundDrawable(new ColorDrawable(new Color(backgroundColor)));
            }
        }

        public class MyInterpolator : Java.Lang.Object, ITimeInterpolator
        {
            public float GetInterpolation(float input)
            {
                // The curve gives f(x) = 0.5 + 4(x − 0.5)³. Its ends are f(0) = 0 and f(1) = 1,
                // and its slope is zero at f(0.5) = 0.5. For example, f(0.25) = 0.4375, so motion
                // is fast at both ends and slow in the middle.
                return 0.5f + 4f * (input - 0.5f) * (input - 0.5f) * (input - 0.5f);
            }
        }
    }
}
