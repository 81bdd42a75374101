namespace Oblatix.ManicTime.Shared.Ui;

/// <summary>
/// Marks a request type that the UI may send, with the access it needs.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class UiRequestAttribute(UiRequestAccess access) : Attribute
{
    public UiRequestAccess Access { get; } = access;
}

/// <summary>
/// None: no sign-in is looked for. The others sign the caller in before the request is handled.
/// </summary>
public enum UiRequestAccess
{
    None,
    Authenticated,
    ServiceAccount,
    AvailableInDemo
}
