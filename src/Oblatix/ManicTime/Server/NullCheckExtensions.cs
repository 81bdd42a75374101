namespace Oblatix.ManicTime.Server;

public static class NullCheckExtensions
{
    /// <summary>
    /// Throws InvalidOperationException when the value is null.
    /// </summary>
    public static T MustNotBeNull<T>(this T? value) where T : class => value ?? throw new InvalidOperationException($"A required {typeof(T).Name} is not set.");
}
