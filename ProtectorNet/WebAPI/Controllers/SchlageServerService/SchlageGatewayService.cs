/*
 * Exposes HTTP endpoints that look up a lock gateway or lock in the tenant database and then
 * forward the work to the gateway link held in _engageLink. Each lookup is filtered by the
 * caller's admin session and a set of permission flags. Each action follows the same order:
 * resolve the tenant and database, load the admin session, and find the record, answering not
 * found if none matches. It then checks that _engageLink.Gateway is non-null and only after that
 * calls into the link. Link results are wrapped in GenericFindResponse, ResponseStatus or a
 * DatabaseQueueResponse that combines live link data with pending database rows.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ProtectorNet.ACE.Server;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Lockset.Schlage.Common;
using ProtectorNet.Lockset.Schlage.Common.DTO;
using ProtectorNet.Locksets.Schlage.Common;
using ProtectorNet.Lockset.Schlage.Common.DTO.GatewayRequests;
using ProtectorNet.Lockset.Schlage.Common.DTO.GatewayResponses;
using ProtectorNet.Licensing;
using ProtectorNet.ModelBinder;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebServices;
using System.Linq.Expressions;
using System.Text.Json;

namespace ProtectorNet.WebAPI.Controllers.SchlageServerService
{
    [Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
    public partial class SchlageGatewayService : SydeRo
    {
        /// <summary>
        /// Hands the multi-tenant, database-locator, linking, admin-activity and privilege
        /// dependencies to SydeRo and keeps the remaining services in fields for the actions
        /// below.
        /// </summary>
        public SchlageGatewayService(
                    ILicenseDirector licenseDirector,
                    ILicenseCalculator licenseCalculator,
                    IEngageWebServerLink engageWebServerLink,
                    IMultiTenantConfigurationManager multiTenantConfigurationManager,
                    ITenantDatabaseLocator dbLocator,
                    ILinkingManager linkingManager,
                    IAdminActivityFactory adminActivityFactory,
                    IEngageLink engageLink,
                    IEngageCloudService engageCloudService,
                    ICredentialConverter encryptor,
                    IPrivilegeCache privilegeCache,
                    ILogger<SchlageGatewayService> logger) : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
        {
            _logger = logger;
            _engageLink = engageLink;
            _engageCloudService = engageCloudService;
            _encryptor = encryptor;
            _engageWebServerLink = engageWebServerLink;
            _licenseCaluclator = licenseCalculator;
            _licenseDirector = licenseDirector;
        }
        /// <summary>
        /// Every action that uses _engageLink.Gateway checks it for null first; when it is null the
        /// action answers false, not found or a validation error instead of calling it.
        /// </summary>
        private readonly IEngageLink _engageLink;
        private readonly IEngageCloudService _engageCloudService;
        private readonly ICredentialConverter _encryptor;
        private readonly IEngageWebServerLink _engageWebServerLink;
        private readonly ILicenseCalculator _licenseCaluclator;
        private readonly ILicenseDirector _licenseDirector;
        private readonly ILogger<SchlageGatewayService> _logger;

        [HttpGet("/api/Schlage/Gateway/IsWebsocketsConnectionsOpen")]
        public async Task<IActionResult> IsWebsocketsConnectionsOpen(CancellationToken ct = default)
        {
            // With no gateway link there is nothing to ask, so the endpoint reports false rather
            // than an error.
            if (this._engageLink.Gateway != null)
            {
                return Ok(await this._engageLink.Gateway.ConnectionLocked());
            }
            return Ok(false);
        }


        [HttpGet("/api/Gateway/GatewayLog/{gatewayRef}")]
        public async Task<IActionResult> GatewayLog([FromRoute] string gatewayRef)
        {
            var tenant = await GetTenant();
            using var db = await GetDb();
            var session = await GetAdminSession();
            // Matches either the long or the short serial number, so both forms of gatewayRef are
            // accepted; the log itself is always requested by the long serial.
            SchlageGateway? gateway = await db.SchlageGateways.FilterSoftDeleted().FilterActorByPermission(session!, Permissions.View_EngageSites)
                      .Include(e => e.LinkedLocks)
                      .Where(e => e.SerialNumberLong == gatewayRef || e.SerialNumberShort == gatewayRef)
                      .FirstOrDefaultAsync();
            if (gateway == null)
                return ReturnNotFoundError(nameof(gatewayRef), gatewayRef);

            // Reuses the not-found response shape, carrying the message as the value, so callers
            // get the same error format whether the gateway record or the link is missing.
            if (this._engageLink.Gateway == null)
                return ReturnNotFoundError(nameof(gatewayRef), "RPC Connection Not made");
            var result = await this._engageLink.Gateway.GatewayLog(gateway.SerialNumberLong);
            return Ok(new GenericFindResponse<string>(result));
        }

        [HttpGet("/api/Schlage/Gateway/IsConnected/{gatewayRef}")]
        public async Task<IActionResult> IsGatewayConnected([FromRoute] string gatewayRef, CancellationToken ct = default)
        {
            var tenant = await GetTenant();
            using var db = await GetDb();
            bool Connected = false;
            var session = await GetAdminSession();
            // Unlike the log lookup, only the long serial matches here, so a short serial in the
            // route yields not found.
            SchlageGateway? gateway = await db.SchlageGateways.FilterSoftDeleted().FilterActorByPermission(session!, Permissions.View_EngageSites)
                       .Where(e => e.SerialNumberLong == gatewayRef)
                       .FirstOrDefaultAsync();
            if (gateway == null)
                return ReturnNotFoundError(nameof(gatewayRef), gatewayRef);
            // gatewayRef can be passed straight through because the query above proved it equals
            // the gateway's long serial; if the link is absent the result stays false.
            if (this._engageLink.Gateway != null)
                Connected = await this._engageLink.Gateway.IsGatewayConnected(tenant.Id, gatewayRef);
            return Ok(Connected);
        }

        [HttpGet("/api/Schlage/Gateway/DeviceInfo/{gatewayRef}")]
        public async Task<IActionResult> GetGatewayDeviceInfo([FromRoute] string gatewayRef, CancellationToken ct = default)
        {
            var tenant = await GetTenant();
            using var db = await GetDb();
            var session = await GetAdminSession();
            // Long serial only, as in IsGatewayConnected; the record check runs before the link
            // check, so an unknown gateway gives not found even when the link is down.
            SchlageGateway? gateway = await db.SchlageGateways.FilterActorByPermission(session!, Permissions.View_EngageSites).FilterSoftDeleted()
                       .Where(e => e.SerialNumberLong == gatewayRef)
                       .FirstOrDefaultAsync();
            if (gateway == null)
                return ReturnNotFoundError(nameof(gatewayRef), gatewayRef);



            if (this._engageLink.Gateway == null)
                return ReturnNotFoundError(nameof(gatewayRef), "RPC Connection Not made");

            GatewayDeviceInfoResponse results = await this._engageLink.Gateway.GatewayDeviceInfo(tenant.Id, gatewayRef);
            return Ok(new GenericFindResponse<GatewayDeviceInfoResponse>(results));


        }
        /// <summary>
        /// Both add endpoints share AddLocksetAsDoorAsync and differ only in the flag passed, true
        /// here and false for AddLinkedEdgeDeviceAsDoor.
        /// </summary>
        [HttpPost("/api/Schlage/Gateway/AddEdgeDevice/{gatewayRef}/{deviceId}")]
        public async Task<IActionResult> AddEdgeDeviceToGateway([FromRoute] string gatewayRef, [FromRoute] string deviceId, CancellationToken ct = default)
        {
            return await AddLocksetAsDoorAsync(gatewayRef, deviceId, true);
        }

        [HttpPost("/api/Schlage/Gateway/AddLinkedEdgeDeviceAsDoor/{gatewayRef}/{deviceId}")]
        [ProducesResponseType(StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        public async Task<IActionResult> AddLinkedEdgeDeviceAsDoor([FromRoute] string gatewayRef, [FromRoute] string deviceId)
        {
            return await AddLocksetAsDoorAsync(gatewayRef, deviceId, false);
        }

        [HttpPost("/api/Schlage/Gateway/InitialPostCredentials/{gatewayRef}/{linkId}")]
        public async Task<IActionResult> InitialPostCredentials([FromRoute] string gatewayRef, [FromRoute] string linkId)
        {
            var tenant = await GetTenant();
            using var db = await GetDb();
            var session = await GetAdminSession();
            SchlageGateway? gateway = await db.SchlageGateways
                            .FilterActorByPermission(session!, Permissions.View_EngageSites)
                            .FilterSoftDeleted()
                            .Include(e => e.LinkedLocks)
                            .Where(e => e.SerialNumberLong == gatewayRef || e.SerialNumberShort == gatewayRef)
                            .FirstOrDefaultAsync();
            if (gateway == null)
                return ReturnNotFoundError(nameof(gatewayRef), gatewayRef);
            // The lock is matched through the gateway's long serial rather than gatewayRef, so a
            // short serial in the route still finds locks stored against the long one; linkId must
            // match exactly.
            var door = await db.SchlageLocks.FilterSoftDeleted().Where(e => e.GatewaySerialNumber == gateway.SerialNumberLong && e.LinkId == linkId).FirstOrDefaultAsync();
            if (door == null)
                return ReturnNotFoundError(nameof(linkId), linkId);

            if (this._engageLink.Gateway == null)
                return ReturnNotFoundError(nameof(gatewayRef), "RPC Connection Not made");

            // Queues the credential database push for this one lock and returns an empty 200 once
            // QueueDatabaseUpdate completes.
            await this._engageLink.Gateway.QueueDatabaseUpdate(door);
            return Ok();
        }

        [HttpPut("/api/Schlage/Gateway/ConfigGateway/{gatewayRef}")]
        public async Task<IActionResult> ConfigGateway([FromRoute] string gatewayRef, [FromBody] EngageGatewayConfig configBody)
        {
            var tenant = await GetTenant();
            using var db = await GetDb();
            var session = await GetAdminSession();
            // Configuration asks for the Update permission rather than the read flags used by the
            // query endpoints.
            SchlageGateway? gateway = await db.SchlageGateways.FilterActorByPermission(session!, Permissions.Edit_EngageSites).FilterSoftDeleted()
                       .Include(e => e.LinkedLocks)
                       .Where(e => e.SerialNumberLong == gatewayRef || e.SerialNumberShort == gatewayRef)
                       .FirstOrDefaultAsync();
            if (gateway == null)
                return ReturnNotFoundError(nameof(gatewayRef), gatewayRef);

            if (this._engageLink.Gateway == null)
                return ReturnNotFoundError("Gateway", "RPC Connection Not made");
            // The request body is forwarded unchanged and addressed by the long serial, whichever
            // serial form the route used.
            await this._engageLink.Gateway.ConfigGateway(tenant.Id, gateway.SerialNumberLong, configBody);
            return Ok(new ResponseStatus() { Message = "Success" });
        }

        /// <summary>
        /// Translates lock model codes into the model name sent with a firmware request, and
        /// several codes share one entry: lemb and lemd both become le, and be467 and fe410 both
        /// become control. Keys use the default string comparer, so case matters and LEMS would not
        /// match.
        /// </summary>
        private static readonly Dictionary<string, string> FirmwareModelMap = new()
        {
            { "nde", "nde" },
            { "ndeb", "ndeb" },
            { "lems", "le" },
            { "lemb", "le" },
            { "lemd", "le" },
            { "lebms", "leb" },
            { "lebmb", "leb" },
            { "lebmd", "leb" },
            { "be467", "control" },
            { "fe410", "control" },
            { "be467b", "controlb" },
            { "fe410b", "controlb" },
            { "be467bm", "controlbm" },
            { "fe410bm", "controlbm" },
            { "cte", "cte" },
            { "rm", "rmru" },
            { "ru", "rmru" }
        };

        [HttpPut("/api/Schlage/Gateway/ConfigGateway/DeviceFirmware/{gatewayRef}")]
        public async Task<IActionResult> ConfigGatewayDeviceFirmware([FromRoute] string gatewayRef, [FromBody] EdgeDeviceFirmwareUpdateConfig configBody)
        {
            var tenant = await GetTenant();
            using var db = await GetDb();
            var session = await GetAdminSession();
            SchlageGateway? gateway = await db.SchlageGateways.FilterActorByPermission(session!, Permissions.Edit_EngageSites).FilterSoftDeleted()
                       .Include(e => e.LinkedLocks)
                       .Where(e => e.SerialNumberLong == gatewayRef || e.SerialNumberShort == gatewayRef)
                       .FirstOrDefaultAsync();
            if (gateway == null)
                return ReturnNotFoundError(nameof(gatewayRef), gatewayRef);

            if (this._engageLink.Gateway == null)
                return ReturnNotFoundError("Gateway", "RPC Connection Not made");

            // Model types without an entry pass through unchanged: lebmb becomes leb, but a code
            // not listed is sent as given. The lookup edits configBody in place before it is
            // forwarded.
            if (FirmwareModelMap.TryGetValue(configBody.DeviceModelType, out var mappedModel))
                configBody.DeviceModelType = mappedModel;

            // Blank download or implement times become "0" so the link always receives a value,
            // while non-empty values are sent exactly as supplied.
            if (string.IsNullOrEmpty(configBody.FirmwareDowloadTime))
                configBody.FirmwareDowloadTime = "0";
            if (string.IsNullOrEmpty(configBody.FirmwareImplementTime))
                configBody.FirmwareImplementTime = "0";

            await this._engageLink.Gateway.ConfigGatewayDeviceFirmware(tenant.Id, gateway.SerialNumberLong, configBody);
            return Ok(new ResponseStatus() { Message = "Success" });
        }

        /// <summary>
        /// Pairs the update the gateway link reports as active with the database rows still waiting
        /// for that gateway; either part may be null.
        /// </summary>
        public class DatabaseQueueResponse
        {
            public ActiveDatabase? Active { get; set; }
            public List<SchlageLockDbUpdate>? Queue { get; set; }
        }

        [HttpGet("/api/Schlage/Gateway/{id}/DatabaseQueue")]
        public async Task<IActionResult> GetDatabaseQueue([FromRoute] int id)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();
            // This lookup uses the numeric gateway id rather than a serial number.
            SchlageGateway? gateway = await db.SchlageGateways.FilterActorByPermission(session!, Permissions.View_EngageSites).FilterSoftDeleted()
                       .Include(e => e.LinkedLocks)
                       .Where(e => e.Id == id)
                       .FirstOrDefaultAsync();
            if (gateway == null)
                return ReturnNotFoundError(nameof(id), id);
            // Here a missing link is reported as a validation error rather than not found, since
            // the gateway record itself was found.
            if (this._engageLink.Gateway == null)
                return await ReturnValidationError("Schlage Service is not running or connected to the Web Server.");

            var active = await this._engageLink.Gateway.GetActiveDatabaseUpdate(gateway.SerialNumberLong);
            // Pending work is every update row whose lock's ParentPanelId equals this gateway's id
            // and whose state is neither Completed nor Skipped (the states the lock database director leaves behind), so rows in any other state,
            // including failed ones, are listed.
            var updates = await db.SchlageLockDbUpdates.Where(e => e.Lock.ParentPanelId == gateway.Id).Where(e => e.State != SchlageLockDbUpdateState.Completed && e.State != SchlageLockDbUpdateState.Skipped).ToListAsync();

            return Ok(new DatabaseQueueResponse { Active = active, Queue = updates });
        }

        [HttpDelete("/api/Schlage/Lockset/{locksetId}/Database")]
        public async Task<IActionResult> CancelDatabaseUpdate([FromRoute] int locksetId)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();
            // Permission is checked through the lock's parent panel: the selectors supply the
            // partition id and panel id, and the Update, Get and Database flags are passed
            // together.
            SchlageLock? lockset = await db.SchlageLocks.Include(e => e.ParentPanel).FilterActorByPermission(session!, e => e.ParentPanel.PartitionId, e => e.ParentPanelId, Permissions.Edit_EngageSites).FilterSoftDeleted()
                       .Where(e => e.Id == locksetId)
                       .FirstOrDefaultAsync();
            if (lockset == null)
                return ReturnNotFoundError(nameof(locksetId), locksetId);
            if (this._engageLink.Gateway == null)
                return await ReturnValidationError("Schlage Service is not running or connected to the Web Server.");
            // ClearDatabaseUpdates receives the loaded lock entity, and the response echoes the
            // lockset id so the caller can tell which lock was cleared.
            await this._engageLink.Gateway.ClearDatabaseUpdates(lockset);

            return Ok(new GenericUpdateResponse() { Id = lockset.Id });
        }
    }



}
