/*
 * Reports which of the caller's installed panels are online and pushes table-status messages to
 * realtime clients. The GET handler loads the panel MAC addresses the session may view, intersects
 * them with live connections from the panel state manager, appends addresses reported by the
 * Engage gateway, and returns connected and offline lists. MAC addresses are upper-cased
 * throughout so comparisons ignore case.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Primitives;
using Newtonsoft.Json;
using ProtectorNet.Auth.Abstract;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using ProtectorNet.TaskManager;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using ProtectorNet.DateHelpers;
using System.Dynamic;
using Microsoft.AspNetCore.SignalR;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Locksets.Schlage.Common;

namespace ProtectorNet.WebServices.PanelCommandsService
{
    public partial class PanelCommandsController : SydeRo
    {
        [HttpGet("/api/PanelCommands/PanelsOnline")]
        [IgnoreLicenseRequestFilter]
        public async Task<ActionResult<PanelsOnlineResponse>> Get()
        {
            var db = await GetDb();
            var session = await GetAdminSession();
            var stateManager = _panelStateManager;

            var allPanels = await db.Panels
                .BindCustomer(session.CustomerId)
                .FilterActorByPermission(session, Permissions.View)
                .FilterSoftDeleted()
                .Where(a => a.Installed)
                .Select(a => a.PanelMacAddress.ToUpper())
                .ToListAsync();

            // Connections are fetched per tenant, so the next line narrows them to this customer's
            // panels.
            var panelConnections = stateManager.ConnectedSync(session.TenantId);

            var connectedPanels = panelConnections.Where(a => a.MacAddress is not null && a.CustomerId == session.CustomerId && allPanels.Contains(a.MacAddress.ToUpper())).Select(a => a.MacAddress.ToUpper()).ToList();

            // Gateway addresses are appended as returned, without checking them against the
            // installed list or upper-casing them.
            if (_engageLink.Gateway != null)
                connectedPanels.AddRange(await _engageLink.Gateway.Connected(session.TenantId));

            // Offline means installed but not connected: installed [A,B,C] with connected [B]
            // gives offline [A,C].
            return new OkObjectResult(new PanelsOnlineResponse(
                connectedPanels,
                allPanels.Where(a => !connectedPanels.Contains(a)).ToList()));
        }

        private async Task TableUpdateRealtimeNotification(HardwarePanel panel, string message)
        {
            // The message goes to both the partition group and the customer group, so clients
            // subscribed to either one receive the panel's upper-cased MAC and the message.
            _realtimeContext.Clients.Groups(new List<string>
            {
                "partition::" + panel.PartitionId,
                "customer::" + panel.CustomerId
            })
            .SendAsync("tableUpdateStatus", panel.PanelMacAddress.ToUpper(), message);
        }
    }
}
