/*
 * Creates a Refit HTTP client for the IMedApiFirebase interface and serializes with
 * Newtonsoft.Json, leaving null properties out of requests. The base URL comes from the
 * SELMETIA_FUNCTIONS_URL environment variable when it is set, and otherwise from a host picked by
 * the app's current API version. CustomerStatus is a JSON model holding a single status string.
 */
using System;
using SelmeTia.Api;
using Newtonsoft.Json;
using Refit;


namespace SelmeTia.ApiFirebase
{
    public class MedApiFirebase
    {
        public static IMedApiFirebase Instance()
        {
            // Builds a new client on each call, and the base URL is read at that moment, so a
            // changed environment variable or version only affects clients created afterwards.
            return RestService.For<IMedApiFirebase>(
                    API_BASE_URL_FIREBASE,
                   new RefitSettings(new NewtonsoftJsonContentSerializer(
                       new JsonSerializerSettings
                       {
                           NullValueHandling = NullValueHandling.Ignore,
                       }
                   ))
                  );
        }

        public static ApiVersion ApiVersion { get { return AppVersionConstants.CurrentAppApiVersion; } }
        public static string UrlFirebaseLive = "functions-live.example";
        public static string UrlFirebaseDev = "functions-dev.example";

        public static string API_BASE_HOST_FIREBASE
        {
            get
            {
                // Alpha and Beta use the dev host; every other version falls through to the live
                // host.
                switch (ApiVersion)
                {
                    case ApiVersion.Alpha:
                    case ApiVersion.Beta:
                        return UrlFirebaseDev;
                    default:
                        return UrlFirebaseLive;
                }
            }
        }
        public static string API_BASE_URL_FIREBASE
        {
            get
            {
                return Environment.GetEnvironmentVariable("SELMETIA_FUNCTIONS_URL") ?? "https://" + API_BASE_HOST_FIREBASE;
            }
        }
    }
    public class CustomerStatus
    {
        public CustomerStatus()
        {

        }

        [JsonProperty(PropertyName = "status")]
        public string Status { get; set; }
    }

}
