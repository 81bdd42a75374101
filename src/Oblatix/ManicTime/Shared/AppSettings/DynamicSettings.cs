using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Oblatix.ManicTime.Shared.Json;

namespace Oblatix.ManicTime.Shared.AppSettings;

/// <summary>
/// A JSON object read and written by dotted keys ("email.hostName" is the hostName property of the
/// email object). Every change returns a new instance; this one stays as it was.
/// </summary>
public class DynamicSettings
{
    private static readonly JsonSerializer Serializer = JsonSerializer.Create(JsonSettings.Default);

    private readonly JObject _root;

    public DynamicSettings(string? json)
        : this(string.IsNullOrWhiteSpace(json) ? new JObject() : JObject.Parse(json))
    {
    }

    private DynamicSettings(JObject root)
    {
        _root = root;
    }

    public T? Get<T>(string key)
    {
        JToken? token = _root;
        foreach (var part in key.Split('.'))
        {
            token = (token as JObject)?[part];
        }

        return token == null || token.Type == JTokenType.Null ? default : token.ToObject<T>(Serializer);
    }

    public DynamicSettings Update(string key, object? value)
    {
        var root = (JObject)_root.DeepClone();
        var parts = key.Split('.');
        var parent = root;
        foreach (var part in parts[..^1])
        {
            if (parent[part] is not JObject child)
            {
                child = new JObject();
                parent[part] = child;
            }

            parent = child;
        }

        parent[parts[^1]] = value == null ? JValue.CreateNull() : JToken.FromObject(value, Serializer);
        return new DynamicSettings(root);
    }

    /// <summary>
    /// Stores the value, or no value (the key removed, so the default shows) when it is null or
    /// equal to the value of the key in <paramref name="defaultSettings"/>.
    /// </summary>
    public DynamicSettings UpdateOrNull(string key, object? value, DynamicSettings defaultSettings) =>
        value == null || JToken.DeepEquals(JToken.FromObject(value, Serializer), defaultSettings.Get<JToken>(key)) ? Remove(key) : Update(key, value);

    public IEnumerable<string> RootKeys => _root.Properties().Select(property => property.Name).ToArray();

    /// <summary>
    /// Without the key; the same settings when there is no such key.
    /// </summary>
    public DynamicSettings Remove(string key)
    {
        var root = (JObject)_root.DeepClone();
        root.SelectToken(key)?.Parent?.Remove();
        return new DynamicSettings(root);
    }

    /// <summary>
    /// Values of <paramref name="other"/> win; arrays are replaced as a whole, and an explicit null
    /// replaces the value below it.
    /// </summary>
    public DynamicSettings Merge(DynamicSettings other)
    {
        var root = (JObject)_root.DeepClone();
        root.Merge(other._root, new JsonMergeSettings
        {
            MergeArrayHandling = MergeArrayHandling.Replace,
            MergeNullValueHandling = MergeNullValueHandling.Merge
        });
        return new DynamicSettings(root);
    }

    public string Serialize() => _root.ToString(Formatting.Indented);
}
