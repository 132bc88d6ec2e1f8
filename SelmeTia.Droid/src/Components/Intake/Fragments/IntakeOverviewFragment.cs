/*
 * Hosts the intake screen as a tabbed pager with schedule, medicines and moments tabs, and sets up
 * the toolbar. Its floating action button changes icon, visibility and click action to match the
 * current tab. CreateNewFragment builds tab fragments on demand, and RegisteredFragment looks them
 * up by the tab id constants. SetInitialTab stores a static tab id that the next view creation
 * applies. Results with request code 2 or 14 are passed on to the medicines tab.
 */
using Android.Support.V4.App;
using Android.Support.V4.View;
using Android.Support.Design.Widget;
using Android.OS;
using Android.Views;
using Android.Widget;
using SupportFragment = Android.Support.V4.App.Fragment;
using System.Collections.Generic;
using SelmeTia.Models.UserDB;
using Android.Content;
using SelmeTia.Droid.Components.Medicine.Activities;
using SelmeTia.Droid.Helpers;
using Android.App;
using Android.Preferences;
using Android.Support.V7.App;
using SelmeTia.Models.MedicineDB;
using Android.Text;
using SelmeTia.Droid.Components.Intake.Activities;
using SelmeTia.Droid.Components.Generic.Activities;
using SelmeTia.Droid.Components.Generic.Fragments;
using SelmeTia.Droid.Components.Medicine.Fragments;
using SelmeTia.Models;

namespace SelmeTia.Droid.Components.Intake.Fragments
{
	public class IntakeOverviewFragment : MedTabbedFragment, ViewPager.IOnPageChangeListener
	{
		private ListView _InnamemomentListView;

		/// <summary>
		/// Tab ids double as pager positions: 0 is schedule, 1 is medicines, 2 is moments.
		/// </summary>
		public const int INTAKE_HISTORY_TAB_ID = 0;

		public const int INTAKE_OVERVIEW_TAB_ID = 2;

		public const int MEDICINES_TAB_ID = 1;

		private FloatingActionButton Fab;

		public View view;

		/// <summary>
		/// Static and shared by all instances; each new instance resets it to false.
		/// </summary>
		public static bool DataSetChanged;

		public static Product NewProduct;

		/// <summary>
		/// Casts the fragment registered at that position. A null result passes through, while a
		/// fragment of another type throws InvalidCastException.
		/// </summary>
		private IntakeMomentsFragment intakeMomentsFragment => (IntakeMomentsFragment)RegisteredFragment(INTAKE_OVERVIEW_TAB_ID);

		public IntakeScheduleFragment scheduleFragment => (IntakeScheduleFragment)RegisteredFragment(INTAKE_HISTORY_TAB_ID);

		public MyProductsFragment medicinesFragment => (MyProductsFragment)RegisteredFragment(MEDICINES_TAB_ID);

		/// <summary>
		/// Static and only written by SetInitialTab, so every later instance also opens on the last
		/// tab set.
		/// </summary>
		private static int InitialItem;

		public IntakeOverviewFragment()
			: base()
		{
			DataSetChanged = false;
		}

		public override void OnCreate(Bundle savedInstanceState) => base.OnCreate(savedInstanceState);

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			this.view = inflater.Inflate(Resource.Layout.fragment_intake_overview, container, false);

			var parentActivity = (AppCompatActivity)Activity;
			parentActivity.SetSupportActionBar(this.view.FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar));

			// The up button is shown only when the host is not SelmeTiaActivity.
			if (!(Activity is SelmeTiaActivity))
			{
				parentActivity.SupportActionBar.SetDisplayHomeAsUpEnabled(true);
				parentActivity.SupportActionBar.SetHomeButtonEnabled(true);
			}

			parentActivity.SupportActionBar.SetTitle(Resource.String.intake_page_title);

			// Initialize the Tabs
			InitTabs(this.view);

			// The pager starts at position 0, so only other tabs need an explicit move.
			if (InitialItem != INTAKE_HISTORY_TAB_ID)
			{
				Pager.CurrentItem = InitialItem;
			}

			Pager.SetOnPageChangeListener(this);

			// Initialize floating action button.
			Fab = this.view.FindViewById<FloatingActionButton>(Resource.Id.fab);
			Fab.Click += FabClicked;

			// SetFab sets the icon and logs the view event for the starting tab. Hide then makes
			// the button start hidden on every tab until a page selection shows it.
			SetFab(Pager.CurrentItem);
			Fab.Hide();

