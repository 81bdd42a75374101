using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Oblatix.ManicTime.Server.Settings;

/// <summary>
/// A user's own work time, an item of workTime.custom. Its values besides UserId are kept as they
/// are stored.
/// </summary>
public class CustomWorkTimeSettings
{
    public int UserId { get; init; }

    [JsonExtensionData]
    public IDictionary<string, JToken> Values { get; init; } = new Dictionary<string, JToken>();
}
