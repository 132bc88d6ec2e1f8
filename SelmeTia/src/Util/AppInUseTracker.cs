/*
 * Adds up time in use: StartTracking records a UTC start only if none is pending, and StopTracking
 * adds the elapsed seconds to SyncedDefaults and clears the start. A repeated start keeps the
 * first time, and a stop without a start does nothing.
 */
using System;
using SelmeTia.Models.UserDB;
using Xamarin.Essentials;

namespace SelmeTia.Util
{
    public static class AppInUseTracker
    {
        static DateTime? StartTime;

        public static void StartTracking()
        {
            if (!StartTime.HasValue)
            {
                StartTime = DateTime.UtcNow;
            }

        }

        public static void StopTracking()
        {
            if (StartTime.HasValue)
            {
                var currentInUseSeconds = DateTime.UtcNow - StartTime.Value;

                try
                {
                    SyncedDefaults.Instance.AppInUseSeconds += currentInUseSeconds.TotalSeconds;
                    SyncedDefaults.Instance.Save();
                }
                catch (Exception)
                {

                }

                // Cleared even when adding or saving failed above, so that span is dropped rather
                // than counted twice.
                StartTime = null;
            }
        }
    }
}
