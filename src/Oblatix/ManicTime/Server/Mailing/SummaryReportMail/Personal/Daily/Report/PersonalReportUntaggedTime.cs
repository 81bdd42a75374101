using Oblatix.ManicTime.Shared.Time;

namespace Oblatix.ManicTime.Server.Mailing.SummaryReportMail.Personal.Daily.Report;

/// <summary>
/// UntaggedTime is nullable, so null stays distinct from a zero duration.
/// </summary>
public record PersonalReportUntaggedTime(TimeSpanSeconds? UntaggedTime);
