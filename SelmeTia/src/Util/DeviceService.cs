using SelmeTia.DI;

namespace SelmeTia.Util
{
    /// <summary>
    ///     What the shared view models ask of the device the platform registered as <see cref="IDeviceInfo"/>.
    /// </summary>
    public class DeviceService
    {
        public static readonly DeviceService Instance = new DeviceService();

        /// <summary>
        /// Resolved on every read, so it follows whichever IDeviceInfo is registered at that
        /// moment. Phone has the same value as Small and also counts.
        /// </summary>
        public bool IsSmall => Container.Resolve<IDeviceInfo>().Size == DeviceSize.Small;
    }
}
