using SelmeTia.Droid.Helpers.Notifications;

namespace SelmeTia.Droid.Helpers
{
    /// <summary>
    /// Keys of the extras the app's screens hand each other.
    /// </summary>
    public static class SelmeTiaIntent
    {
        /// <summary>
        /// Same key as the notifications use, so their intents and the screens' agree.
        /// </summary>
        public const string KEY_INTAKE_ID = GeneralNotificationHelper.KEY_INTAKE_ID;
        public const string KEY_INTENT_BUNDLE = "intentBundle";
    }
}
