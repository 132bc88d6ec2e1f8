namespace SelmeTia.Droid.Helpers.Notifications
{
    /// <summary>
    /// Ids of the app's notifications that are shown and cancelled in different places.
    /// </summary>
    public enum SelmeTiaNotification
    {
        /// <summary>
        /// Both values are taken from GeneralNotificationHelper, so every place uses the same ids.
        /// </summary>
        PUSH_NOTIFICATION = GeneralNotificationHelper.mPush,
        FOREGROUND_UPDATESERVICE = GeneralNotificationHelper.mNotificationService
    }
}
