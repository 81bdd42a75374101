namespace Oblatix.ManicTime.Shared.Display;

/// <summary>
/// How clock times are shown (display.hourFormat).
/// </summary>
public enum DisplayHourFormat
{
    Hour24,
    Hour12
}
