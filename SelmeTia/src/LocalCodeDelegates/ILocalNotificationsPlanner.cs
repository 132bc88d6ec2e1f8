namespace SelmeTia.LocalCodeDelegates
{
    /// <summary>
    /// Implemented by the platform: plans the local notifications (alarms) of the app.
    /// </summary>
    public interface ILocalNotificationsPlanner
    {
        /// <summary>
        /// Each method takes the reason for the replanning, which is passed on to the platform.
        /// </summary>
        void PlanAllAlarms(AlarmScheduleReason reason);

        void PlanMedicineAlarms(AlarmScheduleReason reason);

        void PlanOtherAlarms(AlarmScheduleReason reason);
    }
}
