/*
 * Checks whether Google Play services are usable on the device. If they are, it fetches an FCM
 * token and registers the device with the backend through MedApi. If not, it files a crash report
 * that names the current API user. Either way, the availability flag and the raw result code are
 * then written to the default shared preferences. The token is saved in the private "MyApp"
 * preference file only after registration succeeds, and MoreMenuHelper's developer list reads it
 * from there.
 */
using Android.App;
using Android.Content;
using Android.Gms.Common;
using Android.OS;
using Android.Support.V7.Preferences;
using Firebase.Iid;
using SelmeTia.Api;
using System;
using System.Threading.Tasks;

namespace SelmeTia.Droid.Helpers
{
    public class FcmHelper
    {
        private static FcmHelper _instance;
        public const string KEY_SELMETIA_PUSH_TOKEN = "medappgcmtoken";
        public const string senderIdSelmeTia = "YOUR_FCM_SENDER_ID";

        /// <summary>
        /// The lock makes the lazy creation happen at most once even when several threads ask for
        /// the instance at the same time.
        /// </summary>
        public static FcmHelper Instance
        {
            get {
                lock (locker)
                {
                    if (_instance == null)
                    {
                        _instance = new FcmHelper();
                    }
                    return _instance;
                }
            }
        }

        static readonly object locker = new object();
        
        public async Task TryForGcmToken(Activity activity)
        {
            var instance = GoogleApiAvailability.Instance;
            int resultcode = instance.IsGooglePlayServicesAvailable(activity);
            // Only ConnectionResult.Success counts as available; every other result code, such as
            // a missing or outdated services install, is treated as unavailable.
            bool PlayServicesAvailable = (resultcode == ConnectionResult.Success);

            if (PlayServicesAvailable)
            {
                await SendFirebaseAuthToken(activity);
            }
            else
            {
                CrashReporting.Instance.Report(activity, new Exception("No play services for: " + MedApi.Username));
            }

            // The preferences are written after the awaited token attempt has finished, whatever
            // its outcome.
            ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(activity);
            prefs.Edit()
                .PutBoolean("play_services_available", PlayServicesAvailable)
                .PutInt("play_services_resultcode", resultcode)
                .Commit();
        }

        private async Task SendFirebaseAuthToken(Activity activity)
        {
            try
            {
                ISharedPreferencesEditor prefEditor = activity.GetSharedPreferences("MyApp", FileCreationMode.Private).Edit();

                // GetToken is a blocking call scoped to the sender id and "FCM"; if it throws, the
                // outer catch skips registration and the preference write.
                var selmetiaToken = FirebaseInstanceId.Instance.GetToken(senderIdSelmeTia, "FCM");

                var deviceReg = new DeviceRegistration()
                {
                    OS = "android",
                    AppVersion = activity.PackageManager.GetPackageInfo(activity.PackageName, 0).VersionName,
                    OsVersion = Build.VERSION.Release,
                    DeviceToken = selmetiaToken
                };

                try
                {
                    Logger.Log("FCM TOKEN received");
                    await MedApi.Instance().RegisterDevice(deviceReg);
                    // The token is stored only when RegisterDevice completed without throwing, so
                    // the saved value is always one the backend accepted.
                    prefEditor.PutString(KEY_SELMETIA_PUSH_TOKEN, selmetiaToken);
                }
                catch (Exception)
                {
                }

                // Apply runs even when registration failed; in that case the editor holds no
                // changes and nothing new is stored.
                prefEditor.Apply();
            }
            catch (Exception)
            {
            }
        }
    }
}
