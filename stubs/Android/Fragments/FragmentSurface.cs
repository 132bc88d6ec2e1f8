// Stands in for what the framework (Android.App) and support (Android.Support.V4.App) Fragment, FragmentManager, FragmentTransaction and DialogFragment share: a generic base each family fills with its own types.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace AndroidStandIn
{
    /// <summary>A fragment of either family; TActivity is what Activity returns (Activity or FragmentActivity).</summary>
    public abstract partial class FragmentBase<TFragment, TManager, TActivity> : Java.Lang.Object, IHostedFragment
        where TFragment : FragmentBase<TFragment, TManager, TActivity>
        where TManager : Java.Lang.Object
        where TActivity : Android.App.Activity
    {
        internal readonly FragmentRecord StandInRecord;
        internal DialogPart StandInDialog;
        private TManager _childManager;
        private Bundle _arguments;

        internal FragmentBase()
        {
            StandInRecord = new FragmentRecord(this);
        }

        internal FragmentBase(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            StandInRecord = new FragmentRecord(this);
        }

        FragmentRecord IHostedFragment.Record => StandInRecord;

        /// <summary>The family's manager over an engine (FragmentManager.For).</summary>
        internal abstract TManager ManagerFor(FragmentManagerCore core);

        /// <summary>Calls the family's OnActivityResult (its result code is a Result or an int).</summary>
        internal abstract void StandInPerformActivityResult(int requestCode, int resultCode, Intent data);

        // ---- state ----

        public Bundle Arguments
        {
            get => _arguments;
            set => _arguments = value;
        }

        public TActivity Activity => StandInRecord.Activity as TActivity;

        public Context Context => StandInRecord.Activity;

        public View View => StandInRecord.View;

        public bool IsAdded => StandInRecord.IsAdded;

        public bool IsVisible => StandInRecord.IsVisible;

        public bool IsHidden => StandInRecord.Hidden;

        public bool IsDetached => StandInRecord.Detached;

        public bool IsRemoving => StandInRecord.Removing;

        public bool IsResumed => StandInRecord.State == FragState.Resumed;

        public bool IsInLayout => StandInRecord.FromLayout;

        /// <summary>
        /// Always false in this stub. Android's Fragment.isStateSaved becomes true once the owning
        /// manager has saved its state, after onSaveInstanceState.
        /// </summary>
        public bool IsStateSaved => false;

        public string Tag => StandInRecord.Tag;

        public int Id => StandInRecord.Id;

        public bool RetainInstance
        {
            get => StandInRecord.RetainInstance;
            set => StandInRecord.RetainInstance = value;
        }

        public bool HasOptionsMenu
        {
            get => StandInRecord.HasOptionsMenu;
            set => SetHasOptionsMenu(value);
        }

        public bool IsMenuVisible => StandInRecord.MenuVisible;

        public bool UserVisibleHint { get; set; } = true;

        public TFragment ParentFragment => StandInRecord.Manager?.Parent as TFragment;

        public TManager FragmentManager => StandInRecord.Manager == null ? null : ManagerFor(StandInRecord.Manager);

        public TManager ChildFragmentManager => _childManager ??= ManagerFor(StandInRecord.GetChildCore());

        public TFragment TargetFragment => StandInRecord.TargetFragment as TFragment;

        public int TargetRequestCode => StandInRecord.TargetRequestCode;

        public virtual void SetTargetFragment(TFragment fragment, int requestCode)
        {
            StandInRecord.TargetFragment = fragment;
            StandInRecord.TargetRequestCode = requestCode;
        }

        public Android.Content.Res.Resources Resources => RequireContext().Resources;

        public LayoutInflater LayoutInflater => LayoutInflater.From(RequireContext());

        public TActivity RequireActivity()
        {
            return Activity ?? throw new Java.Lang.IllegalStateException("Fragment " + this + " not attached to an activity.");
        }

        public Context RequireContext()
        {
            return Context ?? throw new Java.Lang.IllegalStateException("Fragment " + this + " not attached to a context.");
        }

        public string GetString(int resId)
        {
            return Resources.GetString(resId);
        }

        public string GetString(int resId, params Java.Lang.Object[] formatArgs)
        {
            return RequireContext().GetString(resId, formatArgs);
        }

        public Java.Lang.ICharSequence GetText(int resId)
        {
            // Only the plain string is wrapped, so any styling spans in the resource are lost.
            // Android's getText returns the resource's styled text.
            return new Java.Lang.String(GetString(resId));
        }

        public void SetHasOptionsMenu(bool hasMenu)
        {
            if (StandInRecord.HasOptionsMenu != hasMenu)
            {
                StandInRecord.HasOptionsMenu = hasMenu;
                if (IsAdded && !IsHidden)
                {
                    StandInRecord.Activity?.InvalidateOptionsMenu();
                }
            }
        }

        public void SetMenuVisibility(bool menuVisible)
        {
            if (StandInRecord.MenuVisible != menuVisible)
            {
                StandInRecord.MenuVisible = menuVisible;
                if (StandInRecord.HasOptionsMenu && IsAdded && !IsHidden)
                {
                    StandInRecord.Activity?.InvalidateOptionsMenu();
                }
            }
        }

        // ---- calls out ----

        public void StartActivity(Intent intent)
        {
            RequireActivity().StartActivity(intent);
        }

        /// <summary>
        /// The options bundle is ignored here, while Android passes it on to the host's
        /// startActivity.
        /// </summary>
        public void StartActivity(Intent intent, Bundle options)
        {
            RequireActivity().StartActivity(intent);
        }

        public void StartActivityForResult(Intent intent, int requestCode)
        {
            FragmentHooks.StartActivityForResult(RequireActivity(), this, intent, requestCode, null);
        }

        public void StartActivityForResult(Intent intent, int requestCode, Bundle options)
        {
            FragmentHooks.StartActivityForResult(RequireActivity(), this, intent, requestCode, options);
        }

        public void StartIntentSenderForResult(IntentSender intent, int requestCode, Intent fillInIntent, int flagsMask, int flagsValues, int extraFlags, Bundle options)
        {
            // flagsMask, flagsValues, extraFlags and options are not passed on in this stub, while
            // Android hands all of them to the host.
            FragmentHooks.StartIntentSenderForResult(RequireActivity(), this, intent, requestCode, fillInIntent);
        }

        public void RequestPermissions(string[] permissions, int requestCode)
        {
            RequireActivity();
            FragmentHooks.RequestPermissions(this, permissions, requestCode);
        }

        /// <summary>
        /// Always false in this stub. Android asks the host activity, which can return true after
        /// the user has denied the permission.
        /// </summary>
        public bool ShouldShowRequestPermissionRationale(string permission)
        {
            return false;
        }

        /// <summary>
        /// Does nothing in this stub. Android sets the fragment as the view's context menu creation
        /// listener.
        /// </summary>
        public void RegisterForContextMenu(View view)
        {
        }

        // ---- lifecycle the app overrides ----

        public virtual void OnAttach(Context context)
        {
            if (context is Android.App.Activity activity)
            {
                OnAttach(activity);
            }
        }

        public virtual void OnAttach(Android.App.Activity activity)
        {
        }

        public virtual void OnAttachFragment(TFragment childFragment)
        {
        }

        public virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return null;
        }

        public virtual void OnViewCreated(View view, Bundle savedInstanceState)
        {
        }

        public virtual void OnActivityCreated(Bundle savedInstanceState)
        {
        }

        public virtual void OnViewStateRestored(Bundle savedInstanceState)
        {
        }

        public virtual void OnStart()
        {
        }

        public virtual void OnResume()
        {
        }

        public virtual void OnSaveInstanceState(Bundle outState)
        {
        }

        public virtual void OnPause()
        {
        }

        public virtual void OnStop()
        {
        }

        public virtual void OnDestroyView()
        {
        }

        public virtual void OnDestroy()
        {
        }

        public virtual void OnDetach()
        {
        }

        public virtual void OnHiddenChanged(bool hidden)
        {
        }

        public virtual void OnLowMemory()
        {
        }

        public virtual void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }

        public virtual void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
        }

        public virtual void OnPrepareOptionsMenu(IMenu menu)
        {
        }

        public virtual bool OnOptionsItemSelected(IMenuItem item)
        {
            return false;
        }

        public virtual void OnDestroyOptionsMenu()
        {
        }

        public virtual bool OnContextItemSelected(IMenuItem item)
        {
            return false;
        }

        public override string ToString()
        {
            return GetType().Name + "{" + (StandInRecord.Id != 0 ? "id=0x" + StandInRecord.Id.ToString("x") + " " : "") + (StandInRecord.Tag ?? "") + "}";
        }

        // ---- the engine's calls (a DialogFragment's dialog part joins in; internal virtual for the other subclasses) ----

        internal virtual void StandInPerformAttach(Context context)
        {
            OnAttach(context);
            ParentFragment?.OnAttachFragment((TFragment)this);
        }

        internal virtual View StandInPerformCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            StandInDialog?.BeforeCreateView(savedInstanceState);
            return OnCreateView(inflater, container, savedInstanceState);
        }

        internal virtual void StandInPerformActivityCreated(Bundle savedInstanceState)
        {
            StandInDialog?.BeforeActivityCreated();
            OnActivityCreated(savedInstanceState);
            OnViewStateRestored(savedInstanceState);
        }

        internal virtual void StandInPerformStart()
        {
            OnStart();
            StandInDialog?.AfterStart();
        }

        internal virtual void StandInPerformStop()
        {
            OnStop();
            StandInDialog?.AfterStop();
        }

        internal virtual void StandInPerformDestroyView()
        {
            OnDestroyView();
            StandInDialog?.AfterDestroyView();
        }

        internal virtual void StandInPerformDestroy()
        {
            OnDestroy();
        }

        internal virtual void StandInPerformDetach()
        {
            OnDetach();
            StandInDialog?.AfterDetach();
        }

        void IHostedFragment.PerformAttach(Context context) => StandInPerformAttach(context);
        void IHostedFragment.PerformCreate(Bundle savedInstanceState) => OnCreate(savedInstanceState);
        View IHostedFragment.PerformCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => StandInPerformCreateView(inflater, container, savedInstanceState);
        void IHostedFragment.PerformViewCreated(View view, Bundle savedInstanceState) => OnViewCreated(view, savedInstanceState);
        void IHostedFragment.PerformActivityCreated(Bundle savedInstanceState) => StandInPerformActivityCreated(savedInstanceState);
        void IHostedFragment.PerformStart() => StandInPerformStart();
        void IHostedFragment.PerformResume() => OnResume();
        void IHostedFragment.PerformPause() => OnPause();
        void IHostedFragment.PerformStop() => StandInPerformStop();
        void IHostedFragment.PerformDestroyView() => StandInPerformDestroyView();
        void IHostedFragment.PerformDestroy() => StandInPerformDestroy();
        void IHostedFragment.PerformDetach() => StandInPerformDetach();
        void IHostedFragment.PerformHiddenChanged(bool hidden) => OnHiddenChanged(hidden);
        void IHostedFragment.PerformCreateOptionsMenu(IMenu menu, MenuInflater inflater) => OnCreateOptionsMenu(menu, inflater);
        void IHostedFragment.PerformPrepareOptionsMenu(IMenu menu) => OnPrepareOptionsMenu(menu);
        bool IHostedFragment.PerformOptionsItemSelected(IMenuItem item) => OnOptionsItemSelected(item);
        void IHostedFragment.PerformActivityResult(int requestCode, int resultCode, Intent data) => StandInPerformActivityResult(requestCode, resultCode, data);
        void IHostedFragment.PerformRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) => OnRequestPermissionsResult(requestCode, permissions, grantResults);
    }

    /// <summary>A fragment manager of either family: a view of its engine.</summary>
    public abstract partial class FragmentManagerBase<TFragment, TTransaction> : Java.Lang.Object
        where TFragment : Java.Lang.Object
        where TTransaction : FragmentTransactionBase<TFragment, TTransaction>
    {
        public const int PopBackStackInclusive = 1;

        internal readonly FragmentManagerCore StandInCore;
        private readonly List<IOnBackStackChangedListener> _listeners = new List<IOnBackStackChangedListener>();

        internal FragmentManagerBase(FragmentManagerCore core)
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

        internal abstract TTransaction NewTransaction(TransactionCore core);

        public event EventHandler BackStackChanged;

        public virtual TTransaction BeginTransaction()
        {
            return NewTransaction(new TransactionCore(StandInCore));
        }

        public virtual bool ExecutePendingTransactions()
        {
            return StandInCore.ExecutePending();
        }

        public virtual TFragment FindFragmentById(int id)
        {
            return StandInCore.FindById(id) as TFragment;
        }

        public virtual TFragment FindFragmentByTag(string tag)
        {
            return StandInCore.FindByTag(tag) as TFragment;
        }

        public virtual IList<TFragment> Fragments => StandInCore.Added.OfType<TFragment>().ToList();

        public virtual int BackStackEntryCount => StandInCore.BackStack.Count;

        public virtual IBackStackEntry GetBackStackEntryAt(int index)
        {
            return new BackStackEntry(StandInCore.BackStack[index]);
        }

        public virtual bool IsDestroyed => StandInCore.Destroyed;

        /// <summary>
        /// Always false, unlike Android, whose manager reports true once its state is saved.
        /// </summary>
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
                // This throws a .NET ArgumentException, while Android throws
                // IllegalArgumentException with the same message.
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
            // Unlike PopBackStack(int, int), a negative id is not rejected here. Android's
            // popBackStackImmediate throws IllegalArgumentException for a negative id too.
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

    /// <summary>A fragment transaction of either family: records its ops in the engine's transaction.</summary>
    public abstract partial class FragmentTransactionBase<TFragment, TTransaction> : Java.Lang.Object
        where TFragment : Java.Lang.Object
        where TTransaction : FragmentTransactionBase<TFragment, TTransaction>
    {
        public const int TransitNone = 0;
        public const int TransitFragmentOpen = 4097;
        public const int TransitFragmentClose = 8194;
        public const int TransitFragmentFade = 4099;

        internal readonly TransactionCore StandInCore;

        internal FragmentTransactionBase(TransactionCore core)
        {
            StandInCore = core;
        }

        private TTransaction Op(string command, TFragment fragment, int containerId = 0, string tag = null, ViewGroup container = null)
        {
            StandInCore.Op(command, (IHostedFragment)fragment, containerId, tag, container);
            return (TTransaction)this;
        }

        public virtual TTransaction Add(TFragment fragment, string tag) => Op("add", fragment, 0, tag);

        public virtual TTransaction Add(int containerViewId, TFragment fragment) => Op("add", fragment, containerViewId);

        public virtual TTransaction Add(int containerViewId, TFragment fragment, string tag) => Op("add", fragment, containerViewId, tag);

        internal TTransaction AddInto(ViewGroup container, TFragment fragment, string tag) => Op("add", fragment, container.Id, tag, container);

        public virtual TTransaction Replace(int containerViewId, TFragment fragment) => Op("replace", fragment, containerViewId);

        public virtual TTransaction Replace(int containerViewId, TFragment fragment, string tag) => Op("replace", fragment, containerViewId, tag);

        public virtual TTransaction Remove(TFragment fragment) => Op("remove", fragment);

        public virtual TTransaction Hide(TFragment fragment) => Op("hide", fragment);

        public virtual TTransaction Show(TFragment fragment) => Op("show", fragment);

        public virtual TTransaction Detach(TFragment fragment) => Op("detach", fragment);

        public virtual TTransaction Attach(TFragment fragment) => Op("attach", fragment);

        public virtual TTransaction AddToBackStack(string name)
        {
            // Android throws IllegalStateException if DisallowAddToBackStack was called on this
            // transaction before. This stub only sets the flag and the name.
            StandInCore.AddToBackStack = true;
            StandInCore.Name = name;
            return (TTransaction)this;
        }

        public virtual TTransaction DisallowAddToBackStack()
        {
            // Android throws IllegalStateException if AddToBackStack was already called. This stub
            // only clears the flag, so a later CommitNow then goes through.
            StandInCore.AddToBackStack = false;
            return (TTransaction)this;
        }

        /// <summary>
        /// Always true, unlike Android, which returns false after DisallowAddToBackStack.
        /// </summary>
        public virtual bool IsAddToBackStackAllowed => true;

        public virtual bool IsEmpty => StandInCore.Ops.Count == 0;

        // Animations, transitions and bread crumbs only change the looks: not played.

        public virtual TTransaction SetCustomAnimations(int enter, int exit) => (TTransaction)this;

        public virtual TTransaction SetCustomAnimations(int enter, int exit, int popEnter, int popExit) => (TTransaction)this;

        public virtual TTransaction SetTransition(int transit) => (TTransaction)this;

        public virtual TTransaction SetTransitionStyle(int styleRes) => (TTransaction)this;

        public virtual TTransaction SetReorderingAllowed(bool reorderingAllowed) => (TTransaction)this;

        public virtual TTransaction SetBreadCrumbTitle(string text) => (TTransaction)this;

        public virtual int Commit()
        {
            return StandInCore.Commit(false);
        }

        public virtual int CommitAllowingStateLoss()
        {
            // Makes the same call as Commit, so nothing tells the two apart here. In Android only
            // commit throws IllegalStateException once the manager's state is saved.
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
            // Just calls CommitNow, so it throws for a back stack transaction the same way.
            CommitNow();
        }
    }

    /// <summary>
    /// The dialog of a DialogFragment (framework or support): made in OnCreateDialog before the view, given the view,
    /// shown on start, hidden on stop, dismissed with the view; dismissing it removes the fragment.
    /// </summary>
    internal sealed class DialogPart
    {
        private readonly IHostedFragment _fragment;
        private readonly Func<Bundle, Android.App.Dialog> _onCreateDialog;
        private bool _cancelable = true;
        private bool _viewDestroyed;
        private int _backStackId = -1;

        public DialogPart(IHostedFragment fragment, Func<Bundle, Android.App.Dialog> onCreateDialog)
        {
            _fragment = fragment;
            _onCreateDialog = onCreateDialog;
        }

        public Android.App.Dialog Dialog;
        public bool ShowsDialog = true;
        public bool Dismissed = true;
        public int Style;
        public int Theme;

        public bool Cancelable
        {
            get => _cancelable;
            set
            {
                _cancelable = value;
                Dialog?.SetCancelable(value);
            }
        }

        public void SetStyle(int style, int theme)
        {
            // Android's setStyle also picks a panel theme for the no-frame and no-input styles
            // when theme is 0. This stub leaves Theme unchanged in that case.
            Style = style;
            if (theme != 0)
            {
                Theme = theme;
            }
        }

        /// <summary>Show(manager, tag) and ShowNow: adds the fragment in a transaction of its own.</summary>
        public void Show(FragmentManagerCore manager, string tag, bool now)
        {
            Dismissed = false;
            var transaction = new TransactionCore(manager);
            transaction.Op("add", _fragment, 0, tag);
            transaction.Commit(now);
        }

        /// <summary>Show(transaction, tag): adds the fragment to the app's transaction and commits it.</summary>
        public int Show(TransactionCore transaction, string tag)
        {
            Dismissed = false;
            transaction.Op("add", _fragment, 0, tag);
            _viewDestroyed = false;
            _backStackId = transaction.Commit(false);
            return _backStackId;
        }

        public void Dismiss()
        {
            if (Dismissed)
            {
                return;
            }
            Dismissed = true;
            Dialog?.Dismiss();
            _viewDestroyed = true;
            var manager = _fragment.Record.Manager;
            if (manager == null)
            {
                return;
            }
            if (_backStackId >= 0)
            {
                manager.PopLater(null, _backStackId, FragmentManagerCore.PopBackStackInclusive);
                _backStackId = -1;
            }
            else
            {
                var transaction = new TransactionCore(manager);
                transaction.Op("remove", _fragment);
                transaction.Commit(false);
            }
        }

        /// <summary>The dialog's own dismissal (DialogFragment.OnDismiss).</summary>
        public void OnDismiss()
        {
            if (!_viewDestroyed)
            {
                Dismiss();
            }
        }

        public void BeforeCreateView(Bundle savedInstanceState)
        {
            if (_fragment.Record.ContainerId != 0)
            {
                ShowsDialog = false;
            }
            if (ShowsDialog)
            {
                Dialog = _onCreateDialog(savedInstanceState);
            }
        }

        public void BeforeActivityCreated()
        {
            if (ShowsDialog && Dialog != null)
            {
                var view = _fragment.Record.View;
                if (view != null)
                {
                    if (view.Parent != null)
                    {
                        throw new Java.Lang.IllegalStateException("DialogFragment can not be attached to a container view");
                    }
                    Dialog.SetContentView(view);
                }
                Dialog.SetCancelable(_cancelable);
                Dialog.SetOnCancelListener((IDialogInterfaceOnCancelListener)_fragment);
                Dialog.SetOnDismissListener((IDialogInterfaceOnDismissListener)_fragment);
            }
        }

        public void AfterStart()
        {
            if (Dialog != null)
            {
                _viewDestroyed = false;
                Dialog.Show();
            }
        }

        public void AfterStop()
        {
            Dialog?.Hide();
        }

        public void AfterDestroyView()
        {
            if (Dialog != null)
            {
                _viewDestroyed = true;
                Dialog.Dismiss();
                Dialog = null;
            }
        }

        public void AfterDetach()
        {
            Dismissed = true;
        }
    }
}
