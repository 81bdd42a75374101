using Oblatix.ManicTime.Server.Settings;
using Oblatix.ManicTime.Shared.DayStartShifting;
using Oblatix.ManicTime.Shared.Display;

namespace Oblatix.ManicTime.Shared.AppSettings;

public static partial class GlobalAppSettingsExtensions
{
    public static DayOfWeek GetGeneralFirstDayOfWeek(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<DayOfWeek>("general.firstDayOfWeek");

    public static string GetDisplayDecimalSeparator(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<string>("display.decimalSeparator")!;

    public static TimeSpanFormat GetDisplayStatisticsTimeSpanFormat(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<TimeSpanFormat>("display.statisticsTimeSpanFormat");

    /// <summary>
    /// The shift is kept as a plain integer and wrapped on each read.
    /// </summary>
    public static DayStartShift GetDayStartShift(this IGlobalAppSettingsSnapshot snapshot) => new(snapshot.Get<int>("display.dayStartShift"));

    public static DisplayHourFormat GetDisplayHourFormat(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<DisplayHourFormat>("display.hourFormat");

    /// <summary>
    /// The ! only removes the null warning; nothing is checked here.
    /// </summary>
    public static ExpectedWorkHoursSettings GetWorkTimeExpectedWorkHours(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<ExpectedWorkHoursSettings>("workTime.expectedWorkHours")!;
}
