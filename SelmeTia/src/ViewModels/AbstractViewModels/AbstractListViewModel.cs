/*
 * Base for list view models with the same appear and disappear lifecycle as the header base,
 * holding a list data source and view delegate. Filtering is off by default: CanFilter is false
 * and Filter does nothing until a subclass overrides both.
 */
using SelmeTia.Util;
using SelmeTia.ViewModels.Interfaces;

namespace SelmeTia.ViewModels.AbstractViewModels
{
    public abstract class AbstractListViewModel : AbstractViewModel, IListViewModel
    {
        public virtual bool CanFilter => false;

        protected IListViewDataSource DataSource { get; private set; }
        protected IViewDelegate ViewDelegate { get; private set; }

        public virtual void WillAppear(IListViewDataSource dataSource, IViewDelegate viewDelegate,
                                       IDialogHandler dialogHandler, IRouter router)
        {
            base.WillAppear(dialogHandler, router);
            DataSource   = dataSource;
            ViewDelegate = viewDelegate;
        }

        public override void WillDisappear()
        {
            base.WillDisappear();
            DataSource   = null;
            ViewDelegate = null;
        }

        /// <summary>
        /// The dismiss reaches the view only while the delegate is set, between WillAppear and
        /// WillDisappear.
        /// </summary>
        public override void DidDismiss(bool successFull = true)
        {
            ViewDelegate?.Dismiss();
        }

        public virtual void Filter(string filter)
        {
        }
    }
}
