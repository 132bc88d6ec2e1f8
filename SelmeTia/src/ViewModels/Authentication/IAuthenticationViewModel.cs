/*
 * Authentication list view model whose account Type is set-only, with an extra WillAppear overload
 * that also takes an OTP receiver.
 */
using SelmeTia.Util;
using SelmeTia.ViewModels.Interfaces;

namespace SelmeTia.ViewModels.Authentication
{
    public interface IAuthenticationViewModel : IListViewModel
    {
        AccountType Type { set; }

        void WillAppear(IListViewDataSource dataSource, IViewDelegate viewDelegate, IDialogHandler dialogHandler, IRouter router, IOtpReceiver otpReceiver);
    }
}
