using Oblatix.ManicTime.Server.LeaveOfAbsence.Users;
using Oblatix.ManicTime.Server.Users;
using Oblatix.ManicTime.Shared.Ui;
using Oblatix.ManicTime.Server.LeaveOfAbsence.AllowedLeaves;
using Oblatix.ManicTime.Server.LeaveOfAbsence.AnnualLeaveDays;
using Oblatix.ManicTime.Server.LeaveOfAbsence.Holidays;
using Oblatix.ManicTime.Server.LeaveOfAbsence.LeaveRequests;
using Oblatix.ManicTime.Server.LeaveOfAbsence.SelfApproval;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.Http.Endpoint;
using Oblatix.ManicTime.Shared.Mediator;
using System.ComponentModel.DataAnnotations;
using BadRequestException = Oblatix.ManicTime.Server.LeaveOfAbsence.LeaveRequests.BadRequestException;

namespace Oblatix.ManicTime.Server.UiHandlers.App.PrivateContent.Components.Administration.Leave.AnnualLeave
{
    public record SaveAnnualLeaveUserModel(int NumberOfDays, int UserId, string Username, int? CarryOverDays);
}
