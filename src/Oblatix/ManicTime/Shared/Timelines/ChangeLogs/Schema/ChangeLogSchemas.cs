namespace Oblatix.ManicTime.Shared.Timelines.ChangeLogs.Schema;

/// <summary>
/// The built-in schemas: Group and GroupList are the generic bases the others inherit.
/// </summary>
public static class ChangeLogSchemas
{
    /// <summary>
    /// All built-in schemas share version 1.0.0.0.
    /// </summary>
    private static readonly Version Version1 = new(1, 0, 0, 0);

    /// <summary>
    /// Group and GroupList are declared first because static initializers run in textual order.
    /// Otherwise the schemas below would inherit from null.
    /// </summary>
    public static ChangeLogSchema Group { get; } = new(new ChangeLogSchemaType("Group"), Version1);

    public static ChangeLogSchema GroupList { get; } = new(new ChangeLogSchemaType("GroupList"), Version1);

    public static ChangeLogSchema Application { get; } = Group.CreateInherited("Application", Version1);

    public static ChangeLogSchema Document { get; } = Group.CreateInherited("Document", Version1);

    public static ChangeLogSchema ComputerUsage { get; } = Group.CreateInherited("ComputerUsage", Version1);

    public static ChangeLogSchema Tag { get; } = GroupList.CreateInherited("Tag", Version1);
}
