/*
 * Lists the tour entries of the more-menu: a walkthrough of the intake overview, one of the
 * profile, and a link to the YouTube channel. OnCreateView only sets up an empty vertical
 * RecyclerView. The items and their SimpleMoreMenuAdapter are created in OnDatabaseConnected, so
 * the list stays empty until that runs.
 */
using Android.OS;
using Android.Views;
using SelmeTia.Droid.Components.Generic.Fragments;
using SelmeTia.Droid.Components.More;
using SelmeTia.Droid.Helpers;
using Android.Support.V7.Widget;
using System.Collections.Generic;
using Android.Content;

namespace SelmeTia.Droid.Fragments
{
	public class TourFragment : DataFragment
	{
		private RecyclerView recyclerViewMenu;
		private SimpleMoreMenuAdapter adapter;

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			// Inflated with no parent, so no layout parameters from a container are applied to the
			// root view.
			View v = inflater.Inflate(Resource.Layout.fragment_more_menu, null, false);
			recyclerViewMenu = v.FindViewById<RecyclerView>(Resource.Id.recyclerViewMenu);

			var layoutManager = new LinearLayoutManager(Context);
			layoutManager.Orientation = LinearLayoutManager.Vertical;
			recyclerViewMenu.SetLayoutManager(layoutManager);
			return v;
		}

		protected override void OnDatabaseConnected()
		{
			// Each item holds a title, no second value, an icon, and the target that decides what
			// a tap starts.
			List<MoreMenuItem> NormalMenuItems = new List<MoreMenuItem>
			{
				new MoreMenuItem(Activity.GetString(Resource.String.more_tour_overview), null, Resource.Drawable.fade_repeat_white_24px, MoreMenuItem.MenuItemTarget.StartIntakeTour),
				new MoreMenuItem(Activity.GetString(Resource.String.more_tour_profile), null, Resource.Drawable.account_box_white_24px, MoreMenuItem.MenuItemTarget.StartProfileTour),
				new MoreMenuItem(Activity.GetString(Resource.String.more_selmetia_youtube), null, Resource.Drawable.youtube, MoreMenuItem.MenuItemTarget.GoToYoutube),
			};

			// The three items form a single list under the tour heading, shown in the simple menu
			// style.
			MoreMenuItemList NormalList = new MoreMenuItemList(Activity.GetString(Resource.String.more_tour), NormalMenuItems, MoreMenuItemList.MenuType.Simple);

			adapter = new SimpleMoreMenuAdapter(Context, this, NormalList);
			recyclerViewMenu.SetAdapter(adapter);
		}
	}
}
