/*
 * Shows the user's schedule moments in a list sorted by their first time of day. When the NEF
 * content module and its alarm are on, it also shows an alarm button that opens a countdown
 * dialog. Loading waits for OnDatabaseConnected, which relies on the views found in OnCreateView.
 * A click on the button shows CountdownDialogFragment, which builds an AlertDialog and drives it
 * with an AlarmCountdownController. The controller rewrites the dialog message on each tick and,
 * unless cancelled, dismisses the dialog and starts NEFAttackScreenActivity when time runs out.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V4.View;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using SelmeTia.Droid.Helpers;
using SelmeTia.Models.UserDB;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Threading;
using SupportFragment = Android.Support.V4.App.Fragment;
using SupportDialogFragment = Android.Support.V4.App.DialogFragment;
using AlertDialog = Android.Support.V7.App.AlertDialog;
using Android.Views;
using SelmeTia.Models;
using Android.Widget;
using Java.Lang;
using static System.Net.Mime.MediaTypeNames;
using SelmeTia.Droid.Components.Intake.Adapters;
using SelmeTia.Droid.Components.Intake.Activities;
using SelmeTia.Droid.Components.Generic.Interface;
using static Android.Content.Res.Resources;
using SelmeTia.Droid.Components.Generic.Fragments;
using SelmeTia.Droid.Components.More.Modules.NEF;
using SelmeTia.Models.UserDB.Schedule;
using Moment = SelmeTia.Models.UserDB.Schedule.Moment;

namespace SelmeTia.Droid.Components.Intake.Fragments
{
    public class IntakeMomentsFragment : DataFragment, TabbedInterface
    {
        // To see events we need data fetching to happen after OnCreateView
        private List<Moment> intakeMoments;

        public const string INTAKE_POSITION = "intake_position";

        private IntakeMomentRecyclerAdapter intakeMomentsAdapter;
        private ProgressBar pbEmpty;
        private RecyclerView rvIntakeMoments;

        private CancellationTokenSource tokenSource;
        /// <summary>
        /// The countdown lasts 6000 ms with a tick every 1000 ms, and both values are passed to
        /// each new AlarmCountdownController.
        /// </summary>
        private const int TOTAL_WAIT_TIME_MS = 6000;
        private const int INTERVAL_MS = 1000;
        private AlertDialog countdownDialog;

        /// <summary>
        /// Shared by every instance of the fragment; ProgressDialogCancel cancels it only when it
        /// is non-null.
        /// </summary>
        private static AlarmCountdownController acc;
        public IntakeMomentsFragment()
        {

        }
        public static IntakeMomentsFragment NewInstance()
        {
            return new IntakeMomentsFragment();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View v = inflater.Inflate(Resource.Layout.fragment_intake_moments, container, false);
            rvIntakeMoments = v.FindViewById<RecyclerView>(Resource.Id.rv_intake_moments);
            pbEmpty = v.FindViewById<ProgressBar>(Resource.Id.pbEmpty);
            // With nested scrolling off, the list does not dispatch nested scroll events to a
            // parent.
            ViewCompat.SetNestedScrollingEnabled(rvIntakeMoments, false);
            // Needed for Android to call OnCreateOptionsMenu for this fragment.
            HasOptionsMenu = true;

            return v;
        }

        /// <summary>
        /// Runs once the database is available: logs the view event, sets up the alarm button on
        /// the root view, then loads, sorts and binds the moments. The progress bar is hidden only
        /// after GetIntakes returns.
        /// </summary>
        protected override void OnDatabaseConnected()
        {
            AnalyticsSDkHelper.Instance.LogEvent($"{Tags.INTAKE}_{Tags.MOMENTS}_{Tags.VIEW}");

            SetNefAlarmButton(View, this);
            
            intakeMoments = GetIntakes();
            pbEmpty.Visibility = Android.Views.ViewStates.Gone;

            intakeMomentsAdapter = new IntakeMomentRecyclerAdapter(Activity, intakeMoments);
            rvIntakeMoments.SetLayoutManager(new SmoothScrollLayoutManager(Activity));
            rvIntakeMoments.SetAdapter(intakeMomentsAdapter);
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            inflater.Inflate(Resource.Menu.fragment_intake_moments, menu);
            base.OnCreateOptionsMenu(menu, inflater);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.menu_intake_moment_config)
            {
                Intent intent = new Intent(Activity, typeof(NotificationActivity));
                // Request code 1 is used for the notification settings screen, and the result
                // returns to this fragment's OnActivityResult.
                StartActivityForResult(intent, 1);
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }


        /// <summary>
        /// Static and given the root view and host fragment as parameters, so it works with any
        /// layout that contains btnAlarm.
        /// </summary>
        public static void SetNefAlarmButton(View view, SupportFragment fragment)
        {
            var btn = view.FindViewById<Button>(Resource.Id.btnAlarm);

            var alarmOn = false;
            // Any exception while reading the module state, such as no nef module while NEF is on,
            // is logged and leaves the button hidden. nefModule is read only when IsNEFModuleOn is
            // true, because && short-circuits.
            try
            {
                var nefIsOn = ContentModule.IsNEFModuleOn;
                var nefModule = ContentModule.FirstOrDefault(m => m.Name == "nef");
                if (nefIsOn && nefModule.IsAlarmOn)
                {
                    alarmOn = true;
                }
            }
            catch (System.Exception e)
            {
                Logger.Log(e);
            }

            if (!alarmOn)
            {
                // Invisible keeps the button's space in the layout, unlike Gone.
                btn.Visibility =  Android.Views.ViewStates.Invisible;
            } else
            {
                btn.Visibility = Android.Views.ViewStates.Visible;

                // Each click shows a new CountdownDialogFragment. The static acc is passed in, but
                // OnCreateDialog replaces it with its own controller.
                btn.Click += (object sender, System.EventArgs e) => {
                    var f = new CountdownDialogFragment(acc, fragment);
                    f.Show(fragment.FragmentManager, "dialog");
                };
            }
        }

        /// <summary>
        /// Sorts in place by each moment's first TimeOfDay entry, earliest first, so 08:00 comes
        /// before 20:00. Every moment needs at least one entry, because First throws on an empty
        /// sequence.
        /// </summary>
        public static List<Moment> GetIntakes()
        {
            List<Moment> moments = Moment.GetAll();
            moments.Sort((i1, i2) => i1.TimeOfDay.First().CompareTo(i2.TimeOfDay.First()));
            return moments;
        }

        /// <summary>
        /// Dialog that runs the countdown. Android can recreate it through the parameterless
        /// constructor, in which case _fragment stays null and _acc is set only in OnCreateDialog.
        /// </summary>
        public class CountdownDialogFragment : SupportDialogFragment
        {
            private AlarmCountdownController _acc;
            private SupportFragment _fragment;
            private AlertDialog _countdownDialog;

            public CountdownDialogFragment() : base()
            {
            }
            public CountdownDialogFragment(AlarmCountdownController acc, SupportFragment fragment) : base()
            {
                this._acc = acc;
                this._fragment = fragment;
            }
            public override Android.App.Dialog OnCreateDialog(Bundle savedState)
            {
                var builder = new AlertDialog.Builder(Activity);
                builder.SetTitle(Resource.String.attack_countdown_title);
                builder.SetMessage("");
                // The timer is stopped before dismissing, so OnFinish never runs and the next
                // screen is not started.
                builder.SetNegativeButton(Resource.String.cancel, (senderAlert, a) =>
                {
                    _acc.Cancel();
                    this.Dismiss();
                });

                this._countdownDialog = builder.Create();

                // The controller is built after Create so it holds the actual dialog it updates,
                // and it starts counting at once, before the dialog is shown.
                _acc = new AlarmCountdownController(TOTAL_WAIT_TIME_MS, INTERVAL_MS, this._countdownDialog, Activity);
                _acc.Start();

                return this._countdownDialog;
            }

            public override void OnCancel(IDialogInterface dialog)
            {
                this._acc.Cancel();
                base.OnCancel(dialog);
            }

            public override void OnSaveInstanceState(Bundle outState)
            {
                // Cancelling here ends the countdown when the host is paused or recreated, so
                // OnFinish does not fire afterwards.
                this._acc.Cancel();
                base.OnSaveInstanceState(outState);
            }
        }

        public void Showed()
        {
        }

        /// <summary>
        /// Cancel listener that stops the shared static controller, if one exists.
        /// </summary>
        public class ProgressDialogCancel : Java.Lang.Object, IDialogInterfaceOnCancelListener
        {
            private IntakeMomentsFragment fragment;

            public ProgressDialogCancel(IntakeMomentsFragment _fragment)
            {
                this.fragment = _fragment;
            }

            public void OnCancel(IDialogInterface dialog)
            {
                if (IntakeMomentsFragment.acc != null)
                {
                    IntakeMomentsFragment.acc.Cancel();
                }
            }
        }

        /// <summary>
        /// CountDownTimer subclass: OnTick runs every interval and OnFinish runs once totalTime has
        /// passed, unless Cancel is called first.
        /// </summary>
        public class AlarmCountdownController : Android.OS.CountDownTimer
        {
            private AlertDialog _countdownDialog;
            private Activity _parent;

            public AlarmCountdownController(long totalTime, long interval, AlertDialog countdownDialog, Activity parent) : base(totalTime, interval)
            {
                this._countdownDialog = countdownDialog;
                this._parent = parent;
            }

            public override void OnFinish()
            {
                this._countdownDialog.Dismiss();
                var intent = new Intent(_parent, typeof(NEFAttackScreenActivity));
                // Started from the parent activity with request code 1, so the result goes to that
                // activity's OnActivityResult.
                _parent.StartActivityForResult(intent, 1);
            }

            public override void OnTick(long millisUntilFinished)
            {
                // Integer division drops the remainder, so 5400 ms gives 5 and ticks under 1000 ms
                // give 0. GetQuantityString uses that count both to choose the plural form and to
                // fill in the number.
                int count = (int)(millisUntilFinished / 1000);
                string countDown = _parent.Resources.GetQuantityString(Resource.Plurals.attack_countdown, count, count);
                this._countdownDialog.SetMessage(countDown);
            }
        }
    }
}
