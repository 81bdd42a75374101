using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Oblatix.ManicTime.Server.Controllers.WebSite.Admin.Settings.MyTimelines
{
    /// <summary>
    /// Authorize only requires a signed-in user; no role or policy is named.
    /// </summary>
    [Route("ui-api/myTimelines")]
    [Authorize]
    public class MyTimelinesController : Controller
    {
        readonly MyTimelinesControllerService _myTimelinesControllerService;

        public MyTimelinesController(MyTimelinesControllerService myTimelinesControllerService)
        {
            _myTimelinesControllerService = myTimelinesControllerService;
        }

        [HttpPost("{timelineKey}/merge")]
        public Task Merge(string timelineKey, CancellationToken cancellationToken)
        {
            // The key goes to the service unchecked; the request completes when that task does.
            return _myTimelinesControllerService.MergeTimelineIntoServerTagTimelineAsync(timelineKey, cancellationToken);
        }
    }
}
