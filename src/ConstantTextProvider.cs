internal class ConstantTextProvider
{
    /// <summary>
    /// Always returns the same fixed edition label, whatever the licence.
    /// </summary>
    public string GetLabel() => "Community";
}
