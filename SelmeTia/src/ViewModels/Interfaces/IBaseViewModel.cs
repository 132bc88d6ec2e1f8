/*
 * Lifecycle callbacks for when a view disappears, is dismissed or goes back.
 */
namespace SelmeTia.ViewModels.Interfaces
{
    public interface IBaseViewModel
    {
        void WillDisappear();
        void DidDismiss(bool successFull);
        void DidGoBack();
    }
}
