/*
 * Serves HTTP GET endpoints, behind cookie or API-key authentication, that report on gateways and
 * query them over the RPC link held by the injected engage link. Each gateway endpoint first gets
 * the tenant, database and admin session. It then looks the gateway up among rows that are not
 * soft-deleted and that the session may view under View_EngageSites, and returns not-found if
 * there is no match. It returns not-found again if the link's Gateway object is null; otherwise it
 * passes the tenant id and route serial to one Gateway call and wraps the result in
 * GenericFindResponse. The two status endpoints skip the database and only test or query that
 * Gateway object.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebServices;
using ProtectorNet.WebServices.MaxAPI;
using System.Threading.Tasks;
using ProtectorNet.Db;
using System.Threading;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.CommonActors;
using ProtectorNet.ACE.Server;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.AdminActivity;
using System.Security.Cryptography.X509Certificates;
using ProtectorNet.Locksets.Schlage;
using ProtectorNet.Locksets.Schlage.Common;
using System.Collections.Concurrent;
using ProtectorNet.Lockset.Schlage.Common;
using System;
using ProtectorNet.Lockset.Schlage.Common.DTO.GatewayResponses;
using ProtectorNet.Auth.Abstract;
using Microsoft.VisualBasic;
using ProtectorNet.Licensing;

namespace ProtectorNet.WebAPI.Controllers.SchlageServerService
{
    [Authorize(AuthenticationSchemes = "Cookies,apikey")]
    public partial class GatewayService : SydeRo
    {
        /// <summary>
        /// Every endpoint reads this link's Gateway property on each request, and a null value
        /// there means no RPC connection exists.
        /// </summary>
        private readonly IEngageLink _engageLink;
        private readonly IEngageCloudService _engageCloudService;
        private readonly ICredentialConverter _encryptor;
        private readonly IEngageWebServerLink _engageWebServerLink;
        private readonly ILicenseCalculator _licenseCaluclator;
        private readonly ILicenseDirector _licenseDirector;

        /// <summary>
        /// Five dependencies go to the base constructor, and the other six are kept in this class's
        /// fields.
        /// </summary>
        public GatewayService
        (
            ILicenseDirector licenseDirector,
            ILicenseCalculator licenseCalculator,
            IEngageWebServerLink engageWebServerLink, IMultiTenantConfigurationManager multiTenantConfigurationManager,
            ITenantDatabaseLocator dbLocator,
            ILinkingManager linkingManager,
            IAdminActivityFactory adminActivityFactory,
            IEngageLink engageLink,
            IEngageCloudService engageCloudService,
            ICredentialConverter encryptor,
            IPrivilegeCache privilegeCache) :
                base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
        {
            _engageLink = engageLink;
            _engageCloudService = engageCloudService;
            _encryptor = encryptor;
            _engageWebServerLink = engageWebServerLink;
            _licenseCaluclator = licenseCalculator;
            _licenseDirector = licenseDirector;
        }

        // Schlage connection functions

        [HttpGet("/api/Schlage/Gateway/IsWebsocketsConnectionsOpen")]
        public async Task<IActionResult> IsWebsocketsConnectionsOpen(CancellationToken ct = default)
        {
            // With no RPC gateway the endpoint answers false rather than an error.
            if (_engageLink.Gateway != null)
            {
                // The value comes straight from ConnectionLocked on the gateway object, and the
                // endpoint adds no interpretation of its own.
                bool Result = await _engageLink.Gateway.ConnectionLocked();
                return Ok(Result);
            }
            return Ok(false);
        }

        [HttpGet("/api/Schlage/IsRpcWorking")]
        public async Task<IActionResult> IsRpcWorking()
        {
            // True only means a Gateway object is present: no call reaches the gateway, so this
            // does not show that the link answers.
            return Ok(_engageLink.Gateway != null);
        }

        [HttpGet("/api/Gateway/GatewayLog/{gatewayRef}")]
        public async Task<IActionResult> GatewayLog(
            [FromRoute()] string gatewayRef)
        {
            var tenant = await GetTenant();
            var db = await GetDb();
            var session = await GetAdminSession();

            // Unlike the other lookups, this one matches either the long or the short serial
            // number, and it also loads LinkedLocks.
            var gateway = await db.SchlageGateways
               .FilterSoftDeleted()
               .FilterActorByPermission(session, Permissions.View_EngageSites)
               .Include(e => e.LinkedLocks)
               .Where(e => e.SerialNumberLong == gatewayRef || e.SerialNumberShort == gatewayRef)
               .FirstOrDefaultAsync();

            // A gateway that does not exist, is soft-deleted, or lies outside the session's
            // View_EngageSites permission gets the same not-found response, with gatewayRef as the
            // value.
            if (gateway == null)
                return ReturnNotFoundError(nameof(gatewayRef), gatewayRef);

            // The not-found response is reused for a missing RPC connection, and the message text
            // goes where the reference value normally goes.
            if (_engageLink.Gateway == null)
                return ReturnNotFoundError(nameof(gatewayRef), "RPC Connection Not made");

            // The long serial is always passed, so a request made with the short serial still
            // reaches the gateway under its long serial.
            var response = await _engageLink.Gateway.GatewayLog(gateway.SerialNumberLong); //Have to use rpc here as REST returns wrong response

            return Ok(new GenericFindResponse<string>(response));
        }

        [HttpGet("/api/Schlage/Gateway/IsConnected/{gatewayRef}")]
        public async Task<IActionResult> IsGatewayConnected(
            [FromRoute()] string gatewayRef,
            CancellationToken ct = default)
        {
            var tenant = await GetTenant();
            var db = await GetDb();

            // Because this starts as false, a missing RPC gateway gives false rather than
            // not-found, once the database row has been found.
            bool Connected = false;
            var session = await GetAdminSession();

            var gateway = await db.SchlageGateways
               .FilterSoftDeleted()
               .FilterActorByPermission(session, Permissions.View_EngageSites)
               .Where(e => e.SerialNumberLong == gatewayRef)
               .FirstOrDefaultAsync();

            if (gateway == null)
                return ReturnNotFoundError(nameof(gatewayRef), gatewayRef);

            // The route gatewayRef is passed here, and by the query above it equals the row's
            // SerialNumberLong.
            if (_engageLink.Gateway != null)
                Connected = await _engageLink.Gateway.IsGatewayConnected(tenant.Id, gatewayRef);

            return Ok(Connected);
        }

        [HttpGet("/api/Schlage/Gateway/Scan/{gatewayRef}")]
        public async Task<IActionResult> ScanGateway(
            [FromRoute()] string gatewayRef,
            CancellationToken ct = default)
        {
            var tenant = await GetTenant();
            var db = await GetDb();
            var session = await GetAdminSession();

            var gateway = await db.SchlageGateways
               .FilterSoftDeleted()
               .FilterActorByPermission(session, Permissions.View_EngageSites)
               .Where(e => e.SerialNumberLong == gatewayRef)
               .FirstOrDefaultAsync();
            // Only the long serial is matched here, so a short serial in the route gives
            // not-found.
            if (gateway == null)
                return ReturnNotFoundError(nameof(gatewayRef), gatewayRef);

            if (_engageLink.Gateway == null)
                return ReturnNotFoundError(nameof(gatewayRef), "RPC Connection Not made");

            // The gateway returns its scan list unfiltered, and the loop below filters it against
            // the database.
            var results = await _engageLink.Gateway.ScanList(tenant.Id, gatewayRef);
            var response = new ScanGatewayResponse();
            response.GatewayScanList = new List<ScanGatewayResponseBody>();
            foreach (var item in results.GatewayScanList) //Only add devices from site Schlage Edge is in
            {
                // Each scanned item costs one database query. MainSerialNumber is upper-cased and
                // compared with SerialNumberShort, and the device must share the gateway's
                // SiteReference. For example, a scanned "ab12" matches a stored "AB12" in the same
                // site, but a matching serial in another site or on a soft-deleted device is
                // dropped.
                var device = await db.SchlageDevices
                    .FilterSoftDeleted()
                    .Where(e => e.SerialNumberShort == item.MainSerialNumber.ToUpper() &&
                    e.SiteReference == gateway.SiteReference)
                    .FirstOrDefaultAsync();

                // The gateway's own scan item is added, not the database device, so the response
                // keeps the field values the gateway reported.
                if (device != null)
                    response.GatewayScanList.Add(item);
            }
            return Ok(new GenericFindResponse<ScanGatewayResponse>(response));
        }

        [HttpGet("/api/Schlage/Gateway/LinkList/{gatewayRef}")]
        public async Task<IActionResult> GetGatewayLinkList(
            [FromRoute()] string gatewayRef,
            CancellationToken ct = default)
        {
            var tenant = await GetTenant();
            var session = await GetAdminSession();
            var db = await GetDb();

            // This is the same permission and soft-delete lookup as in the other endpoints,
            // matched on the long serial only.
            var gateway = await db.SchlageGateways
               .FilterActorByPermission(session, Permissions.View_EngageSites)
               .FilterSoftDeleted()
               .Where(e => e.SerialNumberLong == gatewayRef)
               .FirstOrDefaultAsync();

            if (gateway == null)
                return ReturnNotFoundError(nameof(gatewayRef), gatewayRef);

            if (_engageLink.Gateway == null)
                return ReturnNotFoundError(nameof(gatewayRef), "RPC Connection Not made");

            // The link list is returned as the gateway gave it, without the site filtering that
            // ScanGateway applies.
            var results = await _engageLink.Gateway.LinkList(tenant.Id, gatewayRef);

            return Ok(new GenericFindResponse<GatewayLinkListResponse>(results));
        }

        [HttpGet("/api/Schlage/Gateway/DeviceInfo/{gatewayRef}")]
        public async Task<IActionResult> GetGatewayDeviceInfo(
            [FromRoute()] string gatewayRef,
            CancellationToken ct = default)
        {
            var tenant = await GetTenant();
            var db = await GetDb();

            var session = await GetAdminSession();

            var gateway = await db.SchlageGateways
               .FilterActorByPermission(session, Permissions.View_EngageSites)
               .FilterSoftDeleted()
               .Where(e => e.SerialNumberLong == gatewayRef)
               .FirstOrDefaultAsync();
            if (gateway == null)
                return ReturnNotFoundError(nameof(gatewayRef), gatewayRef);

            if (_engageLink.Gateway == null)
                return ReturnNotFoundError(nameof(gatewayRef), "RPC Connection Not made");

            // The device info comes back from the gateway and is wrapped unchanged, with no
            // database data merged in.
            var results = await _engageLink.Gateway.GatewayDeviceInfo(tenant.Id, gatewayRef);
            return Ok(new GenericFindResponse<GatewayDeviceInfoResponse>(results));
        }

        /// <summary>
        /// linkId has no binding attribute, but it still binds from the {linkId} route segment
        /// because the names match.
        /// </summary>
        [HttpGet("/api/Schlage/Gateway/EdgeDeviceInfo/{gatewayRef}/{linkId}")]
        public async Task<IActionResult> GetEdgeDeviceInfo(
                [FromRoute()] string gatewayRef,
                string linkId,
                CancellationToken ct = default)
        {
            var tenant = await GetTenant();
            var db = await GetDb();
            var session = await GetAdminSession();

            var gateway = await db.SchlageGateways
               .FilterSoftDeleted()
               .FilterActorByPermission(session, Permissions.View_EngageSites)
               .Where(e => e.SerialNumberLong == gatewayRef)
               .FirstOrDefaultAsync();
            if (gateway == null)
                return ReturnNotFoundError(nameof(gatewayRef), gatewayRef);

            if (_engageLink.Gateway == null)
                return ReturnNotFoundError(nameof(gatewayRef), "RPC Connection Not made");

            // linkId is passed on without being checked against the database; only the gateway
            // reference is validated above.
            var results = await _engageLink.Gateway.GetEdgeDeviceInfo(tenant.Id, gatewayRef, linkId);
            return Ok(new GenericFindResponse<GatewayEdgeDeviceInfoResponse>(results));
        }

        [HttpGet("/api/Schlage/Gateway/EdgeDeviceLockStatus/{gatewayRef}/{linkId}")]
        public async Task<IActionResult> GetEdgeDeviceLockStatus(
            [FromRoute()] string gatewayRef,
            string linkId,
            CancellationToken ct = default)
        {
            var tenant = await GetTenant();
            var db = await GetDb();
            var session = await GetAdminSession();

            var gateway = await db.SchlageGateways
               .FilterSoftDeleted()
               .FilterActorByPermission(session, Permissions.View_EngageSites)
               .Where(e => e.SerialNumberLong == gatewayRef)
               .FirstOrDefaultAsync();
            if (gateway == null)
                return ReturnNotFoundError(nameof(gatewayRef), gatewayRef);

            if (_engageLink.Gateway == null)
                return ReturnNotFoundError(nameof(gatewayRef), "RPC Connection Not made");

            // This follows the same path as GetEdgeDeviceInfo, but it asks the gateway for the
            // lock status of the linked device.
            var results = await _engageLink.Gateway.GetEdgeDeviceLockStatus(tenant.Id, gatewayRef, linkId);
            return Ok(new GenericFindResponse<GatewayDeviceLockStatusResponse>(results));
        }
    }
}
