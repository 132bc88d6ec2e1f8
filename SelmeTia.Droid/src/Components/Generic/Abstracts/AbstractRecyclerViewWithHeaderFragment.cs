/*
 * Builds a screen from three RecyclerViews in a CoordinatorLayout: a header list, a body list that
 * acts as a bottom sheet below it, and a bottom list inside llBottom. The body sheet is sized from
 * the header: a global-layout listener on the header calls UpdateHeaderHeight, which gives the
 * sheet the space left under the header and pads it to clear llBottom. The listener removes itself
 * after one layout unless EndEditing has set _keepTreeObserverActive. Each header or bottom update
 * adds it again, so the sheet is resized after the content changes. SheetCallback switches the
 * body background between a flat colour when fully expanded and a rounded shape otherwise.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Graphics;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V4.Content;
using Android.Support.V7.Widget;
using Android.Views;
using SelmeTia.Droid.Components.Generic.Adapters;
using SelmeTia.Droid.Helpers;
using SelmeTia.Util;
using SelmeTia.ViewModels.Interfaces;
using SelmeTia.ViewModels.ViewModelItems;

namespace SelmeTia.Droid.Components.Generic.Abstracts
{
    public abstract class AbstractRecyclerViewWithHeaderFragment : AbstractViewFragment, IHeaderListViewDataSource, ViewTreeObserver.IOnGlobalLayoutListener
    {
        CoordinatorLayout coordinator;
        RecyclerView rvHeader;
        RecyclerView rvBody;
        RecyclerView rvBottom;
        GenericRecyclerViewAdapter adapterHeader;
        GenericRecyclerViewAdapter adapterBody;
        GenericRecyclerViewAdapter adapterBottom;
        View llBottom;
        BottomSheetBehavior behavior;

        /// <summary>
        /// While true, OnGlobalLayout keeps listening instead of removing itself; it is set for 500
        /// ms after EndEditing.
        /// </summary>
        private bool _keepTreeObserverActive;
        /// <summary>
        /// Prevents the same listener from being registered twice; it is cleared when the listener
        /// is removed.
        /// </summary>
        private bool _treeObserverAdded;

        protected abstract IHeaderViewModel ViewModel { get; }

        protected override IBaseViewModel BaseViewModel => ViewModel;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.FragmentRecyclerViewWithHeader, container, false);

            coordinator = view.FindViewById<CoordinatorLayout>(Resource.Id.coordinator);
            llBottom = view.FindViewById(Resource.Id.llBottom);

            rvHeader = view.FindViewById<RecyclerView>(Resource.Id.rvHeader);
            adapterHeader = new GenericRecyclerViewAdapter();
            rvHeader.SetAdapter(adapterHeader);

            rvBody = view.FindViewById<RecyclerView>(Resource.Id.rvBody);
            adapterBody = new GenericRecyclerViewAdapter();
            rvBody.SetAdapter(adapterBody);
            // The body stays hidden until UpdateView receives a non-null list.
            rvBody.Visibility = ViewStates.Gone;

            rvBottom = view.FindViewById<RecyclerView>(Resource.Id.rvBottom);
            adapterBottom = new GenericRecyclerViewAdapter();
            rvBottom.SetAdapter(adapterBottom);

            // The body's layout params are expected to carry a BottomSheetBehavior; the callback
            // attached here restyles the sheet when its state changes.
            var layoutParams = (CoordinatorLayout.LayoutParams)rvBody.LayoutParameters;
            behavior = (BottomSheetBehavior)layoutParams.Behavior;
            var callback = new SheetCallback(rvBody, coordinator);
            behavior.SetBottomSheetCallback(callback);
            // Registers the header layout listener so the sheet is sized once a layout pass has
            // given the header a real height.
            EnableTreeObserver();
            return view;
        }

        public override void EndEditing()
        {
            // Do not disable tree observer after end editing on screens that have a header to prevent glitch
            _keepTreeObserverActive = true;
            base.EndEditing();

            var handler = new Handler();
            // After 500 ms the flag is cleared, so the next global layout removes the listener
            // again.
            handler.PostDelayed(() =>
            {
                _keepTreeObserverActive = false;
            }, 500);
        }

        private void EnableTreeObserver()
        {
            // Find out height of header and apply needed values to recycler body view
            if (!_treeObserverAdded)
            {
                var vto = rvHeader.ViewTreeObserver;
                // A dead observer cannot take listeners; the flag then stays false so a later call
                // can try again.
                if (vto.IsAlive)
                {
                    _treeObserverAdded = true;
                    vto.AddOnGlobalLayoutListener(this);
                }
            }

        }

        public void OnGlobalLayout()
        {
            // If we do not at this moment keep tree observer alive we deactivate it after calculating header height
            if (!_keepTreeObserverActive)
            {
                // Removes the listener before resizing, so normally the sizing runs once for each
                // EnableTreeObserver call.
                rvHeader.ViewTreeObserver.RemoveOnGlobalLayoutListener(this);
                _treeObserverAdded = false;
            }

            UpdateHeaderHeight();
        }

        protected override void OnDatabaseConnected()
        {
            ViewModel.WillAppear(this, this, this, this);
        }

        public override void OnPause()
        {
            ViewModel.WillDisappear();
            base.OnPause();
        }

        public override void UpdateView(List<ViewItem> viewItems)
        {
            Activity.RunOnUiThread(() =>
            {
                // A null list hides the body. An empty list keeps it visible but empty, and the
                // adapter is never handed null.
                rvBody.Visibility = viewItems != null ? ViewStates.Visible : ViewStates.Gone;
                adapterBody.UpdateView(viewItems ?? new List<ViewItem>());
                // Returns to the top only when there are items to show.
                if (viewItems?.Count > 0)
                {
                    rvBody.ScrollToPosition(0);
                }
            });
        }

        public void UpdateHeaderView(List<ViewItem> viewItems)
        {
            Activity.RunOnUiThread(() =>
            {
                adapterHeader.UpdateView(viewItems);
                // Header content changes the header's height, so the listener is armed again to
                // resize the sheet on the next layout.
                EnableTreeObserver();
                // Collapses the sheet back to its peek height after each header replacement.
                var bottomSheetBehavior = BottomSheetBehavior.From(rvBody);
                bottomSheetBehavior.State = BottomSheetBehavior.StateCollapsed;
            });
        }

        public void UpdateHeaderViewItem(ViewItem viewItem)
        {
            Activity.RunOnUiThread(() =>
            {
                adapterHeader.UpdateViewItem(viewItem);
                EnableTreeObserver();
            });
        }

        public void UpdateBottomView(List<ViewItem> viewItems)
        {
            Activity.RunOnUiThread(() =>
            {
                // A null or empty list hides the bottom bar; its height sets the body's bottom
                // padding on the next resize.
                llBottom.Visibility = viewItems?.Count > 0 ? ViewStates.Visible : ViewStates.Gone;
                adapterBottom.UpdateView(viewItems);
                EnableTreeObserver();
            });
        }

        public override void UpdateBackground(string resource)
        {
            // Looks up a drawable by its lowercased name in the app package, so "Background_Home"
            // becomes "background_home"; an unknown name gives id 0.
            int resourceId = Context.Resources.GetIdentifier(resource.ToLower(), "drawable", Context.PackageName);
            coordinator.SetBackgroundResource(resourceId);
        }

        public override void UpdateViewItem(ViewItem viewItem)
        {
            Activity.RunOnUiThread(() => adapterBody.UpdateViewItem(viewItem));
        }

        public override void InsertBelow(string identifier, ViewItem viewItem)
        {
            Activity.RunOnUiThread(() =>
            {
                var lastPosition = adapterBody.InsertViewItem(identifier, viewItem);
                var linearLayoutManager = rvBody.GetLayoutManager() as LinearLayoutManager;
                var firstVisiblePos = linearLayoutManager.FindFirstVisibleItemPosition();
                var lastVisiblePos = linearLayoutManager.FindLastCompletelyVisibleItemPosition();

                // Scrolls only when the new position is at or above the first visible row or past
                // the last fully visible one; with rows 3–8 fully shown, position 5 stays put and
                // position 10 scrolls.
                if (lastPosition <= firstVisiblePos || lastPosition > lastVisiblePos)
                {
                    rvBody.GetLayoutManager().ScrollToPosition(lastPosition);
                }
            });
        }

        public override void RemoveViewItem(string identifier)
        {
            // Calls the adapter directly without posting to the UI thread, so callers must already
            // be on it.
            adapterBody.RemoveViewItem(identifier);
        }

        public override void RemoveViewItems(List<string> identifiers)
        {
            foreach (var item in identifiers)
            {
                adapterBody.RemoveViewItem(item);
            }
        }

        public override string GetStringValue(string identifier)
        {
            // Searches body items first, then header items; bottom items are not searched.
            return ((adapterBody.GetViewItemFromId(identifier) ?? adapterHeader.GetViewItemFromId(identifier))?.Item as InputField)?.Value;
        }

        /// <summary>
        /// Only starts GetView, which scrolls the matching list to the item; no highlight follows
        /// and the call is not awaited.
        /// </summary>
        public void ScrollTo(string identifier, HighlightDuration highlightDuration = HighlightDuration.Instantly)
        {
            GetView(identifier);
        }

        public override async Task<View> GetView(string identifier)
        {
            // Tries the lists in the order header, body, bottom. An ArgumentNullException during a
            // lookup moves on to the next list; the first list that doesn't throw decides the
            // result.
            var allRecyclers = new[] { rvHeader, rvBody, rvBottom };
            foreach (var rv in allRecyclers)
            {
                try
                {
                    var adapter = (GenericRecyclerViewAdapter)rv.GetAdapter();
                    var index = adapter.GetIndexFromId(identifier);
                    var layoutManager = (LinearLayoutManager)rv.GetLayoutManager();

                    // The bounds are inclusive, so an item on the first or last visible row is
                    // also scrolled to. The 10 ms delay lets layout place the row before it is
                    // looked up.
                    if (layoutManager.FindFirstVisibleItemPosition() >= index ||
                       layoutManager.FindLastVisibleItemPosition() <= index)
                    {
                        layoutManager.ScrollToPosition(index);
                        await Task.Delay(10);
                    }

                    if (rv.FindViewHolderForAdapterPosition(index) is AbstractViewHolder holder)
                    {
                        return holder.TargetView;
                    }

                    return layoutManager.FindViewByPosition(index);
                }
                catch (System.ArgumentNullException)
                {
                    continue;
                }
            }

            return null;
        }

        void UpdateHeaderHeight()
        {
            // For example, a coordinator of 1800 px and a header of 600 px give a peek height and
            // minimum height of 1200 px, so the collapsed sheet fills exactly the space under the
            // header.
            var headerHeight = rvHeader.Height;
            var coordinatorHeight = coordinator.Height;

            // Calculate max height possible and set to RecyclerView
            var maxHeight = coordinatorHeight - headerHeight;

            var layoutBody = (CoordinatorLayout.LayoutParams)rvBody.LayoutParameters;

            // Calculate peak height of recyclerview
            behavior = (BottomSheetBehavior)layoutBody.Behavior;

            behavior.PeekHeight = coordinatorHeight - headerHeight;

            // Apply values to recyclerview
            layoutBody.Behavior = behavior;
            rvBody.LayoutParameters = layoutBody;
            rvBody.SetMinimumHeight(maxHeight);

            // Pads left, top and right by 16 dp; the bottom padding equals llBottom's height so
            // the last rows can scroll clear of the bottom bar.
            var paddingForSheetInBody = BitmapHelpers.dpToPx(Context, 16);
            rvBody.SetPadding(paddingForSheetInBody, paddingForSheetInBody, paddingForSheetInBody, llBottom.Height);
        }

        /// <summary>
        /// Remembers whether the sheet was last fully expanded, so the rounded background is
        /// restored once it leaves that state.
        /// </summary>
        class SheetCallback : BottomSheetBehavior.BottomSheetCallback
        {
            readonly View _view;
            readonly View _parentView;
            int previewsState = BottomSheetBehavior.StateCollapsed;

            public SheetCallback(View view, View parentView)
            {
                this._view = view;
                this._parentView = parentView;
            }

            public override void OnSlide(View bottomSheet, float slideOffset)
            {
            }

            public override void OnStateChanged(View bottomSheet, int newState)
            {
                if (newState == BottomSheetBehavior.StateExpanded)
                {
                    // Counts as expanded only when the sheet fills the whole coordinator; a
                    // shorter expanded sheet keeps the rounded background and its state is not
                    // recorded.
                    if (bottomSheet.Height == _parentView.Height)
                    {
                        _view.SetBackgroundColor(new Color(ContextCompat.GetColor(_view.Context, Resource.Color.SheetUpBackgroundColor)));
                        previewsState = BottomSheetBehavior.StateExpanded;
                    }
                }
                else
                {
                    if(previewsState == BottomSheetBehavior.StateExpanded)
                    {
                        // Padding is saved and applied again because setting a background resource
                        // can replace the view's padding with the drawable's padding.
                        var paddingBottom = _view.PaddingBottom;
                        var paddingTop = _view.PaddingTop;
                        var paddingRight = _view.PaddingRight;
                        var paddingLeft = _view.PaddingLeft;
                        _view.SetBackgroundResource(Resource.Drawable.circle_rounded_corners_background_header);
                        _view.SetPadding(paddingLeft, paddingTop, paddingRight, paddingBottom);
                        previewsState = newState;
                    }
                }
            }
        }
    }
}
