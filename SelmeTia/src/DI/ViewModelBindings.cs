/*
 * Registers the account, authentication and medicine setup view models, one instance per lifetime
 * scope.
 */
using Autofac;
using SelmeTia.ViewModels.Authentication;
using SelmeTia.ViewModels.MedicineSetupFlow;
using SelmeTia.ViewModels.Profile.Account;

namespace SelmeTia.DI
{
    public class ViewModelBindings : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // Each class is named ViewModel in its own namespace, so the type is written with its
            // namespace to say which one is meant.
            builder.RegisterType<ViewModels.Profile.Account.ViewModel>()
                .As<IAccountViewModel>()
                .InstancePerLifetimeScope();

            builder.RegisterType<ViewModels.Authentication.ViewModel>()
                .As<IAuthenticationViewModel>()
                .InstancePerLifetimeScope();

            builder.RegisterType<ViewModels.MedicineSetupFlow.ViewModel>()
                .As<IMedicineSetupViewModel>()
                .InstancePerLifetimeScope();
        }
    }
}
