/*
 * Response for the mailing settings handler: the global mailing switch, every configured email
 * report as a model, and the users and teams for the picker dropdown.
 */
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Mediator;
using Oblatix.ManicTime.Server.Controllers.WebSite.Admin.Settings;
using Oblatix.ManicTime.Server.Security;
using Oblatix.ManicTime.Server.UiHandlers.App.PrivateContent.Controls.UserPickerDropdown;

namespace Oblatix.ManicTime.Server.UiHandlers.App.PrivateContent.Components.Administration.EmailReports;

public record GetMailingSettingsResponse(
    bool MailingEnabled,
    EmailReportWithStateModel[] MailReports,
    UserPickerModel UserPickerData);
