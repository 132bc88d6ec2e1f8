/*
 * Passes an analytics event to the shared analytics helper, cutting its tag to at most 40
 * characters and passing the optional sum and extra parameters through unchanged.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using Java.Lang;
using Debug = System.Diagnostics.Debug;
using Exception = System.Exception;

namespace SelmeTia.Droid.Helpers
{
    public class Fb
    {
        public static void Log(string tag, double? valueToSum = null, Dictionary<string, string> extraParameters = null)
        {
            // A 45-character tag keeps only its first 40 characters; a null tag throws here.
            if (tag.Length > 40)
            {
				tag = tag.Substring(0, 40);
            }

			AnalyticsSDkHelper.Instance.LogEvent(tag, valueToSum, extraParameters);
        }
    }
}
