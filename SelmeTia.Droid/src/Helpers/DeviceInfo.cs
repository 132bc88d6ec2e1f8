/*
 * Reports device facts for the shared API layer: a size class from the screen's dp dimensions,
 * plus manufacturer, device name, OS release and a fixed Android platform value.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Views;
using SelmeTia.Api;
using SelmeTia.Util;

namespace SelmeTia.Droid.Helpers
{
    public class DeviceInfo : IDeviceInfo
    {
        Context _context;
        public DeviceInfo(Context context)
        {
            _context = context;
        }

        /// <summary>
        /// Both dimensions are in dp and come from the current configuration, so they swap when the
        /// orientation changes.
        /// </summary>
        int Height => _context.Resources.Configuration.ScreenHeightDp;
        int Width => _context.Resources.Configuration.ScreenWidthDp;
        public DeviceSize Size
        {
            get
            {
                // Using the larger side makes the class the same in either orientation. For
                // example, 411×731 gives 731, which is Phablet. Under 700 is Phone, under 800 is
                // Phablet, under 1000 is Tablet, and anything else is Laptop.
                var largest = Math.Max(Height, Width);
                if (largest < 700)
                    return DeviceSize.Phone;
                if (largest < 800)
                    return DeviceSize.Phablet;
                if (largest < 1000)
                    return DeviceSize.Tablet;
                return DeviceSize.Laptop;
            }
        }
        public string Manufacturer => Android.OS.Build.Manufacturer;
        public string DeviceName => Devices.getDeviceName();
        public string OsVersion => Android.OS.Build.VERSION.Release;
        public Api.Platform Platform => Api.Platform.Android;

    }
}