			return this.view;
		}

		public override int NrOfPages => 2;

		public override SupportFragment CreateNewFragment(int page)
		{
			switch (page)
			{
				case INTAKE_HISTORY_TAB_ID:
					IntakeScheduleFragment fragmentHistory = IntakeScheduleFragment.NewInstance();
					fragmentHistory.Arguments = new Bundle();
					fragmentHistory.Arguments.PutString("title", GetString(Resource.String.schedule_title));
					fragmentHistory.Arguments.PutBoolean("schedule", false);
					return fragmentHistory;
				case INTAKE_OVERVIEW_TAB_ID:
					IntakeMomentsFragment fragment = IntakeMomentsFragment.NewInstance();
					fragment.Arguments = new Bundle();
					fragment.Arguments.PutString("title", GetString(Resource.String.intake_title));
					return fragment;
				case MEDICINES_TAB_ID:
					return new MyProductsFragment();
				// Any position without its own case gets a moments fragment.
				default:
					IntakeMomentsFragment fragmentDefault = IntakeMomentsFragment.NewInstance();
					fragmentDefault.Arguments = new Bundle();
					fragmentDefault.Arguments.PutString("title", GetString(Resource.String.intake_title));
					return fragmentDefault;
			}
		}

		public override string GetTitle(int page)
		{
			switch (page)
			{
				case INTAKE_HISTORY_TAB_ID:
					return GetString(Resource.String.schedule_title);
				case INTAKE_OVERVIEW_TAB_ID:
					return GetString(Resource.String.intake_title);
				// Any position other than 0 and 2 gets the medicines title.
				default:
					return GetString(Resource.String.medicines_title);
			}
		}

		public override void OnActivityResult(int requestCode, int resultCode, Intent data)
		{
			// Only request codes 2 and 14 reach the medicines tab. Other results are dropped, and
			// nothing is forwarded when that tab has no registered fragment.
			if (requestCode == 2 || requestCode == 14)
			{
				medicinesFragment?.OnActivityResult(requestCode, resultCode, data);
			}
		}

		private void FabClicked(object sender, System.EventArgs e)
		{
			if (Pager.CurrentItem == INTAKE_HISTORY_TAB_ID)
			{
				Intent newIntakeIntent = new Intent(Activity, typeof(IntakeOverviewActivity));
				// Started from the activity, so the result goes to the activity's
				// OnActivityResult, not this fragment's.
				Activity.StartActivityForResult(newIntakeIntent, 0);
			}
			if (Pager.CurrentItem == INTAKE_OVERVIEW_TAB_ID)
			{
				Fb.Log("intake_moments_add_new");

				Intent intent = new Intent(Activity, typeof(IntakeDetailsActivity));
				Activity.StartActivityForResult(intent, 0);
			}
		}

		public static void SetInitialTab(int tabId)
		{
			InitialItem = tabId;
		}

		public void SwitchTab(int tabId)
		{
			// ViewPager must be changed on the UI thread, so posting the change there lets this be
			// called from a background thread.
			Activity.RunOnUiThread(() => Pager.SetCurrentItem(tabId, true));
		}

		/// <summary>
		/// Sorts intakes by their earliest moment, computed as Hour * 100 + Minute: 8:05 gives 805
		/// and 13:30 gives 1330, so 8:05 comes first. The order is correct because minutes stay
		/// below 100.
		/// </summary>
		private List<SelmeTia.Models.UserDB.Intake> GetIntakes()
		{
			List<SelmeTia.Models.UserDB.Intake> intakes = SelmeTia.Models.UserDB.Intake.GetAll();
			intakes.Sort(
				(i1, i2) =>
				{
					IntakeMoment earliest1 = i1.GetEarliest();
					IntakeMoment earliest2 = i2.GetEarliest();

					int abs1 = earliest1.Hour * 100 + earliest1.Minute;
					int abs2 = earliest2.Hour * 100 + earliest2.Minute;

					return abs1.CompareTo(abs2);
				}
			);
			return intakes;
		}


		public void OnPageScrollStateChanged(int state)
		{
		}

		public void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels)
		{
		}

		public void OnPageSelected(int position)
		{
			SetFab(position);
		}

		private void SetFab(int position)
		{
			// Positions without a case leave the button unchanged.
			switch (position)
			{
				case INTAKE_HISTORY_TAB_ID:
					AnalyticsSDkHelper.Instance.LogEvent($"{Tags.INTAKE}_{Tags.SCHEMA}_{Tags.VIEW}");
					Fab.SetImageResource(Resource.Drawable.ic_history_black_24dp);
					Fab.Hide();
					break;
				case INTAKE_OVERVIEW_TAB_ID:
					Fab.SetImageResource(Resource.Drawable.ic_add_circle_black_24dp);
					Fab.Show();
					break;
				case MEDICINES_TAB_ID:
					AnalyticsSDkHelper.Instance.LogEvent($"{Tags.MEDICINE}_{Tags.VIEW}");
					Fab.Hide();
					break;
			}
		}
	}
}
