using Oblatix.ManicTime.Shared.Timelines.ChangeLogs.Schema;

namespace Oblatix.ManicTime.Server.LegacyTimelines;

/// <summary>
/// Maps legacy timeline type names to change log schemas.
/// </summary>
// ReSharper disable once InconsistentNaming
public static class LegacyTimelineTypeSchemaMap
{
    private static readonly Dictionary<string, ChangeLogSchema> _schemaByTimelineType = new()
    {
        { "ManicTime/Applications", ChangeLogSchemas.Application },
        { "ManicTime/ComputerUsage", ChangeLogSchemas.ComputerUsage },
        { "ManicTime/Documents", ChangeLogSchemas.Document },
        { "ManicTime/Tags", ChangeLogSchemas.Tag }
    };

    /// <summary>
    /// Reverse lookup keyed by each schema's type name. ToDictionary throws on a duplicate key, so
    /// two timeline types must never share a schema name.
    /// </summary>
    private static readonly Dictionary<string, string> _timelineTypeBySchemaName = _schemaByTimelineType.ToDictionary(a => a.Value.Type.Name, a => a.Key);

    private static readonly Dictionary<string, ChangeLogSchema> _baseSchemaByGenericTimelineType = new()
    {
        { "ManicTime/Generic/Group", ChangeLogSchemas.Group },
        { "ManicTime/Generic/GroupList", ChangeLogSchemas.GroupList }
    };

    private static readonly Dictionary<string, string> _genericTimelineTypeByBaseSchemaName = _baseSchemaByGenericTimelineType.ToDictionary(a => a.Value.Type.Name, a => a.Key);

    /// <summary>
    /// Gets the schema for the specified legacy timeline type name.
    /// </summary>
    /// <param name="typeName">Type.</param>
    /// <param name="genericTypeName">Generic type.</param>
    public static ChangeLogSchema? GetSchema(string typeName, string? genericTypeName)
    {
        // Null or empty type names yield no schema rather than an inherited one.
        if (string.IsNullOrEmpty(typeName))
            return null;

        var schema = _schemaByTimelineType.GetValueOrDefault(typeName);
        if (schema == null)
        {
            // An unknown type inherits from Group when no generic type is given; an unknown
            // generic type yields null, so nothing is created.
            var baseSchema = genericTypeName == null ? ChangeLogSchemas.Group : _baseSchemaByGenericTimelineType.GetValueOrDefault(genericTypeName);
            return baseSchema?.CreateInherited(typeName, new Version(1, 0, 0, 0));
        }

        // A known type given with a generic type must match the generic type of its base schema, otherwise
        // the pair is rejected.
        if (genericTypeName != null && genericTypeName != _genericTimelineTypeByBaseSchemaName.GetValueOrDefault(schema.Type.BaseType!.Name))
            return null;

        return schema;
    }

    /// <summary>
    /// Gets legacy timeline type and legacy timeline generic type for the specified schema name and base schema name.
    /// </summary>
    /// <param name="schemaName">Schema name.</param>
    /// <param name="baseSchemaName">Base schema name.</param>
    /// <returns>Legacy timeline type AND legacy timeline generic type as a tuple.</returns>
    public static Tuple<string, string> GetTimelineTypeAndGenericType(string schemaName, string baseSchemaName)
    {
        ArgumentNullException.ThrowIfNull(schemaName);
        ArgumentNullException.ThrowIfNull(baseSchemaName);

        // The base schema name must be one of the generic base schemas; anything else throws.
        var genericTimelineType = _genericTimelineTypeByBaseSchemaName.GetValueOrDefault(baseSchemaName) ?? throw new ArgumentException($"Invalid base schema name ('{baseSchemaName}').");
        var timelineType = _timelineTypeBySchemaName.GetValueOrDefault(schemaName);
        // Schema names without a legacy timeline type are returned unchanged, matching the
        // inherited schemas GetSchema creates under the timeline type name.
        return Tuple.Create(timelineType ?? schemaName, genericTimelineType);
    }
}
