/*
 * Shows the view model's items in a RecyclerView with a vertical LinearLayoutManager and leaves
 * list storage to GenericRecyclerViewAdapter. Every mutation is posted to the UI thread before it
 * touches the adapter. GetView brings an off-screen item into view with a smooth scroll. It waits
 * for the scroll to go idle through a one-shot ScrollListener and then returns the row's target
 * view. ScrollListener removes itself at the first idle state, so it reports only the scroll it
 * was added for.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using SelmeTia.Droid.Components.Generic.Adapters;
using SelmeTia.ViewModels.ViewModelItems;

namespace SelmeTia.Droid.Components.Generic.Abstracts
{
    public abstract class AbstractRecyclerViewFragment : AbstractListViewFragment
    {
        RecyclerView rvMenu;
        GenericRecyclerViewAdapter rvAdapter;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.FragmentRecyclerView, container, false);
            rvMenu = view.FindViewById<RecyclerView>(Resource.Id.rvView);
            rvMenu.SetLayoutManager(new LinearLayoutManager(Context));

            rvAdapter = new GenericRecyclerViewAdapter();
            rvMenu.SetAdapter(rvAdapter);

            return view;
        }

        public override void UpdateView(List<ViewItem> viewItems)
        {
            Activity.RunOnUiThread(() => rvAdapter.UpdateView(viewItems));
        }

        public override void UpdateViewItem(ViewItem viewItem)
        {
            Activity.RunOnUiThread(() => rvAdapter.UpdateViewItem(viewItem));
        }

        public override void InsertBelow(string identifier, ViewItem viewItem)
        {
            Activity.RunOnUiThread(() =>
            {
                // InsertViewItem returns the new item's position, and the list scrolls there so
                // the inserted row comes into view.
                var lastPosition = rvAdapter.InsertViewItem(identifier, viewItem);
                rvMenu.GetLayoutManager().ScrollToPosition(lastPosition);
            });
        }

        public override void RemoveViewItem(string identifier)
        {
            Activity.RunOnUiThread(() => rvAdapter.RemoveViewItem(identifier));
        }

        public override string GetStringValue(string identifier)
        {
            // Reads from the adapter directly, without switching threads; items that are not
            // InputField return null.
            return (rvAdapter.GetViewItemFromId(identifier)?.Item as InputField)?.Value;
        }

        public override async Task<View> GetView(string identifier)
        {
            var index = rvAdapter.GetIndexFromId(identifier);
            var layoutManager = ((LinearLayoutManager)rvMenu.GetLayoutManager());

            // Scrolls only when the index is outside the visible range; with rows 2–7 visible,
            // index 9 scrolls and index 5 does not.
            if (layoutManager.FindFirstVisibleItemPosition() > index ||
               layoutManager.FindLastVisibleItemPosition() < index)
            {
                TaskCompletionSource<bool> completionSource = new TaskCompletionSource<bool>();
                var scroller = new SlowScroller(Context)
                {
                    TargetPosition = index
                };

                // Completes the task when scrolling goes idle, so the await below resumes only
                // after the smooth scroll has ended.
                rvMenu.AddOnScrollListener(new ScrollListener(() =>
                {
                    completionSource.SetResult(true);
                }));

                layoutManager.StartSmoothScroll(scroller);
                await completionSource.Task;
            }

            // Prefers an AbstractViewHolder's TargetView. Any other holder, or no holder, falls
            // back to the layout manager's view at that position, which can be null.
            if (rvMenu.FindViewHolderForAdapterPosition(index) is AbstractViewHolder holder)
            {
                return holder.TargetView;
            }

            return layoutManager.FindViewByPosition(index);
        }
    }

    class ScrollListener : RecyclerView.OnScrollListener
    {
        readonly System.Action _onFinishedScroll;

        public ScrollListener(System.Action onFinishedScroll)
        {
            _onFinishedScroll = onFinishedScroll;
        }

        /// <summary>
        /// Only the change to idle counts as finished. The listener then unregisters itself, so
        /// later scrolls never call the callback again.
        /// </summary>
        public override void OnScrollStateChanged(RecyclerView recyclerView, int newState)
        {
            if (newState == RecyclerView.ScrollStateIdle)
            {
                _onFinishedScroll?.Invoke();
                recyclerView.RemoveOnScrollListener(this);
            }
            else
            {
                base.OnScrollStateChanged(recyclerView, newState);
            }
        }
    }
}
