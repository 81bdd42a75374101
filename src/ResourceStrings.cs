/// <summary>
/// The code's hidden strings, by number. Nothing here decodes them.
/// </summary>
internal static class ResourceStrings
{
    public static string ymc(int id) => throw new NotSupportedException();
}
