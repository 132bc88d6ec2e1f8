using Android.Content;
using SelmeTia.LocalCodeDelegates;

namespace SelmeTia.Droid.Helpers.Notifications
{
    /// <summary>
    /// The core's alarm planner (NotificationController.NativePlaner): when the schedule or a setting changes, the
    /// app's alarm planning (GeneralNotificationHelper) sets the alarms again.
    /// </summary>
    public class LocalNotificationsPlanner : ILocalNotificationsPlanner
    {
        /// <summary>
        /// Kept for the planner's lifetime. Each plan call passes it, along with the reason,
        /// unchanged to GeneralNotificationHelper, which sets the alarms.
        /// </summary>
        private readonly Context _context;

        public LocalNotificationsPlanner(Context context)
        {
            _context = context;
        }

        public void PlanAllAlarms(AlarmScheduleReason reason)
        {
            GeneralNotificationHelper.SetAllAlarms(_context, reason);
        }

        public void PlanMedicineAlarms(AlarmScheduleReason reason)
        {
            GeneralNotificationHelper.SetMedicineAlarms(_context, reason);
        }

        public void PlanOtherAlarms(AlarmScheduleReason reason)
        {
            GeneralNotificationHelper.SetOtherAlarms(_context, reason);
        }
    }
}
