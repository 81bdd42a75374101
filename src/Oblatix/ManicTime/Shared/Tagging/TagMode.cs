namespace Oblatix.ManicTime.Shared.Tagging;

/// <summary>
/// How tags are imported into a timeline: Merge adds them to the tags it holds.
/// </summary>
public enum TagMode
{
    Merge
}
