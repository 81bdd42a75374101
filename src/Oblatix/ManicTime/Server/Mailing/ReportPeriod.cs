using Oblatix.ManicTime.Shared.Time;

namespace Oblatix.ManicTime.Server.Mailing;

/// <summary>
/// A period of a rule that is due, with the occurrence that made it due.
/// </summary>
public record ReportPeriod(MailReportPeriod Period, DateTimeSeconds NextScheduledUtcTime);
