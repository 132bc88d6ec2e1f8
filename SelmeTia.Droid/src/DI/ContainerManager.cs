/*
 * Adds the Android LocalBindings module, built with the application context, to the shared
 * container. Init subscribes RegisterModules to Container.OnContainerBuilder, so Init must run
 * before the container is built.
 */
using Android.Content;
using Autofac;
using Android.Util;
using SelmeTia.DI;
using SelmeTia.Droid.App;
using SelmeTia.Util;

namespace SelmeTia.Droid.DI
{
	public class ContainerManager
	{
		Context context;
		public ContainerManager(MedApplication medApplication)
		{
			context = medApplication;
		}

		public void Init()
		{
			Container.OnContainerBuilder += RegisterModules;
		}

		private void RegisterModules(ContainerBuilder builder)
		{
			builder.RegisterModule(new LocalBindings(context));
		}
	}
}
