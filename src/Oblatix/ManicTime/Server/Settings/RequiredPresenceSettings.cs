namespace Oblatix.ManicTime.Server.Settings;

/// <summary>
/// The time of day users are required to be present, written to "workTime.requiredPresence".
/// </summary>
public class RequiredPresenceSettings
{
    public bool Enabled { get; set; }

    public TimeSpan? StartTimeOfDay { get; set; }

    public TimeSpan? EndTimeOfDay { get; set; }
}
