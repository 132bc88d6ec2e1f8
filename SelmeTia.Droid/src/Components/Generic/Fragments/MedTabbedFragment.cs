using System.Collections.Generic;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Support.V4.View;
using Android.Views;

namespace SelmeTia.Droid.Components.Generic.Fragments
{
    /// <summary>
    /// A screen of pages with tabs: a ViewPager (id pager) whose pages are the fragments the subclass makes,
    /// with a TabLayout (id tab_layout) showing their titles.
    /// </summary>
    public abstract class MedTabbedFragment : DataFragment
    {
        /// <summary>
        /// Argument: the page shown first.
        /// </summary>
        public const string KEY_START_PAGE = "key_start_page";

        /// <summary>
        /// Pages the pager has instantiated, keyed by position. InstantiateItem adds entries, and
        /// DestroyItem and OnDestroyView remove them.
        /// </summary>
        private readonly Dictionary<int, Fragment> _registeredFragments = new Dictionary<int, Fragment>();

        public ViewPager Pager { get; protected set; }

        public abstract int NrOfPages { get; }

        public abstract Fragment CreateNewFragment(int page);

        public abstract string GetTitle(int page);

        /// <summary>
        /// Creates a T whose arguments carry the start page, which InitTabs reads back.
        /// </summary>
        public static T NewInstance<T>(int startPage) where T : MedTabbedFragment, new()
        {
            var fragment = new T
            {
                Arguments = new Bundle()
            };
            fragment.Arguments.PutInt(KEY_START_PAGE, startPage);
            return fragment;
        }

        /// <summary>
        /// The fragment that the pager shows (or keeps) for the page; null when it has not been made.
        /// </summary>
        public Fragment RegisteredFragment(int page)
        {
            return _registeredFragments.TryGetValue(page, out var fragment) ? fragment : null;
        }

        /// <summary>
        /// Sets up the pager and its tabs in the view, and shows the start page of the arguments.
        /// </summary>
        protected void InitTabs(View view)
        {
            Pager = view.FindViewById<ViewPager>(Resource.Id.pager);
            // The child fragment manager is used because the pages are nested inside this
            // fragment.
            Pager.Adapter = new TabsAdapter(this, ChildFragmentManager);
            // A limit of NrOfPages covers all other pages, so pages are kept rather than destroyed
            // when scrolled away. RegisteredFragment keeps returning them while the view lives.
            Pager.OffscreenPageLimit = NrOfPages;

            var tabLayout = view.FindViewById<TabLayout>(Resource.Id.tab_layout);
            // The tab layout is optional; without it only the pager is shown.
            tabLayout?.SetupWithViewPager(Pager);

            // Missing arguments or key give 0. A start page that is negative or not below
            // NrOfPages is ignored and page 0 stays. Page 0 needs no change.
            var startPage = Arguments?.GetInt(KEY_START_PAGE, 0) ?? 0;
            if (startPage > 0 && startPage < NrOfPages)
            {
                Pager.CurrentItem = startPage;
            }
        }

        protected override void OnDatabaseConnected()
        {
            // The pages are data fragments themselves and load their own data.
        }

        public override void OnDestroyView()
        {
            // Pages register again when a new view builds a new pager, so entries from the old
            // view must not linger.
            _registeredFragments.Clear();
            base.OnDestroyView();
        }

        class TabsAdapter : FragmentPagerAdapter
        {
            private readonly MedTabbedFragment _owner;

            public TabsAdapter(MedTabbedFragment owner, FragmentManager fragmentManager) : base(fragmentManager)
            {
                _owner = owner;
            }

            public override int Count => _owner.NrOfPages;

            public override Fragment GetItem(int position)
            {
                return _owner.CreateNewFragment(position);
            }

            public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
            {
                // The base returns a fragment already held by the manager (for example after
                // restore) instead of calling GetItem. Registering here covers both new and
                // restored pages.
                var item = base.InstantiateItem(container, position);
                if (item is Fragment fragment)
                {
                    _owner._registeredFragments[position] = fragment;
                }

                return item;
            }

            public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object)
            {
                _owner._registeredFragments.Remove(position);
                base.DestroyItem(container, position, @object);
            }

            public override Java.Lang.ICharSequence GetPageTitleFormatted(int position)
            {
                // GetTitle is asked once per position and wrapped as a Java string for the tab
                // layout.
                return new Java.Lang.String(_owner.GetTitle(position));
            }
        }
    }
}
