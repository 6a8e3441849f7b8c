/*
 * Serves the recording-server intercom phone-line settings over HTTP: one read of the whole
 * service, a suggestion for the next intercom extension, and add, edit and delete of outbound
 * hosts. Every action first loads the recording server with its SIPService and Hosts. That query
 * drops soft-deleted rows and servers the caller lacks RecordingServerIntercom permission for, and
 * no match gives a 404. Write actions create a SIPService in memory when none exists, validate,
 * stamp LastUpdated, record an EditRecordingServer admin activity and save. Only after the save do
 * they push the full SIPService to the server's live recording session under a fresh config id.
 */
using System.ComponentModel.DataAnnotations;
using System.Net;
using System.Net.NetworkInformation;
using ProtectorNet.Cameras.Abstract.Recording;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.ACE.Server;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Db.Intercoms;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebAPI.Controllers.CameraIntegrationService;
using ProtectorNet.WebServices;
using ProtectorNet.Cameras.Recording;
using Microsoft.AspNetCore.Authorization;
using ProtectorNet.AdminActivity;
using ProtectorNet.ModelBinder;
using Microsoft.FeatureManagement.Mvc;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;


namespace ProtectorNet.WebAPI.Controllers.IntercomService;

/// <summary>
/// Actions are reachable only while the AllowIntercoms feature flag is on, and callers may
/// authenticate with any of the three listed schemes.
/// </summary>
[FeatureGate(VendorFeatureFlags.Intercom)]
[Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
public class SIPService : SydeRo
{
    /// <summary>
    /// Holds the live sessions of connected recording servers; read only through
    /// TryGetRecordingSession to decide whether saved settings can be pushed immediately.
    /// </summary>
    private readonly IRecordingSessionStore _recordingSessionStore;
    public SIPService(IMultiTenantConfigurationManager mtfConfig, ITenantDatabaseLocator dbLocator, ILinkingManager linkingManager, IAdminActivityFactory adminActivityFactory, IPrivilegeCache privilegeCache, IRecordingSessionStore recordingSessionStore) : base(mtfConfig, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
    {
        _recordingSessionStore = recordingSessionStore;
    }

    /// <summary>
    /// The second route lets the caller pass a permission that FilterActorByPermission uses
    /// alongside RecordingServerIntercom; the first route leaves it null.
    /// </summary>
    [HttpGet("/api/RecordingServers/{recordingServerId}/SIP")]
    [HttpGet("/api/RecordingServers/{recordingServerId}/SIP/ByPrivilege/{permission}")]
    [ProducesResponseType(typeof(BaseResponse), StatusCodes.Status404NotFound)]
    public async Task<ActionResult<GenericFindResponse<ProtectorNet.Db.Intercoms.SIPService>>> GetSIPConfiguration(
        [FromRoute] int recordingServerId,
        [FromRoute] Permissions? permission = null, CancellationToken ct = default)
    {
        HCCustomSession session = await GetAdminSession();
        MainDatabaseContext db = await GetDb();

        RecordingServer? recordingServer = await db.RecordingServers
            .Include(e => e.SIPService)
            .ThenInclude(e => e.Hosts)
            .FilterSoftDeleted().FilterActorByPermission(session, Permissions.Manage_SIP_Config, permission)
            .Where(e => e.Id == recordingServerId).FirstOrDefaultAsync(ct);
        if (recordingServer == null) return ReturnNotFoundError(nameof(recordingServerId), recordingServerId);

        //Try get Ext IP
        string extIP = recordingServer.LastConnectionIP;
        // A loopback connection address cannot reach the server from outside, so this host's own
        // network cards are scanned instead. Only cards that are up and not loopback count. The
        // first one found sets the address, and a later card replaces it only with strictly more
        // gateways. Example: card A has 0 gateways and card B has 1, so B's first IPv4 unicast
        // address wins, while a tie keeps A. If the chosen card has no IPv4 address, extIP keeps
        // its previous value.
        if (extIP == "127.0.0.1")
        {
            NetworkInterface? bestNIC = null;
            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                IPInterfaceProperties? props = nic.GetIPProperties();
                if (props != null && nic.OperationalStatus == OperationalStatus.Up && nic.NetworkInterfaceType != NetworkInterfaceType.Loopback) //We don't want to search Loopbacks
                {
                    if (bestNIC != null)
                    {
                        //Try find the "best" host not based on it's name but the NIC which has the most gateway addresses (e.g., one with an actual external gateway address instead of proxy gateway...)
                        IPInterfaceProperties? bestNICProps = bestNIC.GetIPProperties();
                        if (bestNICProps != null && bestNICProps.GatewayAddresses.Count < props.GatewayAddresses.Count)
                        {
                            bestNIC = nic;
                            var addr = props.UnicastAddresses.Where(e => e.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork).FirstOrDefault();
                            if (addr != null) extIP = addr.Address.ToString();
                        }
                    }
                    else
                    {
                        bestNIC = nic;
                        var addr = props.UnicastAddresses.Where(e => e.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork).FirstOrDefault();
                        if (addr != null) extIP = addr.Address.ToString();
                    }
                }
            }
        }
        // When nothing has been saved yet, a default is returned instead of a 404: disabled, port
        // 5060, udp, with the address worked out above. This default is not written to the
        // database.
        return Ok(new GenericFindResponse<ProtectorNet.Db.Intercoms.SIPService>(recordingServer.SIPService ?? new()
        {
            Enabled = false,
            BindPort = 5060,
            Transport = "udp",
            ExternalAddress = extIP
        }));
    }

    /// <summary>
    /// Suggests an extension for a new intercom on this server; nothing is reserved, so two callers
    /// can receive the same number.
    /// </summary>
    [HttpGet("/api/RecordingServers/{recordingServerId}/SIP/NextExtension/ByPrivilege/{permission}")]
    public async Task<ActionResult<GenericFindResponse<int>>> GetNextExtension([FromRoute] int recordingServerId,
        [FromRoute] Permissions? permission = null, CancellationToken ct = default)
    {
        HCCustomSession session = await GetAdminSession();
        MainDatabaseContext db = await GetDb();

        RecordingServer? recordingServer = await db.RecordingServers
            .Include(e => e.SIPService)
            .ThenInclude(e => e.Hosts)
            .FilterSoftDeleted().FilterActorByPermission(session, Permissions.Manage_SIP_Config, permission)
            .Where(e => e.Id == recordingServerId).FirstOrDefaultAsync(ct);
        if (recordingServer == null) return ReturnNotFoundError(nameof(recordingServerId), recordingServerId);

        // Takes the highest extension among intercoms whose integration belongs to this server,
        // counted with or without soft deletion. With no intercoms, FirstOrDefaultAsync yields 0.
        // Example: a highest value of 1004 returns 1005, and 0 returns the starting value 1000.
        int nextExt = await db.Intercoms.Where(e => e.Integration.RecordingServerId == recordingServerId).OrderByDescending(e => e.Extension).Select(e => e.Extension).FirstOrDefaultAsync(ct);

        return new GenericFindResponse<int>((nextExt == 0) ? 1000 : nextExt + 1);
    }

    [HttpPost("/api/RecordingServers/{recordingServerId}/SIP/Host")]
    [ProducesResponseType(typeof(BaseResponse), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(BaseResponse), StatusCodes.Status400BadRequest)]
    public async Task<ActionResult<CameraConfigResponse>> AddSIPHost(
        [FromRoute] int recordingServerId,
        [FromBody] AddSIPHostRequest request)
    {
        HCCustomSession session = await GetAdminSession();
        MainDatabaseContext db = await GetDb();

        //SIP accepts privileged permission
        RecordingServer? result = await db.RecordingServers
            .Include(e => e.SIPService).ThenInclude(e => e.Hosts)
            .FilterSoftDeleted().FilterActorByPermission(session, Permissions.Manage_SIP_Config)
            .Where(e => e.Id == recordingServerId)
            .FirstOrDefaultAsync();
        if (result == null) return ReturnNotFoundError(nameof(recordingServerId), recordingServerId);

        // Building the service here gives the new host a parent to attach to. It is persisted only
        // if validation passes and SaveChangesAsync runs.
        if (result.SIPService == null) result.SIPService = new ProtectorNet.Db.Intercoms.SIPService
        {
            Hosts = new()
        };

        // Runs after the server lookup, so an unknown server reports 404 before any request
        // validation error.
        if (!Validate(request) || !ModelState.IsValid)
        {
            return await ReturnValidationError(request, LastValidationResults.ToArray());
        }

        SIPHost host = new()
        {
            Address = request.Address,
            Transport = request.Transport,
            Port = request.Port,
            Register = request.Register,
            Username = request.Username,
            Password = request.Password,
            CallerId = request.CallerId
        };
        result.SIPService.Hosts.Add(host);

        // The activity record and LastUpdated are added before the single SaveChangesAsync, so
        // they are stored together with the host.
        _adminActivityFactory.Create(db, result, ActivityType.Modified);
        result.SIPService.LastUpdated = DateTime.UtcNow;
        await db.SaveChangesAsync();

        Guid? configId = null;
        // A push happens only when the server has a live concrete RecordingSession. The whole
        // SIPService is sent, not just the new host. Otherwise ConfigId stays null and the server
        // gets the settings some other way.
        if (TryGetRecordingSession(session.TenantId, result.Id, out RecordingSession? recSession))
        {
            configId = Guid.NewGuid();
            recSession!.Config.Update(configId.Value, result.SIPService);
        }

        // The host's Id is read after the save, so it holds the key the database assigned.
        return Ok(new CameraConfigResponse
        {
            ConfigId = configId,
            Id = host.Id
        });
    }

    [HttpPut("/api/RecordingServers/{recordingServerId}/SIP")]
    [ProducesResponseType(typeof(BaseResponse), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(BaseResponse), StatusCodes.Status400BadRequest)]
    public async Task<ActionResult<GenericLiveUpdateResponse>> UpdateSIPConfiguration(
        [FromRoute] int recordingServerId,
        [FromBody] GenericUpdateRequest request)
    {
        HCCustomSession session = await GetAdminSession();
        MainDatabaseContext db = await GetDb();

        //SIP accepts privileged permission
        RecordingServer? result = await db.RecordingServers
            .Include(e => e.SIPService).ThenInclude(e => e.Hosts)
            .FilterSoftDeleted().FilterActorByPermission(session, Permissions.Manage_SIP_Config)
            .Where(e => e.Id == recordingServerId)
            .FirstOrDefaultAsync();
        if (result == null) return ReturnNotFoundError(nameof(recordingServerId), recordingServerId);

        if (result.SIPService == null) result.SIPService = new ProtectorNet.Db.Intercoms.SIPService();

        // Binds the request's properties onto the tracked service, which is created empty if
        // missing. If validation then fails, SaveChangesAsync has not run.
        await ModelBinder.ModelBinder.Bind(result.SIPService, request.Properties,
            db);

        if (!Validate(result))
        {
            return await ReturnValidationError(request, LastValidationResults.ToArray());
        }

        result.SIPService.LastUpdated = DateTime.UtcNow;
        _adminActivityFactory.Create(db, result, ActivityType.Modified);

        // SaveChangesAsync returns the number of entries written, including the activity record;
        // this count is returned as Changes.
        int changeCount = await db.SaveChangesAsync();
        Guid? configId = null;
        if (TryGetRecordingSession(session.TenantId, result.Id, out RecordingSession? recSession))
        {
            configId = Guid.NewGuid();
            recSession!.Config.Update(configId.Value, result.SIPService);
        }

        return Ok(new GenericLiveUpdateResponse()
        {
            ConfigId = configId,
            Changes = changeCount,
            Id = recordingServerId
        });
    }

    [HttpPut("/api/RecordingServers/{recordingServerId}/SIP/Hosts/{hostId}")]
    [ProducesResponseType(typeof(BaseResponse), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(BaseResponse), StatusCodes.Status400BadRequest)]
    public async Task<ActionResult<GenericLiveUpdateResponse>> UpdateSIPHost(
        [FromRoute] int recordingServerId,
        [FromRoute] int hostId,
        [FromBody] GenericUpdateRequest request)
    {
        HCCustomSession session = await GetAdminSession();
        MainDatabaseContext db = await GetDb();

        //SIP accepts privileged permission
        RecordingServer? result = await db.RecordingServers
            .Include(e => e.SIPService).ThenInclude(e => e.Hosts)
            .FilterSoftDeleted().FilterActorByPermission(session, Permissions.Manage_SIP_Config)
            .Where(e => e.Id == recordingServerId)
            .FirstOrDefaultAsync();
        if (result == null) return ReturnNotFoundError(nameof(recordingServerId), recordingServerId);

        if (result.SIPService == null) result.SIPService = new ProtectorNet.Db.Intercoms.SIPService
        {
            Hosts = new()
        };

        // Only hosts of this server's own service are searched, so a host id from another server
        // gives a 404. A freshly created service has no hosts, so it always gives a 404 here.
        SIPHost? host = result.SIPService.Hosts.FirstOrDefault(e => e.Id == hostId);
        if (host == null) return ReturnNotFoundError(nameof(hostId), hostId);

        await ModelBinder.ModelBinder.Bind(host, request.Properties,
            db);

        // The server is validated first, and because of short-circuiting the host is checked only
        // if the server passes. Results accumulate in LastValidationResults.
        if (!Validate(result) || !Validate(host))
        {
            return await ReturnValidationError(request, LastValidationResults.ToArray());
        }

        result.SIPService.LastUpdated = DateTime.UtcNow;
        _adminActivityFactory.Create(db, result, ActivityType.Modified);

        int changeCount = await db.SaveChangesAsync();
        Guid? configId = null;
        if (TryGetRecordingSession(session.TenantId, result.Id, out RecordingSession? recSession))
        {
            configId = Guid.NewGuid();
            recSession!.Config.Update(configId.Value, result.SIPService);
        }

        return Ok(new GenericLiveUpdateResponse()
        {
            ConfigId = configId,
            Changes = changeCount,
            Id = host.Id
        });
    }

    [HttpDelete("/api/RecordingServers/{recordingServerId}/SIP/Hosts/{hostId}")]
    [ProducesResponseType(typeof(BaseResponse), StatusCodes.Status404NotFound)]
    public async Task<ActionResult<CameraConfigResponse>> DeleteSIPHost(
        [FromRoute] int recordingServerId,
        [FromRoute] int hostId)
    {
        HCCustomSession session = await GetAdminSession();
        MainDatabaseContext db = await GetDb();

        //SIP accepts privileged permission
        RecordingServer? result = await db.RecordingServers
            .Include(e => e.SIPService).ThenInclude(e => e.Hosts)
            .FilterSoftDeleted().FilterActorByPermission(session, Permissions.Manage_SIP_Config)
            .Where(e => e.Id == recordingServerId)
            .FirstOrDefaultAsync();
        if (result == null) return ReturnNotFoundError(nameof(recordingServerId), recordingServerId);

        if (result.SIPService == null) result.SIPService = new ProtectorNet.Db.Intercoms.SIPService
        {
            Hosts = new()
        };

        SIPHost? host = result.SIPService.Hosts.FirstOrDefault(e => e.Id == hostId);
        if (host == null) return ReturnNotFoundError(nameof(hostId), hostId);

        // Deletion is refused while any intercom integration that is not soft-deleted names this
        // host as its PrimarySIPId. Nothing is removed in that case.
        if (await db.IntercomIntegrations.FilterSoftDeleted().AnyAsync(e => e.PrimarySIPId == hostId))
        {
            return await ReturnValidationError("One or more Intercoms use this SIP host as their primary outbound trunk.");
        }

        result.SIPService.Hosts.Remove(host);
        // Besides detaching the host from the collection, its entry is marked Deleted so
        // SaveChangesAsync issues a delete of the host row itself.
        db.Entry(host).State = Microsoft.EntityFrameworkCore.EntityState.Deleted;
        result.SIPService.LastUpdated = DateTime.UtcNow;

        _adminActivityFactory.Create(db, result, ActivityType.Modified);

        await db.SaveChangesAsync();

        Guid? configId = null;
        if (TryGetRecordingSession(session.TenantId, result.Id, out RecordingSession? recSession))
        {
            configId = Guid.NewGuid();
            recSession!.Config.Update(configId.Value, result.SIPService);
        }

        return Ok(new CameraConfigResponse()
        {
            ConfigId = configId,
            Id = host.Id
        });
    }

    /// <summary>
    /// Succeeds only when the store has a session for this tenant and server and that session is
    /// the concrete RecordingSession whose Config the callers update. Any other IRecordingSession
    /// is reported as absent, leaving session null.
    /// </summary>
    private bool TryGetRecordingSession(Guid tenantId, int recordingServerId, out RecordingSession? session)
    {
        if (_recordingSessionStore.TryGetSession(tenantId, recordingServerId, out IRecordingSession? iSession) && iSession is RecordingSession recSession)
        {
            session = recSession;
            return true;
        }

        session = null;
        return false;
    }


}
