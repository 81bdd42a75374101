/// <summary>
/// Hidden initializer of ProtectedSettings. Nothing here decodes it.
/// </summary>
internal static class SettingsInitializer
{
    public static void won(ProtectedSettings settings) => throw new NotSupportedException();
}
