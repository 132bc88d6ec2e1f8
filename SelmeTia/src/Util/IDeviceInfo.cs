/*
 * Reports device size, manufacturer, name, OS version and platform; DeviceSize has four values,
 * with Phone, Phablet, Tablet and Laptop as aliases of Small through XLarge.
 */
using SelmeTia.Api;
using static SelmeTia.Services.DependencyInitializer;

namespace SelmeTia.Util
{
    public interface IDeviceInfo
    {
        DeviceSize Size { get; }

        string Manufacturer { get; }
        string DeviceName { get; }
        string OsVersion { get; }

        Platform Platform { get; }
    }

    public enum DeviceSize
    {
        Small,
        Medium,
        Large,
        XLarge,
        Phone = Small,
        Phablet = Medium,
        Tablet = Large,
        Laptop = XLarge
    }
}
