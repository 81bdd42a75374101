using Oblatix.ManicTime.Shared.Time;

namespace Oblatix.ManicTime.Server.Controllers.WebSite.Personal.Dashboard;

/// <summary>
/// A user's work on one day, from the computer usage: WorkTime is the active and away time,
/// DayDuration the time from the first start to the last end, Overtime the work time beyond the
/// expected work time (zero when no expected work hours are set). Presence rules, leaves and tags
/// are not part of these summaries, so ArrivedLate, LeftEarly, Leave and UntaggedTime stay null.
/// </summary>
public record DayWorkSummary(
    DateOnly Date,
    TimeSpanSeconds WorkTime,
    TimeSpanSeconds ActiveTime,
    TimeSpanSeconds DayDuration,
    DayInterval? DayInterval,
    TimeSpanSeconds ExpectedWorkTime,
    TimeSpanSeconds Overtime)
{
    public bool? ArrivedLate => null;

    public bool? LeftEarly => null;

    public string? Leave => null;

    public TimeSpanSeconds? UntaggedTime => null;
}
