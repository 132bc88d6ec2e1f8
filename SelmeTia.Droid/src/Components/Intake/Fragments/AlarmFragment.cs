/*
 * Shows the alarm screen for one intake moment and lets the user register every medicine of that
 * moment in one tap or close the screen. When the "medicationDetails" preference is on, an
 * IntakeAlarmFragment child lists the medicines; when it is off, a warning view is shown instead.
 * Taking medication waits for IntakeHistoryController to finish updating history, then finds the
 * schedule moment, asks for confirmation when part of it was already taken, and toggles
 * everything. Low stock reported during toggling becomes a refill notification with two actions,
 * and the activity closes after the child list has been refreshed.
 */
using System.Linq;
using System.Threading.Tasks;
using System;
using Android.OS;
using Android.Preferences;
using Android.App;
using Android.Content;
using Android.Widget;
using SelmeTia.Models.UserDB;
using SelmeTia.Droid.Components.Intake.Activities;
using Android.Views;
using Android.Support.V4.App;
using SelmeTia.Droid.Helpers;
using SelmeTia.Droid.Helpers.Notifications;
using SelmeTia.ViewModels.Schedule;
using SelmeTia.Droid.Components.Medicine.Activities;
using Android.Support.V4.Content;
using Android.Graphics;
using SelmeTia.Droid.Components.Pharmacy.Order;

namespace SelmeTia.Droid.Components.Intake.Fragments
{
    public class AlarmFragment : Android.Support.V4.App.Fragment
    {
        IntakeMoment tIntakeMoment;
        IntakeAlarmFragment intakeFragment;
        Handler handler;
        const int ALARM_OFF_STATE = 0;
        const int ACTIVITY_GONE_STATE = 1;
        int alarmButtonState;
        Button saveButton;
        ProgressDialog pbTakeMedication;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // The moment id comes from the arguments bundle, which must contain "MomentId";
            // TakeAllMedication reads the same bundle again.
            this.tIntakeMoment = IntakeMoment.Get(Arguments.GetString("MomentId"));
            // Created here and used for the delayed finish; OnDestroy removes its pending
            // callbacks so no finish runs after the fragment is gone.
            handler = new Handler();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_alarm, container, false);
            var prefs = PreferenceManager.GetDefaultSharedPreferences(Activity);
            // The default of true means the medicine list is shown when the preference has never
            // been set.
            if (prefs.GetBoolean("medicationDetails", true))
            {
                intakeFragment = new IntakeAlarmFragment();
                // The child gets the same bundle, so it sees the same MomentId, HistoryMomentId
                // and momentTimeTicks.
                intakeFragment.Arguments = Arguments;
                ChildFragmentManager.BeginTransaction().Add(Resource.Id.fragment_medicine_intake_list, intakeFragment).Commit();
            }
            else
            {
                var child = view.FindViewById(Resource.Id.non_overlapping_snoozed_warning);
                child.Visibility = ViewStates.Visible;
            }

            view.FindViewById<Button>(Resource.Id.btn_take_medicine).Click += (sender, e) =>
            {
                // When the host is not an AlarmActivity, the null result falls back to true, so
                // only IsUpdatingHistory can delay registration.
                if (IntakeHistoryController.IsUpdatingHistory || !((Activity as AlarmActivity)?.HasLoadedHistory ?? true))
                {
                    // Removing the handler before adding it keeps a single subscription, even
                    // after repeated taps while history is still loading.
                    IntakeHistoryController.UpdatedHistory -= HistoryUpdated;
                    IntakeHistoryController.UpdatedHistory += HistoryUpdated;
                    pbTakeMedication = new ProgressDialog(Context);
                    pbTakeMedication.SetMessage("Inname wordt geregistreerd");
                    pbTakeMedication.Show();
                }
                else
                {
                    TakeAllMedication();
                }

            };

