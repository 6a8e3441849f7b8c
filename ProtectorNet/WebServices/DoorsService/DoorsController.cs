/*
 * Serves one door by id over HTTP for the current tenant's database. The constructor only stores
 * injected services for the other parts of this partial controller; FindDoor uses just the
 * database context and admin session from the base class. FindDoor walks sites to panels to doors,
 * keeps what the session may view and what FilterSoftDeleted passes, and then shapes the result by
 * door subtype. Door readers are filled in before return, monitored doors get their input in a
 * second query, and unmanaged doors are returned as found.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

using ProtectorNet.ACE.Server;
using ProtectorNet.AdminActivity;
using ProtectorNet.Assa.Session.Abstract;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CacheTools;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Database.SQL;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.Licensing;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Notifications;
using ProtectorNet.Obsidian.Kaba;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.WebAPI;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;


using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;

namespace ProtectorNet.WebServices.DoorsService
{
	[Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
	public partial class DoorsController : SydeRo
	{
		/// <summary>
		/// Most of these services are not used in FindDoor; they are kept for the other parts of
		/// this partial controller.
		/// </summary>
		private readonly ILicenseDirector _licenseDirector;
		private readonly ILicenseManager _licenseManager;
		private readonly MessageGenerator _messageGenerator;
		private readonly ITimeProvider _timeProvider;
		private readonly IDatabaseOperations _databaseOperations;
		private readonly IPanelModelManager _panelModelManager;
		private readonly IPanelDataManager _panelDataManager;
		private readonly IStatusTracker _statusTracker;
		private readonly IDSRAccessPointLink _dsrAccessPointLink;
		private readonly IKabaServer _kabaServer;
		private readonly ITenantCacheClient _cacheClient;
		private readonly IDeviceFeatureCache _deviceFeatureCache;
		private readonly PanelActionValidator _panelActionValidator;
		private readonly ILicenseCalculator _licenseCalculator;


		/// <summary>
		/// Tenant database lookup, linking, admin activity and privilege cache go to SydeRo;
		/// everything else is stored in fields here.
		/// </summary>
		public DoorsController(IMultiTenantConfigurationManager multiTenantConfigurationManager, ITimeProvider timeProvider, IDatabaseOperations databaseOperations,
			 IPanelModelManager panelModelManager, ITenantDatabaseLocator dbLocator, ILinkingManager linkingManager, ILicenseDirector licenseDirector, MessageGenerator messageGenerator,
			 ILicenseManager licenseManager, IPanelDataManager panelDataManager, IAdminActivityFactory adminActivityFactory, IPrivilegeCache privilegeCache, IStatusTracker statusTracker,
			 IDSRAccessPointLink dsrAccessPointLink, IKabaServer kabaServer, ITenantCacheClient cacheClient, IDeviceFeatureCache deviceFeatureCache,
			 PanelActionValidator panelActionValidator, ILicenseCalculator licenseCalculator)
			: base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
		{
			_messageGenerator = messageGenerator;
			_licenseManager = licenseManager;
			_licenseDirector = licenseDirector;
			_timeProvider = timeProvider;
			_databaseOperations = databaseOperations;
			_panelModelManager = panelModelManager;
			_panelDataManager = panelDataManager;
			_statusTracker = statusTracker;
			_dsrAccessPointLink = dsrAccessPointLink;
			_kabaServer = kabaServer;
			_cacheClient = cacheClient;
			_deviceFeatureCache = deviceFeatureCache;
			_panelActionValidator = panelActionValidator;
			_licenseCalculator = licenseCalculator;
		}

		/// <summary>
		/// A missing door, one hidden by permission and one filtered out as soft-deleted all give
		/// the same 404.
		/// </summary>
		[HttpGet("/api/Doors/{id}")]
		public async Task<ActionResult<GenericFindResponse<DoorBase>>> FindDoor([FromRoute] int id)
		{
			using MainDatabaseContext db = await GetDb();

			// The session is fetched before the query because the permission filter in the query
			// takes it.
			DoorBase? record;
			HCCustomSession session = await GetAdminSession();

			// Each Include chain starts at Site and names one action of one reader: the reader
			// action plus timed actions 0 to 4, for both the inside and outside reader.
			// FilterSoftDeleted is applied three times, once each to sites, panels and doors, so a
			// door under a soft-deleted site or panel is not found. The id test comes last, after
			// the permission filter on viewBuilding.
			record = await db.Sites
						.FilterSoftDeleted()
						.Include(a => a.Panels).ThenInclude(a => a.Doors).ThenInclude(a => a.InsideReader.ReaderAction)
						.Include(a => a.Panels).ThenInclude(a => a.Doors).ThenInclude(a => a.InsideReader.ReaderTSAction0)
						.Include(a => a.Panels).ThenInclude(a => a.Doors).ThenInclude(a => a.InsideReader.ReaderTSAction1)
						.Include(a => a.Panels).ThenInclude(a => a.Doors).ThenInclude(a => a.InsideReader.ReaderTSAction2)
						.Include(a => a.Panels).ThenInclude(a => a.Doors).ThenInclude(a => a.InsideReader.ReaderTSAction3)
						.Include(a => a.Panels).ThenInclude(a => a.Doors).ThenInclude(a => a.InsideReader.ReaderTSAction4)
						.Include(a => a.Panels).ThenInclude(a => a.Doors).ThenInclude(a => a.OutsideReader.ReaderAction)
						.Include(a => a.Panels).ThenInclude(a => a.Doors).ThenInclude(a => a.OutsideReader.ReaderTSAction0)
						.Include(a => a.Panels).ThenInclude(a => a.Doors).ThenInclude(a => a.OutsideReader.ReaderTSAction1)
						.Include(a => a.Panels).ThenInclude(a => a.Doors).ThenInclude(a => a.OutsideReader.ReaderTSAction2)
						.Include(a => a.Panels).ThenInclude(a => a.Doors).ThenInclude(a => a.OutsideReader.ReaderTSAction3)
						.Include(a => a.Panels).ThenInclude(a => a.Doors).ThenInclude(a => a.OutsideReader.ReaderTSAction4)
						.SelectMany(a => a.Panels)
						.FilterSoftDeleted()
						.SelectMany(a => a.Doors)
						.FilterDevicesByPermission<DoorBase, HardwarePanel>(session, Permissions.View_Doors)
						.FilterSoftDeleted()
						.Where(a => a.Id == id)
						.FirstOrDefaultAsync();

			// The 404 body carries the requested id.
			if (record == null)
				return new NotFoundObjectResult(id);

			// Each subtype test returns, so at most one branch runs.
			if (record is Door)
			{
				var doorRecord = record as Door;
				// A missing reader, or one with DeletedOn set, becomes an empty Reader. Callers
				// then never get a null or deleted reader on a Door. Nothing in this method saves
				// the change.
				if (doorRecord!.InsideReader == null || doorRecord!.InsideReader.DeletedOn.HasValue)
					doorRecord!.InsideReader = new Reader();

				// After both replacements, each reader takes its AreaId from the door's side, so
				// the door's InsideAreaId and OutsideAreaId win over what was stored on the
				// reader.
				if (doorRecord!.OutsideReader == null || doorRecord!.OutsideReader.DeletedOn.HasValue)
					doorRecord!.OutsideReader = new Reader();

				(doorRecord!.InsideReader!.AreaId) = doorRecord.InsideAreaId;
				(doorRecord!.OutsideReader!.AreaId) = doorRecord.OutsideAreaId;
				// The response is typed as Door, not DoorBase.
				return new OkObjectResult(new GenericFindResponse<Door>(doorRecord));
			}

			if (record is MonitoredDoor)
			{
				var monitoredDoor = record as MonitoredDoor;
				// This second query runs only after the first has finished on the same context. If
				// no IOInputConfiguration matches InputId, Input is set to null.
				monitoredDoor!.Input = await db.InputConfigurationItems.OfType<IOInputConfiguration>().Where(a => a.Id == monitoredDoor.InputId).FirstOrDefaultAsync();
				return new OkObjectResult(new GenericFindResponse<MonitoredDoor>(monitoredDoor));
			}

			// An unmanaged door gets no extra loading.
			if (record is UnmanagedDoor)
			{
				var unmanagedDoor = record as UnmanagedDoor;
				return new OkObjectResult(new GenericFindResponse<UnmanagedDoor>(unmanagedDoor!));
			}

			// Any other DoorBase subtype gives a validation error with DoorNotFound instead of a
			// 404.
			return await ReturnValidationError(id, new ValidationResult(Validation.DoorNotFound));
		}
	}
}
