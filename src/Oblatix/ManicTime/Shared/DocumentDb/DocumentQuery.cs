namespace Oblatix.ManicTime.Shared.DocumentDb;

public record DocumentQuery
{
    /// <summary>
    /// One shared empty query; callers derive variants with "with" without changing it.
    /// </summary>
    public static DocumentQuery All { get; } = new();
}
