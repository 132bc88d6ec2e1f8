/*
 * Steers the user toward exempting the app from Android battery optimization and toward vendor
 * startup-management screens, and picks a device-specific FAQ anchor. AskForOptimizationDialog is
 * the entry point: it reads a skip flag from default shared preferences, and only when the flag is
 * unset, the app is not yet exempt and OnHuaweiPhone finds a vendor activity does it show a dialog
 * carrying a checkbox that writes the flag; on other devices it sets the flag at once.
 * ShowBatteryOptimizationDialog can show an explanatory dialog first, and
 * ShowBatteryOptimizationSystemDialog sends the system exemption request. The Try methods resolve
 * each vendor intent through IsCallable before starting it.
 */
using System;
using Android.Annotation;
using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Preferences;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Widget;
using AlertDialog = Android.Support.V7.App.AlertDialog;

namespace SelmeTia.Droid.Helpers
{
    public class BatteryOptimizationHelper
    {
        /// <summary>
        /// FaqUrl joins this base with FaqDeviceUrl, which starts with FaqBaseDevice followed by a
        /// manufacturer and version key, or is empty.
        /// </summary>
        private const string FaqBaseUrl = "https://app-support.example/veelgestelde-vragen/#medicijnwekkers-alarmen";
        private const string FaqBaseDevice = "-apparaatspecifiek-";

        /// <summary>
        /// The PowerManager exemption check and the exemption request exist from Android M (API
        /// 23); IsIgnoringBatteryOptimizations also guards older versions by itself.
        /// </summary>
        [TargetApi(Value = 23)]
        public static void ShowBatteryOptimizationDialog(Context context, bool showExtraDialog = true, AppCompatCheckBox dontShowAgain = null)
        {
            // The already-exempt shortcut is skipped when a checkbox is passed, because
            // AskForOptimizationDialog passes one only after confirming the app is not exempt; the
            // system-dialog path checks again anyway.
            if (dontShowAgain == null && IsIgnoringBatteryOptimizations(context))
            {
                Toast.MakeText(context, "SelmeTia is al toegevoegd aan uitzonderingen.", ToastLength.Long).Show();
                return;
            }

            if (showExtraDialog)
            {
                // The explanatory dialog has only a positive button, so dismissing it any other
                // way sends no request.
                AlertDialog.Builder builder = new AlertDialog.Builder(context)
                    .SetIcon(Android.Resource.Drawable.IcDialogAlert)
                    .SetTitle(Resource.String.battery_optimization_title)
                    .SetMessage(Resource.String.battery_optimization_message)
                    .SetPositiveButton(Resource.String.battery_optimization_button_ok, (sender, args) =>
                    {
                        ShowBatteryOptimizationSystemDialog(context);
                    });

                // The checkbox becomes the dialog's custom view; the CheckedChange handler wired
                // by the caller persists the choice.
                if (dontShowAgain != null)
                {
                    builder.SetView(dontShowAgain);
                }

                _ = builder.Show();
            }
            else
            {
                ShowBatteryOptimizationSystemDialog(context);
            }
        }

        public static bool IsIgnoringBatteryOptimizations(Context context)
        {
            // Below Android M there is no optimization to be exempt from, so the method reports
            // true; from M on it asks PowerManager about this package. Callers rely on this to
            // treat old devices as already exempt.
            return Build.VERSION.SdkInt < BuildVersionCodes.M || ((PowerManager)context.GetSystemService(Context.PowerService)).IsIgnoringBatteryOptimizations(context.PackageName);
        }

        private static void ShowBatteryOptimizationSystemDialog(Context context)
        {
            // Checked again at request time, so the system prompt is never opened for a package
            // that is already exempt, whichever path led here.
            if (IsIgnoringBatteryOptimizations(context))
            {
                Toast.MakeText(context, "SelmeTia is al toegevoegd aan uitzonderingen.", ToastLength.Long).Show();
                return;
            }

            Intent intent = new Intent();
            // System action that asks the user to exempt one package; the package: URI names this
            // app, and NewTask lets it start from a non-Activity context.
            intent.SetAction("android.settings.REQUEST_IGNORE_BATTERY_OPTIMIZATIONS");
            intent.SetFlags(ActivityFlags.NewTask);
            intent.SetData(Android.Net.Uri.Parse("package:" + context.PackageName));
            context.StartActivity(intent);
        }

