// Stands in for Android.Support.V4.App.Fragment (support-fragment library): lifecycle driven by its FragmentManager.
using System;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using AndroidStandIn;

namespace Android.Support.V4.App
{
    using View = Android.Views.View;

    public partial class Fragment : Java.Lang.Object, IHostedFragment
    {
        internal readonly FragmentRecord StandInRecord;
        private FragmentManager _childManager;
        private Bundle _arguments;

        public Fragment()
        {
            StandInRecord = new FragmentRecord(this);
        }

        public Fragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            StandInRecord = new FragmentRecord(this);
        }

        FragmentRecord IHostedFragment.Record => StandInRecord;

        // ---- state ----

        public Bundle Arguments
        {
            get => _arguments;
            set => _arguments = value;
        }

        public FragmentActivity Activity => StandInRecord.Activity as FragmentActivity;

        public Context Context => StandInRecord.Activity;

        public View View => StandInRecord.View;

        public bool IsAdded => StandInRecord.IsAdded;

        public bool IsVisible => StandInRecord.IsVisible;

        public bool IsHidden => StandInRecord.Hidden;

        public bool IsDetached => StandInRecord.Detached;

        public bool IsRemoving => StandInRecord.Removing;

        public bool IsResumed => StandInRecord.State == FragState.Resumed;

        public bool IsInLayout => StandInRecord.FromLayout;

        public bool IsStateSaved => false;

        public string Tag => StandInRecord.Tag;

        public int Id => StandInRecord.Id;

        public bool RetainInstance
        {
            get => StandInRecord.RetainInstance;
            set => StandInRecord.RetainInstance = value;
        }

        public bool HasOptionsMenu => StandInRecord.HasOptionsMenu;

        public bool IsMenuVisible => StandInRecord.MenuVisible;

        public bool UserVisibleHint { get; set; } = true;

        public Fragment ParentFragment => StandInRecord.Manager?.Parent as Fragment;

        public FragmentManager FragmentManager => StandInRecord.Manager == null ? null : FragmentManager.For(StandInRecord.Manager);

        public FragmentManager ChildFragmentManager
        {
            get
            {
                if (_childManager == null)
                {
                    _childManager = FragmentManager.For(StandInRecord.GetChildCore());
                }
                return _childManager;
            }
        }

        public Fragment TargetFragment => StandInRecord.TargetFragment as Fragment;

        public int TargetRequestCode => StandInRecord.TargetRequestCode;

        public virtual void SetTargetFragment(Fragment fragment, int requestCode)
        {
            StandInRecord.TargetFragment = fragment;
            StandInRecord.TargetRequestCode = requestCode;
        }

        public Android.Content.Res.Resources Resources => RequireContext().Resources;

        public LayoutInflater LayoutInflater => LayoutInflater.From(RequireContext());

        public FragmentActivity RequireActivity()
        {
            var activity = Activity;
            if (activity == null)
            {
                throw new Java.Lang.IllegalStateException("Fragment " + this + " not attached to an activity.");
            }
            return activity;
        }

        public Context RequireContext()
        {
            var context = Context;
            if (context == null)
            {
                throw new Java.Lang.IllegalStateException("Fragment " + this + " not attached to a context.");
            }
            return context;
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
            FragmentHooks.StartIntentSenderForResult(RequireActivity(), this, intent, requestCode, fillInIntent);
        }

        public void RequestPermissions(string[] permissions, int requestCode)
        {
            RequireActivity();
            FragmentHooks.RequestPermissions(this, permissions, requestCode);
        }

        public bool ShouldShowRequestPermissionRationale(string permission)
        {
            return false;
        }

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

        public virtual void OnAttachFragment(Fragment childFragment)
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

        public virtual void OnActivityResult(int requestCode, int resultCode, Intent data)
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

        // ---- the engine's calls (internal virtual so DialogFragment can add its dialog) ----

        internal virtual void StandInPerformAttach(Context context)
        {
            OnAttach(context);
            (ParentFragment)?.OnAttachFragment(this);
        }

        internal virtual void StandInPerformCreate(Bundle savedInstanceState)
        {
            OnCreate(savedInstanceState);
        }

        internal virtual View StandInPerformCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return OnCreateView(inflater, container, savedInstanceState);
        }

        internal virtual void StandInPerformViewCreated(View view, Bundle savedInstanceState)
        {
            OnViewCreated(view, savedInstanceState);
        }

        internal virtual void StandInPerformActivityCreated(Bundle savedInstanceState)
        {
            OnActivityCreated(savedInstanceState);
            OnViewStateRestored(savedInstanceState);
        }

        internal virtual void StandInPerformStart()
        {
            OnStart();
        }

        internal virtual void StandInPerformResume()
        {
            OnResume();
        }

        internal virtual void StandInPerformPause()
        {
            OnPause();
        }

        internal virtual void StandInPerformStop()
        {
            OnStop();
        }

        internal virtual void StandInPerformDestroyView()
        {
            OnDestroyView();
        }

        internal virtual void StandInPerformDestroy()
        {
            OnDestroy();
            if (!StandInRecord.RetainInstance)
            {
                Android.Arch.Lifecycle.ViewModelProviders.Clear(this);
            }
        }

        internal virtual void StandInPerformDetach()
        {
            OnDetach();
        }

        void IHostedFragment.PerformAttach(Context context) => StandInPerformAttach(context);
        void IHostedFragment.PerformCreate(Bundle savedInstanceState) => StandInPerformCreate(savedInstanceState);
        View IHostedFragment.PerformCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => StandInPerformCreateView(inflater, container, savedInstanceState);
        void IHostedFragment.PerformViewCreated(View view, Bundle savedInstanceState) => StandInPerformViewCreated(view, savedInstanceState);
        void IHostedFragment.PerformActivityCreated(Bundle savedInstanceState) => StandInPerformActivityCreated(savedInstanceState);
        void IHostedFragment.PerformStart() => StandInPerformStart();
        void IHostedFragment.PerformResume() => StandInPerformResume();
        void IHostedFragment.PerformPause() => StandInPerformPause();
        void IHostedFragment.PerformStop() => StandInPerformStop();
        void IHostedFragment.PerformDestroyView() => StandInPerformDestroyView();
        void IHostedFragment.PerformDestroy() => StandInPerformDestroy();
        void IHostedFragment.PerformDetach() => StandInPerformDetach();
        void IHostedFragment.PerformHiddenChanged(bool hidden) => OnHiddenChanged(hidden);
        void IHostedFragment.PerformCreateOptionsMenu(IMenu menu, MenuInflater inflater) => OnCreateOptionsMenu(menu, inflater);
        void IHostedFragment.PerformPrepareOptionsMenu(IMenu menu) => OnPrepareOptionsMenu(menu);
        bool IHostedFragment.PerformOptionsItemSelected(IMenuItem item) => OnOptionsItemSelected(item);
        void IHostedFragment.PerformActivityResult(int requestCode, int resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);
        void IHostedFragment.PerformRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) => OnRequestPermissionsResult(requestCode, permissions, grantResults);
    }
}
