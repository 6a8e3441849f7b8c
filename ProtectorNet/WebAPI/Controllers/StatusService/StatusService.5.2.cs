/*
 * Returns one page of door status records: it opens a database context for the request's site,
 * counts the rows of the door ID query, and only when that count is above zero loads the requested
 * page, mapping it with the "DE" door status rows, before wrapping the converted response in an OK
 * result.
 */
using ProtectorNet.Lockset.Schlage.Common;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.AdminActivity.ActivityLog.Logging.Abstract.Outputs;
using ProtectorNet.CommonActors;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.MultiTenant.Abstract;
using ProtectorNet.NCE.Common.Abstract;
using ProtectorNet.PanelChangeTracker.Abstract;
using ProtectorNet.STID.Server;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Models.Responses;
using ProtectorNet.WebAPI.Models.ViewModels.TaskLog;
using ProtectorNet.WebServices;
using static ProtectorNet.StatusManager.Abstract.ChartsData.ClosureData;
using ProtectorNet.StatusManager.Abstract.Fields;

namespace ProtectorNet.WebAPI.Controllers.StatusService;

[Authorize(AuthenticationSchemes = "Cookies,apikey")]
public partial class StatusService : SydeRo 
{
  public async Task<IActionResult> GetPagedRecord(int? siteId = null, int? partitionId = null, int? panelId = null, StatusPagedRequest<DoorStatusRecord> request = null, CancellationToken ct = default)
  {
    var hcSession = await this.GetAuthenticatedSessionAsync();
    var db = await hcSession.GetCustomContextAsync(CallDirect: true, SiteID: request.SiteId);
    var query = defaultDoorIDQuery(db, request);

    DoorType doorType = DoorType.NORMAL;

    // Built without tracking and not run here; it is only passed to the record mapping below.
    var doorCommstatusQuery = db.DoorStatuses.AsNoTracking().Where(t => t.DBTypeField == "DE");

    Response<List<DoorStatusRecord>?> response = new();
    response.Data = new();
    // The count is stored in PageCount; when it is zero, the record query is skipped and
    // CurrentPage stays unset.
    response.Data.PageCount = await query.DeferredCountAsync().FutureValue();
    if (response.Data.PageCount > 0)
    {
      response.CurrentPage = request.CurrentPage;
      // The paged query is mapped using the NORMAL door type set above and the status query.
      response.Data.Records = await pagedQuery(query, request).ToPagedDoorStatusRecord(doorType, doorCommstatusQuery, servicesProvider).FutureValue();
    }
    return new HCResultOK(response.Convert());
  }
}