        /* Based on https://stackoverflow.com/a/51342511 */
        private static Intent GetHuaweiIntent()
        {
            // Explicit component in the vendor system-manager package; it may not exist on a given
            // device, so every caller except one dialog button checks IsCallable first.
            Intent intent = new Intent();
            intent.SetClassName("com.huawei.systemmanager", "com.huawei.systemmanager.appcontrol.activity.StartupAppControlActivity");
            return intent;
        }

        private static Intent GetHuaweiProtectedAppsIntent()
        {
            Intent intent = new Intent();
            intent.SetClassName("com.huawei.systemmanager", "com.huawei.systemmanager.optimize.process.ProtectActivity");
            return intent;
        }

        private static Intent GetHuaweiStartupAppNormalAppListActivityIntent()
        {
            Intent intent = new Intent();
            intent.SetClassName("com.huawei.systemmanager", "com.huawei.systemmanager.startupmgr.ui.StartupNormalAppListActivity");
            return intent;
        }

        public static bool OnHuaweiPhone(Context context)
        {
            // A device counts as matching when either the startup-control or the protected-apps
            // activity resolves; the normal app list activity is not part of this test.
            return IsCallable(context, GetHuaweiIntent()) || IsCallable(context, GetHuaweiProtectedAppsIntent());
        }

        /// <summary>
        /// Tries the three vendor screens in a fixed order and stops at the first that resolves and
        /// starts: normal app list, then startup app control, then protected apps. If none
        /// resolves, nothing is shown.
        /// </summary>
        public static void LaunchHuaweiBatterySettings(Context context)
        {
            try
            {
                if (TryStartNormalAppList(context))
                {
                    return;
                }

                if (TryStartupAppControl(context))
                {
                    return;
                }

                _ = TryProtectedApps(context);
            }
            catch (RemoteException ex)
            {
                Logger.Log(LogLevel.ERROR, ex);
                Toast.MakeText(context, "Kon het scherm voor uitzonderingen niet openen.", ToastLength.Long).Show();
            }
        }

        /// <summary>
        /// Each Try method returns false instead of starting an activity that does not resolve,
        /// letting LaunchHuaweiBatterySettings fall through to the next one.
        /// </summary>
        private static bool TryProtectedApps(Context context)
        {
            Intent intent = GetHuaweiProtectedAppsIntent();
            if (!IsCallable(context, intent))
            {
                return false;
            }

            context.StartActivity(intent);
            return true;
        }

        private static bool TryStartupAppControl(Context context)
        {
            Intent intent = GetHuaweiIntent();
            if (!IsCallable(context, intent))
            {
                return false;
            }

            context.StartActivity(intent);
            return true;
        }

        private static bool TryStartNormalAppList(Context context)
        {
            Intent intent = GetHuaweiStartupAppNormalAppListActivityIntent();
            if (!IsCallable(context, intent))
            {
                return false;
            }

            context.StartActivity(intent);
            return true;
        }

        private static bool IsCallable(Context context, Intent intent)
        {
            // A null ResolveActivity result means no installed activity matches the intent, so it
            // is reported as not callable.
            return context.PackageManager.ResolveActivity(intent, Android.Content.PM.PackageInfoFlags.MatchDefaultOnly) != null;
        }

