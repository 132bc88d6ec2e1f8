// Stands in for Microsoft.WindowsAzure.MobileServices.MobileServiceIsoDateTimeConverter (the
// Microsoft.Azure.Mobile.Client package): dates as ISO 8601 in UTC with milliseconds.
using System;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Microsoft.WindowsAzure.MobileServices
{
    public class MobileServiceIsoDateTimeConverter : IsoDateTimeConverter
    {
        public MobileServiceIsoDateTimeConverter()
        {
            DateTimeFormat = "yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fff'Z'";
            Culture = CultureInfo.InvariantCulture;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            base.WriteJson(writer, value is DateTimeOffset offset ? offset.UtcDateTime : ((DateTime)value).ToUniversalTime(), serializer);
        }
    }
}
