using Oblatix.ManicTime.Shared.AppSettings;

namespace Oblatix.ManicTime.Shared.Time;

/// <summary>
/// How TimeSpanSeconds.ToTimeSpanString writes a duration. ZeroText, when set, stands for a zero
/// duration; ShowUnits writes "1h 30m" rather than "1:30".
/// </summary>
public record FormatTimeSpanOptions(
    string DecimalSeparator,
    TimeSpanFormat Format,
    string? ZeroText,
    bool ShowPlusSign,
    bool PadHours,
    bool ShowMinusSign,
    bool ShowUnits);
