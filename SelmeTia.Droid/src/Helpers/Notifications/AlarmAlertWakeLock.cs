/*
 * Holds at most one wake lock for the whole process. AcquireCpuWakeLock creates and takes one
 * unless one is already held. ReleaseCpuLock releases it and clears the field, so the next acquire
 * builds a fresh one.
 */
using Android.Content;
using Android.OS;

namespace SelmeTia.Droid.Helpers.Notifications
{
    /// <summary>
    /// Keeps the processor awake from the moment an intrusive alarm goes off until the alarm service stops ringing.
    /// </summary>
    public static class AlarmAlertWakeLock
    {
        private const string TAG = "SelmeTia:AlarmAlertWakeLock";
        /// <summary>
        /// Both methods lock on this object so that an acquire and a release on different threads
        /// cannot leave a held lock behind with the field cleared.
        /// </summary>
        private static readonly object _lock = new object();
        private static PowerManager.WakeLock _cpuWakeLock;

        public static void AcquireCpuWakeLock(Context context)
        {
            lock (_lock)
            {
                // A second acquire while the lock is held is ignored, so a single release is
                // enough.
                if (_cpuWakeLock != null)
                {
                    return;
                }

                var powerManager = (PowerManager)context.GetSystemService(Context.PowerService);
                _cpuWakeLock = powerManager.NewWakeLock(WakeLockFlags.Partial | WakeLockFlags.AcquireCausesWakeup | WakeLockFlags.OnAfterRelease, TAG);
                _cpuWakeLock.Acquire();
            }
        }

        public static void ReleaseCpuLock()
        {
            lock (_lock)
            {
                if (_cpuWakeLock != null)
                {
                    _cpuWakeLock.Release();
                    _cpuWakeLock = null;
                }
            }
        }
    }
}
