/*
 * Adds no members of its own to IListViewModel.
 */
using SelmeTia.ViewModels.Interfaces;

namespace SelmeTia.ViewModels.Profile.Account
{
    public interface IAccountViewModel : IListViewModel
    {
    }
}
