namespace Oblatix.ManicTime.Shared.Timelines.ChangeLogs.Schema;

/// <summary>
/// The schema of a timeline's change log: the type of its entities and the schema's version.
/// </summary>
public record ChangeLogSchema(ChangeLogSchemaType Type, Version Version)
{
    public ChangeLogSchema CreateInherited(string name, Version version) => new(new ChangeLogSchemaType(name, Type), version);
}
