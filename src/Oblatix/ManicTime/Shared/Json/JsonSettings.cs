using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace Oblatix.ManicTime.Shared.Json;

/// <summary>
/// The serializer settings for stored JSON: camelCase property names (dictionary keys are kept)
/// and enums by name.
/// </summary>
public static class JsonSettings
{
    public static readonly JsonSerializerSettings Default = new()
    {
        ContractResolver = new DefaultContractResolver { NamingStrategy = new CamelCaseNamingStrategy() },
        Converters = { new StringEnumConverter() }
    };
}
