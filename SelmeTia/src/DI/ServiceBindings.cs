/*
 * Registers the app's services with Autofac, most of them once per lifetime scope, so they are
 * recreated when Container swaps the scope on a user change.
 */
using Autofac;
using SelmeTia.Controllers.Dashboard;
using SelmeTia.Services;
using SelmeTia.Util;
using SelmeTia.Services.Account;

namespace SelmeTia.DI
{
	public class ServiceBindings : Module
	{
		protected override void Load(ContainerBuilder builder)
		{
			builder.RegisterType<AuthenticationService>()
				.As<IAuthenticationService>()
				.InstancePerLifetimeScope();

			builder.RegisterType<PersonInformationService>()
				.As<IPersonInformationService>()
				.InstancePerLifetimeScope();

			builder.RegisterType<AccountService>()
				.As<IAccountService>()
				.InstancePerLifetimeScope();

			// No lifetime is given, so Autofac's default applies and each resolve yields a new
			// PrescriptionSetupService.
			builder.RegisterType<PrescriptionSetupService>()
				.As<IPrescriptionSetupService>();

			builder.RegisterType<ScheduleService>()
				.As<IScheduleService>()
				.InstancePerLifetimeScope();

			// A SingleInstance registration is owned by the root container, so the same bus and
			// its listeners survive the scope reset in SetNewUser.
			builder.RegisterType<MessageBus>()
				.As<IMessageBus>()
				.SingleInstance();

			builder.RegisterType<DashboardController>()
				.As<IDashboardController>()
				.InstancePerLifetimeScope();

			builder.RegisterGeneric(typeof(DatabaseService<,,>))
				.As(typeof(IDatabaseService<,,>))
				.InstancePerLifetimeScope();
		}
	}
}
