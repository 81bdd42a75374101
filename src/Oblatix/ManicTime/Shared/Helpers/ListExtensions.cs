namespace Oblatix.ManicTime.Shared.Helpers;

public static class ListExtensions
{
    /// <summary>
    /// Removes each of the items (the first equal one of each).
    /// </summary>
    public static void RemoveRange<T>(this List<T> list, IEnumerable<T> items)
    {
        foreach (var item in items)
        {
            list.Remove(item);
        }
    }
}
