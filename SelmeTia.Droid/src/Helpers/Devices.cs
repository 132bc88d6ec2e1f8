/*
 * Builds a device name from the build's manufacturer and model, leaving out the manufacturer when
 * the model already starts with it.
 */
using System;
using Android.OS;

namespace SelmeTia.Droid.Helpers
{
    public static class Devices
    {
        /// <summary>
        /// The name of the device as its maker sells it, e.g. "Samsung SM-G960F".
        /// </summary>
        public static string getDeviceName()
        {
            string manufacturer = Build.Manufacturer ?? "";
            string model = Build.Model ?? "";
            // For example, manufacturer "samsung" with model "SM-G960F" gives "Samsung SM-G960F",
            // while model "samsung X" gives "Samsung X". An empty manufacturer matches every
            // model.
            if (model.StartsWith(manufacturer, StringComparison.OrdinalIgnoreCase))
            {
                return Capitalize(model);
            }
            return Capitalize(manufacturer) + " " + model;
        }

        private static string Capitalize(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            return char.ToUpperInvariant(text[0]) + text.Substring(1);
        }
    }
}
