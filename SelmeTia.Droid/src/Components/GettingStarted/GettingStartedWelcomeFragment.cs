/*
 * Shows a swipeable welcome carousel with a page indicator and a get-started button, and advances
 * it one page every six seconds while the fragment is resumed. OnResume posts the timed advance on
 * a Handler. SkipToNextPage moves the pager forward by fake-dragging it with an animator, and
 * OnPause cancels both. The _programmaticallyScrolled flag lets the PageSelected handler tell an
 * automatic advance from a user swipe, and a user swipe stops auto-advancing until the next
 * resume.
 */
using Android.OS;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Views;

namespace SelmeTia.Droid.Components.GettingStarted
{
    public class GettingStartedWelcomeFragment : global::Android.Support.V4.App.Fragment
    {
        private const int TimePerPage = 6000;
        private Android.Support.V4.View.ViewPager ViewPager;
        /// <summary>
        /// Set before each automatic advance and cleared by the next PageSelected, so a
        /// PageSelected that arrives while it is false is treated as a user swipe.
        /// </summary>
        private bool _programmaticallyScrolled;
        
        private Handler handler;
        private IFragmentInterface listener;
        /// <summary>
        /// Last animated pixel value, so each animation frame drags only by the difference since
        /// the previous frame; reset to 0 when a pass ends or repeats.
        /// </summary>
        int oldDragPosition = 0;
        Android.Animation.Animator pagerAnimation;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            SelmeTia.Util.AnalyticsLogger.OnboardingWelcomeView();

            View rootView = inflater.Inflate(Resource.Layout.components_fragment_gettingstarted_swipe, container, false);

            ViewPager = rootView.FindViewById<Android.Support.V4.View.ViewPager>(Resource.Id.gettingStartedPager);
            ViewPager.Adapter = new WelcomePagerAdapter(ChildFragmentManager);

            var indicator = rootView.FindViewById<CirclePageIndicator>(Resource.Id.circlePageIndicator);
            indicator.SetViewPager(ViewPager);

            //Start pager ourselves
            _programmaticallyScrolled = true;
            // The flag starts out true, so the first page change is logged as automatic.
            ViewPager.PageSelected += (sender, args) =>
            {
                //If the user actually swiped
                if (!_programmaticallyScrolled)
                {
                    //Stop scrolling
                    handler?.RemoveCallbacksAndMessages(null);
                    // Nulling the handler also stops a pending SkipToNextPage from rescheduling
                    // itself, because it posts through handler?.
                    handler = null;
                }
                else
                {
                    //Log interaction
                    SelmeTia.Util.AnalyticsLogger.OnboardingWelcomeCarouselSlide(SelmeTia.Util.OnboardingCarouselSlideMethod.Automatic);
                    _programmaticallyScrolled = false;
                }
            };

            var getStarted = rootView.FindViewById<Button>(Resource.Id.getStartedButton);
            getStarted.Click += (a, b) => listener?.GoNext();
            return rootView;
        }

        public override void OnResume()
        {
            base.OnResume();

            handler = new Handler();
            handler.PostDelayed(SkipToNextPage, TimePerPage);
        }

        public override void OnPause()
        {
            handler?.RemoveCallbacksAndMessages(null);
            handler = null;
            pagerAnimation?.Cancel();
            base.OnPause();
        }

        public override void OnAttach(Android.Content.Context context)
        {
            base.OnAttach(context);

            if (context is IFragmentInterface)
            {
                listener = context as IFragmentInterface;
            }
        }

        public override void OnDetach()
        {
            listener = null;
            base.OnDetach();
        }

        private void SkipToNextPage()
        {
            _programmaticallyScrolled = true;

            //Swipe to next page
            int oldPage = ViewPager.CurrentItem;
            // With 3 pages, page 1 gives 2, but page 2 gives (2+1)%3 = 0, which is not greater, so
            // auto-advance stops on the last page instead of wrapping back.
            int nextPage = (ViewPager.CurrentItem + 1) % ViewPager.Adapter.Count;
            //Disallow infinite loop
            if (nextPage <= oldPage)
            {
                return;
            }

            AnimatePagerTransition(true, nextPage - oldPage);

            // Rescheduled only after a forward step, so the early return ends the cycle.
            handler?.PostDelayed(SkipToNextPage, TimePerPage);
        }

        void AnimatePagerTransition(bool forward, int pageCount)
        {
            if (pagerAnimation != null)
            {
                pagerAnimation.Cancel();
            }
            pagerAnimation = PagerTransitionAnimation(forward, pageCount);

            // If the pager refuses the fake drag, the animator is created but never started.
            if (ViewPager.BeginFakeDrag())
            {
                pagerAnimation.Start();
            }
        }

        Android.Animation.Animator PagerTransitionAnimation(bool forward, int pageCount)
        {
            // Each pass drags one page width; RepeatCount adds one pass per extra page, so
            // pageCount 2 runs two one-second passes.
            var valueAnimator = Android.Animation.ValueAnimator.OfInt(0, ViewPager.Width);
            valueAnimator.AnimationEnd += (a, b) =>
            {
                if (ViewPager.IsFakeDragging)
                {
                    ViewPager.EndFakeDrag();
                }
                oldDragPosition = 0;
                pagerAnimation = null;
            };
            // Cancelling, as OnPause and a new transition do, ends the fake drag and drops the
            // reference.
            valueAnimator.AnimationCancel += (a, b) =>
            {
                ViewPager.EndFakeDrag();
                pagerAnimation = null;
            };
            // Ends the drag so the pager settles on the reached page, then starts a fresh drag
            // from offset 0 for the next pass.
            valueAnimator.AnimationRepeat += (a, b) =>
            {
                ViewPager.EndFakeDrag();
                oldDragPosition = 0;
                ViewPager.BeginFakeDrag();
            };
            valueAnimator.SetInterpolator(new AccelerateInterpolator());
            valueAnimator.Update += (sender, e) =>
            {
                var dragPosition = (int)e.Animation.AnimatedValue;
                var dragOffset = dragPosition - oldDragPosition;
                oldDragPosition = dragPosition;

                if (dragOffset != 0)
                {
                    // Animated values 0, 120, 300 drag by -120 then -180 pixels; a negative offset
                    // moves the pager forward.
                    ViewPager.FakeDragBy(dragOffset * (forward ? -1f : 1f));
                }
            };
            valueAnimator.SetDuration(1_000);
            valueAnimator.RepeatCount = pageCount - 1;
            return valueAnimator;
        }

        /// <summary>
        /// The host context implements this to leave the welcome screen; OnAttach picks it up and
        /// OnDetach drops it.
        /// </summary>
        public interface IFragmentInterface
        {
            void GoNext();
        }
    }
}
