using System;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace SelmeTia.Models.UserDB
{
    /// <summary>
    /// Writes and reads dates as ISO 8601 in UTC, the way the synced tables keep them.
    /// </summary>
    public class SelmeTiaIsoDateTimeConverter : IsoDateTimeConverter
    {
        public SelmeTiaIsoDateTimeConverter()
        {
            DateTimeFormat = "yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fff'Z'";
            // Parsed values with no offset are taken as UTC and stay in UTC.
            DateTimeStyles = DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Local and unspecified values are converted to UTC first, so the literal Z written by
            // the format is true.
            if (value is DateTime dateTime)
                value = dateTime.ToUniversalTime();
            base.WriteJson(writer, value, serializer);
        }
    }
}
