// Stands in for Android.Support.V4.App.FragmentPagerAdapter and FragmentStatePagerAdapter: pages that are fragments.
using System;
using System.Collections.Generic;
using Android.Runtime;
using Android.Views;

namespace Android.Support.V4.App
{
    using View = Android.Views.View;

    /// <summary>Keeps every page's fragment in the manager (detached when off screen), tagged "android:switcher:{pager id}:{item id}".</summary>
    public abstract partial class FragmentPagerAdapter : Android.Support.V4.View.PagerAdapter
    {
        private readonly FragmentManager _fragmentManager;
        private Fragment _currentPrimaryItem;

        protected FragmentPagerAdapter(FragmentManager fm)
        {
            _fragmentManager = fm;
        }

        protected FragmentPagerAdapter(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public abstract Fragment GetItem(int position);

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
            if (container.Id == View.NoId)
            {
                throw new Java.Lang.IllegalStateException("ViewPager with adapter " + this + " requires a view id");
            }
        }

        public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
        {
            long itemId = GetItemId(position);
            string name = MakeFragmentName(container.Id, itemId);
            var transaction = _fragmentManager.BeginTransaction();
            var fragment = _fragmentManager.FindFragmentByTag(name);
            if (fragment != null)
            {
                transaction.Attach(fragment);
            }
            else
            {
                fragment = GetItem(position);
                transaction.AddInto(container, fragment, name);
            }
            bool primary = fragment == _currentPrimaryItem
                || (_currentPrimaryItem == null && container is Android.Support.V4.View.ViewPager pager && pager.CurrentItem == position);
            fragment.SetMenuVisibility(primary);
            fragment.UserVisibleHint = primary;
            if (primary)
            {
                _currentPrimaryItem = fragment;
            }
            transaction.CommitNowAllowingStateLoss();
            return fragment;
        }

        public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object)
        {
            if (@object is Fragment fragment)
            {
                _fragmentManager.BeginTransaction().Detach(fragment).CommitNowAllowingStateLoss();
                if (fragment == _currentPrimaryItem)
                {
                    _currentPrimaryItem = null;
                }
            }
        }

        public override void SetPrimaryItem(ViewGroup container, int position, Java.Lang.Object @object)
        {
            var fragment = @object as Fragment;
            if (fragment != _currentPrimaryItem)
            {
                if (_currentPrimaryItem != null)
                {
                    _currentPrimaryItem.SetMenuVisibility(false);
                    _currentPrimaryItem.UserVisibleHint = false;
                }
                if (fragment != null)
                {
                    fragment.SetMenuVisibility(true);
                    fragment.UserVisibleHint = true;
                }
                _currentPrimaryItem = fragment;
            }
        }

        public override void FinishUpdate(ViewGroup container)
        {
            _fragmentManager.ExecutePendingTransactions();
        }

        public override bool IsViewFromObject(View view, Java.Lang.Object @object)
        {
            return @object is Fragment fragment && fragment.View == view;
        }
    }

    /// <summary>Keeps only the pages on screen: a page's fragment is removed when the pager destroys it and made again by GetItem.</summary>
    public abstract partial class FragmentStatePagerAdapter : Android.Support.V4.View.PagerAdapter
    {
        private readonly FragmentManager _fragmentManager;
        private readonly List<Fragment> _fragments = new List<Fragment>();
        private Fragment _currentPrimaryItem;

        protected FragmentStatePagerAdapter(FragmentManager fm)
        {
            _fragmentManager = fm;
        }

        protected FragmentStatePagerAdapter(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public abstract Fragment GetItem(int position);

        public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
        {
            if (_fragments.Count > position && _fragments[position] != null)
            {
                return _fragments[position];
            }
            var fragment = GetItem(position);
            bool primary = container is Android.Support.V4.View.ViewPager pager && pager.CurrentItem == position && _currentPrimaryItem == null;
            fragment.SetMenuVisibility(primary);
            fragment.UserVisibleHint = primary;
            if (primary)
            {
                _currentPrimaryItem = fragment;
            }
            while (_fragments.Count <= position)
            {
                _fragments.Add(null);
            }
            _fragments[position] = fragment;
            _fragmentManager.BeginTransaction().AddInto(container, fragment, null).CommitNowAllowingStateLoss();
            return fragment;
        }

        public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object)
        {
            if (@object is Fragment fragment)
            {
                if (position < _fragments.Count)
                {
                    _fragments[position] = null;
                }
                if (fragment == _currentPrimaryItem)
                {
                    _currentPrimaryItem = null;
                }
                _fragmentManager.BeginTransaction().Remove(fragment).CommitNowAllowingStateLoss();
            }
        }

        public override void SetPrimaryItem(ViewGroup container, int position, Java.Lang.Object @object)
        {
            var fragment = @object as Fragment;
            if (fragment != _currentPrimaryItem)
            {
                if (_currentPrimaryItem != null)
                {
                    _currentPrimaryItem.SetMenuVisibility(false);
                    _currentPrimaryItem.UserVisibleHint = false;
                }
                if (fragment != null)
                {
                    fragment.SetMenuVisibility(true);
                    fragment.UserVisibleHint = true;
                }
                _currentPrimaryItem = fragment;
            }
        }

        public override void FinishUpdate(ViewGroup container)
        {
            _fragmentManager.ExecutePendingTransactions();
        }

        public override bool IsViewFromObject(View view, Java.Lang.Object @object)
        {
            return @object is Fragment fragment && fragment.View == view;
        }
    }
}
