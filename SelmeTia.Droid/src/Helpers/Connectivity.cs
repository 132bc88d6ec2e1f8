/*
 * Offers two connectivity checks: a DNS lookup of a fixed host name, and the state of the active
 * network reported by ConnectivityManager.
 */
using System;
using Android.Content;
using Java.Net;

namespace SelmeTia.Droid.Helpers
{
    public static class Connectivity
    {
        public static bool CheckInternetAvailable()
        {
            var host = "google.com";
            try
            {
                // The lookup blocks until the name resolves or fails, so callers should run it off
                // the main thread. A successful resolution yields true.
                if (InetAddress.GetByName(host).Equals(""))
                    return false;
                else
                    return true;
            }
            catch (Java.Lang.RuntimeException)
            {
                // Java runtime exceptions are rethrown, while every other failure, including an
                // unresolvable host, yields false.
                throw;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool isNetworkAvailable(Context context)
        {
            Android.Net.ConnectivityManager connectivityManager
                      = (Android.Net.ConnectivityManager)context.GetSystemService(Context.ConnectivityService);
            Android.Net.NetworkInfo activeNetworkInfo = connectivityManager.ActiveNetworkInfo;
            // The active network info is null when there is no default network, which gives false.
            return activeNetworkInfo != null && activeNetworkInfo.IsConnected;
        }
    }
}
