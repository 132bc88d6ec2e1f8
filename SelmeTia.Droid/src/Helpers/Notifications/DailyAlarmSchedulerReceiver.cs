using Android.App;
using Android.Content;

namespace SelmeTia.Droid.Helpers.Notifications
{
    /// <summary>
    /// The daily alarm of the alarm planner (GeneralNotificationHelper): plans the coming days' alarms again.
    /// </summary>
    [BroadcastReceiver(Enabled = true)]
    public class DailyAlarmSchedulerReceiver : BroadcastReceiver
    {
        /// <summary>
        /// Only hands the work to DailyAlarmSchedulerWorker, so the broadcast returns quickly.
        /// </summary>
        public override void OnReceive(Context context, Intent intent)
        {
            DailyAlarmSchedulerWorker.Schedule(context);
        }
    }
}
