/*
 * Lists the active locksets under one partner gateway by reading their ids and names from the
 * database, then pairing each with a status snapshot from the lockset status store, matched by
 * lock id. Locks with no snapshot are still listed, with hasStatus false and null status fields.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.FeatureManagement.Mvc;

using ProtectorNet.Db;
using ProtectorNet.CommonActors;
using ProtectorNet.Lockset.Abstract;
using ProtectorNet.Lockset.Schlage.Common;
using LocksetStatus = ProtectorNet.Lockset.Abstract.Status;
using Microsoft.AspNetCore.Routing;
using ProtectorNet.NCE.Expressions;

namespace ProtectorNet.WebServices.LocksetService
{
  public partial class LocksetIntegrationDeviceController : SydeRo
  {
    [HttpGet("/api/LocksetIntegrationGateway/{integrationKey}/{integrationConfigId}/{externalGatewayId}/LocksetStatuses")]
    public async Task<IActionResult> GetAllLocksetStatuses([FromRoute]string integrationKey, [FromRoute]int integrationConfigId, [FromRoute]string externalGatewayId, CancellationToken ct)
    {
      // The admin session supplies the TenantId that scopes the snapshot lookup below.
      var session = await GetAdminSession();
      using var db = await GetDb();

      // The gateway id is matched exactly as given in the route, and rows with a DeletedOn value
      // are excluded.
      var data = await db.LocksetIntegrationDevices
        .Where(d => d.IntegrationConfigId == integrationConfigId && d.ParentExternalEntityId == externalGatewayId && d.EntityType == "Lockset" && d.DeletedOn == null)
        .Select(d => new { d.ExternalEntityId, d.DisplayName })
        .ToListAsync(ct);

      var integrationKeyParsed = IntegrationKey.From(integrationKey);

      // Unlike the database filter, the gateway id is normalised here, so " gw-1 " becomes "GW-1".
      // ToDictionary throws if the store returns two snapshots with the same LockId.
      var snapshots = _locksetIntegrationStatusStore
        .GetLocks(session.TenantId, integrationKeyParsed, externalGatewayId.Trim().ToUpperInvariant())
        .ToDictionary(s => s.LockId, s => s);
      
      // Lock ids match ExternalEntityId exactly and case-sensitively; a missing snapshot leaves
      // every status field null.
      var result = data
        .Select(x => new
        {
          externalEntityId = x.ExternalEntityId,
          displayName = x.DisplayName,

          hasStatus = snapshots.ContainsKey(x.ExternalEntityId),
          BatteryLevel = snapshots.TryGetValue(x.ExternalEntityId, out var s) ? s.BatteryStatus : null,
          ConnectionStatus = snapshots.TryGetValue(x.ExternalEntityId, out s) ? (bool?)s.IsOnline : null,
          AlertData = snapshots.TryGetValue(x.ExternalEntityId, out s) ? s.Summary : null,
          LastEventAtUtc = snapshots.TryGetValue(x.ExternalEntityId, out s) ? (DateTimeOffset?)s.LastSeenAt : null
        })
        .ToList();

      return Ok(result);
    }
  }
}
