/*
 * Builds one Autofac container on first access to Instance and serves resolves from a child
 * lifetime scope that is created lazily. SetNewUser updates the user in AppCenter and MedApi,
 * disposes the old scope and starts a new one, so every InstancePerLifetimeScope service is
 * rebuilt before the app reloads.
 */
using System;
using System.Threading.Tasks;
using Autofac;
using SelmeTia.Api;
using SelmeTia.State.App;
using Microsoft.AppCenter;

namespace SelmeTia.DI
{
	public class Container
	{
		private static Lazy<ILifetimeScope> _globalLifetimeScope = new Lazy<ILifetimeScope>(() => Instance.BeginLifetimeScope());

		public static Action ResetAndroidConnection;
		public static Action<ContainerBuilder> OnContainerBuilder;
		public static ILifetimeScope GlobalLifetimeScope => _globalLifetimeScope.Value;

		public static T Resolve<T>() => GlobalLifetimeScope.Resolve<T>();

		private static ContainerBuilder _builder;
		private static IContainer _instance;

		public static IContainer Instance
		{
			get
			{
				if (_instance != null) return _instance;
				_builder = new ContainerBuilder();
				_builder.RegisterModule(new ApiBindings());
				_builder.RegisterModule(new ServiceBindings());
				_builder.RegisterModule(new ViewModelBindings());
				// Extra registrations only take effect if OnContainerBuilder is set before the
				// first access to Instance, because the built container is kept from then on.
				OnContainerBuilder?.Invoke(_builder);
				_instance = _builder.Build();
				return _instance;
			}
		}

		public static async Task SetNewUser(OauthUser user, string username)
		{
			AppCenter.SetUserId(username);
			MedApi.SetNewUser(user, username);
			ResetAndroidConnection?.Invoke();
			GlobalLifetimeScope.Dispose();
			_globalLifetimeScope = new Lazy<ILifetimeScope>(() => Instance.BeginLifetimeScope());
			MedApi.CurrentApiUser = Resolve<ICurrentApiUser>();

			await AppState.Current.ReloadApp();
		}
	}
}
