using Oblatix.ManicTime.Shared.Mediator;
using Oblatix.ManicTime.Shared.Ui;

namespace Oblatix.ManicTime.Server.UiHandlers.App.PrivateContent.Components.Administration.Leave.AnnualLeave;

/// <summary>
/// Any authenticated user may send this; no role is named here.
/// </summary>
[UiRequest(UiRequestAccess.Authenticated)]
public record SaveAnnualLeavesRequest(int Year, DateOnly? CarryOverExpDate, SaveAnnualLeaveUserModel[] Users) : IRequest<Unit>;
