/*
 * A recycler-view fragment whose list comes from the shared Profile Account view model singleton.
 */
using SelmeTia.ViewModels.Interfaces;
using SelmeTia.Droid.Components.Generic.Abstracts;

namespace SelmeTia.Droid.Components.Profile.Fragments
{
    public class AccountFragment : AbstractRecyclerViewFragment
    {
        protected override IListViewModel ViewModel =>
            ViewModels.Profile.Account.ViewModel.Instance;
    }
}
