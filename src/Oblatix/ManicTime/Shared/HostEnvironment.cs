namespace Oblatix.ManicTime.Shared;

public static class HostEnvironment
{
    /// <summary>
    /// This server runs on the customer's own machine.
    /// </summary>
    public static string Type => "OnPremises";
}
