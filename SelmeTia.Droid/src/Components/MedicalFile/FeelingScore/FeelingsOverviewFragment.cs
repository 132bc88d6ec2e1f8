/*
 * Shows feeling score graphs as swipeable WebView pages, each loading a local HTML graph with one
 * query string appended. It also has buttons to add a score, edit feeling types and open
 * notification settings. The query strings come from FeelingScoreEntry.FeelingScoreQueryStrings
 * when the database connects; with none, the empty view replaces the pager. The pager adapter is
 * built on the first connection and only receives new strings afterwards. Because
 * FragmentPagerAdapter keeps page fragments it has already created, the adapter records each
 * page's fragment tag so it can find those fragments and reload them with their new query.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V4.View;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Webkit;
using Android.Widget;
using SelmeTia.Droid.Components.Generic.Fragments;
using SelmeTia.Droid.Components.Generic.Interface;
using SelmeTia.Droid.Components.GettingStarted;
using SelmeTia.Droid.Helpers;
using SelmeTia.Models.UserDB.FeelingScore;
using SelmeTia.Util;
using SelmeTia.ViewModels.InfoBubble;
using Views;
using Math = System.Math;

namespace SelmeTia.Droid.Components.MedicalFile.FeelingScore
{
    public class FeelingsOverviewFragment : DataFragment, TabbedInterface, InfoBubbleFragment.ITypeProvider
    { 
        private WebView WvGraphs;
        private View EmptyView;
        private ViewPager ViewPager;
        private CirclePageIndicator CirclePageIndicator;

        public InfoBubbleType FragmentViewType => InfoBubbleType.FeelingCheckin;
       
        private const int REQUEST_NEW_SCORE = 0;
        private const int REQUEST_EDIT_ENTRIES = 1;
        

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(
                Resource.Layout.activity_feelings_overview, container, false);

            ViewPager = view.FindViewById<ViewPager>(Resource.Id.vPPlaceholder);
            EmptyView = view.FindViewById(Resource.Id.emptyViewLayout);
            // The empty view shows and the pager stays hidden until OnDatabaseConnected knows
            // whether any graphs exist.
            EmptyView.Visibility = ViewStates.Visible;
            ViewPager.Visibility = ViewStates.Gone;
            CirclePageIndicator = (CirclePageIndicator)view.FindViewById(Resource.Id.indicator);

            Button newFsButton = view.FindViewById<Button>(Resource.Id.btnAddFeelingsScore);
            newFsButton.Click += (sender, args) =>
            {
                Intent intent = new Intent(Activity, typeof(NewFeelingScoreActivity));
                StartActivityForResult(intent, REQUEST_NEW_SCORE);
            };

            BitmapHelpers.ColorButtonDrawables(Context, view.FindViewById<Button>(Resource.Id.btnEditFeelingScore),
                Resource.Color.appGreen);


            Button editFsButton = view.FindViewById<Button>(Resource.Id.btnEditFeelingScore);
            editFsButton.Click += (sender, args) =>
            {
                Intent intent = new Intent(Activity, typeof(FeelingScoreEntriesOverviewActivity));
                StartActivityForResult(intent, REQUEST_EDIT_ENTRIES);
            };

            BitmapHelpers.ColorButtonDrawables(Context, view.FindViewById<Button>(Resource.Id.btnFeelingsSettings),
                Resource.Color.appGreen);

            Button parameterButton = view.FindViewById<Button>(Resource.Id.btnFeelingsSettings);
            parameterButton.Click += (sender, args) =>
            {
                Intent intent = new Intent(Activity, typeof(FeelingNotificationSettingsActivity));
                // Settings are opened without requesting a result, unlike the add and edit
                // screens.
                StartActivity(intent);
            };

            return view;
        }

        protected override void OnDatabaseConnected()
        {
            List<string> queryStrings = FeelingScoreEntry.FeelingScoreQueryStrings();

            // Both visibilities follow the same count, so exactly one of the empty view and the
            // pager is visible.
            EmptyView.Visibility = queryStrings.Count == 0 ? ViewStates.Visible : ViewStates.Gone;
            ViewPager.Visibility = queryStrings.Count == 0 ? ViewStates.Gone : ViewStates.Visible;

            // The adapter is created only once, so the CirclePageIndicator stays bound to it.
            // Later connections only swap in new strings.
            if (ViewPager.Adapter == null)
            {
                FeelingsGraphPagerAdapter adapter = new FeelingsGraphPagerAdapter(ChildFragmentManager,
                    queryStrings);
                ViewPager.Adapter = adapter;
                CirclePageIndicator.SetViewPager(ViewPager);
            }
            else
            {
                (ViewPager.Adapter as FeelingsGraphPagerAdapter)?.SetStrings(queryStrings);
            }
        }

        public void Showed()
        { }

        private class FeelingsGraphPagerAdapter : FragmentPagerAdapter
        {
            private List<string> QueryStrings;

            /// <summary>
            /// Index i holds the tag of page i's fragment, filled in as pages are instantiated.
            /// </summary>
            private List<string> fragmentTags;
            private FragmentManager _fm;

            public FeelingsGraphPagerAdapter(FragmentManager fm, List<string> queryStrings) : base(fm)
            {
                QueryStrings = queryStrings;
                fragmentTags = new List<string>();
                _fm = fm;
                // fragmentTags is still empty here, so this first call reloads nothing.
                updateFragments();
            }

            public void SetStrings(List<string> queryStrings)
            {
                QueryStrings = queryStrings;
                updateFragments();
                NotifyDataSetChanged();
            }

            /// <summary>
            /// Reloads only pages that have both a recorded tag and a query. For example, with 3
            /// tags and 2 strings, pages 0 and 1 are reloaded, page 2 is left as it is, and Count
            /// then drops to 2.
            /// </summary>
            private void updateFragments()
            {
                for (int i = 0; i < Math.Min(fragmentTags.Count, QueryStrings.Count); i++)
                {
                    if (fragmentTags[i] != null)
                    {
                        FeelingsWebviewFragment fragment = _fm.FindFragmentByTag(fragmentTags[i]) as FeelingsWebviewFragment;
                        if(fragment != null)
                        {
                            fragment.Update(QueryStrings[i]);
                        }
                    }
                }
            }

            public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
            {
                // The base returns an existing fragment for this page or gets a new one from
                // GetItem. The tag is stored at index position when the list is long enough, and
                // appended otherwise.
                Fragment fragment = base.InstantiateItem(container, position) as Fragment;
                if (fragment != null)
                {
                    if (fragmentTags.Count > position)
                    {
                        fragmentTags[position] = fragment.Tag;
                    }
                    else
                    {
                        fragmentTags.Add(fragment.Tag);
                    }
                }

                return fragment;
            }

            public override int Count => QueryStrings.Count;
            public override Fragment GetItem(int position)
            {
                // Runs only for pages without an existing fragment; existing pages get new queries
                // through updateFragments.
                return FeelingsWebviewFragment.NewInstance(QueryStrings[position]);
            }
        }

    }

    /// <summary>
    /// One graph page. Its query is kept in Arguments, which the fragment manager restores when it
    /// recreates the fragment.
    /// </summary>
    public class FeelingsWebviewFragment : Fragment, View.IOnTouchListener
    {
        private const string KEY_QUERY = "query";
        private WebView webview;

        public static FeelingsWebviewFragment NewInstance(string query)
        {
            FeelingsWebviewFragment newFrag = new FeelingsWebviewFragment
            {
                Arguments = new Bundle()
            };
            newFrag.Arguments.PutString(KEY_QUERY, query);
            return newFrag;
        }


        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.webview_feelingsoverview, container, false);
            webview = view.FindViewById<WebView>(Resource.Id.wvGraphs);

            string query = Arguments.GetString(KEY_QUERY);

            webview.Settings.JavaScriptEnabled = true;
            webview.SetOnTouchListener(this);
            // The query is appended to the asset URL exactly as given, with no separator added.
            webview.LoadUrl("file:///android_asset/FeelingScoreOverviewGraph.html" + query);
            webview.SetBackgroundColor(Color.Transparent);

            return view;
        }

        /// <summary>
        /// This works only after OnCreateView has set webview.
        /// </summary>
        public void Update(string query)
        {
            webview.LoadUrl("file:///android_asset/FeelingScoreOverviewGraph.html" + query);
        }

        public bool OnTouch(View v, MotionEvent e)
        {
            // Move events are consumed before the WebView handles them, so drags do not scroll the
            // graph. Down, up and other actions still reach the WebView.
            return e.Action == MotionEventActions.Move;
        }
    }

}
