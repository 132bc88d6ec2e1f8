// Stands in for Microsoft.AppCenter.Crashes (the Microsoft.AppCenter.Crashes package): prints the error the app
// reports instead of sending it to App Center.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            var details = properties == null ? "" : " " + string.Join(", ", properties.Select(p => p.Key + "=" + p.Value));
            Console.Error.WriteLine("AppCenter error:" + details + Environment.NewLine + exception);
        }
    }
}
