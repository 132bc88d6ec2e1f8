namespace SelmeTia.Util
{
    public static class DeviceInfo
    {
        /// <summary>
        ///     The screen sizes the shared view models tell apart, as the <see cref="DeviceSize"/> that <see cref="IDeviceInfo.Size"/> reports.
        /// </summary>
        public static class UISize
        {
            /// <summary>
            /// Medium is the size treated as normal; Phablet has the same value.
            /// </summary>
            public const DeviceSize Normal = DeviceSize.Medium;
        }
    }
}
