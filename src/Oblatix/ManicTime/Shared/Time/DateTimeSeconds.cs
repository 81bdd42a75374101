using Newtonsoft.Json;

namespace Oblatix.ManicTime.Shared.Time;

/// <summary>
/// A UTC point in time to the whole second. Stored JSON holds it as the number of seconds since
/// 1970-01-01 UTC.
/// </summary>
[JsonConverter(typeof(DateTimeSecondsJsonConverter))]
public readonly record struct DateTimeSeconds(long UnixSeconds)
{
    public static explicit operator DateTimeSeconds(DateTime dateTime) => new(new DateTimeOffset(dateTime.ToUniversalTime()).ToUnixTimeSeconds());

    /// <summary>
    /// The result is of kind Utc.
    /// </summary>
    public static implicit operator DateTime(DateTimeSeconds value) => DateTime.UnixEpoch.AddSeconds(value.UnixSeconds);

    private class DateTimeSecondsJsonConverter : JsonConverter<DateTimeSeconds>
    {
        public override void WriteJson(JsonWriter writer, DateTimeSeconds value, JsonSerializer serializer) => writer.WriteValue(value.UnixSeconds);

        public override DateTimeSeconds ReadJson(JsonReader reader, Type objectType, DateTimeSeconds existingValue, bool hasExistingValue, JsonSerializer serializer) => new(Convert.ToInt64(reader.Value));
    }
}
