namespace Oblatix.ManicTime.Server.Resources;

/// <summary>
/// An activity as a legacy timeline holds it; its extra values are in the XML text data.
/// </summary>
public class ActivityResource
{
    public DateTimeOffset StartTime { get; set; }

    public DateTimeOffset EndTime { get; set; }

    public string? GroupId { get; set; }

    public string? GroupListId { get; set; }

    public string TextData { get; set; } = "";

    public string? DisplayName { get; set; }

    public bool IsActive { get; set; }
}
