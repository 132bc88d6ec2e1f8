namespace SelmeTia.Droid.Helpers
{
    /// <summary>
    /// The words the analytics event names are made of, e.g. "intake_schema_view".
    /// </summary>
    public static class Tags
    {
        /// <summary>
        /// These values end up in the reported event names, so changing one changes the event.
        /// </summary>
        public const string INTAKE = "intake";
        public const string MEDICINE = "medicine";
        public const string MOMENTS = "moments";
        public const string NOTIFICATIONS = "notifications";
        public const string SCHEMA = "schema";
        public const string SETTINGS = "settings";
        public const string VIEW = "view";
    }
}
