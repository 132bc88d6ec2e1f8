using Autofac;
using SelmeTia.Api;

namespace SelmeTia.DI
{
	public class ApiBindings : Module
	{
		protected override void Load(ContainerBuilder builder)
		{
			// One ICurrentApiUser per lifetime scope, so replacing the global scope yields a fresh
			// user object.
			builder.RegisterType<CurrentApiUser>()
				.As<ICurrentApiUser>()
				.InstancePerLifetimeScope();

			builder.Register(_ => MedApi.Instance())
				.As<IMedApi>()
				//This must be per lifetime so that after logging out and back in, you get a completely new IMedApi object
				.InstancePerLifetimeScope();
		}
	}
}
