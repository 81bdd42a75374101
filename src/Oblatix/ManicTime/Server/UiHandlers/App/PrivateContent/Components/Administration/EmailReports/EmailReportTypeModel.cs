namespace Oblatix.ManicTime.Server.UiHandlers.App.PrivateContent.Components.Administration.EmailReports;

/// <summary>
/// Summary is the only report type.
/// </summary>
public enum EmailReportTypeModel
{
    Summary
}
