/*
 * Header view model for medicine setup, optionally seeded with an existing user product id.
 */
using SelmeTia.ViewModels.Interfaces;

namespace SelmeTia.ViewModels.MedicineSetupFlow
{
    public interface IMedicineSetupViewModel : IHeaderViewModel
    {
        void SetExistingUserProduct(string userProductId);

        bool Cancelable { get; set; }
    }
}
