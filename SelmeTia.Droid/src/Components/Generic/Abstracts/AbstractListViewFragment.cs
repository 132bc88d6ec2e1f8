/*
 * Base for fragments that show a list view model's items. It ties the IListViewModel lifecycle to
 * the fragment: WillAppear runs once the database connection is ready, and WillDisappear runs on
 * pause before the base pause. Removal and highlighting are built on the subclass's RemoveViewItem
 * and GetView.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using SelmeTia.ViewModels.Interfaces;
using SelmeTia.ViewModels.ViewModelItems;

namespace SelmeTia.Droid.Components.Generic.Abstracts
{
    public abstract class AbstractListViewFragment : AbstractViewFragment, IListViewDataSource
    {
        protected abstract IListViewModel ViewModel { get; }

        protected override IBaseViewModel BaseViewModel => ViewModel;

        protected override void OnDatabaseConnected()
        {
            ViewModel.WillAppear(this, this, this, this);
        }

        public override void OnPause()
        {
            ViewModel.WillDisappear();
            base.OnPause();
        }

        public override void UpdateBackground(string resource) { }

        public override void RemoveViewItems(List<string> identifiers)
        {
            // Removes the identifiers one at a time through the subclass's RemoveViewItem, in list
            // order.
            foreach (var item in identifiers)
            {
                RemoveViewItem(item);
            }
        }

        public async void ScrollTo(string identifier, HighlightDuration highlightDuration = HighlightDuration.Instantly)
        {
            int maxLevel = 3;
            int currentLevel = 0;
            var view = await GetView(identifier);
            if (view == null) return;

            var drawable = view.Background;
            var parent = view;
            // Walks up at most maxLevel (3) parents looking for a background and stops early at a
            // null parent; if none is found, nothing is highlighted.
            while (drawable == null && currentLevel < maxLevel)
            {
                currentLevel++;
                parent = (View)parent.Parent;
                if (parent == null) break;
                drawable = parent.Background;
            }

            if (drawable == null) return;

            // Blinks three times, 200 ms in the focused state and 200 ms cleared each time, for
            // about 1.2 seconds in all.
            for (int i = 0; i < 3; i++)
            {
                drawable.SetState(new[] { Android.Resource.Attribute.StateFocused });
                await Task.Delay(200);
                drawable.SetState(new int[] { });
                await Task.Delay(200);
            }
        }
    }
}
