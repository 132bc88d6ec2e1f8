// Stands in for Android.App.FragmentManager and FragmentTransaction (framework fragments).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Runtime;
using AndroidStandIn;

namespace Android.App
{
    public partial class FragmentManager : Java.Lang.Object
    {
        public const int PopBackStackInclusive = 1;

        internal readonly FragmentManagerCore StandInCore;
        private readonly List<IOnBackStackChangedListener> _listeners = new List<IOnBackStackChangedListener>();

        internal FragmentManager(FragmentManagerCore core)
        {
            StandInCore = core;
            core.Wrapper = this;
            core.BackStackChanged += () =>
            {
                foreach (var listener in _listeners.ToArray())
                {
                    listener.OnBackStackChanged();
                }
                BackStackChanged?.Invoke(this, EventArgs.Empty);
            };
        }

        private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<Activity, FragmentManager> ByActivity =
            new System.Runtime.CompilerServices.ConditionalWeakTable<Activity, FragmentManager>();

        /// <summary>The activity's framework manager (Activity.FragmentManager makes it once).</summary>
        public FragmentManager(Activity activity) : this(new FragmentManagerCore(activity, null))
        {
            ByActivity.AddOrUpdate(activity, this);
        }

        /// <summary>The engine of the activity's framework manager, if it made one.</summary>
        internal static FragmentManagerCore CoreOf(Activity activity)
        {
            return activity != null && ByActivity.TryGetValue(activity, out var manager) ? manager.StandInCore : null;
        }

        internal static FragmentManager For(FragmentManagerCore core)
        {
            return core.Wrapper as FragmentManager ?? new FragmentManager(core);
        }

        public event EventHandler BackStackChanged;

        public virtual FragmentTransaction BeginTransaction()
        {
            return new FragmentTransaction(new TransactionCore(StandInCore));
        }

        public virtual bool ExecutePendingTransactions()
        {
            return StandInCore.ExecutePending();
        }

        public virtual Fragment FindFragmentById(int id)
        {
            return StandInCore.FindById(id) as Fragment;
        }

        public virtual Fragment FindFragmentByTag(string tag)
        {
            return StandInCore.FindByTag(tag) as Fragment;
        }

        public virtual IList<Fragment> Fragments => StandInCore.Added.OfType<Fragment>().ToList();

        public virtual int BackStackEntryCount => StandInCore.BackStack.Count;

        public virtual IBackStackEntry GetBackStackEntryAt(int index)
        {
            return new BackStackEntry(StandInCore.BackStack[index]);
        }

        public virtual bool IsDestroyed => StandInCore.Destroyed;

        public virtual bool IsStateSaved => false;

        public virtual void PopBackStack()
        {
            StandInCore.PopLater(null, -1, 0);
        }

        public virtual void PopBackStack(string name, int flags)
        {
            StandInCore.PopLater(name, -1, flags);
        }

        public virtual void PopBackStack(int id, int flags)
        {
            if (id < 0)
            {
                throw new ArgumentException("Bad id: " + id);
            }
            StandInCore.PopLater(null, id, flags);
        }

        public virtual bool PopBackStackImmediate()
        {
            return StandInCore.PopImmediate(null, -1, 0);
        }

        public virtual bool PopBackStackImmediate(string name, int flags)
        {
            return StandInCore.PopImmediate(name, -1, flags);
        }

        public virtual bool PopBackStackImmediate(int id, int flags)
        {
            return StandInCore.PopImmediate(null, id, flags);
        }

        public virtual void AddOnBackStackChangedListener(IOnBackStackChangedListener listener)
        {
            _listeners.Add(listener);
        }

        public virtual void RemoveOnBackStackChangedListener(IOnBackStackChangedListener listener)
        {
            _listeners.Remove(listener);
        }

        /// <summary>The host's lifecycle step ("create", "start", "resume", "pause", "stop", "destroy").</summary>
        internal void Dispatch(string step)
        {
            StandInCore.Dispatch(step);
        }

        public interface IOnBackStackChangedListener : IJavaObject, IDisposable
        {
            void OnBackStackChanged();
        }

        public interface IBackStackEntry : IJavaObject, IDisposable
        {
            int Id { get; }

