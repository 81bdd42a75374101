namespace Oblatix.ManicTime.Shared.Timelines.ChangeLogs.Schema;

/// <summary>
/// The type a change log schema describes, by name, with the type it is based on.
/// </summary>
public record ChangeLogSchemaType(string Name, ChangeLogSchemaType? BaseType = null);
