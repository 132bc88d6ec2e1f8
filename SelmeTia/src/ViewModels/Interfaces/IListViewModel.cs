/*
 * List screen view model. WillAppear hands it the data source, view delegate, dialog handler and
 * router, and CanFilter reports whether Filter is supported.
 */
using SelmeTia.Util;
using SelmeTia.ViewModels.Interfaces;

namespace SelmeTia.ViewModels.Interfaces
{
    public interface IListViewModel : IBaseViewModel
    {
        void WillAppear(IListViewDataSource dataSource, IViewDelegate viewDelegate, IDialogHandler dialogHandler, IRouter router);

        void Filter(string filter);

        bool CanFilter { get; }
    }
}
