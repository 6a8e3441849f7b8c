/*
 * Serves GET endpoints that read hardware panels from the tenant's database: paged panel lists, a
 * single panel, an elevator panel's relay map and a panel's input configurations. Each action gets
 * the database context from GetDb and the admin session from GetAdminSession. It then keeps only
 * panels that are not soft-deleted, under sites that are not soft-deleted, and that pass
 * FilterActorByPermission for that session. Optional route segments narrow the set by panel type,
 * panel class or a permission. For inputs, the panel's concrete type and whether it is PRS decide
 * which configuration table is read.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Abstract;
using ProtectorNet.WebAPI.Common.Services;
using System.Linq.Expressions;
using LinqKit;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.WebAPI.Requests;
using ProtectorNet.CommonActors;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebServices.PaginateService;
using Microsoft.EntityFrameworkCore.Internal;
using Newtonsoft.Json;
using ProtectorNet.AdminActivity;
using ProtectorNet.ODM;
using ProtectorNet.Lockset.Schlage.Common;
using ProtectorNet.Notifications;
using ProtectorNet.Metrics;
using ProtectorNet.Lang;
using System.ComponentModel.Design;
using System.Net.Mail;
using Microsoft.AspNetCore.SignalR.Protocol;
using ProtectorNet.STID.Server;
using ProtectorNet.Controllers;
using ProtectorNet.Licensing;
using ProtectorNet.ACE;
using ProtectorNet.ACE.Server;
using ProtectorNet.ByteTable;
using ProtectorNet.Database.SQL;
using ProtectorNet.BiDirectionalLink;
using ProtectorNet.TaskManager;
using ProtectorNet.WebController;
using ProtectorNet.RealTime;
using ProtectorNet.PanelChangeTracker;
using static RenviVio.APIRenviVio.Services.MachinesService;
using ProtectorNet.Controllers.Gen1;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.StatusManager;

namespace ProtectorNet.WebServices.PanelsService
{
	[Authorize(AuthenticationSchemes = "Cookies,apikey")]
	public partial class PanelsController : SydeRo
	{

        
        readonly ILicenseManager _licenseManager;
		readonly IWebServerLink _webLink;
		readonly IPanelDataManager _panelDataManager;
		readonly IPanelChangeTracker _panelChangeTracker;
		readonly IUnknownPanelTracker _unknownPanelTracker;
		readonly IByteTableDirector _byteTableDirector;
		readonly MessageGenerator _messageGenerator;
		readonly ILicenseDirector _licenseDirector;
		readonly IRealtimeNotificationReporter _realtimeNotificationReporter;
		readonly IDatabaseOperations _databaseOperations;
		readonly IPanelModelManager _panelModelManager;
		readonly IStatusTracker _statusTracker;
		/// <summary>
		/// Stores the injected services in readonly fields and hands the tenant, linking,
		/// admin-activity and privilege services to the base class, which supplies GetDb and
		/// GetAdminSession.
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
			IStatusTracker statusTracker)
			: base(multiTenantConfigurationManager,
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
			_messageGenerator = messageGenerator;
			_panelModelManager = panelModelManager;
			_realtimeNotificationReporter = realtimeNotificationReporter;
			_statusTracker = statusTracker;
		}	

		/// <summary>
		/// All six routes bind to one action, so any route segment that is absent arrives as null
		/// and its filter is skipped.
		/// </summary>
		[HttpGet("/api/Panels/OfType/{PanelType}")]
		[HttpGet("/api/Panels/OfType/{PanelType}/ByPrivilege/{Permission}")]
		[HttpGet("/api/Panels/OfType/{PanelType}/{PanelClass}")]
		[HttpGet("/api/Panels/OfType/{PanelType}/{PanelClass}/ByPrivilege/{Permission}")]
		[HttpGet("/api/Panels/ByPrivilege/{Permission}")]
		[HttpGet("/api/Panels")]
		public async Task<ActionResult<GenericPagedResponse<HardwarePanel>>> QueryPanels(
			[FromRoute] PanelClassification? panelType,
			[FromRoute] PanelClass? panelClass,
			[FromRoute] Permissions? permission,
			[FromQuery] QueryPanels request,
			CancellationToken ct = default)
		{
			MainDatabaseContext db = await GetDb();
			HCCustomSession s = await GetAdminSession();
			GenericPagedResponse<HardwarePanel> retVal = new GenericPagedResponse<HardwarePanel>();
			// The permission filter always checks View; a permission given in the route is passed
			// along as an extra argument to FilterActorByPermission.
			IQueryable<HardwarePanel> cus = db.Sites.FilterSoftDeleted()
				.SelectMany(a => a.Panels).FilterSoftDeleted().FilterActorByPermission(s, Permissions.View, permission);
			// When both type and class are given, one combined filter is applied. Otherwise each
			// one that is present is applied alone, and with neither the list is unfiltered.
			if (panelType is not null && panelClass.HasValue)
			{

				cus = cus.WhereIsPanelTypeAndPRSOrODM(panelType.Value, panelClass.Value);
			}
			else
			{
				if (panelType is not null) cus = cus.WhereIsPanelType(panelType.Value); 
				if(panelClass is not null) cus = cus.WherePRSOrODM(panelClass.Value);
			}
			
			// request.Filter is optional; OptionalFilter applies it to the already
			// permission-scoped query.
			var expression = ServiceExtensionHelpers.OptionalFilter(cus, request.Filter);
			// Ordering by Name gives Paginate a stable order, so pages don't overlap or skip rows.
			// AsNoTracking is used because the rows are only serialized.
			retVal.Results = await expression
				.OrderBy(a => a.Name).AsNoTracking()
				.Paginate(this.Request, ct);
			return Ok(retVal);
		}
				

		[HttpGet("/api/Panels/{Id}")]
		[HttpGet("/api/Panels/{Id}/ByPrivilege/{Permission}")]
		public async Task<ActionResult<GenericFindResponse<HardwarePanel>>> FindPanel(
		   [FromRoute] int id,
		   [FromRoute] Permissions? permission
		   )
		{
			MainDatabaseContext db = await GetDb();
			HCCustomSession s = await GetAdminSession();
			HardwarePanel? record = await db.Sites.FilterSoftDeleted()
				.SelectMany(a => a.Panels).FilterSoftDeleted()
				.FilterActorByPermission(s, Permissions.View, permission)
				.Where(a => a.Id == id).FirstOrDefaultAsync();
			// A missing, soft-deleted or unpermitted panel all end up here as 404 with the id,
			// because the filters run before the Id match.
			if (record == null) return NotFound(id);
			// When the panel is fetched by privilege, the result is a new GenericPanel that
			// carries only name, description, ids, model and the integrated-motion flag, not the
			// full panel record.
			if (permission.HasValue)
			{
				record = new GenericPanel()
				{
					Name = record.Name,
					Description = record.Description,
					SiteId = record.SiteId,
					Id = record.Id,
					CustomerId = record.CustomerId,
					PartitionId = record.PartitionId,
					PanelModel= record.PanelModel,
					IntegratedMotionEnabled = record.IntegratedMotionEnabled,
				};
				return Ok(new GenericFindResponse<HardwarePanel>(record));
			}
			// The response is typed to the concrete subtype, so a DoorPanel or ElevatorPanel goes
			// out as that type rather than as the HardwarePanel base.
			if (record is ElevatorPanel) return Ok(new GenericFindResponse<ElevatorPanel>(record as ElevatorPanel));
			if (record is DoorPanel) return Ok(new GenericFindResponse<DoorPanel>(record as DoorPanel));
			return Ok(new GenericFindResponse<HardwarePanel>(record));
		}

		[HttpGet("/api/Panels/{Id}/FloorMap")]
		public async Task<ActionResult<GenericFindResponse<ElevatorRelayMap>>> FindElevatorFloorMap(
		   [FromRoute] int id)
		{
			MainDatabaseContext db = await GetDb();
			HCCustomSession s = await GetAdminSession();
			// OfType limits the match to elevator panels, so an existing panel of another type
			// gives null and a 404, as does an elevator panel whose ElevatorRelayMap is null.
			ElevatorRelayMap? record = await db.Sites.FilterSoftDeleted()
				.SelectMany(a => a.Panels.FilterSoftDeleted()).OfType<ElevatorPanel>()
				.FilterActorByPermission(s, Permissions.View)
				.Where(a => a.Id == id).Select(a => a.ElevatorRelayMap).FirstOrDefaultAsync();
			if (record == null) return NotFound(id);
			return Ok(new GenericFindResponse<ElevatorRelayMap>(record));
		}

		/// <summary>
		/// The response's element type depends on the branch taken below (PRS, ODM or IO input
		/// configuration), so callers must handle several result shapes.
		/// </summary>
		[HttpGet("/api/Panels/{Id}/Inputs")]
		[HttpGet("/api/Panels/{Id}/Inputs/ByPrivilege/{Permission}")]
		public async Task<ActionResult<QueryPanelInputsResponse<PanelInputConfiguration>>> QueryPanelInputs(
			[FromRoute] int id,
			[FromRoute] Permissions? permission,
			[FromQuery] QueryPanelInputs request)
		{
			MainDatabaseContext db = await GetDb();
			HCCustomSession s = await GetAdminSession();
			HardwarePanel? panel = await db.Sites.FilterSoftDeleted()
				.SelectMany(a => a.Panels).FilterActorByPermission(s, Permissions.View, permission).FilterSoftDeleted()
				.Where(a => a.Id == id).FirstOrDefaultAsync();
			// Unlike FindPanel, a missing or unpermitted panel gives a validation error instead of
			// NotFound.
			if (panel == null) return await ReturnValidationError(request, new ValidationResult(Validation.PanelNotFound));

			IPanelModel panelModel =  await _panelModelManager.FindPanelModel(panel.PanelModel); 
			// Door, elevator and Schlage gateway panels share this branch; only the PRS check
			// separates the two tables read.
			if ( panel is DoorPanel ||
				panel is ElevatorPanel 
				|| panel is SchlageGateway)
			{
				if (panel.Is().PRS())
				{
					// PRS rows whose InputUsageVal equals 255 are left out. The OnAction and
					// OffAction navigations are loaded so each input goes out with its actions.
					int _ignoreType = 255;

					var inputs = await db.PRSInputConfigurationItems
						.Where(a => a.ParentPanelId == panel.Id && a.InputUsageVal != _ignoreType)
						.OptionalFilter(request.Filter)
						.Include(a => a.OnAction).Include(a => a.OffAction)
						.OrderBy(a => a.IndexOnPanel).ToListAsync();
					return Ok(new QueryPanelInputsResponse<PRSInputConfiguration>() { Results = inputs.ToList() });
				}
				else
				{
					// ODM rows are kept only when InputUsageVal is below 15 and IndexOnPanel is
					// above 0. For example, a row with usage 14 at index 3 is kept, while usage
					// 15, or index 0 with any usage, is dropped.
					int _cutOff = 15;
					var inputs = await db.ODMInputConfigurationItems
						.OptionalFilter(request.Filter)
						.Where(a => a.ParentPanelId == panel.Id && a.InputUsageVal < _cutOff && a.IndexOnPanel > 0)
						.OrderBy(a => a.IndexOnPanel).ToListAsync();
					return Ok(new QueryPanelInputsResponse<ODMInputConfiguration>() { Results = inputs.ToList() });
				}
			}
			// IO panels use no usage or index cutoff, so every input row of the panel is returned,
			// in IndexOnPanel order.
			if (panel is IOPanel) { 
				if(panel.Is().PRS()) {
					var inputs = await db.PRSInputConfigurationItems
							.Include(a => a.OnAction).Include(a => a.OffAction)
							.Where(a => a.ParentPanelId == panel.Id)
							.OptionalFilter(request.Filter)
							.OrderBy(a => a.IndexOnPanel).ToListAsync();
					return Ok(new QueryPanelInputsResponse<PRSInputConfiguration>() { Results = inputs.ToList() });
				}
				else
				{
					// Non-PRS IO panels read IOInputConfigurationItems, with no actions included.
					var inputs = await db.IOInputConfigurationItems
							.Where(a => a.ParentPanelId == panel.Id)
							.OptionalFilter(request.Filter)
							.OrderBy(a => a.IndexOnPanel).ToListAsync();
					return Ok(new QueryPanelInputsResponse<IOInputConfiguration>() { Results = inputs.ToList() });
				}				
			}
			// Any other panel type gives a 200 with a new response object whose Results is never
			// assigned here.
			return Ok(new QueryPanelInputsResponse<ODMInputConfiguration>());
		}


	}//c
}//ns
