/*
 * Registers Android-backed implementations of five core interfaces in an Autofac module. Four of
 * them are built once from the context given to the constructor and shared as single instances,
 * while the database helper reuses its own static instance.
 */
using Android.Content;
using Autofac;
using SelmeTia.Database;
using SelmeTia.Droid.Components.Generic;
using SelmeTia.LocalCodeDelegates;
using SelmeTia.State.Account;
using SelmeTia.State.App;
using SelmeTia.Util;

namespace SelmeTia.Droid.DI
{
    /// <summary>
    /// The Android implementations of what the core resolves from its container.
    /// </summary>
    public class LocalBindings : Module
    {
        readonly Context context;

        public LocalBindings(Context context)
        {
            this.context = context;
        }

        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterInstance(new Helpers.DeviceInfo(context))
                .As<IDeviceInfo>();

            builder.RegisterInstance(new SharedPreferenceGetter(context))
                .As<ILocalKeyValueStore>();

            builder.RegisterInstance(new AppStateHelper(context))
                .As<IAppStateHelper>();

            builder.RegisterInstance(new AccountStateHelper(context))
                .As<IAccountStateHelper>();

            // This one is not built from the context, so it is the same object whatever context
            // the module was given.
            builder.RegisterInstance(DatabaseConnectionHelper.Instance)
                .As<IDatabaseConnectionHelper>();
        }
    }
}
