/*
 * Base for view models shown in a header list: WillAppear stores the data source and view delegate
 * next to the dialog handler and router kept by the base class, and WillDisappear clears them
 * again. The item helpers push changes to the data source and do nothing once it has been cleared.
 */
using System.Collections.Generic;

using SelmeTia.Util;
using SelmeTia.ViewModels.Interfaces;
using SelmeTia.ViewModels.ViewModelItems;

namespace SelmeTia.ViewModels.AbstractViewModels
{
    public abstract class AbstractHeaderViewModel : AbstractViewModel, IHeaderViewModel
    {
        protected IHeaderListViewDataSource DataSource { get; private set; }
        protected IViewDelegate ViewDelegate { get; private set; }

        public virtual void WillAppear(IHeaderListViewDataSource dataSource, IViewDelegate viewDelegate,
                                       IDialogHandler dialogHandler, IRouter router)
        {
            base.WillAppear(dialogHandler, router);
            DataSource   = dataSource;
            ViewDelegate = viewDelegate;
            // base.WillAppear already set Router; this assigns the same value again.
            Router       = router;
        }

        public override void WillDisappear()
        {
            base.WillDisappear();
            DataSource   = null;
            ViewDelegate = null;
        }

        public override void DidDismiss(bool successFull)
        {
            // The delegate is null after WillDisappear, so a dismiss after that does nothing.
            ViewDelegate?.Dismiss();
        }

        protected void UpdateViewItems(List<ViewItem> viewItems)
        {
            foreach (var viewItem in viewItems)
                DataSource?.UpdateViewItem(viewItem);
        }

        protected void InsertViewItemsBelow(string identifier, List<ViewItem> viewItems)
        {
            var identifierBelow = identifier;
            foreach (var viewItem in viewItems)
            {
                // Each item goes below the previous one: with identifier A and items B and C the
                // result is A, B, C in order.
                DataSource?.InsertBelow(identifierBelow, viewItem);

                identifierBelow = viewItem.Identifier;
            }
        }
    }
}
