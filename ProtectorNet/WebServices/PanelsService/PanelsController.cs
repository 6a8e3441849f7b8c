/*
 * Serves two read endpoints for a single hardware panel: its record, and its input configuration
 * with live status. Both first load the panel through the same query, which drops soft-deleted
 * sites and panels and keeps only those the session's administrator may read or configure,
 * optionally narrowed by a route permission. The panel record is then shaped by that permission or
 * by the panel's runtime type. The input list is read from a table chosen by panel kind and model
 * family, then each input is matched to its child entry under the panel's status-tracker entry.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.ACE;
using ProtectorNet.ACE.Server;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.BiDirectionalLink;
using ProtectorNet.ByteTable;
using ProtectorNet.CommonActors;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Controllers;
using ProtectorNet.Controllers.Gen1;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Controllers.Gen1.CommServer;
using ProtectorNet.Database.SQL;
using ProtectorNet.Db;
using ProtectorNet.Licensing;
using ProtectorNet.Licensing.Abstract;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Notifications;
using ProtectorNet.PanelChangeTracker;
using ProtectorNet.StatusManager;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using static ProtectorNet.Controllers.Gen1.Abstract.PanelModelHelpers;

#nullable enable

namespace ProtectorNet.WebServices.PanelsService
{
    [Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
    public partial class PanelsController : SydeRo
    {
        /// <summary>
        /// Services injected through the constructor and held for the controller's lifetime; the
        /// two endpoints below use only the database context from the base class, the panel model
        /// manager and the status tracker.
        /// </summary>
        private readonly ILicenseManager _licenseManager;
        private readonly IWebServerLink _webLink;
        private readonly IPanelDataManager _panelDataManager;
        private readonly IPanelChangeTracker _panelChangeTracker;
        private readonly IUnknownPanelTracker _unknownPanelTracker;
        private readonly IByteTableDirector _byteTableDirector;
        private readonly MessageGenerator _messageGenerator;
        private readonly ILicenseDirector _licenseDirector;
        private readonly ILicenseCalculator _licenseCalculator;
        private readonly IRealtimeNotificationReporter _realtimeNotificationReporter;
        private readonly IDatabaseOperations _databaseOperations;
        private readonly IPanelModelManager _panelModelManager;
        private readonly IStatusTracker _statusTracker;
        private readonly IDeviceFeatureCache? _featureCache;
        private readonly ByteTableOptions? _byteTableOptions;
        private readonly FirmwareUpdateUnlock _firmwareUpdateUnlock;
        /// <summary>
        /// Tenant, database-locator, linking, admin-activity and privilege services go to the base
        /// class, which supplies GetDb and GetAdminSession; everything else is stored in fields
        /// here.
        /// </summary>
        public PanelsController(
            IMultiTenantConfigurationManager multiTenantConfigurationManager,
            IPanelModelManager panelModelManager,
            IDatabaseOperations databaseOperations,
            IByteTableDirector byteTableDirector,
            ILicenseDirector licenseDirector,
            IRealtimeNotificationReporter realtimeNotificationReporter,
            ITenantDatabaseLocator dbLocator,
            MessageGenerator messageGenerator,
            ILicenseManager licenseManager,
            IWebServerLink webLink,
            IPanelChangeTracker panelChangeTracker,
            IUnknownPanelTracker unknownPanelTracker,
            ILinkingManager linkingManager,
            IPanelDataManager panelDataManager,
            IAdminActivityFactory adminActivityFactory,
            IPrivilegeCache privilegeCache,
            IStatusTracker statusTracker,
            IDeviceFeatureCache featureCache,
            ByteTableOptions byteTableOptions,
            ILicenseCalculator licenseCalculator,
            FirmwareUpdateUnlock firmwareUpdateUnlock) : base(
                multiTenantConfigurationManager,
                dbLocator,
                linkingManager,
                adminActivityFactory,
                privilegeCache)
        {
            _licenseManager = licenseManager;
            _webLink = webLink;
            _licenseManager = licenseManager;
            _databaseOperations = databaseOperations;
            _panelChangeTracker = panelChangeTracker;
            _byteTableDirector = byteTableDirector;
            _unknownPanelTracker = unknownPanelTracker;
            _panelDataManager = panelDataManager;
            _licenseDirector = licenseDirector;
            _licenseCalculator = licenseCalculator;
            _messageGenerator = messageGenerator;
            _panelModelManager = panelModelManager;
            _realtimeNotificationReporter = realtimeNotificationReporter;
            _statusTracker = statusTracker;
            _featureCache = featureCache;
            _byteTableOptions = byteTableOptions;
            _firmwareUpdateUnlock = firmwareUpdateUnlock;
        }


        /// <summary>
        /// Returns a panel by id, or 404 with the id when it is missing, soft-deleted or outside
        /// the administrator's Configure or Read rights. When the route carries a permission, only
        /// a reduced GenericPanel copy with name, description, site, id, customer, partition, model
        /// and the integrated-motion flag is returned. Otherwise the full record goes out typed by
        /// its runtime class: ElevatorPanel is tested first, then DoorPanel, else the base
        /// HardwarePanel.
        /// </summary>
        [HttpGet("/api/Panels/{id}")]
        [HttpGet("/api/Panels/{id}/ByPrivilege/{permission}")]
        public async Task<ActionResult<GenericFindResponse<HardwarePanel>>> FindPanel([FromRoute] int id, [FromRoute] Permissions? permission)
        {
            // The context is disposed when the block ends, so all queries must finish inside it.
            using (MainDatabaseContext db = await GetDb())
            {
                HCCustomSession session = await GetAdminSession();
                // Soft-deleted sites are filtered before their panels are flattened, so a live
                // panel under a deleted site is also not found.
                var record = await db.Sites.FilterSoftDeleted().SelectMany(a => a.Panels).FilterSoftDeleted().FilterActorByPermission(session, Permissions.View_Panels, permission).FirstOrDefaultAsync(a => a.Id == id);
                if (record == null)
                    return NotFound(id);
                if (permission != null)
                {
                    // Replaces the loaded entity with a new object, so fields not copied here are
                    // never sent for privilege-scoped requests.
                    record = new GenericPanel()
                    {
                        Name = record.Name,
                        Description = record.Description,
                        SiteId = record.SiteId,
                        Id = record.Id,
                        CustomerId = record.CustomerId,
                        PartitionId = record.PartitionId,
                        PanelModel = record.PanelModel,
                        IntegratedMotionEnabled = record.IntegratedMotionEnabled,
                    };

                    return Ok(new GenericFindResponse<HardwarePanel>(record));
                }

                if (record is ElevatorPanel)
                    return Ok(new GenericFindResponse<ElevatorPanel>(record as ElevatorPanel));

                if (record is DoorPanel)
                    return Ok(new GenericFindResponse<DoorPanel>(record as DoorPanel));

                return Ok(new GenericFindResponse<HardwarePanel>(record));
            }
        }

        /// <summary>
        /// Lists a panel's inputs in IndexOnPanel order with an optional request filter, plus a
        /// State map from each input's database Id to its status key/value pairs. A missing or
        /// inaccessible panel yields a validation error rather than 404. Panel kinds not matched
        /// below give an empty list.
        /// </summary>
        [HttpGet("/api/Panels/{id}/Inputs")]
        [HttpGet("/api/Panels/{id}/Inputs/ByPrivilege/{permission}")]
        public async Task<ActionResult<QueryPanelInputsResponse<PanelInputConfiguration>>> QueryPanelInputs([FromRoute] int id, [FromRoute] Permissions? permission, [FromQuery] QueryPanelInputs request)
        {
            using (MainDatabaseContext db = await GetDb())
            {
                HCCustomSession session = await GetAdminSession();
                HardwarePanel? panel = await db.Sites.FilterSoftDeleted().SelectMany(a => a.Panels).FilterActorByPermission(session, Permissions.View_Panels, permission).FilterSoftDeleted().FirstOrDefaultAsync(a => a.Id == id);
                if (panel == null)
                {
                    return await ReturnValidationError(request, new ValidationResult(Lang.Validation.PanelNotFound));
                }
                // Loaded from the panel's model name; the input queries below do not use it.
                IPanelModel panelModel = await _panelModelManager.FindPanelModel(panel.PanelModel);
                List<PanelInputConfiguration> inputs = new List<PanelInputConfiguration>();
                // Door, elevator and gateway panels read PRS-family inputs from the PRS table and
                // all others from the ODM table, each excluding rows with an input usage value of
                // 255.
                if (panel is DoorPanel || panel is ElevatorPanel || panel is SchlageGateway)
                {
                    if (panel.Is().PRS())
                    {
                        int ignoreType = (int)IOInputUsage.Not_exist;
                        // On and off actions are loaded eagerly so they are present in the
                        // response for PRS inputs.
                        inputs = await db.PRSInputConfigurationItems.Where(a => a.ParentPanelId == panel.Id && a.InputUsageVal != ignoreType).OptionalFilter(request.Filter).Include(a => a.OnAction).Include(a => a.OffAction).OrderBy(a => a.IndexOnPanel).ToListAsync<PanelInputConfiguration>();
                    }
                    else
                    {
                        int cutOff = (int)IOInputUsage.Not_exist;
                        // Besides dropping usage values of 255 or more, ODM rows need IndexOnPanel
                        // above zero, so the status index derived below never goes negative.
                        inputs = await db.ODMInputConfigurationItems.OptionalFilter(request.Filter).Where(a => a.ParentPanelId == panel.Id && a.InputUsageVal < cutOff && a.IndexOnPanel > 0).OrderBy(a => a.IndexOnPanel).ToListAsync<PanelInputConfiguration>();
                    }
                }
                // IO panels take every input row for the panel with no usage or index limit; PRS
                // models again include their on and off actions.
                if (panel is IOPanel)
                {
                    if (panel.Is().PRS())
                    {
                        inputs = await db.PRSInputConfigurationItems.Include(a => a.OnAction).Include(a => a.OffAction).Where(a => a.ParentPanelId == panel.Id).OptionalFilter(request.Filter).OrderBy(a => a.IndexOnPanel).ToListAsync<PanelInputConfiguration>();
                    }
                    else
                    {
                        inputs = await db.IOInputConfigurationItems.Where(a => a.ParentPanelId == panel.Id).OptionalFilter(request.Filter).OrderBy(a => a.IndexOnPanel).ToListAsync<PanelInputConfiguration>();
                    }
                }
                var state = new Dictionary<int, Dictionary<string, string>>();
                // When the tracker has no entry for this panel, State stays empty while Results
                // still carries the inputs.
                var panelStatus = _statusTracker.Get(session.TenantId, StatusEntityCategory.Panel, id);
                if (panelStatus != null)
                {
                    foreach (var input in inputs)
                    {
                        // The configured index is converted to the tracker's child index by model.
                        // Example: input 3 on a PRS-Door-Master or its OSDP variant maps to 67;
                        // input 1 on a model in neither the PRS nor IO type lists maps to 0; PRS
                        // and IO models keep the index unchanged.
                        int index = input.IndexOnPanel;
                        if (panel.PanelModel == "PRS-Door-Master" || panel.PanelModel == "PRS-Door-Master-OSDP")
                            index += 64; 
                        else if(!PRS_TYPES.Contains(panel.PanelModel) && !IO_TYPES.Contains(panel.PanelModel))
                            index -= 1;

                        // Obtains the status child for this input index under the panel entry,
                        // passing the panel model along with it.
                        var children = panelStatus.GetOrAddChild(_statusTracker, StatusEntityCategory.Input, index, panel.PanelModel);
                        // Keyed by input Id, not index, so clients join state to Results by record
                        // id. Each state's inner Value is flattened to a plain string.
                        state[input.Id] = children.States.ToDictionary(e => e.Key, e => e.Value.Value);
                    }
                }
                return Ok(new QueryPanelInputsResponse<PanelInputConfiguration>()
                {
                    Results = inputs,
                    State = state
                });
            }
        }
    }
}
