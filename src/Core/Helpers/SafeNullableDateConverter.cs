/*
 * Json.NET converter for DateTime and DateTime?. It reads blank strings, all-zero dates and
 * anything DateTime.TryParse rejects as null instead of failing. It writes a DateTime as a
 * date-only yyyy-MM-dd string, dropping the time, and writes null for any other value.
 */
using Newtonsoft.Json;
using System;


namespace Core.Helpers
{
    public class SafeNullableDateConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(DateTime?) || objectType == typeof(DateTime);
        }

        public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
        {
            string? value = reader.Value?.ToString();

            if (string.IsNullOrWhiteSpace(value) || value == "0000-00-00" || value == "0000-00-00 00:00:00")
                return null;

            if (DateTime.TryParse(value, out var parsed))
                return parsed;

            return null;
        }

        public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
        {
            if (value is DateTime dt)
                writer.WriteValue(dt.ToString("yyyy-MM-dd"));
            else
                writer.WriteNull();
        }
    }
}
