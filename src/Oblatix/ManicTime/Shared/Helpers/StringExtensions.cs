namespace Oblatix.ManicTime.Shared.Helpers;

public static class StringExtensions
{
    /// <summary>
    /// "RelatedActivityId" gives "relatedActivityId".
    /// </summary>
    public static string ToCamelCase(this string value) => string.IsNullOrEmpty(value) ? value : char.ToLowerInvariant(value[0]) + value[1..];

    /// <summary>
    /// "relatedActivityId" gives "RelatedActivityId".
    /// </summary>
    public static string ToPascalCase(this string value) => string.IsNullOrEmpty(value) ? value : char.ToUpperInvariant(value[0]) + value[1..];

    public static bool EqualsIgnoringCase(this string? value, string? other) => string.Equals(value, other, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Empty lines are left out.
    /// </summary>
    public static IEnumerable<string> SplitIntoLines(this string text) => text.Split(["\r\n", "\n", "\r"], StringSplitOptions.RemoveEmptyEntries);
}
