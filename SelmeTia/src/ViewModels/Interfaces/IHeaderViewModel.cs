/*
 * View model for a header list screen. Its WillAppear takes the header-capable data source instead
 * of the plain list one.
 */
using SelmeTia.Util;
using SelmeTia.ViewModels.Interfaces;

namespace SelmeTia.ViewModels.Interfaces
{
    public interface IHeaderViewModel : IBaseViewModel
    {
        void WillAppear(IHeaderListViewDataSource dataSource, IViewDelegate viewDelegate, IDialogHandler dialogHandler, IRouter router);
    }

}
