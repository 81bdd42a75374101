namespace Oblatix.ManicTime.Shared.Helpers;

public static class EnumerableExtensions
{
    /// <summary>
    /// OfType drops the nulls and leaves the rest typed as non-null T.
    /// </summary>
    public static IEnumerable<T> WhereNotNull<T>(this IEnumerable<T?> source) where T : class => source.OfType<T>();
}
