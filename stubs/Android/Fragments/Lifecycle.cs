// Stands in for Android.Arch.Lifecycle (ViewModelProviders, ViewModelProvider, ViewModel): one ViewModel per owner and class.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Android.Runtime;

namespace Android.Arch.Lifecycle
{
    public abstract partial class ViewModel : Java.Lang.Object
    {
        protected ViewModel()
        {
        }

        protected ViewModel(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>Called when the owner is gone for good (activity finished, fragment destroyed).</summary>
        protected internal virtual void OnCleared()
        {
        }
    }

    /// <summary>The ViewModels kept for one owner, by class name.</summary>
    public partial class ViewModelStore : Java.Lang.Object
    {
        internal readonly Dictionary<string, Java.Lang.Object> Models = new Dictionary<string, Java.Lang.Object>();

        public void Clear()
        {
            foreach (var model in Models.Values)
            {
                (model as ViewModel)?.OnCleared();
            }
            Models.Clear();
        }
    }

    public partial class ViewModelProvider : Java.Lang.Object
    {
        private readonly ViewModelStore _store;
        private readonly IFactory _factory;

        public ViewModelProvider(ViewModelStore store, IFactory factory)
        {
            _store = store;
            _factory = factory ?? new NewInstanceFactory();
        }

        /// <summary>The owner's ViewModel of that class: made once by the factory, then the same one.</summary>
        public virtual Java.Lang.Object Get(Java.Lang.Class modelClass)
        {
            string key = "android.arch.lifecycle.ViewModelProvider.DefaultKey:" + modelClass.Name;
            return Get(key, modelClass);
        }

        public virtual Java.Lang.Object Get(string key, Java.Lang.Class modelClass)
        {
            lock (_store.Models)
            {
                // A model already kept under the key is returned whatever its class, whereas
                // Android makes a new one when the kept model is not an instance of modelClass.
                if (_store.Models.TryGetValue(key, out var model))
                {
                    return model;
                }
                model = _factory.Create(modelClass);
                _store.Models[key] = model;
                return model;
            }
        }

        public interface IFactory : IJavaObject, IDisposable
        {
            Java.Lang.Object Create(Java.Lang.Class modelClass);
        }

        /// <summary>Makes the class through its parameterless constructor.</summary>
        public partial class NewInstanceFactory : Java.Lang.Object, IFactory
        {
            public virtual Java.Lang.Object Create(Java.Lang.Class modelClass)
            {
                var type = AndroidStandIn.FragmentHooks.TypeOf(modelClass);
                if (type == null)
                {
                    throw new Java.Lang.RuntimeException("Cannot create an instance of " + modelClass);
                }
                return (Java.Lang.Object)Activator.CreateInstance(type, true);
            }
        }
    }

    public static partial class ViewModelProviders
    {
        private static readonly ConditionalWeakTable<object, ViewModelStore> Stores = new ConditionalWeakTable<object, ViewModelStore>();

        internal static ViewModelStore StoreOf(object owner)
        {
            if (owner == null)
            {
                throw new Java.Lang.IllegalStateException("Can't create ViewModelProvider for detached fragment");
            }
            return Stores.GetValue(owner, o => new ViewModelStore());
        }

        /// <summary>Forgets the owner's ViewModels (the owner is finished/destroyed).</summary>
        internal static void Clear(object owner)
        {
            if (Stores.TryGetValue(owner, out var store))
            {
                store.Clear();
                Stores.Remove(owner);
            }
        }

        public static ViewModelProvider Of(Android.Support.V4.App.FragmentActivity activity)
        {
            // A null factory here becomes NewInstanceFactory in the constructor, whereas Android's
            // ViewModelProviders.of uses an AndroidViewModelFactory that can also build
            // AndroidViewModel subclasses with the Application.
            return new ViewModelProvider(StoreOf(activity), null);
        }

        public static ViewModelProvider Of(Android.Support.V4.App.FragmentActivity activity, ViewModelProvider.IFactory factory)
        {
            return new ViewModelProvider(StoreOf(activity), factory);
        }

        public static ViewModelProvider Of(Android.Support.V4.App.Fragment fragment)
        {
            return new ViewModelProvider(StoreOf(fragment), null);
        }

        public static ViewModelProvider Of(Android.Support.V4.App.Fragment fragment, ViewModelProvider.IFactory factory)
        {
            return new ViewModelProvider(StoreOf(fragment), factory);
        }
    }
}