        public static void AskForOptimizationDialog(Context context)
        {
            // The skip flag stays false until the user ticks the checkbox or a device without the
            // vendor screens is seen.
            ISharedPreferences settings = PreferenceManager.GetDefaultSharedPreferences(context);
            const string skipBatteryOptimization = "skipBatteryOptimization";
            bool skipBatteryOptimizationPreference = settings.GetBoolean(skipBatteryOptimization, false);
            bool alreadyOptimized = false;
            // The exemption check only applies from M; below it alreadyOptimized stays false, so
            // the vendor dialog can still appear.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
            {
                alreadyOptimized = IsIgnoringBatteryOptimizations(context);
            }

            if (!skipBatteryOptimizationPreference && !alreadyOptimized)
            {
                // One editor is shared with the checkbox handler; each change is applied
                // immediately, so unticking later writes false again.
                Android.Content.ISharedPreferencesEditor editor = settings.Edit();
                if (OnHuaweiPhone(context))
                {
                    AppCompatCheckBox dontShowAgain = new AppCompatCheckBox(context)
                    {
                        Text = context.GetString(Resource.String.battery_optimization_do_not_show_again)
                    };
                    dontShowAgain.CheckedChange += (sender, args) =>
                    {
                        editor.PutBoolean(skipBatteryOptimization, args.IsChecked);
                        editor.Apply();
                    };

                    // From M on, the standard explanation and system prompt are used with the
                    // checkbox embedded; below M a vendor dialog opens the startup-control screen
                    // instead.
                    if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
                    {
                        ShowBatteryOptimizationDialog(context, dontShowAgain: dontShowAgain);
                    }
                    else
                    {
                        // Not cancelable, so the user must pick a button; choosing later leaves
                        // the flag as the checkbox set it, so the dialog returns on the next call
                        // unless ticked.
                        new AlertDialog.Builder(context)
                            .SetIcon(Android.Resource.Drawable.IcDialogAlert)
                            .SetTitle(Resource.String.huawei_mirroring_title)
                            .SetMessage(Resource.String.huawei_mirroring_message)
                            .SetView(dontShowAgain)
                            .SetPositiveButton(Resource.String.huawei_mirroring_open_settings, (sender, args) =>
                            {
                                context.StartActivity(GetHuaweiIntent());
                            })
                            .SetNegativeButton(Resource.String.alert_later, (sender, args) =>
                            {
                            })
                            .SetCancelable(false)
                            .Show();
                    }
                }
                else
                { // We dont need to bother the user with this
                    // Written once, so later calls stop at the flag check before any device
                    // detection.
                    editor.PutBoolean(skipBatteryOptimization, true);
                    editor.Apply();
                }
            }
        }

        /// <summary>
        /// On manufacturers without a case, FaqDeviceUrl is empty and the base anchor is returned
        /// unchanged.
        /// </summary>
        public static string FaqUrl => FaqBaseUrl + FaqDeviceUrl;

        private static string FaqDeviceUrl
        {
            get
            {
                // The manufacturer is lower-cased so matching ignores case. In the first case the
                // SDK thresholds are inclusive: 22 or lower, 23, 24, then anything newer each get
                // their own key; in the second case, below 24, 24 to 27, then 28 and up.
                switch (Build.Manufacturer.ToLowerInvariant())
                {
                    case "huawei":
                        if (Build.VERSION.SdkInt <= BuildVersionCodes.LollipopMr1)
                        {
                            return FaqBaseDevice + "huawei5";
                        }

                        if (Build.VERSION.SdkInt <= BuildVersionCodes.M)
                        {
                            return FaqBaseDevice + "huawei6";
                        }

                        if (Build.VERSION.SdkInt <= BuildVersionCodes.N)
                        {
                            return FaqBaseDevice + "huawei7";
                        }

                        return FaqBaseDevice + "huawei8";
                    case "samsung":
                        if (Build.VERSION.SdkInt < BuildVersionCodes.N)
                        {
                            return FaqBaseDevice + "samsung5";
                        }

                        if (Build.VERSION.SdkInt <= BuildVersionCodes.OMr1)
                        {
                            return FaqBaseDevice + "samsung7";
                        }

                        return FaqBaseDevice + "samsung9";
                    case "oneplus":
                        return FaqBaseDevice + "oneplus";
                    default:
                        return "";
                }
            }
        }
    }
}
