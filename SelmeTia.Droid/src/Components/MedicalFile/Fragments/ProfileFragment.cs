/*
 * Hosts a two-page tab pager with an account overview at index 0 and a diary at index 1, creating
 * each page's fragment on demand and supplying the tab titles. A floating action button belongs to
 * the diary tab: it is shown there only while showFabDiary is true, hidden on the overview tab,
 * and a click asks the diary fragment to open its type-selector dialog. A static post-instruction
 * lets other code request a switch to the overview tab before this fragment's view exists;
 * OnViewCreated carries out the switch once and then clears the request. Activity results are
 * passed on to the diary fragment.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using SelmeTia.Droid.Components.MedicalFile.Diary.Fragments;
using SelmeTia.Droid.Components.Generic.Fragments;
using SelmeTia.Droid.Components.Profile.Fragments;
using SelmeTia.ViewModels;
using System;
using Android.Support.V4.View;
using SelmeTia.Droid.Components.Generic.Activities;
using SelmeTia.ViewModels.Interfaces;
using SelmeTia.Droid.Helpers;

namespace SelmeTia.Droid.Components.MedicalFile.Fragments
{
    public class ProfileFragment : MedTabbedFragment, ViewPager.IOnPageChangeListener, DiaryFragment.TabListener
    {
        public const int TabIdDataOverview = 0;
        public const int TabIdDiary = 1;

        FloatingActionButton Fab;
        bool showFabDiary;

        public const int POST_NO_INSTRUCTION = -1;
        public const int POST_SWITCH_TO_DOSSIER_TAB = 0;
        /// <summary>
        /// Static, so it can be set before any instance exists. ExecutePostInstruction consumes it
        /// and resets it to POST_NO_INSTRUCTION.
        /// </summary>
        private static int postInstruction = POST_NO_INSTRUCTION;

        /// <summary>
        /// These look up the already registered page fragments and may be null if a page has not
        /// been created, hence the null-conditional calls on them.
        /// </summary>
        private AccountFragment AccountFragment => (AccountFragment)RegisteredFragment(TabIdDataOverview);
        private DiaryFragment DiaryFragment => (DiaryFragment)RegisteredFragment(TabIdDiary);

        /// <summary>
        /// Acts on the button only when the flag actually changes and the diary tab is current. On
        /// other tabs the flag is just stored, and OnPageSelected applies it when the diary tab is
        /// selected.
        /// </summary>
        public void SetShowFabDiary(bool showFab)
        {
            if (showFabDiary != showFab)
            {
                if (Pager?.CurrentItem == TabIdDiary && showFab)
                {
                    Fab?.Show();
                }
                else if (Pager?.CurrentItem == TabIdDiary && !showFab)
                {
                    Fab?.Hide();
                }
            }
            showFabDiary = showFab;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.tpl_MedicalFileProfileTabs, container, false);
            var activity = (AppCompatActivity)Activity;
            var toolbar = view.FindViewById<Toolbar>(Resource.Id.toolbar);
            activity.SetSupportActionBar(toolbar);

            // The up/home button is enabled only when the host is not a SelmeTiaActivity.
            if (!(Activity is SelmeTiaActivity))
            {
                activity.SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                activity.SupportActionBar.SetHomeButtonEnabled(true);
            }

            activity.SupportActionBar.Title = ProfileResources.ProfileTabTitle;

            Fab = view.FindViewById<FloatingActionButton>(Resource.Id.fab);
            Fab.Click += FabClicked;

            InitTabs(view);

            // Page changes drive the FAB visibility and analytics logging in OnPageSelected.
            Pager.SetOnPageChangeListener(this);

            return view;
        }

        public override int NrOfPages => 2;

        /// <summary>
        /// Page 0 yields the account fragment and any other page yields the diary fragment, each
        /// carrying its tab title in the "title" argument.
        /// </summary>
        public override Android.Support.V4.App.Fragment CreateNewFragment(int page)
        {
            if (page == TabIdDataOverview) {
                return new AccountFragment
                {
                    Arguments = new Bundle()
                }.With(da => da.Arguments.PutString("title", ProfileResources.AccountTabTitle));
            }
            else
            {
                return new DiaryFragment
                {
                    Arguments = new Bundle()
                }.With(da => da.Arguments.PutString("title", GetString(Resource.String.diary_name)));
            }
        }

        /// <summary>
        /// Follows the same split as CreateNewFragment: page 0 gets the account title and every
        /// other page gets the diary title.
        /// </summary>
        public override string GetTitle(int page)
        {
            if (page == TabIdDataOverview)
            {
                return ProfileResources.AccountTabTitle;
            }
            return GetString(Resource.String.diary_name);
        }

        public override void OnPause()
        {
            base.OnPause();
        }

        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // Forwarded so the diary page receives the results of activities; skipped when the
            // diary page is not registered.
            DiaryFragment?.OnActivityResult(requestCode, resultCode, data);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // Runs once the view and tabs exist, so the pager can already be switched here.
            ExecutePostInstruction();
        }

        #region Account

        public void ScrollToAccountView(string identifier)
        {
            AccountFragment?.ScrollTo(identifier, HighlightDuration.None);
        }

        #endregion

        public static void SetPostInstruction(int instruction)
        {
            postInstruction = instruction;
        }

        private void ExecutePostInstruction()
        {
            // Only POST_SWITCH_TO_DOSSIER_TAB has an effect and any other value is ignored. Either
            // way the instruction is cleared, so a request runs once.
            if (postInstruction == POST_SWITCH_TO_DOSSIER_TAB)
            {
                Pager.SetCurrentItem(TabIdDataOverview, true);
            }

            postInstruction = POST_NO_INSTRUCTION;
        }

        public void OnPageScrollStateChanged(int state)
        {
        }

        public void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels)
        {
        }

        /// <summary>
        /// Logs an analytics event for each tab and sets the FAB's visibility: always hidden on the
        /// overview, and shown on the diary only if showFabDiary is set.
        /// </summary>
        public void OnPageSelected(int position)
        {
            switch (position)
            {
                case TabIdDataOverview:
                    AnalyticsSDkHelper.Instance.LogEvent("profile_details_view");
                    Fab.Hide();
                    break;
                case TabIdDiary:
                    AnalyticsSDkHelper.Instance.LogEvent("profile_diary_view");
                    if (showFabDiary)
                        Fab.Show();
                    else
                        Fab.Hide();
                    break;
                default:
                    break;
            }
        }

        private void FabClicked(object sender, EventArgs e)
        {
            // Ignores clicks unless the diary tab is current.
            if (Pager.CurrentItem == TabIdDiary)
            {
                DiaryFragment.ShowTypeSelectorDialog();
            }
        }
    }
}
