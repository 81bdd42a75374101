namespace Oblatix.ManicTime.Server.Settings;

/// <summary>
/// Weekly expected work hours, written to "workTime.expectedWorkHours" during migration.
/// </summary>
public class ExpectedWorkHoursSettings
{
    /// <summary>
    /// Indicates whether expected working hours are enabled or not
    /// </summary>

    public bool Enabled { get; set; }

    /// <summary>
    /// Amount of hours per week a user is expected to work if expected work hours are <see cref="Enabled"/>
    /// </summary>
    public double Hours { get; set; }
}