            saveButton = view.FindViewById<Button>(Resource.Id.btn_save_alarm);
            // The button starts as skip; MedicineToggled only relabels it, and a click always just
            // closes the activity.
            this.saveButton.SetText(Resource.String.btn_skip);
            saveButton.Click += (sender, e) =>
            {
                finish();
            };
            return view;
        }

        /// <summary>
        ///  A medicine has been toggled. Change the state, if it waas not toggled already
        /// </summary>
        public void MedicineToggled()
        {
            this.saveButton.SetText(Resource.String.btn_save_medication);
        }

        public override void OnDestroy()
        {
            handler.RemoveCallbacksAndMessages(null);
            // The static event would otherwise keep calling into this fragment after it is
            // destroyed.
            IntakeHistoryController.UpdatedHistory -= HistoryUpdated;
            pbTakeMedication?.Dismiss();

            base.OnDestroy();
        }

        void HistoryUpdated()
        {
            // Unsubscribing first makes a tap that waited for history register the medication only
            // once.
            IntakeHistoryController.UpdatedHistory -= HistoryUpdated;
            pbTakeMedication?.Dismiss();
            TakeAllMedication();
        }

        void TakeAllMedication()
        {
            string momentId = Arguments.GetString("MomentId");
            string historyMomentId = Arguments.GetString("HistoryMomentId");
            long momentTimeTicks = Arguments.GetLong("momentTimeTicks");
            var schedule = SelmeTia.Models.UserDB.Schedule.Moment.GetScheduleForMomentOrHistory(momentId, historyMomentId, momentTimeTicks);

            // The moment is read from the second tuple in the schedule list; with zero or one
            // entries it stays null and the error dialog is shown.
            ScheduleMoment moment = schedule.Count > 1 ? schedule[1].Item2 : null;

            if(moment == null)
            {
                // Should not occur, this would mean that the moment disappeared in the meantime:
                // Automaric changes, end of time horizon reached or the medicine was deleted.
                new AlertDialog.Builder(Context).SetTitle("Foutmelding").SetMessage("De inname kon niet worden afgevinkt. Is de juiste inname zichtbaar? Gebeurt dit vaker, neem dan contact op met de helpdesk.").SetPositiveButton(Resource.String.result_ok, (a, b) =>
                {


                }).Show();
                return;
            }

            // With skippedIsTaken true, a moment where every medicine is either taken or skipped
            // counts as complete, so the screen just closes.
            if(moment.HistoryMoment.AllMedicineTaken(skippedIsTaken: true))
            {
                //All medication is already taken:
                finish();
                    return;
            }          
            
            // Check if one or more medicines are already taken. If so, alert the user about the end result.
            if (moment.HistoryMoment.AnyMedicineTaken)
            {
                // Add a alert/confirm for when medicine of a moment has already been taken.
                new AlertDialog.Builder(Context)
                .SetTitle(GetString(Resource.String.alreadyTakenMedicationAtIntakeMomentTitle))
                .SetMessage(GetString(Resource.String.alreadyTakenMedicationAtIntakeMomentWithDetails))
                .SetPositiveButton(Resource.String.registerMedication, (a, b) =>
                {
                    TakeMedicineAndCloseAlarm(moment);
                })
                .SetNegativeButton(Resource.String.result_cancel, (a, b) =>
                {
                    // don't do anything               
                })
                .Create().Show();
            }
            else
            {
                TakeMedicineAndCloseAlarm(moment);
            }
        }

        async Task ToggleAll(ScheduleMoment scheduleMoment)
        {
            // StockLeft is passed as the callback that turns a low-stock report into a
            // notification.
            scheduleMoment.HistoryMoment.ToggleAll(StockLeft);
        }

        void TakeMedicineAndCloseAlarm(ScheduleMoment scheduleMoment)
        {
            // Both buttons are disabled so the moment cannot be toggled twice, or skipped, while
            // registration is running.
            this.View.FindViewById<Button>(Resource.Id.btn_take_medicine).Enabled = false;
            this.View.FindViewById<Button>(Resource.Id.btn_save_alarm).Enabled = false;
            // FromCurrentSynchronizationContext runs the continuation on the UI thread, which it
            // needs because it touches the child fragment and finishes the activity.
            ToggleAll(scheduleMoment).ContinueWith(t =>
            {
                if (intakeFragment != null)
                {
                    intakeFragment.RefreshList();
                    // The one-second delay leaves the refreshed list visible before the activity
                    // closes.
                    handler.PostDelayed(() =>
                    {
                        finish();
                    
                    }, 1000);
                }
                else
                {
                    finish();
                }
                return;
            }, TaskScheduler.FromCurrentSynchronizationContext());

        }

        public void finish()
        {
            Activity.Finish();
        }

        void StockLeft(UserProduct userProduct, string title, string message)
        {
            // One random value serves as the notification id and as the request code of both
            // PendingIntents. They target different activities, so sharing the request code does
            // not merge them.
            var notificationId = new Random().Next(Int32.MaxValue);
            // Intent for when the notification is clicked.
            Intent notificationIntent = new Intent(Activity, typeof(CustomOrderActivity));
            notificationIntent.PutExtra("showlist", true);
            notificationIntent.PutExtra("USERPRODUCT_ID", userProduct.Id);
            notificationIntent.PutExtra("notificationId", notificationId);
            // UpdateCurrent replaces the extras of an existing matching PendingIntent, so a reused
            // id still carries the current product.
            PendingIntent notificationCallback = PendingIntent.GetActivity(Activity, notificationId, notificationIntent, PendingIntentFlags.UpdateCurrent);

            Intent prodIntent = new Intent(Activity, typeof(ProductStockActivity));
            prodIntent.PutExtra("USERPRODUCT_ID", userProduct.Id);
            prodIntent.PutExtra("notificationId", notificationId);
            PendingIntent prodIntentCallback = PendingIntent.GetActivity(Activity, notificationId, prodIntent, PendingIntentFlags.UpdateCurrent);


            NotificationChannelHelper.CreateChannel(Activity, "selmetia_messages");
            // Notification medicine needs refill
            NotificationCompat.Builder notificationMedicine = new NotificationCompat.Builder(Activity, "selmetia_messages")
                .SetSmallIcon(Resource.Drawable.ic_stat_0919_pill_512)
                .SetContentTitle(title)
                .SetContentText(message)
                  .SetStyle(new NotificationCompat.BigTextStyle().BigText(message))
                .SetColor((int)ResourceHelper.GetInstance.GetColor(Activity, Resource.Color.accent_color))
                .SetDefaults((int)NotificationDefaults.All)
                .SetPriority((int)NotificationPriority.Max)
                .SetCategory(Notification.CategoryAlarm)
                .SetAutoCancel(true)
                .AddAction(0, Activity.GetString(Resource.String.alarm_stock_alarm_refill_product_button), prodIntentCallback)
                .AddAction(0, Activity.GetString(Resource.String.alarm_stock_alarm_refill_order_button), notificationCallback);


            NotificationManager manager = Activity.GetSystemService(Context.NotificationService) as NotificationManager;
            // AutoCancel removes the notification when it is tapped; the id is also passed in both
            // intents' extras.
            manager.Notify(notificationId, notificationMedicine.Build());
        }
    }
}
