// Stands in for Android's FragmentManagerImpl/BackStackRecord: the engine shared by the framework and the support fragments.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;

namespace AndroidStandIn
{
    /// <summary>The states a fragment moves through (as FragmentManagerImpl numbers them).</summary>
    internal enum FragState
    {
        Initializing = 0,
        Created = 1,
        ActivityCreated = 2,
        Started = 3,
        Resumed = 4,
    }

    /// <summary>What the engine needs from a fragment (framework or support); the fragment calls its own virtuals.</summary>
    internal interface IHostedFragment
    {
        FragmentRecord Record { get; }
        void PerformAttach(Context context);
        void PerformCreate(Bundle savedInstanceState);
        View PerformCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState);
        void PerformViewCreated(View view, Bundle savedInstanceState);
        void PerformActivityCreated(Bundle savedInstanceState);
        void PerformStart();
        void PerformResume();
        void PerformPause();
        void PerformStop();
        void PerformDestroyView();
        void PerformDestroy();
        void PerformDetach();
        void PerformHiddenChanged(bool hidden);
        void PerformCreateOptionsMenu(IMenu menu, MenuInflater inflater);
        void PerformPrepareOptionsMenu(IMenu menu);
        bool PerformOptionsItemSelected(IMenuItem item);
        void PerformActivityResult(int requestCode, int resultCode, Intent data);
        void PerformRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults);
    }

    /// <summary>A fragment's bookkeeping: which manager holds it, where its view goes, its state.</summary>
    internal sealed class FragmentRecord
    {
        public readonly IHostedFragment Owner;
        public FragmentManagerCore Manager;
        public Activity Activity;
        public int ContainerId;
        public ViewGroup ExplicitContainer;
        public ViewGroup Container;
        public string Tag;
        public int Id;
        public bool Added;
        public bool Removing;
        public bool Hidden;
        public bool Detached;
        public bool FromLayout;
        public bool HasOptionsMenu;
        public bool MenuVisible = true;
        public bool RetainInstance;
        public int BackStackNesting;
        public FragState State = FragState.Initializing;
        public View View;
        public FragmentManagerCore ChildCore;
        public object TargetFragment;
        public int TargetRequestCode;
        public Bundle SavedState;

        public FragmentRecord(IHostedFragment owner)
        {
            Owner = owner;
        }

        /// <summary>The child manager, made on first use; its state follows this fragment's.</summary>
        public FragmentManagerCore GetChildCore()
        {
            if (ChildCore == null)
            {
                ChildCore = new FragmentManagerCore(Activity, Owner);
                ChildCore.HostState = State;
            }
            if (ChildCore.Activity == null)
            {
                ChildCore.Activity = Activity;
            }
            return ChildCore;
        }

        public bool IsAdded => Manager != null && Added;

        /// <summary>
        /// Android's isVisible also needs the view to have a window token, meaning it is attached
        /// to a window. This stub checks only the added, hidden and visibility state, so a view
        /// that is built but not yet attached already counts as visible here.
        /// </summary>
        public bool IsVisible => IsAdded && !Hidden && View != null && View.Visibility == ViewStates.Visible;
    }

    /// <summary>One operation of a transaction.</summary>
    internal sealed class FragmentOp
    {
        public string Command; // add, replace, remove, hide, show, detach, attach
        public IHostedFragment Fragment;
        public int ContainerId;
        public ViewGroup Container;
        public string Tag;
        public List<IHostedFragment> Replaced = new List<IHostedFragment>();
    }

    /// <summary>A transaction (BackStackRecord): its ops, back-stack name, whether it went on the back stack.</summary>
    internal sealed class TransactionCore
    {
        public readonly FragmentManagerCore Manager;
        public readonly List<FragmentOp> Ops = new List<FragmentOp>();
        public bool AddToBackStack;
        public string Name;
        public bool Committed;
        public int Index = -1;

        public TransactionCore(FragmentManagerCore manager)
        {
            Manager = manager;
        }

        public void Op(string command, IHostedFragment fragment, int containerId = 0, string tag = null, ViewGroup container = null)
        {
            if (fragment == null)
            {
                throw new ArgumentNullException(nameof(fragment), "Fragment to " + command + " is null");
            }
            Ops.Add(new FragmentOp { Command = command, Fragment = fragment, ContainerId = containerId, Tag = tag, Container = container });
        }

        public int Commit(bool now)
        {
            // No saved-instance-state check is made here. In Android, commit() after the host's
            // onSaveInstanceState throws IllegalStateException, and only commitAllowingStateLoss
            // goes ahead.
            if (Committed)
            {
                throw new InvalidOperationException("commit already called");
            }
            Committed = true;
            if (AddToBackStack)
            {
                Index = Manager.NextBackStackIndex++;
            }
            // Running at once is allowed here even when AddToBackStack is set, and such a
            // transaction gets an index and goes onto the back stack. Android's commitNow instead
            // throws IllegalStateException for a transaction added to the back stack.
            if (now)
            {
                Manager.ExecuteNow(this);
            }
            else
            {
                Manager.Enqueue(() => Manager.Execute(this));
            }
            return Index;
        }
    }

    /// <summary>The fragment manager's engine: the added fragments, pending transactions, the back stack and the host state.</summary>
    internal sealed class FragmentManagerCore
    {
        public Activity Activity;
        public readonly IHostedFragment Parent;
        public FragState HostState = FragState.Initializing;
        public bool Destroyed;
        public readonly List<IHostedFragment> Added = new List<IHostedFragment>();
        public readonly List<IHostedFragment> Active = new List<IHostedFragment>();
        public readonly List<TransactionCore> BackStack = new List<TransactionCore>();
        public int NextBackStackIndex;
        public object Wrapper;
        public event Action BackStackChanged;
        private readonly List<Action> _pending = new List<Action>();
        private bool _scheduled;
        private bool _executing;

        public FragmentManagerCore(Activity activity, IHostedFragment parent)
        {
            Activity = activity;
            Parent = parent;
        }

        // ---- pending work ----

        public void Enqueue(Action action)
        {
            lock (_pending)
            {
                _pending.Add(action);
                if (_scheduled)
                {
                    return;
                }
                _scheduled = true;
            }
            Host.Post(() => ExecutePending());
        }

        public bool ExecutePending()
        {
            bool didSomething = false;
            if (_executing)
            {
                return false;
            }
            _executing = true;
            try
            {
                while (true)
                {
                    Action[] work;
                    lock (_pending)
                    {
                        _scheduled = false;
                        work = _pending.ToArray();
                        _pending.Clear();
                    }
                    if (work.Length == 0)
                    {
                        break;
                    }
                    foreach (var action in work)
                    {
                        action();
                        didSomething = true;
                    }
                }
            }
            finally
            {
                _executing = false;
            }
            foreach (var f in Active.ToArray())
            {
                if (f.Record.ChildCore != null)
                {
                    didSomething |= f.Record.ChildCore.ExecutePending();
                }
            }
            return didSomething;
        }

        public void ExecuteNow(TransactionCore transaction)
        {
            bool wasExecuting = _executing;
            _executing = true;
            try
            {
                Execute(transaction);
            }
            finally
            {
                _executing = wasExecuting;
            }
        }

        // ---- transactions ----

        public void Execute(TransactionCore t)
        {
            if (Destroyed)
            {
                return;
            }
            foreach (var op in t.Ops)
            {
                var f = op.Fragment;
                var r = f.Record;
                switch (op.Command)
                {
                    case "add":
                        Place(op);
                        AddFragment(f);
                        break;
                    case "replace":
                        op.Replaced.Clear();
                        foreach (var old in Added.ToArray())
                        {
                            if (old != f && old.Record.ContainerId == op.ContainerId && SameContainer(old.Record, op))
                            {
                                op.Replaced.Add(old);
                                RemoveFragment(old, t.AddToBackStack);
                            }
                        }
                        Place(op);
                        AddFragment(f);
                        break;
                    case "remove":
                        RemoveFragment(f, t.AddToBackStack);
                        break;
                    case "hide":
                        SetHidden(f, true);
                        break;
                    case "show":
                        SetHidden(f, false);
                        break;
                    case "detach":
                        DetachFragment(f);
                        break;
                    case "attach":
                        AttachFragment(f);
                        break;
                }
                if (t.AddToBackStack)
                {
                    r.BackStackNesting++;
                    foreach (var old in op.Replaced)
                    {
                        old.Record.BackStackNesting++;
                    }
                }
            }
            if (t.AddToBackStack)
            {
                BackStack.Add(t);
                BackStackChanged?.Invoke();
            }
        }

        private static bool SameContainer(FragmentRecord r, FragmentOp op)
        {
            return op.Container == null || r.ExplicitContainer == null || r.ExplicitContainer == op.Container;
        }

        private void Place(FragmentOp op)
        {
            var r = op.Fragment.Record;
            if (r.Manager != null && r.Manager != this)
            {
                throw new InvalidOperationException("Fragment already added to another FragmentManager");
            }
            // A tag or container id that differs from the one the fragment already has simply
            // overwrites it in this stub. Android throws IllegalStateException when a fragment's
            // tag or container ID would change.
            if (op.Tag != null)
            {
                r.Tag = op.Tag;
            }
            if (op.ContainerId != 0)
            {
                r.ContainerId = op.ContainerId;
                r.Id = op.ContainerId;
            }
            if (op.Container != null)
            {
                r.ExplicitContainer = op.Container;
            }
        }

        public void AddFragment(IHostedFragment f)
        {
            var r = f.Record;
            if (!Active.Contains(f))
            {
                Active.Add(f);
            }
            // A fragment already in Added is silently skipped here, while Android throws
            // IllegalStateException because the fragment is already added.
            if (!Added.Contains(f) && !r.Detached)
            {
                Added.Add(f);
            }
            r.Added = true;
            r.Removing = false;
            r.Manager = this;
            r.Activity = Activity;
            MoveToState(f, TargetState(f));
        }

        public void RemoveFragment(IHostedFragment f, bool keepForBackStack)
        {
            var r = f.Record;
            Added.Remove(f);
            r.Added = false;
            r.Removing = true;
            bool inBackStack = keepForBackStack || r.BackStackNesting > 0;
            MoveToState(f, inBackStack ? FragState.Created : FragState.Initializing);
        }

        private void SetHidden(IHostedFragment f, bool hidden)
        {
            var r = f.Record;
            if (r.Hidden == hidden)
            {
                return;
            }
            r.Hidden = hidden;
            if (r.View != null)
            {
                r.View.Visibility = hidden ? ViewStates.Gone : ViewStates.Visible;
            }
            f.PerformHiddenChanged(hidden);
        }

        private void DetachFragment(IHostedFragment f)
        {
            var r = f.Record;
            if (r.Detached)
            {
                return;
            }
            r.Detached = true;
            Added.Remove(f);
            r.Added = false;
            MoveToState(f, FragState.Created);
        }

        private void AttachFragment(IHostedFragment f)
        {
            var r = f.Record;
            if (!r.Detached)
            {
                return;
            }
            r.Detached = false;
            AddFragment(f);
        }

        /// <summary>Undoes a back-stack transaction, op by op in reverse order.</summary>
        private void Reverse(TransactionCore t)
        {
            for (int i = t.Ops.Count - 1; i >= 0; i--)
            {
                var op = t.Ops[i];
                var f = op.Fragment;
                f.Record.BackStackNesting = Math.Max(0, f.Record.BackStackNesting - 1);
                foreach (var old in op.Replaced)
                {
                    old.Record.BackStackNesting = Math.Max(0, old.Record.BackStackNesting - 1);
                }
                switch (op.Command)
                {
                    case "add":
                        RemoveFragment(f, false);
                        break;
                    case "replace":
                        RemoveFragment(f, false);
                        foreach (var old in op.Replaced)
                        {
                            AddFragment(old);
                        }
                        break;
                    case "remove":
                        AddFragment(f);
                        break;
                    case "hide":
                        SetHidden(f, false);
                        break;
                    case "show":
                        SetHidden(f, true);
                        break;
                    case "detach":
                        AttachFragment(f);
                        break;
                    case "attach":
                        DetachFragment(f);
                        break;
                }
            }
        }

        // ---- back stack ----

        public const int PopBackStackInclusive = 1;

        public bool PopNow(string name, int id, int flags)
        {
            if (BackStack.Count == 0)
            {
                return false;
            }
            int index;
            if (name == null && id < 0)
            {
                // PopBackStack(): the top entry only; with the inclusive flag, all of them.
                index = (flags & PopBackStackInclusive) != 0 ? 0 : BackStack.Count - 1;
            }
            else
            {
                index = -1;
                for (int i = BackStack.Count - 1; i >= 0; i--)
                {
                    if ((name != null && BackStack[i].Name == name) || (id >= 0 && BackStack[i].Index == id))
                    {
                        index = i;
                        break;
                    }
                }
                if (index < 0)
                {
                    return false;
                }
                if ((flags & PopBackStackInclusive) != 0)
                {
                    // also every entry with the same name just below it
                    while (index > 0 && name != null && BackStack[index - 1].Name == name)
                    {
                        index--;
                    }
                }
                else
                {
                    index++;
                }
            }
            if (index >= BackStack.Count)
            {
                return false;
            }
            for (int i = BackStack.Count - 1; i >= index; i--)
            {
                var t = BackStack[i];
                BackStack.RemoveAt(i);
                Reverse(t);
            }
            BackStackChanged?.Invoke();
            return true;
        }

        public void PopLater(string name, int id, int flags)
        {
            Enqueue(() => PopNow(name, id, flags));
        }

        public bool PopImmediate(string name, int id, int flags)
        {
            ExecutePending();
            return PopNow(name, id, flags);
        }

        // ---- lookups ----

        public IHostedFragment FindById(int id) => Find(r => r.Id == id);

        public IHostedFragment FindByTag(string tag) => tag == null ? null : Find(r => r.Tag == tag);

        /// <summary>The last added fragment that matches, else the last active one not yet torn down (as FragmentManagerImpl looks).</summary>
        private IHostedFragment Find(Func<FragmentRecord, bool> match)
        {
            for (int i = Added.Count - 1; i >= 0; i--)
            {
                if (match(Added[i].Record))
                {
                    return Added[i];
                }
            }
            for (int i = Active.Count - 1; i >= 0; i--)
            {
                if (match(Active[i].Record) && Active[i].Record.State > FragState.Initializing)
                {
                    return Active[i];
                }
            }
            return null;
        }

        // ---- host state ----

        /// <summary>Follows the host (activity or parent fragment): "create", "start", "resume", "pause", "stop", "destroy".</summary>
        public void Dispatch(string step)
        {
            switch (step)
            {
                case "create":
                    Destroyed = false;
                    MoveAll(FragState.Created);
                    break;
                case "activityCreated":
                    MoveAll(FragState.ActivityCreated);
                    break;
                case "start":
                    MoveAll(FragState.ActivityCreated);
                    ExecutePending();
                    MoveAll(FragState.Started);
                    break;
                case "resume":
                    ExecutePending();
                    MoveAll(FragState.Resumed);
                    break;
                case "pause":
                    MoveAll(FragState.Started);
                    break;
                case "stop":
                    MoveAll(FragState.ActivityCreated);
                    break;
                case "destroyView":
                    MoveAll(FragState.Created);
                    break;
                case "destroy":
                    MoveAll(FragState.Initializing);
                    Destroyed = true;
                    lock (_pending)
                    {
                        _pending.Clear();
                    }
                    break;
            }
        }

        public void MoveAll(FragState state)
        {
            HostState = state;
            foreach (var f in Active.ToArray())
            {
                MoveToState(f, TargetState(f));
            }
        }

        private FragState TargetState(IHostedFragment f)
        {
            var r = f.Record;
            var target = HostState;
            if (!r.Added || r.Detached)
            {
                if (r.Removing && r.BackStackNesting == 0 && !r.Detached)
                {
                    return FragState.Initializing;
                }
                target = (FragState)Math.Min((int)target, (int)FragState.Created);
            }
            return target;
        }

        public void MoveToState(IHostedFragment f, FragState target)
        {
            var r = f.Record;
            if (Destroyed && target > FragState.Initializing)
            {
                target = FragState.Initializing;
            }
            while (r.State < target)
            {
                switch (r.State)
                {
                    case FragState.Initializing:
                        r.Manager = this;
                        r.Activity = Activity;
                        if (r.ChildCore != null)
                        {
                            r.ChildCore.Activity = Activity;
                            r.ChildCore.Destroyed = false;
                        }
                        f.PerformAttach(Activity);
                        if (r.Manager == null)
                        {
                            return;
                        }
                        f.PerformCreate(r.SavedState);
                        r.State = FragState.Created;
                        r.ChildCore?.Dispatch("create");
                        break;
                    case FragState.Created:
                        if (!r.FromLayout || r.View == null)
                        {
                            MakeView(f);
                        }
                        f.PerformActivityCreated(r.SavedState);
                        r.State = FragState.ActivityCreated;
                        r.ChildCore?.Dispatch("activityCreated");
                        break;
                    case FragState.ActivityCreated:
                        f.PerformStart();
                        r.State = FragState.Started;
                        r.ChildCore?.Dispatch("start");
                        break;
                    case FragState.Started:
                        f.PerformResume();
                        r.State = FragState.Resumed;
                        r.ChildCore?.Dispatch("resume");
                        break;
                    default:
                        return;
                }
            }
            while (r.State > target)
            {
                switch (r.State)
                {
                    case FragState.Resumed:
                        r.ChildCore?.Dispatch("pause");
                        f.PerformPause();
                        r.State = FragState.Started;
                        break;
                    case FragState.Started:
                        r.ChildCore?.Dispatch("stop");
                        f.PerformStop();
                        r.State = FragState.ActivityCreated;
                        break;
                    case FragState.ActivityCreated:
                        r.ChildCore?.Dispatch("destroyView");
                        f.PerformDestroyView();
                        RemoveView(r);
                        r.State = FragState.Created;
                        break;
                    case FragState.Created:
                        r.ChildCore?.Dispatch("destroy");
                        f.PerformDestroy();
                        f.PerformDetach();
                        r.State = FragState.Initializing;
                        if (!r.Added)
                        {
                            Active.Remove(f);
                            r.Manager = null;
                            r.Activity = null;
                        }
                        break;
                    default:
                        return;
                }
            }
        }

        /// <summary>Creates the fragment's view and puts it into its container (by id in the activity, or in the parent fragment's view).</summary>
        public void MakeView(IHostedFragment f)
        {
            var r = f.Record;
            ViewGroup container = r.ExplicitContainer;
            if (container == null && r.ContainerId != 0)
            {
                container = FindContainer(r.ContainerId);
                if (container == null)
                {
                    throw new ArgumentException("No view found for id 0x" + r.ContainerId.ToString("x") + " ("
                        + Res.NameOf(r.ContainerId) + ") for fragment " + f.GetType().Name);
                }
            }
            var inflater = LayoutInflater.From(Activity);
            View view;
            FragmentInflation.PushCreating(f);
            try
            {
                view = f.PerformCreateView(inflater, container, r.SavedState);
            }
            finally
            {
                FragmentInflation.PopCreating();
            }
            r.View = view;
            if (view != null)
            {
                if (container != null && view.Parent == null)
                {
                    container.AddView(view);
                    r.Container = container;
                }
                if (r.Hidden)
                {
                    view.Visibility = ViewStates.Gone;
                }
                f.PerformViewCreated(view, r.SavedState);
            }
        }

        public ViewGroup FindContainer(int id)
        {
            if (Parent != null)
            {
                var parentView = Parent.Record.View;
                return parentView?.FindViewById(id) as ViewGroup;
            }
            return Activity?.FindViewById(id) as ViewGroup;
        }

        private static void RemoveView(FragmentRecord r)
        {
            var view = r.View;
            if (view != null)
            {
                if (view.Parent is ViewGroup parent)
                {
                    parent.RemoveView(view);
                }
                else
                {
                    r.Container?.RemoveView(view);
                }
            }
            r.View = null;
            r.Container = null;
        }

        // ---- menus, results ----

        public void DispatchCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            DispatchMenu(f => { f.PerformCreateOptionsMenu(menu, inflater); return false; }, c => { c.DispatchCreateOptionsMenu(menu, inflater); return false; });
        }

        public void DispatchPrepareOptionsMenu(IMenu menu)
        {
            DispatchMenu(f => { f.PerformPrepareOptionsMenu(menu); return false; }, c => { c.DispatchPrepareOptionsMenu(menu); return false; });
        }

        public bool DispatchOptionsItemSelected(IMenuItem item)
        {
            return DispatchMenu(f => f.PerformOptionsItemSelected(item), c => c.DispatchOptionsItemSelected(item));
        }

        /// <summary>
        /// Offers a menu call to the shown, created fragments in order: those with a visible options menu (own), then
        /// their children (child); stops at the first that returns true.
        /// </summary>
        private bool DispatchMenu(Func<IHostedFragment, bool> own, Func<FragmentManagerCore, bool> child)
        {
            foreach (var f in Added.ToArray())
            {
                var r = f.Record;
                if (r.Hidden || r.State < FragState.Created)
                {
                    continue;
                }
                if (r.HasOptionsMenu && r.MenuVisible && own(f))
                {
                    return true;
                }
                if (r.ChildCore != null && child(r.ChildCore))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>Every fragment below this manager, children included (for the device and the hooks).</summary>
        public IEnumerable<IHostedFragment> AllFragments()
        {
            foreach (var f in Active.ToArray())
            {
                yield return f;
                if (f.Record.ChildCore != null)
                {
                    foreach (var c in f.Record.ChildCore.AllFragments())
                    {
                        yield return c;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Joins between the activity host (app helper) and the fragments: results of activities started by a fragment,
    /// permission requests, options menus of fragments hosted by a plain (non-FragmentActivity) activity.
    /// </summary>
    public static partial class FragmentHooks
    {
        private static readonly object Gate = new object();
        private static readonly Dictionary<int, IHostedFragment> Requests = new Dictionary<int, IHostedFragment>();
        private static int _nextRequest = 1;

        /// <summary>Starts an activity for a fragment: the request code carries the fragment's index in its upper 16 bits.</summary>
        internal static void StartActivityForResult(Activity activity, IHostedFragment fragment, Intent intent, int requestCode, Bundle options)
        {
            if (activity == null)
            {
                throw new InvalidOperationException("Fragment " + fragment + " not attached to Activity");
            }
            if (requestCode < 0)
            {
                activity.StartActivity(intent);
                return;
            }
            if ((requestCode & unchecked((int)0xffff0000)) != 0)
            {
                throw new ArgumentException("Can only use lower 16 bits for requestCode");
            }
            int index;
            lock (Gate)
            {
                index = _nextRequest;
                _nextRequest = _nextRequest >= 0x7fff ? 1 : _nextRequest + 1;
                Requests[index] = fragment;
            }
            // The options bundle is dropped here, unlike Android, which passes it on to the
            // started activity together with the request code.
            activity.StartActivityForResult(intent, (index << 16) | requestCode);
        }

        /// <summary>
        /// Delivers an activity result to the fragment that asked for it (if the request code carries a fragment index)
        /// and returns true; otherwise returns false and the activity handles it.
        /// </summary>
        public static bool DeliverActivityResult(Activity activity, int requestCode, Result resultCode, Intent data)
        {
            int index = (requestCode >> 16) & 0xffff;
            if (index == 0)
            {
                return false;
            }
            IHostedFragment fragment;
            lock (Gate)
            {
                if (!Requests.TryGetValue(index, out fragment))
                {
                    return false;
                }
                Requests.Remove(index);
            }
            fragment.PerformActivityResult(requestCode & 0xffff, (int)resultCode, data);
            return true;
        }

        /// <summary>A fragment's permission request: every permission is granted (the stand-in has no prompt), answered on the looper.</summary>
        internal static void RequestPermissions(IHostedFragment fragment, string[] permissions, int requestCode)
        {
            var perms = permissions ?? new string[0];
            var results = perms.Select(p => Android.Content.PM.Permission.Granted).ToArray();
            Host.Post(() => fragment.PerformRequestPermissionsResult(requestCode, perms, results));
        }

        /// <summary>
        /// Adds the options-menu items of the activity's fragments (framework and support) with an options menu; the host
        /// calls it right after the activity's own OnCreateOptionsMenu (as Activity.onCreatePanelMenu does).
        /// </summary>
        public static void CreateOptionsMenu(Activity activity, IMenu menu)
        {
            var inflater = activity.MenuInflater;
            activity.FragmentManagerCoreOrNull()?.DispatchCreateOptionsMenu(menu, inflater);
            (activity as Android.Support.V4.App.FragmentActivity)?.SupportCoreOrNull?.DispatchCreateOptionsMenu(menu, inflater);
        }

        /// <summary>Lets the fragments prepare the menu (after the activity's OnPrepareOptionsMenu).</summary>
        public static void PrepareOptionsMenu(Activity activity, IMenu menu)
        {
            activity.FragmentManagerCoreOrNull()?.DispatchPrepareOptionsMenu(menu);
            (activity as Android.Support.V4.App.FragmentActivity)?.SupportCoreOrNull?.DispatchPrepareOptionsMenu(menu);
        }

        /// <summary>Offers an options item the activity's OnOptionsItemSelected did not handle (returned false) to its fragments.</summary>
        public static bool OptionsItemSelected(Activity activity, IMenuItem item)
        {
            if (activity.FragmentManagerCoreOrNull()?.DispatchOptionsItemSelected(item) ?? false)
            {
                return true;
            }
            return (activity as Android.Support.V4.App.FragmentActivity)?.SupportCoreOrNull?.DispatchOptionsItemSelected(item) ?? false;
        }

        /// <summary>Every fragment (framework and support, children included) of an activity, for the device.</summary>
        public static IEnumerable<object> FragmentsOf(Activity activity)
        {
            var all = new List<object>();
            var core = activity.FragmentManagerCoreOrNull();
            if (core != null)
            {
                all.AddRange(core.AllFragments());
            }
            var support = (activity as Android.Support.V4.App.FragmentActivity)?.SupportCoreOrNull;
            if (support != null)
            {
                all.AddRange(support.AllFragments());
            }
            return all;
        }

        /// <summary>Starts an IntentSender for a fragment: the result comes back like one of StartActivityForResult.</summary>
        internal static void StartIntentSenderForResult(Activity activity, IHostedFragment fragment, Android.Content.IntentSender sender, int requestCode, Intent fillInIntent)
        {
            // Only the extras of fillInIntent are copied, and the sender's intent is launched as
            // an activity. Android instead sends the IntentSender itself, which can also stand for
            // a broadcast or a service, and merges the fill-in intent by Intent.fillIn's rules,
            // which also cover action, data, type and categories.
            var intent = new Intent(sender.PendingIntent.Intent);
            if (fillInIntent != null)
            {
                intent.PutExtras(fillInIntent);
            }
            StartActivityForResult(activity, fragment, intent, requestCode, null);
        }

        /// <summary>The managed type a Java class object stands for.</summary>
        internal static Type TypeOf(Java.Lang.Class javaClass)
        {
            return javaClass?.Type;
        }

        internal static FragmentManagerCore FragmentManagerCoreOrNull(this Activity activity)
        {
            return Android.App.FragmentManager.CoreOf(activity);
        }
    }
}
