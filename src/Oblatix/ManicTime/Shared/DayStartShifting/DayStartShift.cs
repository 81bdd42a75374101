namespace Oblatix.ManicTime.Shared.DayStartShifting;

/// <summary>
/// The hour at which a displayed day starts (display.dayStartShift); 0 is midnight.
/// </summary>
public readonly record struct DayStartShift(int Hours);
