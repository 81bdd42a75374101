/*
 * Saves annual leave allowances for a list of users for one year. It creates one AnnualLeave for
 * each user with at least one day, with a carry-over built from that user's days and the request's
 * shared expiry date. Each record is saved in turn through AnnualLeaveDatabase.
 */
using Oblatix.ManicTime.Server.LeaveOfAbsence.AnnualLeaveDays;
using Oblatix.ManicTime.Server.LeaveOfAbsence.AllowedLeaves;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.Mediator;
using Oblatix.ManicTime.Shared.Ui;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.ManicTime.Server.UiHandlers.App.PrivateContent.Components.Administration.Leave.AnnualLeave
{
    public class SaveAnnualLeavesRequestHandler : IRequestHandler<SaveAnnualLeavesRequest, Unit>
    {
        private readonly AnnualLeaveDatabase _annualLeaveDaysDatabase;

        public SaveAnnualLeavesRequestHandler(
            AnnualLeaveDatabase annualLeaveDaysDatabase)
        {
            _annualLeaveDaysDatabase = annualLeaveDaysDatabase;
        }
        
        public async Task<Unit> Handle(SaveAnnualLeavesRequest request, CancellationToken cancellationToken)
        {
            foreach (var user in request.Users)
            {
                // Rows with zero or negative days are skipped; for example, NumberOfDays 0 writes
                // nothing for that user.
                if (user.NumberOfDays >= 1)
                {
                    var annualLeave = LeaveOfAbsence.AllowedLeaves.AnnualLeave.CreateNew(
                        user.UserId,
                        request.Year,
                        user.NumberOfDays,
                        AnnualLeaveCarryOver.Create(
                            user.CarryOverDays,
                            request.CarryOverExpDate));

                    // Saves run one at a time with CancellationToken.None, so the request's token
                    // cannot stop them. If one save throws, the earlier users' saves have already
                    // completed.
                    await _annualLeaveDaysDatabase.SaveAsync(annualLeave, CancellationToken.None).ConfigureAwait(false);
                }
            }

            return Unit.Value;
        }
    }
}
