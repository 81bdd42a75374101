namespace Oblatix.ManicTime.Shared.Helpers;

public static class StringExtensions
{
    /// <summary>
    /// Empty lines are left out.
    /// </summary>
    public static IEnumerable<string> SplitIntoLines(this string text) => text.Split(["\r\n", "\n", "\r"], StringSplitOptions.RemoveEmptyEntries);
}
