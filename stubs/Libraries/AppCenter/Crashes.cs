// Stands in for Microsoft.AppCenter.Crashes (the Microsoft.AppCenter.Crashes package): prints the error the app
// reports, on one line, instead of sending it to App Center (a report, not a crash: the app caught it).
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
            Console.Error.WriteLine("AppCenter error:" + details + " " + exception?.GetType().FullName + ": " + exception?.Message);
        }
    }
}
