using Android.OS;
using SelmeTia.Droid.Components.Generic.Abstracts;
using SelmeTia.ViewModels.Interfaces;
using SelmeTia.ViewModels.MedicineSetupFlow;

namespace SelmeTia.Droid.Components.Intake.Fragments
{
    /// <summary>
    /// The step-by-step setup of a medicine (MedicineSetupActivity): choose the medicine, its moments, amounts,
    /// frequency and period, over the core's medicine setup flow view model. For an existing medicine the flow starts
    /// at its moments.
    /// </summary>
    public class MedicineSetupFlowFragment : AbstractRecyclerViewWithHeaderFragment
    {
        private const string KeyUserProductId = "KeyUserProductId";

        private IMedicineSetupViewModel _viewModel;

        /// <summary>
        /// The setup view model is one shared instance, fetched on first use.
        /// </summary>
        protected override IHeaderViewModel ViewModel => _viewModel ?? (_viewModel = global::SelmeTia.ViewModels.MedicineSetupFlow.ViewModel.Instance);

        /// <param name="userProductId">The user's medicine to set up again, null to add a new one</param>
        public static MedicineSetupFlowFragment NewInstance(string userProductId)
        {
            var fragment = new MedicineSetupFlowFragment { Arguments = new Bundle() };
            // A null id is stored as is and read back as null.
            fragment.Arguments.PutString(KeyUserProductId, userProductId);
            return fragment;
        }

        protected override void OnDatabaseConnected()
        {
            // null starts a new medicine: the shared view model forgets the medicine of a previous setup
            ((IMedicineSetupViewModel)ViewModel).SetExistingUserProduct(Arguments?.GetString(KeyUserProductId));

            // The medicine is set before the base handler runs, so the base works on this setup's
            // medicine rather than the previous one.
            base.OnDatabaseConnected();
        }
    }
}
