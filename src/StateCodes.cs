/// <summary>
/// The code's hidden numbers, by number. Nothing here decodes them.
/// </summary>
internal static class StateCodes
{
    public static int ymi(int id) => throw new NotSupportedException();
}
