using Oblatix.ManicTime.Server.UiHandlers.App.PrivateContent.Components.Administration.EmailReports;

namespace Oblatix.ManicTime.Server.Mailing;

/// <summary>
/// Converts the report type between its stored name, the enum and the UI's enum (same members).
/// A missing or unknown stored name is a summary report.
/// </summary>
public static class EmailReportTypeFormatter
{
    public static EmailReportType ParseMailReportType(string? mailReportType) => Enum.TryParse<EmailReportType>(mailReportType, out var type) ? type : EmailReportType.Summary;

    public static string? FormatMailReportType(EmailReportType type) => type.ToString();

    public static EmailReportType FromResponseEnum(EmailReportTypeModel type) => (EmailReportType)type;

    public static EmailReportTypeModel ToResponseEnum(EmailReportType type) => (EmailReportTypeModel)type;
}
