using System;
using System.Security.Cryptography;
using System.Text;
using Android.App;
using Android.Content;
using Android.Preferences;
using Android.Support.V4.Hardware.Fingerprint;
using SelmeTia.Droid.Components.Generic.Activities;
using SelmeTia.Droid.Components.More.Security;

namespace SelmeTia.Droid.Helpers
{
    /// <summary>
    /// The pincode lock of the app: the pincode (kept as a hash in the preferences), whether the lock and the
    /// fingerprint are on, and whether the app has to ask for the pincode when a screen comes to the front.
    /// </summary>
    public class SecurityHelper
    {
        private const string KeyPincodeLock = "pref_pincode_lock";
        private const string KeyPincodeHash = "pref_pincode_hash";
        private const string KeyPincodeLength = "pref_pincode_length";
        private const string KeyFingerprintLock = "pref_fingerprint_lock";
        private const int DefaultPinLength = 4;

        /// <summary>
        /// How long the app may be out of sight before it asks for the pincode again.
        /// </summary>
        private static readonly TimeSpan LockAfter = TimeSpan.FromSeconds(30);

        /// <summary>
        /// Guards both fields below so a check never sees one of them updated without the other.
        /// </summary>
        private static readonly object StateLock = new object();

        // The app (process) that was unlocked, and since when none of its screens is in the front.
        private static Context _unlockedApp;
        /// <summary>
        /// Null while a screen of the app is in the front; then only the unlock itself decides.
        /// </summary>
        private static DateTime? _inactiveSince;

        private static ISharedPreferences Preferences(Context context)
        {
            return PreferenceManager.GetDefaultSharedPreferences(context);
        }

        /// <summary>
        /// True when the pincode lock is on and the app was not unlocked since it started, or was out of sight too long.
        /// </summary>
        public bool HasToLock(Context context)
        {
            if (!IsPincodeLockSet(context))
            {
                return false;
            }

            lock (StateLock)
            {
                // The statics last only as long as the process, so a new process (null here) or
                // another application context always locks.
                if (_unlockedApp != context.ApplicationContext)
                {
                    return true;
                }

                // Example: out of sight at 10:00:00 and back at 10:00:31 is 31 s, more than 30 s,
                // so it locks; exactly 30 s does not.
                return _inactiveSince.HasValue && DateTime.UtcNow - _inactiveSince.Value > LockAfter;
            }
        }

        /// <summary>
        /// Shows the lock screen over the activity; it answers Result.Ok once the pincode (or fingerprint) is right.
        /// </summary>
        public void Lock(Activity activity, bool buttonControlledUnlock)
        {
            var intent = PincodeActivity.NewIntent(activity, PincodeFragment.LOCKED, -1, buttonControlledUnlock);
            activity.StartActivityForResult(intent, SelmeTiaSecureActivity.RequestCodePincodeLockscreen);
        }

        /// <summary>
        /// The app is unlocked and in the front.
        /// </summary>
        public void SetActive(Context context)
        {
            lock (StateLock)
            {
                _unlockedApp = context.ApplicationContext;
                _inactiveSince = null;
            }
        }

        /// <summary>
        /// A screen of the app leaves the front: from now on the time out of sight counts.
        /// </summary>
        public void SetInactive(Context context)
        {
            lock (StateLock)
            {
                _inactiveSince = DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Opens the target (PincodeActivity.TARGET_*) after asking for the pincode, when the lock is on.
        /// </summary>
        public void NavigateToActivityThroughLock(Context context, int target)
        {
            // Without a lock the user is first led to turn it on before the target opens.
            int mode = IsPincodeLockSet(context) ? PincodeFragment.UNLOCK_TO_CONTINUE : PincodeFragment.ENABLING_PIN_LOCK;
            var intent = PincodeActivity.NewIntent(context, mode, target, false);
            if (!(context is Activity))
            {
                // Starting an activity from a context that is not an activity needs a new task.
                intent.AddFlags(ActivityFlags.NewTask);
            }
            context.StartActivity(intent);
        }

        public int GetPinLength(Context context)
        {
            // The pin screen uses this length; it is 4 until a pincode is set.
            return Preferences(context).GetInt(KeyPincodeLength, DefaultPinLength);
        }

        public bool IsPincodeLockSet(Context context)
        {
            // Both the switch and a stored hash are needed, so a switch left on without a pincode
            // counts as off.
            return Preferences(context).GetBoolean(KeyPincodeLock, false) && Preferences(context).Contains(KeyPincodeHash);
        }

        public bool IsFingerprintLockSet(Context context)
        {
            return Preferences(context).GetBoolean(KeyFingerprintLock, false);
        }

        /// <summary>
        /// A finger is enrolled on the phone, so the fingerprint can unlock the app.
        /// </summary>
        public bool CanUseFingerprint(Context context)
        {
            return FingerprintManagerCompat.From(context).HasEnrolledFingerprints;
        }

        public bool PhoneSupportsFingerprint(Context context)
        {
            return FingerprintManagerCompat.From(context).IsHardwareDetected;
        }

        /// <summary>
        /// The length is stored beside the hash because the hash does not give it away.
        /// </summary>
        public void SetNewPincode(Context context, string pincode)
        {
            Preferences(context).Edit()
                .PutString(KeyPincodeHash, Hash(pincode))
                .PutInt(KeyPincodeLength, pincode.Length)
                .Commit();
        }

        public void SetPincodeLock(Context context)
        {
            Preferences(context).Edit().PutBoolean(KeyPincodeLock, true).Commit();
            // The user who just set the lock counts as unlocked and is not asked again right away.
            SetActive(context);
        }

        /// <summary>
        /// Turns the lock off and forgets the pincode.
        /// </summary>
        public void RemovePincodeLock(Context context)
        {
            // The fingerprint switch goes off too, so it is not left on without a pincode.
            Preferences(context).Edit()
                .PutBoolean(KeyPincodeLock, false)
                .PutBoolean(KeyFingerprintLock, false)
                .Remove(KeyPincodeHash)
                .Remove(KeyPincodeLength)
                .Commit();
        }

        public void SetFingerprintLock(Context context, bool enabled)
        {
            Preferences(context).Edit().PutBoolean(KeyFingerprintLock, enabled).Commit();
        }

        public bool IsCorrectPincode(Context context, string pincode)
        {
            string stored = Preferences(context).GetString(KeyPincodeHash, null);
            // A missing hash or a null input never matches.
            return stored != null && pincode != null && stored == Hash(pincode);
        }

        private static string Hash(string pincode)
        {
            using (var sha = SHA256.Create())
            {
                // The fixed prefix is hashed with the pincode; changing it makes every stored
                // pincode fail to match.
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes("SelmeTia.pincode:" + pincode)));
            }
        }
    }
}