            string Name { get; }
        }

        private sealed class BackStackEntry : Java.Lang.Object, IBackStackEntry
        {
            private readonly TransactionCore _transaction;

            public BackStackEntry(TransactionCore transaction)
            {
                _transaction = transaction;
            }

            public int Id => _transaction.Index;

            public string Name => _transaction.Name;
        }
    }

    public partial class FragmentTransaction : Java.Lang.Object
    {
        public const int TransitNone = 0;
        public const int TransitFragmentOpen = 4097;
        public const int TransitFragmentClose = 8194;
        public const int TransitFragmentFade = 4099;

        internal readonly TransactionCore StandInCore;

        internal FragmentTransaction(TransactionCore core)
        {
            StandInCore = core;
        }

        public virtual FragmentTransaction Add(Fragment fragment, string tag)
        {
            StandInCore.Op("add", fragment, 0, tag);
            return this;
        }

        public virtual FragmentTransaction Add(int containerViewId, Fragment fragment)
        {
            StandInCore.Op("add", fragment, containerViewId, null);
            return this;
        }

        public virtual FragmentTransaction Add(int containerViewId, Fragment fragment, string tag)
        {
            StandInCore.Op("add", fragment, containerViewId, tag);
            return this;
        }

        internal FragmentTransaction AddInto(Android.Views.ViewGroup container, Fragment fragment, string tag)
        {
            StandInCore.Op("add", fragment, container.Id, tag, container);
            return this;
        }

        public virtual FragmentTransaction Replace(int containerViewId, Fragment fragment)
        {
            StandInCore.Op("replace", fragment, containerViewId, null);
            return this;
        }

        public virtual FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag)
        {
            StandInCore.Op("replace", fragment, containerViewId, tag);
            return this;
        }

        public virtual FragmentTransaction Remove(Fragment fragment)
        {
            StandInCore.Op("remove", fragment);
            return this;
        }

        public virtual FragmentTransaction Hide(Fragment fragment)
        {
            StandInCore.Op("hide", fragment);
            return this;
        }

        public virtual FragmentTransaction Show(Fragment fragment)
        {
            StandInCore.Op("show", fragment);
            return this;
        }

        public virtual FragmentTransaction Detach(Fragment fragment)
        {
            StandInCore.Op("detach", fragment);
            return this;
        }

        public virtual FragmentTransaction Attach(Fragment fragment)
        {
            StandInCore.Op("attach", fragment);
            return this;
        }

        public virtual FragmentTransaction AddToBackStack(string name)
        {
            StandInCore.AddToBackStack = true;
            StandInCore.Name = name;
            return this;
        }

        public virtual FragmentTransaction DisallowAddToBackStack()
        {
            StandInCore.AddToBackStack = false;
            return this;
        }

        public virtual bool IsAddToBackStackAllowed => true;

        public virtual bool IsEmpty => StandInCore.Ops.Count == 0;

        /// <summary>Animations only change the looks: kept, not played.</summary>
        public virtual FragmentTransaction SetCustomAnimations(int enter, int exit)
        {
            return this;
        }

        public virtual FragmentTransaction SetCustomAnimations(int enter, int exit, int popEnter, int popExit)
        {
            return this;
        }

        public virtual FragmentTransaction SetTransition(int transit)
        {
            return this;
        }

        public virtual FragmentTransaction SetTransitionStyle(int styleRes)
        {
            return this;
        }

        public virtual FragmentTransaction SetReorderingAllowed(bool reorderingAllowed)
        {
            return this;
        }

        public virtual FragmentTransaction SetBreadCrumbTitle(string text)
        {
            return this;
        }

        public virtual int Commit()
        {
            return StandInCore.Commit(false);
        }

        public virtual int CommitAllowingStateLoss()
        {
            return StandInCore.Commit(false);
        }

        public virtual void CommitNow()
        {
            if (StandInCore.AddToBackStack)
            {
                throw new Java.Lang.IllegalStateException("This transaction is already being added to the back stack");
            }
            StandInCore.Commit(true);
        }

        public virtual void CommitNowAllowingStateLoss()
        {
            CommitNow();
        }
    }
}
