using Android.Content;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using SelmeTia.Droid.Components.Generic.Fragments;
using SelmeTia.Droid.Helpers;

namespace SelmeTia.Droid.Components.More.MoreMenu
{
    /// <summary>
    /// One segment of the More menu (a title and its items); a tap on an item does what the item stands for.
    /// </summary>
    public class SimpleMenuFragment : DataFragment
    {
        private const string KEY_SEGMENT = "segment";
        private const string KEY_PAGE_NAME = "page_name";

        private TextView txtMenuTitle;
        private RecyclerView recyclerViewMenu;
        private MoreMenuItemList menuList;

        public static SimpleMenuFragment NewInstance(MoreMenuHelper.MoreMenuSegment segment, string pageName)
        {
            var fragment = new SimpleMenuFragment();
            fragment.Arguments = new Bundle();
            fragment.Arguments.PutInt(KEY_SEGMENT, (int)segment);
            fragment.Arguments.PutString(KEY_PAGE_NAME, pageName);
            return fragment;
        }

        public MoreMenuHelper.MoreMenuSegment Segment => (MoreMenuHelper.MoreMenuSegment)(Arguments?.GetInt(KEY_SEGMENT, 0) ?? 0);

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_simple_menu, container, false);

            txtMenuTitle = view.FindViewById<TextView>(Resource.Id.txtMenuTitle);
            recyclerViewMenu = view.FindViewById<RecyclerView>(Resource.Id.recyclerViewMenu);
            var layoutManager = new LinearLayoutManager(Context);
            layoutManager.Orientation = LinearLayoutManager.Vertical;
            recyclerViewMenu.SetLayoutManager(layoutManager);

            return view;
        }

        protected override void OnDatabaseConnected()
        {
            if (menuList == null)
            {
                SetMenuContent();
            }
        }

        /// <summary>
        /// Builds the items of this segment again, so they show the current state (modules on or off, the API in use).
        /// </summary>
        public void SetMenuContent()
        {
            if (Context == null || recyclerViewMenu == null)
                return;

            menuList = MoreMenuHelper.Instance.GetSegment(Context, Segment, Arguments?.GetString(KEY_PAGE_NAME) ?? "more_menu");

            txtMenuTitle.Text = menuList.MenuTitle;
            View.Visibility = menuList.MenuItems.Count == 0 ? ViewStates.Gone : ViewStates.Visible;

            recyclerViewMenu.SetAdapter(new SimpleMoreMenuAdapter(Context, this, menuList));
        }

        /// <summary>
        /// Turns the developer options on or off; the More menu then shows or hides their segment.
        /// </summary>
        public void ActivateDeveloperOptions(bool activate)
        {
            MoreMenuHelper.Instance.SetDevOptions(Context, activate);

            Toast.MakeText(Context, activate ? "Developer options zijn geactiveerd." : "Developer options zijn gedeactiveerd.", ToastLength.Short).Show();

            var moreMenu = ParentFragment as MoreMenuFragment;
            if (moreMenu != null)
            {
                moreMenu.SetMenuContent();
            }
            else
            {
                SetMenuContent();
            }
        }

        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            if (requestCode == MoreMenuItemList.MORE_MENU_UPDATE)
            {
                SetMenuContent();
            }
        }
    }
}
