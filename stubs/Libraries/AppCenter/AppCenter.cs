// Stands in for Microsoft.AppCenter's AppCenter class (the Microsoft.AppCenter package): there is no
// App Center here, so it prints what the app reports.
using System;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        /// <summary>
        /// Only prints the id, unlike App Center, which attaches it to the crash and analytics
        /// reports it sends.
        /// </summary>
        public static void SetUserId(string userId)
        {
            Console.WriteLine("AppCenter: user id " + userId);
        }
    }
}
