// Stands in for Microsoft.WindowsAzure.MobileServices.MobileServiceClient (the Microsoft.Azure.Mobile.Client
// package): the client of an Azure Mobile Apps backend, here only for its offline sync tables. It speaks the
// tables protocol of tools/SYNC_PROTOCOL.md to the URI it is made with.
using System;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.WindowsAzure.MobileServices.Sync;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace Microsoft.WindowsAzure.MobileServices
{
    public class MobileServiceClient : IDisposable
    {
        // How JSON from the server and from the queue is read: date strings stay strings.
        internal static readonly JsonSerializerSettings WireSettings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };

        private static readonly string[] SystemProperties = { "createdAt", "updatedAt", "version", "deleted" };

        private readonly Uri mobileAppUri;

        private readonly HttpClient httpClient = new HttpClient();

        public MobileServiceClient(string mobileAppUri)
        {
            this.mobileAppUri = new Uri(mobileAppUri.EndsWith("/") ? mobileAppUri : mobileAppUri + "/");
            SyncContext = new MobileServiceSyncContext(this);
        }

        public MobileServiceSyncContext SyncContext { get; }

        // As the original's defaults: ISO dates in UTC, enums by name, nulls written.
        public JsonSerializerSettings SerializerSettings { get; } = DefaultSerializerSettings();

        public MobileServiceUser CurrentUser { get; set; }

        internal JsonSerializer Serializer => JsonSerializer.Create(SerializerSettings);

        public IMobileServiceSyncTable<T> GetSyncTable<T>()
        {
            return new MobileServiceSyncTable<T>(this);
        }

        public void Dispose()
        {
            httpClient.Dispose();
        }

        internal static JsonSerializerSettings DefaultSerializerSettings()
        {
            return new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Include,
                ObjectCreationHandling = ObjectCreationHandling.Replace,
                ContractResolver = new DefaultContractResolver(),
                Converters = { new MobileServiceIsoDateTimeConverter(), new StringEnumConverter() }
            };
        }

        // The table of a type: the Title of its [JsonObject] (inherited), else the type's name.
        internal static string TableName(Type type)
        {
            var title = type.GetCustomAttribute<JsonContainerAttribute>(true)?.Title;
            return string.IsNullOrWhiteSpace(title) ? type.Name : title;
        }

        // Sends a request of the tables protocol; an item goes as the body without its system properties,
        // its version as If-Match.
        internal Task<HttpResponseMessage> SendAsync(HttpMethod method, string path, JObject item, CancellationToken cancellationToken)
        {
            var request = new HttpRequestMessage(method, new Uri(mobileAppUri, path));
            request.Headers.Add("ZUMO-API-VERSION", "2.0.0");
            if (CurrentUser != null)
            {
                request.Headers.Add("X-ZUMO-AUTH", CurrentUser.MobileServiceAuthenticationToken);
            }
            var version = item?.Value<string>("version");
            if (version != null)
            {
                request.Headers.TryAddWithoutValidation("If-Match", "\"" + version + "\"");
            }
            if (item != null && method != HttpMethod.Delete)
            {
                var body = (JObject)item.DeepClone();
                foreach (var property in SystemProperties)
                {
                    body.Remove(property);
                }
                request.Content = new StringContent(JsonConvert.SerializeObject(body, SerializerSettings), Encoding.UTF8, "application/json");
            }
            return httpClient.SendAsync(request, cancellationToken);
        }
    }
}
