/*
 * Root of the view model hierarchy: WillAppear stores the dialog handler and router, WillDisappear
 * drops them, and DidGoBack treats going back as a dismissal.
 */
using SelmeTia.Util;
using SelmeTia.ViewModels.Interfaces;

namespace SelmeTia.ViewModels.AbstractViewModels
{
    public abstract class AbstractViewModel : IBaseViewModel
    {
        protected IDialogHandler DialogHandler { get; set; }
        protected IRouter Router { get; set; }

        protected virtual void WillAppear(IDialogHandler dialogHandler, IRouter router)
        {
            DialogHandler = dialogHandler;
            Router        = router;
        }

        public virtual void WillDisappear()
        {
            DialogHandler = null;
            Router        = null;
        }

        public abstract void DidDismiss(bool successFull = true);

        public virtual void DidGoBack()
        {
            // Called with the default argument true from this declaration, even when an override
            // omits the default.
            DidDismiss();
        }
    }
}
