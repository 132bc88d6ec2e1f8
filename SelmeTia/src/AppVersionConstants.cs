using System;

namespace SelmeTia
{
    public static class AppVersionConstants
    {
        /// <summary>
        /// Selects the live functions host in MedApiFirebase, since only Alpha and Beta map to dev.
        /// </summary>
        public static readonly ApiVersion CurrentAppApiVersion = ApiVersion.Live;

        // The sources hold no client keys: the custom-API setting (LocalDefaults) supplies id and secret.
        public static readonly ClientKeys CurrentAppAlphaClientKeys;
        public static readonly ClientKeys CurrentAppBetaClientKeys;
        public static readonly ClientKeys CurrentAppLiveClientKeys;

        /// <summary>
        /// SELMETIA_SYNC_URL, when set, replaces this sync URL entirely.
        /// </summary>
        public static string AzureMobileAppUri => Environment.GetEnvironmentVariable("SELMETIA_SYNC_URL") ?? "https://sync.service.example/";

        public static readonly LogLevel LogLevel = LogLevel.Verbose;
    }
}
