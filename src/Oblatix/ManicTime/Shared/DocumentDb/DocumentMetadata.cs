namespace Oblatix.ManicTime.Shared.DocumentDb;

/// <summary>
/// Time of the last update, kept in UTC.
/// </summary>
public class DocumentMetadata
{
    public DateTime UpdatedUtcTime { get; set; }
}
