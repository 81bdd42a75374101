namespace Oblatix.ManicTime.Shared.Timelines.ChangeLogs;

/// <summary>
/// The values of one entity (folder, group, group list or activity) by field name.
/// </summary>
public class EntityValues : Dictionary<string, object>
{
    /// <summary>
    /// Keeps the values that are not null; a later value replaces an earlier one of the same name.
    /// </summary>
    public static EntityValues CreateNonNullValues(KeyValuePair<string, object>[] values)
    {
        var entityValues = new EntityValues();
        foreach (var value in values.Where(v => v.Value != null))
        {
            entityValues[value.Key] = value.Value;
        }

        return entityValues;
    }
}
