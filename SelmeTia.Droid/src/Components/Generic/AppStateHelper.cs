/*
 * Saves and reads back the API login for each host, keeps one refresh-token JSON string, reports
 * the installed version and platform, turns on response decompression and shows the API's status
 * message. Each credential key is a fixed prefix with the host appended, so every host has its own
 * user name and password. RequestUserCredentials reads through GetUserCredentials and copies both
 * values onto MedApi.CurrentApiUser; if nothing was stored for that host, both come back null. The
 * secure-storage calls are waited on synchronously.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using Android.App;
using Android.Content;
using SelmeTia.Api;
using SelmeTia.Droid.App;
using SelmeTia.Models;
using SelmeTia.State.App;

namespace SelmeTia.Droid.Components.Generic
{
    /// <summary>
    /// What the core's app state asks the phone: the installed version, the stored login of the API (the user name in
    /// the preferences "MyApp", where the rest of the app reads it, the password in the secure storage) and the refresh tokens.
    /// </summary>
    public class AppStateHelper : IAppStateHelper
    {
        private const string KeyUsername = "ApiUsername_";
        private const string KeyPassword = "ApiPassword_";
        /// <summary>
        /// Not suffixed with a host, so all hosts share one refresh-token entry, and each
        /// StoreRefreshToken overwrites it.
        /// </summary>
        private const string KeyRefreshTokens = "ApiRefreshTokens";

        private readonly Context _context;
        /// <summary>
        /// The last message shown by this instance: the same message again is skipped, while a
        /// different one is shown and replaces it.
        /// </summary>
        private string _shownApiStatus;

        public AppStateHelper(Context context)
        {
            _context = context;
        }

        private ISharedPreferences Preferences => _context.GetSharedPreferences("MyApp", FileCreationMode.Private);

        public string InstalledAppVersion => _context.PackageManager.GetPackageInfo(_context.PackageName, 0).VersionName;

        public Platform Platform => Platform.Android;

        public void HandlerModifier(HttpClientHandler handler)
        {
            // Lets HttpClient accept gzip or deflate responses and unpack them before the API
            // reads them.
            handler.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
        }

        /// <summary>
        /// Tells the user once when the API says this version of the app is deprecated or no longer supported.
        /// </summary>
        public void CheckApiStatus(Features features)
        {
            var status = features?.Status;
            // Nothing is shown for a missing status, an empty message, or "ok" in any casing.
            if (status == null || string.IsNullOrEmpty(status.Message) || string.Equals(status.Status, "ok", StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            if (status.Message == _shownApiStatus)
            {
                return;
            }

            var activity = (Application.Context as MedApplication)?.ActiveActivity;
            if (activity == null)
            {
                // Returning before the message is recorded leaves it to be shown on a later call,
                // once an activity is active.
                return;
            }

            // Recorded before posting to the UI thread, so a second call before the dialog appears
            // does not queue another.
            _shownApiStatus = status.Message;
            activity.RunOnUiThread(() =>
            {
                new AlertDialog.Builder(activity)
                    .SetTitle("SelmeTia")
                    .SetMessage(status.Message)
                    .SetPositiveButton(Resource.String.ok, (sender, args) => { })
                    .Show();
            });
        }

        public void RequestUserCredentials(string host)
        {
            var credentials = GetUserCredentials(host);
            MedApi.CurrentApiUser.Username = credentials.Username;
            MedApi.CurrentApiUser.Password = credentials.Password;
        }

        public void StoreUserCredentials(string username, string password, string host)
        {
            SetUserCredentials(new UserCredentials { Username = username, Password = password }, host);
        }

        public void StoreRefreshToken(string refreshTokenJson)
        {
            Preferences.Edit().PutString(KeyRefreshTokens, refreshTokenJson).Commit();
        }

        public string RequestRefreshToken()
        {
            return Preferences.GetString(KeyRefreshTokens, null);
        }

        public void SetUserCredentials(UserCredentials userCredentials, string host)
        {
            Preferences.Edit()
                .PutString(KeyUsername + host, userCredentials.Username)
                .Commit();
            // A null password removes the stored one, because SetAsync throws on null.
            if (userCredentials.Password == null)
                Xamarin.Essentials.SecureStorage.Remove(KeyPassword + host);
            else
                Xamarin.Essentials.SecureStorage.SetAsync(KeyPassword + host, userCredentials.Password).Wait();
        }

        public UserCredentials GetUserCredentials(string host)
        {
            return new UserCredentials
            {
                Username = Preferences.GetString(KeyUsername + host, null),
                Password = Xamarin.Essentials.SecureStorage.GetAsync(KeyPassword + host).Result
            };
        }
    }
}
