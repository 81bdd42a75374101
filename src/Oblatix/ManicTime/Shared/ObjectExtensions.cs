using Newtonsoft.Json;
using Oblatix.ManicTime.Shared.Json;

namespace Oblatix.ManicTime.Shared;

public static class ObjectExtensions
{
    /// <summary>
    /// Every caller gets the same shared Newtonsoft settings, JsonSettings.Default.
    /// </summary>
    public static string ToJson(this object value) => JsonConvert.SerializeObject(value, JsonSettings.Default);
}
