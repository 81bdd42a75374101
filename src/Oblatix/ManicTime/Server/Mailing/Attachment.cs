namespace Oblatix.ManicTime.Server.Mailing;

/// <summary>
/// A file attached to a mail; an inline one is referred to from the HTML as "cid:" + ContentId.
/// </summary>
public class Attachment
{
    public bool IsInline { get; init; }

    /// <summary>
    /// The path of the file on disk.
    /// </summary>
    public required string FileName { get; init; }

    public string? ContentId { get; init; }

    /// <summary>
    /// "type/subtype", for example "image/png".
    /// </summary>
    public required string ContentType { get; init; }

    public required string Name { get; init; }
}
