/*
 * Holds at most one process-wide wake lock in a static field, so acquire calls made while a lock
 * is held do nothing. A single ReleaseCpuLock frees that lock. CreatePartialWakeLock also hands
 * out separate locks that this class does not track.
 */
using Android.Content;
using Android.OS;

namespace SelmeTia.Droid.Services {
   public static class PackageUpdateWakeLock {
      private const string TAG = "PackageUpdateWakeLock";

      private static PowerManager.WakeLock sCpuWakeLock;

      public static PowerManager.WakeLock CreatePartialWakeLock(Context context) {
         PowerManager pm = (PowerManager) context.GetSystemService(Context.PowerService);
         return pm.NewWakeLock(WakeLockFlags.Partial, TAG);
      }

      public static void AcquireCpuWakeLock(Context context) {
         if(sCpuWakeLock != null) {
            return;
         }
         sCpuWakeLock = CreatePartialWakeLock(context);
         sCpuWakeLock.Acquire();
      }

      public static void AcquireScreenCpuWakeLock(Context context) {
         if(sCpuWakeLock != null) {
            return;
         }

         PowerManager pm = (PowerManager) context.GetSystemService(Context.PowerService);
         sCpuWakeLock = pm.NewWakeLock(
             WakeLockFlags.Partial | WakeLockFlags.AcquireCausesWakeup | WakeLockFlags.OnAfterRelease, TAG);
         sCpuWakeLock.Acquire();
      }

      /// <summary>
      /// Clearing the field after release lets the next acquire call create a new lock.
      /// </summary>
      public static void ReleaseCpuLock() {
         if(sCpuWakeLock != null) {
            sCpuWakeLock.Release();
            sCpuWakeLock = null;
         }
      }
   }
}
