/*
 * Handles the "taken" action on an intake notification. It removes the tapped notification, then
 * either queues IntakeTakenJob with the serialized notification when a moment or history id is
 * present, or shows the test confirmation.
 */
using Android.App;
using Android.Content;

namespace SelmeTia.Droid.BroadcastReceivers
{
    [BroadcastReceiver(Enabled = true)]
    public class IntakeTakenBroadcastReceiver : BroadcastReceiver
    {
        private const string TAG = "IntakeTaken";

        public override void OnReceive(Context context, Intent intent)
        {
            int notificationId = intent.GetIntExtra("NOTIFICATIONID", 0);
            IntakeTakenJob.CancelNotification(context, notificationId);
            string notification = intent.GetStringExtra("NOTIFICATION");
            // HistoryMomentId is the fallback key; the id itself is only used to choose the branch
            // below.
            string momentId = intent.GetStringExtra("MomentId") ??intent.GetStringExtra("HistoryMomentId");

            if (momentId != null)
            {
                IntakeTakenJob.Schedule(context, notification, notificationId);
            }
            else
            {
                IntakeTakenJob.ShowConfirmedNotification(context, true);
            }
        }
    }
}
