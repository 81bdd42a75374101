/*
 * One user's row in an annual leave save: granted days, user id, username and optional carry-over
 * days; the save handler skips rows below one day.
 */
using Oblatix.ManicTime.Shared.Ui;
using Oblatix.ManicTime.Server.LeaveOfAbsence.AllowedLeaves;
using Oblatix.ManicTime.Server.LeaveOfAbsence.AnnualLeaveDays;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.Mediator;
using System.ComponentModel.DataAnnotations;

namespace Oblatix.ManicTime.Server.UiHandlers.App.PrivateContent.Components.Administration.Leave.AnnualLeave
{
    public record SaveAnnualLeaveUserModel(int NumberOfDays, int UserId, string Username, int? CarryOverDays);
}
