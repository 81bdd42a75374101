namespace Oblatix.ManicTime.Server.Settings;

/// <summary>
/// Same shape as ExpectedWorkHoursSettings, but Hours may be null when no value is set.
/// </summary>
public class NullableExpectedWorkHoursSettings
{
    /// <summary>
    /// Indicates whether expected working hours are enabled or not
    /// </summary>

    public bool Enabled { get; set; }

    /// <summary>
    /// Amount of hours per week a user is expected to work if expected work hours are <see cref="Enabled"/>
    /// </summary>
    public double? Hours { get; set; }
}
