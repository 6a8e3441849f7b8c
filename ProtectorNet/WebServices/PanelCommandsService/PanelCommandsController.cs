/*
 * Exposes HTTP endpoints that act on door panels in the caller's tenant: reading a connected
 * panel's bootloader version, disconnecting one panel or many, switching a panel into
 * firmware-update mode, and silencing its emergency alarm. Every action follows the same path:
 * open the tenant database, get the admin session, then load the panel rows the session may see.
 * Rows are filtered by the required permission and soft-deleted rows are dropped. The command then
 * goes out through the web link or the gateway link, and an admin activity is created for each
 * panel and saved. The bootloader check instead reads live connection state from the panel state
 * manager and compares it with the configured firmware settings.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ProtectorNet.ACE.Server;
using ProtectorNet.AdminActivity;
using ProtectorNet.Assa.Session.Abstract;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.BiDirectionalLink;
using ProtectorNet.ByteTable;
using ProtectorNet.CommonActors;
using CommonValidators;
using ProtectorNet.Controllers;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.Licensing;
using ProtectorNet.Locksets.Schlage.Common;
using ProtectorNet.Lockset.Abstract.Commands;
using ProtectorNet.Lockset.Abstract.Configuration;
using ProtectorNet.Lockset.Schlage.Common;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Obsidian.Kaba;
using ProtectorNet.RealTime;
using ProtectorNet.RealTime.Abstract;
using ProtectorNet.UDPFirmwareUpdater;
using ProtectorNet.Utilities.Queueing;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.WebServices.PanelCommandsService
{
    /// <summary>
    /// A request is accepted if it authenticates with any one of the three named schemes.
    /// </summary>
    [Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
    public partial class PanelCommandsController : SydeRo
    {
        private readonly IByteTableDirector _byteTableDirector;
        /// <summary>
        /// Holds the live sessions of connected panels, looked up by tenant and MAC address.
        /// </summary>
        private readonly IPanelStateManager _panelStateManager;
        /// <summary>
        /// Is given a panel's device type, address, id and MAC before that panel is put into
        /// firmware-update mode.
        /// </summary>
        private readonly IPanelTypeTracker _panelTypeTracker;
        private readonly IHubContext<NotificationHub> _realtimeContext;
        private readonly IRealtimeSessionStore _realtimeSessionStore;
        private readonly IRealtimeStatusSubscriber _realtimeStatusSubscriber;
        /// <summary>
        /// Sends direct commands to panels, addressed by tenant and MAC address: disconnect,
        /// firmware-update mode and emergency-alarm release.
        /// </summary>
        private readonly IWebServerLink _webLink;
        private readonly IPanelModelManager _panelModelManager;

        private readonly IEngageLink _engageLink;
        private readonly ILicenseDirector _licenseDirector;
        private readonly IKabaEventServer _kabaEventServer;
        private readonly IOdysseyDSRLink _odysseyDsrLink;
        private readonly IDSRAccessPointLink _dsrAccessPointLink;
        /// <summary>
        /// Supplies the bootloader firmware dates against which a connected panel's bootloader
        /// version is judged out of date.
        /// </summary>
        private readonly UDPFirmwareServerSettings _firmwareSettings;
        private readonly ILicenseCalculator _licenseCalculator;

        private readonly IScopedWorkQueue _workQueue;

        private readonly IDoorCommandProcessor _doorCommandProcessor;

        private readonly LocksetIntegrationStatusStore _locksetIntegrationStatusStore;

        private readonly ILocksetConfigureStarter _integarationUpdateStarter;
        private readonly IEngageCloudService _engageCloudService;
        private readonly ICredentialConverter _credentialConverter;
        private readonly ILogger<PanelCommandsController> _logger;

        /// <summary>
        /// Five of the dependencies go to the base constructor, and the rest are kept in fields.
        /// </summary>
        public PanelCommandsController(IEngageLink engageLink, IMultiTenantConfigurationManager multiTenantConfigurationManager,
            ITenantDatabaseLocator dbLocator, ILinkingManager linkingManager, IWebServerLink webServerLink,
            IHubContext<NotificationHub> realtimeContext, IByteTableDirector byteTableDirector,
            IPanelTypeTracker panelTypeTracker, IPanelStateManager panelStateManager, IRealtimeStatusSubscriber realtimeStatusSubscriber,
            IPanelModelManager panelModelManager, IRealtimeSessionStore realtimeSessionStore, IAdminActivityFactory adminActivityFactory, UDPFirmwareServerSettings fwSettings,
            IPrivilegeCache privilegeCache, IOdysseyDSRLink odysseyDsrLink, IDSRAccessPointLink dsrAccessPointLink, ILicenseDirector licenseDirector, IKabaEventServer kabaEventServer,
            ILicenseCalculator licenseCalculator, LocksetIntegrationStatusStore locksetIntegrationStatusStore, ILocksetConfigureStarter integarationUpdateStarter,
            IScopedWorkQueue workQueue,
            IDoorCommandProcessor doorCommandProcessor, IEngageCloudService engageCloudService, ICredentialConverter credentialConverter,
            ILogger<PanelCommandsController> logger)
            : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
        {
            _engageCloudService = engageCloudService;
            _credentialConverter = credentialConverter;
            _logger = logger;
            _webLink = webServerLink;
            _panelModelManager = panelModelManager;
            _realtimeContext = realtimeContext;
            _byteTableDirector = byteTableDirector;
            _panelTypeTracker = panelTypeTracker;
            _panelStateManager = panelStateManager;
            _realtimeStatusSubscriber = realtimeStatusSubscriber;
            _realtimeSessionStore = realtimeSessionStore;
            _engageLink = engageLink;
            _odysseyDsrLink = odysseyDsrLink;
            _dsrAccessPointLink = dsrAccessPointLink;
            _licenseDirector = licenseDirector;
            _kabaEventServer = kabaEventServer;
            _firmwareSettings = fwSettings;
            _licenseCalculator = licenseCalculator;
            _locksetIntegrationStatusStore = locksetIntegrationStatusStore;
            _integarationUpdateStarter = integarationUpdateStarter;
            _workQueue = workQueue;
            _doorCommandProcessor = doorCommandProcessor;
        }

        [HttpGet("/api/PanelCommands/GetBootloaderVersion/{panelId}")]
        public async Task<IActionResult> GetBootloaderVersion([FromRoute] int panelId)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();
            // A panel that exists but is outside the caller's permission or soft-deleted yields
            // null here, so it gets the same validation error as an unknown id.
            var panel = await db.Panels.FilterActorByPermission(session, Permissions.View_Panels).FilterSoftDeleted()
                                  .Include(a => a.Site)
                                  .Where(e => e.Id == panelId).FirstOrDefaultAsync();

            if (panel is null) return await ReturnValidationError(nameof(panelId), new[] { new ValidationResult(Validation.PanelsNotFound) });

            // A null session means the panel has no live connection in this tenant, even though
            // its database row exists.
            var sess = await _panelStateManager.FindPanel<PanelSession>(session.TenantId, panel.PanelMacAddress);

            // An offline panel reports DateTime.MinValue and is never flagged as out of date,
            // because there is no live version to compare.
            if (sess is null) return Ok(new { BootloaderVersion = DateTime.MinValue, OutOfDate = false });

            // Both PRS master types are compared with the PRS bootloader date and every other device
            // type with the ODM date. The test is strict less-than, so a version one day before
            // the configured date gives true and an equal version gives false.
            var outOfDate = sess.FirmwareDeviceType is FirmwareDeviceType.PRSMaster or FirmwareDeviceType.PRSMasterOSDP ?
                                sess.BootloaderVersion < _firmwareSettings.PRSBootLoaderVersion.FirmwareDate :
                                sess.BootloaderVersion < _firmwareSettings.ODMBootLoaderVersion.FirmwareDate;

            // The anonymous object's first property takes its name, BootloaderVersion, from the
            // session member.
            return Ok(new { sess.BootloaderVersion, OutOfDate = outOfDate });
        }

        /// <response code="200">OK</response>
        /// <response code="400">Bad Request</response>
        /// <response code="401">Unauthorized</response>
        /// <response code="403">Forbidden</response>
        /// <response code="422">Unprocessable Entity</response>
        /// <response code="500">Internal Server Error</response>
        [RequiresAccessToAnyPartition(Permissions.View_Panels)]
        [HttpPost("/api/PanelCommands/DisconnectAll")]
        [HttpPost("/api/PanelCommands/{siteId}/DisconnectAll")]
        [IgnoreLicenseRequestFilter]
        public async Task<ActionResult<DisconnectPanelResponse>> DisconnectAllPanels([FromRoute] int? siteId)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();
            // A null siteId matches every site, so the first route disconnects every visible panel
            // in the tenant. The second route limits it to one site.
            var records = await db.Panels.FilterActorByPermission(session, Permissions.View_Panels).FilterSoftDeleted()
                                  .Include(a => a.Site)
                                  .Where(a => siteId == null || a.SiteId == siteId).ToListAsync();

            // The error is keyed on the siteId value itself, and with no site given the key is
            // null.
            if (records.Count == 0)
                return await ReturnValidationError(siteId, new[] { new ValidationResult(Validation.PanelsNotFound) });

            foreach (var record in records)
            {
                // The model check is an exact, case-sensitive string comparison. Gateways are
                // disconnected through the gateway link by numeric id, and every other panel by
                // MAC through the web link. Only the gateway call is awaited.
                if (record.PanelModel == "Engage-Gateway")
                {
                    await _engageLink.DisconnectEngageGateway(session.TenantId, (uint)record.Id, null);
                }
                else
                {
                    _webLink.DisconnectPanel(session.TenantId, record.PanelMacAddress);
                }
                // Each panel gets its own Disconnect activity in the context. They are built after
                // that panel's command has been issued, so a throwing command ends the loop before
                // its activity exists.
                _adminActivityFactory.Create(db, record, ActivityType.Disconnected);
            }
            // The summary activity is linked to the first record's site. When siteId is null and
            // the panels span several sites, only that one site is used.
            await _adminActivityFactory.SaveLinked(db, records.First().Site, ActivityType.DisconnectedAll);

            // Only the first panel's MAC address is returned, though every panel in the list was
            // sent a disconnect.
            return Ok(new DisconnectPanelResponse(records.Select(a => a.PanelMacAddress).FirstOrDefault()));
        }

        /// <response code="200">OK</response>
        /// <response code="400">Bad Request</response>
        /// <response code="401">Unauthorized</response>
        /// <response code="403">Forbidden</response>
        /// <response code="404">Not Found</response>
        /// <response code="422">Unprocessable Entity</response>
        /// <response code="500">Internal Server Error</response>
        [RequiresAccessToAnyPartition(Permissions.Update_Panel_Firmware)]
        [HttpPost("/api/PanelCommands/{MacAddress}/FirmwareUpdate")]
        [IgnoreLicenseRequestFilter]
        public async Task<ActionResult<FirmwareUpdateModeResponse>> UpdateFirmware([FromRoute] [MacAddressValidator] string macAddress)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();
            // The MAC address is matched case-insensitively by lowering both sides, so a
            // differently cased route value still finds the row.
            var record = await db.Panels.FilterActorByPermission(session, Permissions.Update_Panel_Firmware).FilterSoftDeleted().Where(a => a.PanelMacAddress.ToLower() == macAddress.ToLower()).FirstOrDefaultAsync();

            // The 404 body is the MAC address exactly as the caller sent it.
            if (record == null)
                return NotFound(macAddress);

            // The panel model is looked up by the row's model string to get its firmware device
            // type.
            var panelModel = await _panelModelManager.FindPanelModel(record.PanelModel);

            // Only the text after the last '/' is kept, trimmed, so "x/y " is stored as "y". With
            // no known address nothing is stored, but the panel is still put into update mode.
            if (record.LastKnownIPAddress != null)
                _panelTypeTracker.StorePanelInfo(panelModel.FirmwareDeviceType, record.LastKnownIPAddress.Split('/').Last().Trim(), (uint)record.Id, record.PanelMacAddress);

            // The activity is saved before the command goes out, so if the save throws the panel
            // is never switched into update mode.
            _adminActivityFactory.Create(db, record, ActivityType.FirmwareUpdateMode);
            await db.SaveChangesAsync();
            _webLink.PlacePanelIntoFirmwareUpdateMode(session.TenantId, record.PanelMacAddress);
            return Ok(new FirmwareUpdateModeResponse(record.PanelMacAddress));
        }

        /// <response code="200">OK</response>
        /// <response code="400">Bad Request</response>
        /// <response code="401">Unauthorized</response>
        /// <response code="403">Forbidden</response>
        /// <response code="404">Not Found</response>
        /// <response code="422">Unprocessable Entity</response>
        /// <response code="500">Internal Server Error</response>
        [RequiresAccessToAnyPartition(Permissions.View_Panels)]
        [HttpPost("/api/PanelCommands/{macAddress}/Disconnect")]
        [IgnoreLicenseRequestFilter]
        public async Task<ActionResult<DisconnectPanelResponse>> DisconnectPanel([FromRoute] [MacAddressValidator] string macAddress)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();
            // The same case-insensitive lookup as the firmware endpoint, gated on the
            // view-and-manage permission instead of the firmware permission.
            var record = await db.Panels.FilterActorByPermission(session, Permissions.View_Panels).FilterSoftDeleted().Where(a => a.PanelMacAddress.ToLower() == macAddress.ToLower()).FirstOrDefaultAsync();

            if (record == null)
                return NotFound(macAddress);

            // Uses the same gateway-or-panel branching as the bulk disconnect. Gateways are
            // addressed by row id, which is cast to uint.
            if (record.PanelModel == "Engage-Gateway")
                await _engageLink.DisconnectEngageGateway(session.TenantId, (uint)record.Id, null);
            else
                _webLink.DisconnectPanel(session.TenantId, record.PanelMacAddress);

            // Here the activity is created and saved only after the disconnect call returns, so
            // the log entry follows a command that did not throw.
            _adminActivityFactory.Create(db, record, ActivityType.Disconnected);
            await db.SaveChangesAsync();
            return Ok(new DisconnectPanelResponse(record.PanelMacAddress));
        }

        /// <response code="200">OK</response>
        /// <response code="400">Bad Request</response>
        /// <response code="401">Unauthorized</response>
        /// <response code="403">Forbidden</response>
        /// <response code="404">Not Found</response>
        /// <response code="422">Unprocessable Entity</response>
        /// <response code="500">Internal Server Error</response>
        [RequiresAccessToAnyPartition(Permissions.View_Panels)]
        [HttpPost("/api/PanelCommands/{macAddress}/DisengageEmergencyAlarm")]
        [IgnoreLicenseRequestFilter]
        public async Task<ActionResult<DisengageEmergencyAlarmResponse>> DisengageEmergencyAlarm([FromRoute] [MacAddressValidator] string macAddress)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();
            // A missing, soft-deleted or forbidden panel yields null here and ends in a 404.
            var record = await db.Panels.FilterActorByPermission(session, Permissions.View_Panels).FilterSoftDeleted().Where(a => a.PanelMacAddress.ToLower() == macAddress.ToLower()).FirstOrDefaultAsync();

            if (record == null)
                return NotFound(macAddress);

            // The alarm release always goes through the web link by MAC. There is no gateway
            // branch here, so gateway rows get the same call as any other panel.
            _webLink.DisengageEmergencyAlarm(session.TenantId, record.PanelMacAddress);
            _adminActivityFactory.Create(db, record, ActivityType.DisengageEmergencyAlarm);
            // Saving after the command means the activity is stored only once the release call has
            // returned without throwing.
            await db.SaveChangesAsync();
            return Ok(new DisengageEmergencyAlarmResponse(record.PanelMacAddress));
        }
    }
}
