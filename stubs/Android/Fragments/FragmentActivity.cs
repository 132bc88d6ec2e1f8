// Stands in for Android.Support.V4.App.FragmentActivity: an Activity that drives its support fragments' lifecycle.
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using AndroidStandIn;

namespace Android.Support.V4.App
{
    using View = Android.Views.View;

    public partial class FragmentActivity : Activity
    {
        private FragmentManager _supportFragmentManager;

        public FragmentActivity()
        {
        }

        public FragmentActivity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public virtual FragmentManager SupportFragmentManager
        {
            get
            {
                if (_supportFragmentManager == null)
                {
                    _supportFragmentManager = Android.Support.V4.App.FragmentManager.For(new FragmentManagerCore(this, null));
                }
                return _supportFragmentManager;
            }
        }

        internal FragmentManagerCore SupportCoreOrNull => _supportFragmentManager?.StandInCore;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SupportFragmentManager.Dispatch("create");
        }

        protected override void OnStart()
        {
            base.OnStart();
            SupportFragmentManager.Dispatch("start");
        }

        protected override void OnResume()
        {
            base.OnResume();
            SupportFragmentManager.Dispatch("resume");
        }

        protected override void OnPause()
        {
            SupportFragmentManager.Dispatch("pause");
            base.OnPause();
        }

        protected override void OnStop()
        {
            SupportFragmentManager.Dispatch("stop");
            base.OnStop();
        }

        protected override void OnDestroy()
        {
            SupportFragmentManager.Dispatch("destroy");
            base.OnDestroy();
            if (IsFinishing)
            {
                // ViewModels are cleared here only when the activity is finishing; the support
                // library's FragmentActivity clears its ViewModelStore on any destroy that is not
                // a configuration change, and it calls base.OnDestroy before dispatching destroy
                // to the fragments.
                Android.Arch.Lifecycle.ViewModelProviders.Clear(this);
            }
        }

        /// <summary>Pops the support back stack first (then the framework one); only when both are empty does the activity go back.</summary>
        public override void OnBackPressed()
        {
            if (_supportFragmentManager != null && _supportFragmentManager.PopBackStackImmediate())
            {
                return;
            }
            var framework = Android.App.FragmentManager.CoreOf(this);
            if (framework != null && framework.PopImmediate(null, -1, 0))
            {
                return;
            }
            base.OnBackPressed();
        }

        /// <summary>Results of activities a fragment started go to that fragment.</summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            if (FragmentHooks.DeliverActivityResult(this, requestCode, resultCode, data))
            {
                return;
            }
            base.OnActivityResult(requestCode, resultCode, data);
        }

        public virtual void SupportInvalidateOptionsMenu()
        {
            InvalidateOptionsMenu();
        }

        public virtual void OnAttachFragment(Fragment fragment)
        {
        }

        public virtual void StartActivityFromFragment(Fragment fragment, Intent intent, int requestCode)
        {
            FragmentHooks.StartActivityForResult(this, fragment, intent, requestCode, null);
        }
    }
}
