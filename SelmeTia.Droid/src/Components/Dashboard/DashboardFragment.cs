/*
 * Shows a scrollable timeline of dashboard cards with warning banners above it and full-screen
 * prompts driven by remote config. When the database connects, the fragment empties the
 * controller's pending callback queue and loads the controller's current cards into the adapter.
 * It then starts a five-second timestamp refresh loop and a background thread that takes each new
 * callback message and applies it on the UI thread. Scrolling requests further pages near the end
 * of the list and schedules visible cards to be marked seen after three seconds. Swipe and
 * remove-all deletions animate first, offer an undo snackbar, and commit only when the snackbar
 * goes away without undo, while the shared _isRemovingCards flag holds back other removals, page
 * requests and queue processing. OnPause cancels the scheduled callbacks and stops the consumer
 * thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Support.V7.App;
using Android.Support.V7.Preferences;
using Android.Support.V7.Widget;
using Android.Support.V7.Widget.Helper;
using Android.Views;
using Android.Widget;
using SelmeTia;
using SelmeTia.Api;
using SelmeTia.Controllers.Dashboard;
using SelmeTia.Droid.Components.Generic.Fragments;
using SelmeTia.Droid.Components.Intake.Fragments;
using SelmeTia.Droid.Helpers;
using SelmeTia.Droid.Helpers.Notifications;
using SelmeTia.Models.UserDB;
using SelmeTia.Services;
using SelmeTia.Util;
using SelmeTia.ViewModels.Dashboard;

namespace SelmeTia.Droid.Components.Dashboard
{
    /// <summary>
    /// The Register attribute fixes the Java class name under which Android creates this fragment,
    /// for example when it is restored from saved state.
    /// </summary>
    [Register("nl.gartaNia.selmeTia.DashboardFragment")]
    public class DashboardFragment : DataFragment, DashboardAdapter.IListener
    {
        /// <summary>
        /// Scroll events may trigger paging and seen tracking only while the database is connected;
        /// ScrollListenerProvider checks this before doing anything else.
        /// </summary>
        public bool CanLoadCards => IsDatabaseConnected;
        /// <summary>
        /// Bundle key; when true, the fragment shows its own AppBarLayout and makes its toolbar the
        /// activity's support action bar.
        /// </summary>
        const string KEY_SHOW_TOOLBAR = "KEY_SHOW_TOOLBAR";

        RecyclerView RvDashboardCards;
        /// <summary>
        /// Empty-state panel that replaces the list when SetFeatureVisibilityView finds the adapter
        /// holding a single item.
        /// </summary>
        View FeatureDescriptionView;
        
        /// <summary>
        /// Owns the banner area inside clRoot; notification, drivability, battery saver and
        /// pharmacy banners are all added through it.
        /// </summary>
        private WarningLayoutHelper warningLayoutHelper;
        /// <summary>
        /// Created in OnCreateView and bound to the UI thread's looper, so the timestamp loop and
        /// the seen actions posted here may touch views; OnPause removes them again.
        /// </summary>
        Handler handler;
        /// <summary>
        /// Delay in milliseconds between two timestamp refreshes of the visible cards.
        /// </summary>
        const int INTERVAL_UPDATE_TIMESTAMPS = 5000;
        /// <summary>
        /// Background consumer of the controller's callback queue; started in OnDatabaseConnected
        /// and interrupted in StopGettingUpdates.
        /// </summary>
        Thread messageQueueThread;
        object TimedActionLock = new object();
        /// <summary>
        /// Pending mark-as-seen actions keyed by card, so each card has at most one scheduled
        /// action; an entry removes itself when it runs, and OnPause removes the rest.
        /// </summary>
        Dictionary<DashboardCard, Action> _timedActions = new Dictionary<DashboardCard, Action>();
        
        /// <summary>
        /// Set once a page with fewer than 10 cards arrives, which stops CheckLastCard from
        /// requesting more pages until OnDatabaseConnected resets it.
        /// </summary>
        bool _reachedEndOfDashboard = false;
        /// <summary>
        /// Makes the remote-config web overlay open at most once per fragment instance, although
        /// OnResume tries it every time.
        /// </summary>
        public bool shownOverlay = false;
        /// <summary>
        /// Guid of a push message to scroll to, kept while the database is not connected and
        /// consumed by the connection-change handler.
        /// </summary>
        string _messageGuid = null;
        /// <summary>
        /// True while a card slides out or while the remove-all undo snackbar is up; blocks further
        /// removals and page requests and pauses the queue thread.
        /// </summary>
        bool _isRemovingCards = false;

        public DashboardFragment()
        {
        }

        /// <summary>
        /// Factory for the standalone variant with its own toolbar; the plain constructor leaves
        /// Arguments null, which OnCreateView treats as no toolbar.
        /// </summary>
        public static DashboardFragment ToolbarInstance()
        {
            DashboardFragment instance = new DashboardFragment();
            instance.Arguments = new Bundle();
            instance.Arguments.PutBoolean(KEY_SHOW_TOOLBAR, true);

            return instance;
        }
        private string userName;
        private string usrname;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.FragmentDashboard, container, false);

            // Banners are inserted into the clRoot view group of this layout, so the helper must
            // exist before any Set*Warning call.
            warningLayoutHelper = new WarningLayoutHelper(Activity, view.FindViewById<ViewGroup>(Resource.Id.clRoot));

            if (Arguments != null && Arguments.GetBoolean(KEY_SHOW_TOOLBAR, false))
            {
                view.FindViewById<AppBarLayout>(Resource.Id.appBarLayout).Visibility = ViewStates.Visible;
                InitToolbar(view);
            }
            else
            {
                view.FindViewById<AppBarLayout>(Resource.Id.appBarLayout).Visibility = ViewStates.Gone;
            }
            // Needed for OnCreateOptionsMenu to be called, which adds the remove-all menu item.
            HasOptionsMenu = true;

            FeatureDescriptionView = view.FindViewById<LinearLayout>(Resource.Id.linearLayoutNoMeds);
            // Fills the empty-state panel with the no-messages title, body and image; it starts
            // hidden, and SetFeatureVisibilityView decides when it shows.
            ResourceHelper.GetInstance.PopulateFeatDescriptorView(DashboardResources.DashboardNoMessagesTitle,
                DashboardResources.DashboardNoMessagesBody,
                "",
                Resource.Drawable.intake_no_messages,
                FeatureDescriptionView,
                Context,
                Resource.Color.primary
            );
            FeatureDescriptionView.Visibility = ViewStates.Gone;
            // The panel's action button has no use on the dashboard, so it stays hidden.
            var noMessageButton = FeatureDescriptionView.FindViewById<Button>(Resource.Id.btnNoMeds);
            noMessageButton.Visibility = ViewStates.Gone;

            RvDashboardCards = view.FindViewById<RecyclerView>(Resource.Id.RvDashboardCards);
            RvDashboardCards.SetLayoutManager(new LinearLayoutManager(Context));
            // The adapter gets this fragment as its listener, which is how it reaches the
            // DashboardAdapter.IListener methods implemented here.
            DashboardAdapter adapter = new DashboardAdapter(Activity as AppCompatActivity, this);
            RvDashboardCards.SetAdapter(adapter);
            // This listener drives both paging (CheckLastCard) and seen tracking (CheckUnseen) on
            // every scroll.
            RvDashboardCards.AddOnScrollListener(new ScrollListenerProvider(this));
            // Attaches swipe handling through DashboardItemTouchHelperCallback, which works
            // directly on the adapter.
            ItemTouchHelper touchHelper = new ItemTouchHelper(new DashboardItemTouchHelperCallback(adapter));
            touchHelper.AttachToRecyclerView(RvDashboardCards);
            
            // A Handler made without an explicit looper binds to the calling thread, here the UI
            // thread.
            handler = new Handler();

            return view;
        }

        /// <summary>
        /// Banners and prompts are checked again on each resume because notification settings,
        /// remote config or the account can change while the user is away.
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();
            SetNotificationWarning();
            SetPharmacyMessage();
            ShowAccountWall();
            showFullScreenMigrate();
            showFullScreenOverlay();
        }

        /// <summary>
        /// Adds the getting-started blocked fragment over the container when remote config blocks
        /// onboarding; any exception is ignored so the rest of OnResume still runs.
        /// </summary>
        private void showFullScreenMigrate()
        {
            try
            {
                if (SharedFirebaseConfigService.Instance.OnboardingBlocked)
                {
                    Activity.SupportFragmentManager.BeginTransaction();
                    Android.Support.V4.App.Fragment fragment = SelmeTia.Droid.Components.GettingStarted.GettingStartedBlockedFragment.NewInstance(true);
                    Activity.SupportFragmentManager.BeginTransaction().Add(Resource.Id.container, fragment).Commit();
                }
            }
            catch (Exception err)
            {
            }
        }

        /// <summary>
        /// Opens the remote-configured URL in WebActivity and logs a fullscreen_overlay_shown
        /// event; an empty URL or an overlay already shown by this instance does nothing.
        /// </summary>
        private void showFullScreenOverlay()
        {
            try
            {
                string url = SharedFirebaseConfigService.Instance.FullScreenWebOverlay();
                if (!url.IsNullOrEmpty() && !shownOverlay) {
                    StartActivityForResult(SelmeTia.Droid.Components.Generic.Activities.WebActivity.NewIntent(Context, "Belangrijke melding!"
, url), 993);
                    string eventName = "fullscreen_overlay_shown";
                    Dictionary<string, string> parameters = new Dictionary<string, string> { { "location", "dashboard" 
} };
                    SelmeTia.Util.AnalyticsLogger.Log(eventName, parameters);
                    // Set after launching, so the resume that follows the web activity's return
                    // does not open it again.
                    shownOverlay = true;
                }
            }
            catch (Exception err)
            {
            }
        }

        public override void OnStop()
        {
            base.OnStop();
        }
         
        /// <summary>
        /// Requires the host to be an AppCompatActivity, since the toolbar becomes its support
        /// action bar with an enabled up button.
        /// </summary>
        private void InitToolbar(View view)
        {
            AppCompatActivity activity = ((AppCompatActivity)Activity);
            Android.Support.V7.Widget.Toolbar toolbar = view.FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);

            activity.SetSupportActionBar(toolbar);
            activity.SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            activity.SupportActionBar.SetHomeButtonEnabled(true);
            activity.SupportActionBar.SetTitle(ResourcesFlow.TitleV2);
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            inflater.Inflate(Resource.Menu.menu_removeall, menu);
            base.OnCreateOptionsMenu(menu, inflater);
        }

        /// <summary>
        /// Any item other than remove all returns false, so the host activity can still handle it.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            
            if (item.ItemId == Resource.Id.action_remove_all)
            {
                ShowRemoveAllPopup();
                return true;
            }
            return false;
        }

        /// <summary>
        /// For users whose username is not a valid email, opens the getting-started activity in
        /// account mode at most once per configured delay. Example: a delay of 30 minutes gives
        /// 1800 seconds; with lastShowed 1000 and now 2900 the gap is 1900, which exceeds 1800, so
        /// the wall shows if the flag is on. A fresh install reads 0 and passes at once.
        /// </summary>
        public void ShowAccountWall()
        {
            try
            {
                if (!Statics.IsValidEmail(MedApi.Username))
                {
                    bool show = RemoteconfigHelper.GetBooleanConfig("accountwall_account");
                    double delay = RemoteconfigHelper.GetDoubleConfig("accountwall_minutes_delay");


                    long lastShowed = PreferenceManager.GetDefaultSharedPreferences(Context).GetLong("lastShowedAccountWall", 0);
                    long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                    if (now - lastShowed > (delay * 60) && show)
                    {
                        // The timestamp is stored before the activity starts, so the resume after
                        // returning from it falls inside the delay and does not reopen the wall.
                        PreferenceManager.GetDefaultSharedPreferences(Context).Edit().PutLong("lastShowedAccountWall", DateTimeOffset.UtcNow.ToUnixTimeSeconds()).Apply();
                        string eventName = "account_wall_show";
                        Dictionary<string, string> parameters = new Dictionary<string, string>{{"what", "account"}};
                        Fb.Log(eventName, null, parameters);

                        Intent intent = new Intent(Activity, typeof(SelmeTia.Droid.Components.GettingStarted.GettingStartedActivity));
                        intent.PutExtra("accountKey", true);
                        StartActivity(intent);
                    }
                }
            }
            catch (Exception err)
            {
                // Any failure while reading config or preferences is logged and the wall is
                // skipped.
                Logger.Log(LogLevel.Error, err);
            }
        }

        /// <summary>
        /// Cleanup runs only when connected, matching OnDatabaseConnected, which started the
        /// timestamp loop, the seen actions and the consumer thread.
        /// </summary>
        public override void OnPause()
        {
            base.OnPause();
            if (IsDatabaseConnected)
            {
                foreach (var action in _timedActions)
                {
                    handler.RemoveCallbacks(action.Value);
                }
                handler.RemoveCallbacks(UpdateCardTimestamps);
                // Clearing the map lets cards be scheduled again after the next connection, since
                // CardSeen skips any card still present in it.
                _timedActions.Clear();

                StopGettingUpdates();
            }
        }

        /// <summary>
        /// Runs when the database becomes available and resets the whole list from the controller.
        /// </summary>
        protected override void OnDatabaseConnected()
        {
            IntakeHistoryController.UpdateHistory();
            var adapter = RvDashboardCards.GetAdapter() as DashboardAdapter;

            // Messages queued before now are dropped because the controller's full card list is
            // loaded right after; draining first keeps stale add and remove messages from being
            // applied on top of it.
            while (DashboardController.Instance.CallbackMessageQueue.Count > 0)
            {
                DashboardController.CallbackMessage message;
                DashboardController.Instance.CallbackMessageQueue.TryTake(out message);
            }

            // A fresh list may have more pages again, so paging is re-enabled.
            _reachedEndOfDashboard = false;
            adapter?.SetCards(DashboardController.Instance.Cards);

            SetFeatureVisibilityView();

            handler.PostDelayed(UpdateCardTimestamps, INTERVAL_UPDATE_TIMESTAMPS);

            // Started only after SetCards, so the consumer thread only applies messages that
            // arrive after the reload.
            StartGettingUpdates();

            SetDrivabilityWarning();
            SetPharmacyMessage();
            warningLayoutHelper.SetBatterySaverWarning(true);
            IntakeMomentsFragment.SetNefAlarmButton(View, this);
            // Requests the next page right away instead of waiting for the first scroll event.
            LoadMoreCards();
        }

        /// <summary>
        /// Decides whether alarms could be silenced. App-level notifications off always warns;
        /// without channel support that is the only check. Otherwise the channel matching the
        /// alarmIntrusive setting must be enabled: with alarmIntrusive true and
        /// medicine_alarms_intrusive off, the warning shows even if medicine_alarms_normal is on.
        /// </summary>
        bool ShouldShowWarning()
        {
            if (!NotificationChannelHelper.NotificationsEnabled(Activity))
            {
                return true;
            }

            if (!NotificationChannelHelper.HasNotificationChannels)
            {
                return false;
            }

            bool isIntrusive = PreferenceManager.GetDefaultSharedPreferences(Context).GetBoolean("alarmIntrusive", false);

            if (isIntrusive && !NotificationChannelHelper.NotificationChannelEnabled(Activity, "medicine_alarms_intrusive"))
            {
                return true;
            }

            if (!isIntrusive && !NotificationChannelHelper.NotificationChannelEnabled(Activity, "medicine_alarms_normal"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// When no warning is needed the banner is removed, so turning notifications back on clears
        /// it at the next resume; otherwise an orange banner links to the app's notification
        /// settings.
        /// </summary>
        void SetNotificationWarning()
        {
            if (!ShouldShowWarning())
            {
                warningLayoutHelper.RemoveWarning(WarningLayout.NOTIFICATION_WARNING);
                return;
            }

            WarningLayout warningNotifications = new WarningLayout.Builder(Activity)
                .SetTag(WarningLayout.NOTIFICATION_WARNING)
                .SetTitle(GetString(Resource.String.notification_warning))
                .SetSubTitle(GetString(Resource.String.notification_warning_subtitle))
                .SetLinkDescription(GetString(Resource.String.notification_warning_button))
                .SetTextColor(ContextCompat.GetColor(Activity, Resource.Color.letter_white))
                .SetClickAction(() =>
                {
                    Intent intent = new Intent("android.settings.APP_NOTIFICATION_SETTINGS");
                    // From Android O the settings screen reads the package from the standard
                    // ExtraAppPackage extra; older versions take the app_package and app_uid
                    // extras.
                    if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
                    {
                        intent.PutExtra(Android.Provider.Settings.ExtraAppPackage, Context.PackageName);
                    }
                    else
                    {
                        intent.PutExtra("app_package", Context.PackageName);
                        intent.PutExtra("app_uid", Context.ApplicationInfo.Uid);
                    }
                    StartActivity(intent);
                })
                .SetBackgroundColor(ContextCompat.GetColor(Activity, Resource.Color.letter_orange))
                .SetIcon(Resource.Drawable.ic_warning)
                .Build();

            warningLayoutHelper.AddWarning(warningNotifications);
            warningLayoutHelper.Refresh();
        }
        
        /// <summary>
        /// Adds a banner only when the view model asks for it; tapping its link opens the web page
        /// in a browser through an ACTION_VIEW intent.
        /// </summary>
        void SetDrivabilityWarning()
        {
            var viewModel = new DrivabilityHeaderViewModel();
            if (!viewModel.ShouldShow)
            {
                return;
            }

            WarningLayout warningDrivability = new WarningLayout.Builder(Activity)
                .SetTag(WarningLayout.DRIVABILITY_WARNING)
                .SetTitle(viewModel.Title)
                .SetSubTitle(viewModel.Message)
                .SetLinkDescription(DrivabilityHeaderViewModel.LinkTitle)
                .SetClickAction(() =>
                {
                    Intent intent = new Intent(Intent.ActionView);
                    intent.SetData(Android.Net.Uri.Parse("http://www.rijveiligmetmedicijnen.nl/"));
                    Activity.StartActivity(intent);
                })
                .Build();

            warningLayoutHelper.AddWarning(warningDrivability);
            warningLayoutHelper.Refresh();
        }
        
        void SetPharmacyMessage()
        {
            // The pharmacy banner logic lives in PharmacyServiceHelper; this fragment passes its
            // banner helper and the location name dashboard.
            PharmacyServiceHelper.Instance.SetPharmacyServiceBannerWithLayoutHelper(this, Context, warningLayoutHelper, "dashboard");
        }

        /// <summary>
        /// The list counts as empty when the adapter reports exactly one item, and then the
        /// empty-state panel replaces it. A missing adapter gives null rather than 1, so the list
        /// stays visible.
        /// </summary>
        void SetFeatureVisibilityView()
        {
            bool noMessageCards = (RvDashboardCards.GetAdapter() as DashboardAdapter)?.ItemCount == 1;

            FeatureDescriptionView.Visibility = noMessageCards ? ViewStates.Visible : ViewStates.Gone;
            RvDashboardCards.Visibility = noMessageCards ? ViewStates.Gone : ViewStates.Visible;
        }

        /// <summary>
        /// Handler for the activity's DatabaseConnectionChanged event; ignores disconnects and
        /// calls with no pending guid.
        /// </summary>
        void ScrollToMessage(bool connected)
        {
            if (_messageGuid == null || !connected)
            {
                return;
            }

            // The guid is copied to a local because the field is cleared before the delayed call
            // runs; the string overload then sees a connected database and unsubscribes this
            // handler.
            string msgGuid = _messageGuid;
            // Wait (again) a bit to let the cards update
            new Handler().PostDelayed(() =>
            {
                ScrollToMessage(msgGuid);
            }, 200);

            _messageGuid = null;
        }

        /// <summary>
        /// Scrolls to the push message card with the given guid. While disconnected it stores the
        /// guid and waits for the connection event; once connected it unsubscribes so later
        /// connection changes do not scroll again.
        /// </summary>
        public void ScrollToMessage(string messageGuid)
        {
            if (!IsDatabaseConnected)
            {
                _messageGuid = messageGuid;
                if (Context is Components.Generic.Activities.BaseActivity activity)
                {
                    activity.DatabaseConnectionChanged += ScrollToMessage;
                }

                return;
            }
            else
            {
                if (Context is Components.Generic.Activities.BaseActivity activity)
                {
                    activity.DatabaseConnectionChanged -= ScrollToMessage;
                }
            }

            // Only SelmetiaPush cards match; no matching card means no scroll.
            var card = DashboardCard.FirstOrDefault(c => c.CardType == global::SelmeTia.Models.Dashboard.DashboardCardType.SelmetiaPush && c.ObjectGuid == messageGuid);
            if (card == null)
            {
                return;
            }

            var adapter = RvDashboardCards.GetAdapter() as DashboardAdapter;
            // The 100 ms delay gives the list time to lay out before the adapter position is
            // looked up and scrolled to.
            new Handler().PostDelayed(() => { ScrollToPosition(adapter.GetPosition(card)); }, 100);
        }

        /// <summary>
        /// Ignores calls while the fragment is not added and any index outside 0 to ItemCount minus
        /// 1; with 5 items, index 5 or -1 does nothing. Smooth scrolling also needs a Context for
        /// the scroller.
        /// </summary>
        public void ScrollToPosition(int index, bool smoothScroll = false)
        {
            if (!IsAdded) { return; }
            if (RvDashboardCards.GetAdapter() is DashboardAdapter adapter && adapter?.ItemCount > index && index > -1)
            {
                LinearLayoutManager linearManager = RvDashboardCards.GetLayoutManager() as LinearLayoutManager;
                if (smoothScroll && Context != null)
                {
                    var smoothScroller = new LinearSmoothScroller(Context);
                    smoothScroller.TargetPosition = index;

                    linearManager?.StartSmoothScroll(smoothScroller);
                }
                else
                {
                    linearManager?.ScrollToPosition(index);
                }
            }
        }

        /// <summary>
        /// Asks for another page once five or fewer items follow the last visible one. Example:
        /// with 20 items and last visible index 14, 14 + 5 + 2 = 21 exceeds 20, so a page is
        /// requested; at index 13 the sum is 20 and nothing happens.
        /// </summary>
        private void CheckLastCard(LinearLayoutManager layoutmanager)
        {
            if (_reachedEndOfDashboard)
            {
                return;
            }

            int totalItemCount = layoutmanager.ItemCount;
            int lastActVisible = layoutmanager.FindLastVisibleItemPosition();
            int itemLeft = 5;

            if (totalItemCount < lastActVisible + itemLeft + 2)
            {
                LoadMoreCards();
            }
        }

        /// <summary>
        /// Picks the range to schedule as seen, preferring completely visible items. Without one,
        /// it uses the first partly visible item and stops before the last partly visible one:
        /// first 3 and last 5 give positions 3 and 4.
        /// </summary>
        private void CheckUnseen(LinearLayoutManager layoutmanager)
        {
            int from = layoutmanager.FindFirstCompletelyVisibleItemPosition() != -1
                ? layoutmanager.FindFirstCompletelyVisibleItemPosition()
                : layoutmanager.FindFirstVisibleItemPosition();
            int to = layoutmanager.FindLastCompletelyVisibleItemPosition() != -1
                ? layoutmanager.FindLastCompletelyVisibleItemPosition()
                : layoutmanager.FindLastVisibleItemPosition() - 1;

            for (int i = from; i < to + 1; i++)
            {
                CardSeen(i);
            }
        }

        /// <summary>
        /// Skipped while cards are being removed or a page is already in flight. The requested
        /// cards are not returned here; this fragment adds cards only through SetCards and queue
        /// messages.
        /// </summary>
        void LoadMoreCards()
        {
            if (_isRemovingCards || DashboardController.Instance.IsFetchingNewPage)
            {
                return;
            }
            DashboardController.Instance.RequestNextPage();
        }

        #region Delete cards
        /// <summary>
        /// Shows an undo snackbar for a swiped card. Undo restores it and scrolls back if it sits
        /// at or above the first visible item; the delete action runs only when the snackbar closes
        /// without undo, through SnackbarCallback.
        /// </summary>
        public void ItemDismissed(int position, Action undoAction, Action deleteAction)
        {
            var snackbar = Snackbar.Make(View, DashboardResources.CardRemovedMessage, Snackbar.LengthLong);
            snackbar.SetAction(DashboardResources.CardRemovedUndo, (view) => {
                undoAction?.Invoke();

                LinearLayoutManager linearManager = RvDashboardCards.GetLayoutManager() as LinearLayoutManager;
                if (linearManager.FindFirstVisibleItemPosition() >= position)
                {
                    linearManager.ScrollToPosition(position);
                }
            });

            snackbar.AddCallback(new SnackbarCallback(() =>
            {
                deleteAction?.Invoke();
                SetFeatureVisibilityView();
            }));
            snackbar.Show();
        }

        /// <summary>
        /// Slides the card out over 400 ms, then asks the adapter to remove it after the same
        /// delay. FillAfter keeps the view off-screen until then, and the flag blocks a second
        /// dismissal meanwhile.
        /// </summary>
        public void DismissItem(int position)
        {
            if (_isRemovingCards)
            {
                return;
            }
            _isRemovingCards = true;

            int dismissDurationMs = 400;
            Android.Views.Animations.Animation translateAnimation = Android.Views.Animations.AnimationUtils.LoadAnimation(Context, Android.Resource.Animation.SlideOutRight);
            translateAnimation.Duration = dismissDurationMs;
            translateAnimation.FillAfter = true;

            // The position must have a laid-out view holder, since its item view is animated
            // directly.
            RvDashboardCards.FindViewHolderForAdapterPosition(position).ItemView.StartAnimation(translateAnimation);

            new Handler().PostDelayed(() => {
                (RvDashboardCards.GetAdapter() as DashboardAdapter).onItemDismiss(position);
                _isRemovingCards = false;
            }, dismissDurationMs);
        }
        #endregion

        #region Removing all cards
        /// <summary>
        /// Bottom sheet that confirms removal of all cards; the delete button closes it and calls
        /// RemoveAll, and cancel only closes it.
        /// </summary>
        public void ShowRemoveAllPopup()
        {
            View sheetView = LayoutInflater.Inflate(Resource.Layout.BottomSheetRemoveAllCards, null);
            Android.Support.Design.Widget.BottomSheetDialog dialog = new Android.Support.Design.Widget.BottomSheetDialog(Context);
            dialog.SetContentView(sheetView);

            BitmapHelpers.FilterColorImageView(Context, sheetView.FindViewById<ImageView>(Resource.Id.ivTrash), Resource.Color.letter_black);
            BitmapHelpers.FilterColorImageView(Context, sheetView.FindViewById<ImageView>(Resource.Id.ivTrashRed), Resource.Color.letter_red);

            sheetView.FindViewById(Resource.Id.btnDeleteAllCards).Click += (a, b) =>
            {
                dialog.Dismiss();
                RemoveAll();
            };

            sheetView.FindViewById(Resource.Id.btnCancel).Click += (a, b) =>
            {
                dialog.Dismiss();
            };

            dialog.Show();
        }

        /// <summary>
        /// Removes all cards with undo: it keeps a copy of the adapter's cards, slides out the
        /// visible ones in a stagger, clears the adapter after the last animation, and deletes them
        /// in the controller only if the snackbar closes without undo.
        /// </summary>
        public void RemoveAll()
        {
            // The analytics event is logged before the guard, so taps ignored during another
            // removal are still counted.
            AnalyticsSDkHelper.Instance.LogEvent("timeline_delete_all");
            if (_isRemovingCards)
            {
                return;
            }
            _isRemovingCards = true;

            DashboardAdapter adapter = RvDashboardCards.GetAdapter() as DashboardAdapter;
            if (adapter == null)
            {
                _isRemovingCards = false;
                return;
            }

            // The copy is what undo puts back, because the adapter itself is emptied before the
            // snackbar closes.
            List<DashboardCard> currentCards = new List<DashboardCard>();
            currentCards.AddRange(adapter.GetAllCards());

            if (currentCards.Count == 0)
            {
                _isRemovingCards = false;
                return;
            }

            LinearLayoutManager linearManager = RvDashboardCards.GetLayoutManager() as LinearLayoutManager;
            Android.Views.Animations.Animation translateAnimation = Android.Views.Animations.AnimationUtils.LoadAnimation(Context, Android.Resource.Animation.SlideOutRight);

            long removeDelay = translateAnimation.Duration;
            int offsetPerCard = 0;

            var animatedViews = new List<View>();
            if (linearManager != null)
            {
                int firstVisible = linearManager.FindFirstVisibleItemPosition();
                int lastVisible = linearManager.FindLastVisibleItemPosition();

                if (firstVisible > -1 && lastVisible > -1)
                {
                    // Each visible card starts 50 ms after the previous one. With positions 3 to 6
                    // visible the offsets are 0, 50, 100 and 150; the loop leaves 200, and
                    // subtracting 50 gives 150, the last card's start offset.
                    for (int i = firstVisible; i <= lastVisible; i++)
                    {
                        translateAnimation = Android.Views.Animations.AnimationUtils.LoadAnimation(Context, Android.Resource.Animation.SlideOutRight);
                        View itemView = RvDashboardCards.FindViewHolderForAdapterPosition(i).ItemView;

                        translateAnimation.StartOffset = offsetPerCard;
                        translateAnimation.FillAfter = true;
                        itemView.StartAnimation(translateAnimation);
                        animatedViews.Add(itemView);

                        offsetPerCard += 50;
                    }
                    offsetPerCard -= 50;
                }
            }

            // Clearing runs once the last slide ends, at the animation duration plus the last
            // offset; with no visible card the offset stays 0.
            var removeHandler = new Handler();
            removeHandler.PostDelayed(() =>
            {
                adapter.RemoveAllCards();
                // Nulling the handler marks that the adapter has already been cleared, which undo
                // checks below.
                removeHandler = null;
            }, removeDelay + offsetPerCard);

            var snackbar = Snackbar.Make(View, DashboardResources.CardsRemovedMessage, Snackbar.LengthLong);
            snackbar.SetAction(DashboardResources.CardRemovedUndo, (view) =>
            {
                // If undo comes before the timed clearing, the pending clearing is cancelled and
                // the adapter is cleared here, so AddCards does not put the copy next to cards
                // still listed; clearing the animations brings the slid-out views back.
                if (removeHandler != null)
                {
                    removeHandler.RemoveCallbacksAndMessages(null);
                    adapter.RemoveAllCards();
                    foreach (View itemView in animatedViews)
                    {
                        itemView.ClearAnimation();
                    }
                }

                adapter.AddCards(currentCards);
                _isRemovingCards = false;
            });

            // Commits the removal in the controller and updates the empty state; the flag is
            // cleared here or in the undo action, since an undo dismissal skips this callback.
            snackbar.AddCallback(new SnackbarCallback(() => {
                DashboardController.Instance.DeleteAllVisibleCards();
                SetFeatureVisibilityView();
                _isRemovingCards = false;
            }));
            snackbar.Show();
        }
        #endregion

        #region Testing Card Seen
        /// <summary>
        /// Sets the card at the given position as seen once it has stayed in the visible area.
        /// </summary>
        /// <param name="position"></param>
        void CardSeen(int position)
        {
            // A missing adapter yields a null card, which the overload below ignores.
            var card = (RvDashboardCards.GetAdapter() as DashboardAdapter)?.GetCard(position);
            CardSeen(card);
        }

        /// <summary>
        /// Schedules the card to be marked as seen after three seconds,
        /// provided it is still in the viewport at that moment.
        /// </summary>
        /// <param name="card"></param>
        public void CardSeen(DashboardCard card)
        {
            // Null cards, cards already seen and cards with a pending action are skipped.
            if (card == null || card.Seen || _timedActions.ContainsKey(card))
            {
                return;
            }

            // double checked locking
            lock (TimedActionLock)
            {
                if (_timedActions.ContainsKey(card))
                {
                    return;
                }

                Action seenAction = new Action(() => {
                    // The entry removes itself first, so a card that has scrolled away can be
                    // scheduled again on a later scroll.
                    _timedActions.Remove(card);
                    var adapter = RvDashboardCards.GetAdapter() as DashboardAdapter;
                    LinearLayoutManager layoutmanager = RvDashboardCards.GetLayoutManager() as LinearLayoutManager;

                    int position = adapter.GetPosition(card);

                    // make sure the card is still visible
                    if (position < 0 || layoutmanager == null)
                    {
                        return;
                    }

                    // Partly visible counts here, although CheckUnseen schedules mainly completely
                    // visible cards.
                    bool cardInView = position >= layoutmanager.FindFirstVisibleItemPosition() &&
                        position <= layoutmanager.FindLastVisibleItemPosition();

                    if (!cardInView)
                    { 
                        return;
                    }

                    // Marks the card seen and refreshes its message view holder if it is on
                    // screen.
                    card.SetSeen(true);
                    ((RvDashboardCards.FindViewHolderForAdapterPosition(position) as ViewHolders.MessageViewHolder))?.NotifyDataSetChanged();
                });

                // Stored before posting, so OnPause can find and cancel the action through the
                // map.
                _timedActions.Add(card, seenAction);

                // Posted on the UI-thread handler, 3000 ms after scheduling.
                handler.PostDelayed(seenAction, 3000);
            }
        }
        #endregion

        /// <summary>
        /// Refreshes timestamps on the visible message cards; other holder types fail the cast and
        /// are skipped. It posts itself again every INTERVAL_UPDATE_TIMESTAMPS ms until OnPause
        /// removes it.
        /// </summary>
        void UpdateCardTimestamps()
        {
            LinearLayoutManager layoutmanager = RvDashboardCards.GetLayoutManager() as LinearLayoutManager;
            int first = layoutmanager.FindFirstVisibleItemPosition();
            int last = layoutmanager.FindLastVisibleItemPosition();

            var adapter = RvDashboardCards.GetAdapter() as DashboardAdapter;

            for (int i = first; i <= last; i++)
            {
                (RvDashboardCards.FindViewHolderForAdapterPosition(i) as ViewHolders.MessageViewHolder)?.UpdateTimestamps(adapter?.GetCard(i));
            }
            handler.PostDelayed(UpdateCardTimestamps, INTERVAL_UPDATE_TIMESTAMPS);
        }

        #region Database updates
        /// <summary>
        /// Consumes the controller's queue on a dedicated thread. GetConsumingEnumerable blocks
        /// while the queue is empty; Interrupt in StopGettingUpdates wakes it with
        /// ThreadInterruptedException, which ends the loop.
        /// </summary>
        void StartGettingUpdates()
        {
            messageQueueThread = new Thread(new ThreadStart(() =>
            {
                try {
                foreach (var message in DashboardController.Instance.CallbackMessageQueue.GetConsumingEnumerable())
                {
                    // Lets not process updates while we are removing a card
                    while (_isRemovingCards)
                    {
                        // Polls every 500 ms; during remove-all this waits for the whole snackbar
                        // window.
                        Thread.Sleep(500);
                    }

                    // Adapter changes must happen on the UI thread, so each message is handed to
                    // it; with no attached activity the message is not applied.
                    Activity?.RunOnUiThread(() => ProcessUpdateMessage(message));
                }
                } catch (ThreadInterruptedException) { }
            }));
            messageQueueThread.Start();
        }

        void StopGettingUpdates()
        {
            messageQueueThread?.Interrupt();
            messageQueueThread = null;
        }

        /// <summary>
        /// Single-card messages act on the first card in the message.
        /// </summary>
        void ProcessUpdateMessage(DashboardController.CallbackMessage message)
        {
            switch (message.Type)
            {
                case DashboardController.CallbackMessageType.CardAdded:
                    AddCard(message.Cards.First());
                    break;
                case DashboardController.CallbackMessageType.CardRemoved:
                    RemoveCard(message.Cards.First());
                    break;
                case DashboardController.CallbackMessageType.CardUpdated:
                    UpdateCard(message.Cards.First());
                    break;
                case DashboardController.CallbackMessageType.CardListUpdated:
                    // A page of fewer than 10 cards is taken as the last one: a page of 7 stops
                    // further paging, while a page of exactly 10 keeps it going.
                    if (message.Cards.Count < 10)
                    {
                        ReachedEndOfDashboard();
                    }
                    AddNewCards(message.Cards);
                    break;
            }
        }

        /// <summary>
        /// After inserting, the empty state is re-evaluated and the list is scrolled to the top
        /// only if the user was already there.
        /// </summary>
        void AddCard(DashboardCard card)
        {
            (RvDashboardCards.GetAdapter() as DashboardAdapter)?.AddCard(card);
            SetFeatureVisibilityView();
            ScrollUpIfAtTop();
        }

        void RemoveCard(DashboardCard card)
        {
            (RvDashboardCards.GetAdapter() as DashboardAdapter)?.RemoveCard(card);
            SetFeatureVisibilityView();
        }

        void UpdateCard(DashboardCard card)
        {
            (RvDashboardCards.GetAdapter() as DashboardAdapter)?.UpdateCard(card);
        }

        /// <summary>
        /// The adapter receives the same short-page test used for ReachedEndOfDashboard.
        /// </summary>
        void AddNewCards(List<DashboardCard> newCards)
        {
            (RvDashboardCards.GetAdapter() as DashboardAdapter)?.AddCards(newCards, newCards.Count < 10);
        }

        /// <summary>
        /// The top counts as reached when the first completely visible item, or else the first
        /// partly visible one, is position 0; the scroll is then smooth.
        /// </summary>
        void ScrollUpIfAtTop()
        {
            LinearLayoutManager layoutmanager = RvDashboardCards.GetLayoutManager() as LinearLayoutManager;

            if ((layoutmanager.FindFirstCompletelyVisibleItemPosition() != -1
                ? layoutmanager.FindFirstCompletelyVisibleItemPosition()
                : layoutmanager.FindFirstVisibleItemPosition()) == 0)
            {
                ScrollToPosition(0, true);
            }
        }

        void ReachedEndOfDashboard()
        {
            _reachedEndOfDashboard = true;
        }
        #endregion

        /// <summary>
        /// Runs its action on every dismissal except the one caused by pressing the snackbar's
        /// action button, so a timeout, a swipe or being replaced by another snackbar all commit
        /// the deletion.
        /// </summary>
        class SnackbarCallback : Snackbar.Callback
        {
            Action _deleteAction;

            public SnackbarCallback(Action deleteAction)
            {
                _deleteAction = deleteAction;
            }

            public override void OnDismissed(Snackbar snackbar, int @event)
            {
                // Called when snackbar is not cancelled/undone 
                if (@event != DismissEventAction)
                {
                    _deleteAction?.Invoke();
                }
                base.OnDismissed(snackbar, @event);
            }
        }

        /// <summary>
        /// Scroll listener that holds the fragment and, on each scroll while the database is
        /// connected, checks paging first and then seen tracking.
        /// </summary>
        class ScrollListenerProvider : RecyclerView.OnScrollListener
        {
            DashboardFragment DashboardFragment;
            public ScrollListenerProvider(DashboardFragment dashboardFragment)
            {
                this.DashboardFragment = dashboardFragment;
            }

            public override void OnScrolled(RecyclerView recyclerView, int dx, int dy)
            {
                base.OnScrolled(recyclerView, dx, dy);
                if (!DashboardFragment.CanLoadCards) 
                { 
                    return; 
                }

                LinearLayoutManager layoutmanager = recyclerView.GetLayoutManager() as LinearLayoutManager;
                if (layoutmanager == null || DashboardFragment == null)
                {
                    return;
                }
                DashboardFragment.CheckLastCard(layoutmanager);
                DashboardFragment.CheckUnseen(layoutmanager);
            }
        }
    }
}
