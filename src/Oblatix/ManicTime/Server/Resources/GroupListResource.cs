namespace Oblatix.ManicTime.Server.Resources;

/// <summary>
/// A list of groups as a legacy timeline holds it.
/// </summary>
public class GroupListResource
{
    public string? Color { get; set; }

    public IEnumerable<string> GroupIds { get; set; } = [];
}
