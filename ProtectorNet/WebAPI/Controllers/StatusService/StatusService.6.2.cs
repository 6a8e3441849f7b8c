/*
 * Returns a paged JSON list of elevator statuses, optionally narrowed by site, partition and
 * panel. It hands EvalAsync two delegates: an access check and the query that builds the result.
 * The check asks the core service for access to the given site, or for access-control access when
 * no site is given. The query collects matching elevator ids, keeps the status devices of those
 * elevators, derives statuses through StatusHelper and pages them.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using System.Linq;
using ProtectorNet.Db;
using ProtectorNet.HC.CommonValidators;
using ProtectorNet.HC.Lang;
using ProtectorNet.MT.Abstract;
using ProtectorNet.NCE.Expressions;
using ProtectorNet.WebServices;
using ProtectorNet.WebServices.Extenstions;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.FeatureManagement;
using Microsoft.FeatureManagement.Mvc;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.Db.SQL.Abstract;
using ProtectorNet.Licensing.Abstract;
using ProtectorNet.MT.Database;
using ProtectorNet.HC.ModelBinder;
using ProtectorNet.STID.Server;
using ServiceSelection = ProtectorNet.WebServices.ServiceSelection;
using Microsoft.AspNetCore.SignalR;
using ProtectorNet.RealTime;

namespace ProtectorNet.WebAPI.Controllers.StatusService;

[Authorize(AuthenticationSchemes = "Cookies,apikey")]
public partial class StatusService : SydeRo
{
    #region Public Methods
    public async Task<Microsoft.AspNetCore.Mvc.IActionResult> GetElevators(int? siteId, int? partitionId, int? panelId
        , StatusPagedRequest<ElevatorStatusRecord> request, CancellationToken ct)
    {
        var session = await GetSessionAsync();
        var dbContext = await GetMainDbContextAsync();

        return await EvalAsync(async () =>
        {
            var coreService = this.ServiceFactory.NewAccessControlCoreService();
            // A user with no group is checked as group -1.
            var userGroup = (int)session.User.Group.GetValueOrDefault(-1);
            if (siteId.HasValue)
            {
                await coreService.EnsureSiteAccess(dbContext, userGroup, siteId.Value);
            }
            else
            {
                await coreService.EnsureAccessControlService(dbContext, userGroup);
            }
        },
        async () =>
        {
            // Each null filter matches every elevator, so siteId 3 with partitionId and panelId
            // null keeps all elevators of site 3; only their ids are kept.
            var status = (await dbContext.GetLists<ProtectorNet.Db.Elevator>())
                .Where(x => (siteId == null || x.SiteID == siteId) && (partitionId == null || x.PartitionID == partitionId) && (panelId == null || x.PanelID == panelId))
                .Select(x => x.Id);

            // A device is kept only when its ElevatorId is among those ids, so no matching
            // elevators means no devices.
            var devices = (await dbContext.GetLists<ProtectorNet.Db.ElevatorStatusDevice>())
                .Where(x => status.Contains(x.ElevatorId));

            // Paging uses the same request together with the elevator-status handler from a new
            // status service.
            var result = StatusHelper.GetElevatorsStatuses(dbContext, devices, request, siteId, partitionId).Paged(request,
                ServiceFactory.NewStatusService().HandleElevatorStatus());

            return await ToJsonResultAsync(result);
        });
    }
    #endregion
}
