using Newtonsoft.Json;

namespace Oblatix.ManicTime.Shared.Time;

/// <summary>
/// A UTC point in time to the whole second. Stored JSON holds it as the number of seconds since
/// 1970-01-01 UTC.
/// </summary>
[JsonConverter(typeof(DateTimeSecondsJsonConverter))]
public readonly record struct DateTimeSeconds(long UnixSeconds)
{
    public static bool operator <(DateTimeSeconds left, DateTimeSeconds right) => left.UnixSeconds < right.UnixSeconds;

    public static bool operator >(DateTimeSeconds left, DateTimeSeconds right) => left.UnixSeconds > right.UnixSeconds;

    public static explicit operator DateTimeSeconds(DateTime dateTime) => new(new DateTimeOffset(dateTime.ToUniversalTime()).ToUnixTimeSeconds());

    /// <summary>
    /// The result is of kind Utc.
    /// </summary>
    public static implicit operator DateTime(DateTimeSeconds value) => DateTime.UnixEpoch.AddSeconds(value.UnixSeconds);

    /// <summary>
    /// Also reads a JSON null for a DateTimeSeconds? value.
    /// </summary>
    private class DateTimeSecondsJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => objectType == typeof(DateTimeSeconds);

        public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer) => writer.WriteValue(((DateTimeSeconds)value!).UnixSeconds);

        public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer) =>
            reader.Value == null ? null : new DateTimeSeconds(Convert.ToInt64(reader.Value));
    }
}
