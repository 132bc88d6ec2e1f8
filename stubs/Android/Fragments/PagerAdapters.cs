// Stands in for Android.Support.V4.App.FragmentPagerAdapter and FragmentStatePagerAdapter: pages that are fragments.
using System;
using System.Collections.Generic;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Views;

namespace Android.Support.V4.App
{
    /// <summary>Keeps every page's fragment in the manager (detached when off screen), tagged "android:switcher:{pager id}:{item id}".</summary>
    public abstract partial class FragmentPagerAdapter : AndroidStandIn.FragmentPagerAdapterBase
    {
        protected FragmentPagerAdapter(FragmentManager fm) : base(fm)
        {
        }

        protected FragmentPagerAdapter(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public virtual long GetItemId(int position)
        {
            return position;
        }

        private static string MakeFragmentName(int viewId, long id)
        {
            return "android:switcher:" + viewId + ":" + id;
        }

        public override void StartUpdate(ViewGroup container)
        {
            if (container.Id == Android.Views.View.NoId)
            {
                throw new Java.Lang.IllegalStateException("ViewPager with adapter " + this + " requires a view id");
            }
        }

        public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
        {
            long itemId = GetItemId(position);
            string name = MakeFragmentName(container.Id, itemId);
            var transaction = StandInManager.BeginTransaction();
            var fragment = StandInManager.FindFragmentByTag(name);
            if (fragment != null)
            {
                transaction.Attach(fragment);
            }
            else
            {
                fragment = GetItem(position);
                transaction.AddInto(container, fragment, name);
            }
            // Android's FragmentPagerAdapter sets every newly instantiated page to hidden menu and
            // false visible hint and leaves the primary page to SetPrimaryItem, while this stub
            // may mark the current page primary here.
            MarkPrimary(fragment, fragment == StandInPrimary || (StandInPrimary == null && IsCurrent(container, position)));
            // Each transaction is committed at once here, whereas Android gathers them in one
            // transaction that FinishUpdate commits.
            transaction.CommitNowAllowingStateLoss();
            return fragment;
        }

        public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object)
        {
            if (@object is Fragment fragment)
            {
                StandInManager.BeginTransaction().Detach(fragment).CommitNowAllowingStateLoss();
                if (fragment == StandInPrimary)
                {
                    StandInPrimary = null;
                }
            }
        }
    }

    /// <summary>Keeps only the pages on screen: a page's fragment is removed when the pager destroys it and made again by GetItem.</summary>
    public abstract partial class FragmentStatePagerAdapter : AndroidStandIn.FragmentPagerAdapterBase
    {
        private readonly List<Fragment> _fragments = new List<Fragment>();

        protected FragmentStatePagerAdapter(FragmentManager fm) : base(fm)
        {
        }

        protected FragmentStatePagerAdapter(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
        {
            if (_fragments.Count > position && _fragments[position] != null)
            {
                return _fragments[position];
            }
            var fragment = GetItem(position);
            MarkPrimary(fragment, IsCurrent(container, position) && StandInPrimary == null);
            while (_fragments.Count <= position)
            {
                _fragments.Add(null);
            }
            _fragments[position] = fragment;
            StandInManager.BeginTransaction().AddInto(container, fragment, null).CommitNowAllowingStateLoss();
            return fragment;
        }

        public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object)
        {
            if (@object is Fragment fragment)
            {
                if (position < _fragments.Count)
                {
                    // No saved state of the fragment is kept, so a page made again by GetItem
                    // starts fresh, unlike Android's FragmentStatePagerAdapter, which saves each
                    // fragment's state and gives it back.
                    _fragments[position] = null;
                }
                if (fragment == StandInPrimary)
                {
                    StandInPrimary = null;
                }
                StandInManager.BeginTransaction().Remove(fragment).CommitNowAllowingStateLoss();
            }
        }
    }
}

namespace AndroidStandIn
{
    /// <summary>What both fragment pager adapters share: the manager, the primary page (its menu shown, visible hint set).</summary>
    public abstract partial class FragmentPagerAdapterBase : Android.Support.V4.View.PagerAdapter
    {
        internal readonly FragmentManager StandInManager;
        internal Fragment StandInPrimary;

        internal FragmentPagerAdapterBase(FragmentManager fm)
        {
            StandInManager = fm;
        }

        internal FragmentPagerAdapterBase(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public abstract Fragment GetItem(int position);

        internal static bool IsCurrent(ViewGroup container, int position)
        {
            return container is Android.Support.V4.View.ViewPager pager && pager.CurrentItem == position;
        }

        /// <summary>A new page: its menu and visible hint as primary or not; the primary one is kept.</summary>
        internal void MarkPrimary(Fragment fragment, bool primary)
        {
            fragment.SetMenuVisibility(primary);
            fragment.UserVisibleHint = primary;
            if (primary)
            {
                StandInPrimary = fragment;
            }
        }

        public override void SetPrimaryItem(ViewGroup container, int position, Java.Lang.Object @object)
        {
            var fragment = @object as Fragment;
            if (fragment != StandInPrimary)
            {
                if (StandInPrimary != null)
                {
                    StandInPrimary.SetMenuVisibility(false);
                    StandInPrimary.UserVisibleHint = false;
                }
                if (fragment != null)
                {
                    fragment.SetMenuVisibility(true);
                    fragment.UserVisibleHint = true;
                }
                StandInPrimary = fragment;
            }
        }

        public override void FinishUpdate(ViewGroup container)
        {
            StandInManager.ExecutePendingTransactions();
        }

        public override bool IsViewFromObject(Android.Views.View view, Java.Lang.Object @object)
        {
            return @object is Fragment fragment && fragment.View == view;
        }
    }
}
