/*
 * Serves the door and reader HTTP endpoints for one tenant's database: paged door and reader
 * queries, and a live status lookup for a single reader. Door and reader queries first turn an
 * optional panel id from the route into an extra column filter, then hand the request to a
 * predicate builder, a stored procedure or a Wiegand reader query. The results are wrapped in a
 * paged response. The status lookup loads the reader row, then picks its live data from the panel
 * data manager by reader type.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using LinqKit;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.Db.Panels;
using ProtectorNet.Db.ViewObjects;
using ProtectorNet.Db.ViewObjects.Readers;
using ProtectorNet.Db.ViewObjects.ReaderStatus;
using ProtectorNet.Database;
using ProtectorNet.Database.SQL;
using ProtectorNet.Lang;
using ProtectorNet.Licensing;
using ProtectorNet.ModelBinder;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Notifications;
using ProtectorNet.STID.Server.Payloads.Messages;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebAPI.Common.Pagination;
using ProtectorNet.Controllers;
using ProtectorNet.ACE.Server;

namespace ProtectorNet.WebServices.DoorsService
{
    [Authorize(AuthenticationSchemes = "Cookies,apikey")]
    [ServiceDescription("Doors Service", "Manage doors and readers")]
    public partial class DoorsController : SydeRo
    {
        /// <summary>
        /// License state; its Data is passed into the door predicate builder and the wireless
        /// stored-procedure arguments, and the whole director is passed to the Wiegand reader
        /// query.
        /// </summary>
        private readonly ILicenseDirector _licenseDirector;
        private readonly ILicenseManager _licenseManager;
        private readonly MessageGenerator _messageGenerator;
        private readonly ITimeProvider _timeProvider;
        private readonly IDatabaseOperations _databaseOperations;
        private readonly IPanelModelManager _panelModelManager;
        /// <summary>
        /// Source of live per-panel reader collections used by QueryReaderStatus; these values come
        /// from panel communication rather than from the database.
        /// </summary>
        private readonly IPanelDataManager _panelDataManager;
        private readonly IStatusTracker _statusTracker;


        /// <summary>
        /// Tenant configuration, database locator, linking manager, admin activity factory and
        /// privilege cache go to the base class; the rest are kept in fields for the endpoints
        /// below.
        /// </summary>
        public DoorsController(
            IMultiTenantConfigurationManager multiTenantConfigurationManager,
            ITimeProvider timeProvider,
            IDatabaseOperations databaseOperations,
            IPanelModelManager panelModelManager,
            ITenantDatabaseLocator dbLocator,
            ILinkingManager linkingManager,
            ILicenseDirector licenseDirector,
            MessageGenerator messageGenerator,
            ILicenseManager licenseManager,
            IPanelDataManager panelDataManager,
            IAdminActivityFactory adminActivityFactory,
            IPrivilegeCache privilegeCache,
            IStatusTracker statusTracker
            )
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
        }

        [HttpGet("/api/Doors")]
        [HttpGet("/api/Doors/ByPrivilege/{Permission}")]
        [HttpGet("/api/Panels/{PanelId}/Doors")]
        [HttpGet("/api/Panels/{PanelId}/Doors/ByPrivilege/{Permission}")]
        [ServiceReturnType(typeof(GenericPagedResponse<ProtectorNet.Db.Door>))]
        public async Task<ActionResult<GenericPagedResponse<Door>>> QueryDoors(
            [FromRoute]int? panelId,
            [FromRoute]Permissions? permission,
            [FromQuery]QueryDoors request)
        {
            // A panel-scoped route such as /api/Panels/7/Doors becomes one more filter, PanelId
            // Equals "7", appended after any filters the caller sent, so both sets apply together.
            if (panelId.HasValue)
            {
                // Concat throws on a null source, so an absent filter list is replaced with an
                // empty array before appending.
                if (request.Filters == null) request.Filters = new ColeStringFilter[] { };

                request.Filters = request.Filters.Concat(new[] { new ColeStringFilter
                    {
                        Column = nameof(Door.PanelId),
                        Operator = FilterOperators.Equals,
                        Value = panelId.Value.ToString()
                    } }).ToArray();
            }

            // The predicate combines the request's filters, the optional permission from the
            // ByPrivilege routes and the current license data.
            var doorBuilder = CreateQueryDoorPredicateBuilder(request, permission, _licenseDirector.Data);

            var expression = doorBuilder.Compile();
            // The filter is applied to the Doors set of the current tenant's database context, not
            // to a shared database.
            var query = GetCurrentDatabaseContext().Doors.Where(expression);

            // The sorter reads the sort settings from the request; the two Attach calls register
            // the door columns it is given to sort by.
            var sorter = new RequestSortDirector<QueryDoors, ProtectorNet.Db.Door>(request);

            sorter.Attach(x => x.Id);
            sorter.Attach(x => x.PanelDoorNumber);

            // Sorting is applied before paging, so each page is a slice of the already sorted
            // sequence.
            query = sorter.Sort(query);

            // Page and Length from the request pick the slice of the sorted query that is
            // returned.
            return new GenericPagedResponse<ProtectorNet.Db.Door>(query, request.Page, request.Length);
        }

        [HttpGet("/api/Readers")]
        [HttpGet("/api/Readers/ByPrivilege/{Permission}")]
        [HttpGet("/api/{ReaderSource}/Readers/{Permission}")]
        [HttpGet("/api/Panels/{PanelId}/Readers")]
        public async Task<ActionResult<IPagedResultSet<ReaderPanelTypeWrapper>>> QueryReaders(
            [FromRoute] int? panelId,
            [FromRoute] Permissions? permission,
            [FromQuery] QueryReaders request,
            [FromRoute] QueryReaders.ReaderSourceTypes? readerSource)
        {
            // Same panel scoping as in QueryDoors: /api/Panels/7/Readers appends PanelId Equals
            // "7" to the reader filters.
            if (panelId.HasValue)
            {
                if (request.Filters == null) request.Filters = new ColeStringFilter[] { };

                request.Filters = request.Filters.Concat(new[] { new ColeStringFilter
                {
                    // The column name is taken from Door.PanelId, so the filter's column string is
                    // "PanelId" even though it is applied to reader rows.
                    Column = nameof(Door.PanelId),
                    Operator = FilterOperators.Equals,
                    Value = panelId.Value.ToString()
                } }).ToArray();
            }

            // The context is disposed when the method ends, so both branches must finish using it
            // before returning.
            await using var dbContext = GetCurrentDatabaseContext();

            // Only the /api/{ReaderSource}/Readers/{Permission} route binds a reader source; the
            // wireless branch runs only when that value equals the Wireless member, and every
            // other request, including one with no source, takes the Wiegand branch.
            if (readerSource.HasValue && readerSource == Enum.Parse<QueryReaders.ReaderSourceTypes>("Wireless"))
            {
                // Permission, request and license data are bundled into the arguments for the
                // stored procedure, whose name states that license limits are applied inside it.
                var arguments = new QueryReaderWirelessArguments { Permission = permission, Request = request, licenseDirector = _licenseDirector.Data };
                var query = await _databaseOperations.ExecuteStoreProcedure<Reader>(dbContext, StoredProcedures.GetMpAndSRRConfigurationWithLicenseLimitation, arguments);
                // Paging is applied to the rows the stored procedure returned, using the request's
                // Page and Length.
                return Ok(new GenericPagedResponse<Reader>(query, request.Page, request.Length));
            }
            else
            {
                // The Wiegand query is built per request from the panel model manager and the
                // license director, and receives the request with any panel filter already added.
                var wiegandQueryReaders = new QueryReadersWiegand(_panelModelManager, _licenseDirector);

                var queryResult = await wiegandQueryReaders.GetAsync(request);

                // When a permission is given, this filter keeps a reader only when either the reader
                // or its door grants it. A request with no permission, such as /api/Readers or
                // /api/Panels/{PanelId}/Readers, keeps every reader on this path.
                var filteredQueryResult = queryResult.Where(p =>
                {
                    // Null permission lists on either side count as not granting the permission
                    // rather than causing an error.
                    var hasDoorPermission = permission.HasValue && p.DoorPermissions != null && p.DoorPermissions.Contains(permission.Value);
                    var hasReaderPermission = permission.HasValue && p.ReaderPermissions != null && p.ReaderPermissions.Contains(permission.Value);

                    return !permission.HasValue || hasReaderPermission || hasDoorPermission;
                });

                // Filtering runs in memory on the Wiegand results before paging, so page contents
                // and counts reflect only readers that passed the permission check.
                return Ok(new GenericPagedResponse<ReaderPanelTypeWrapper>(filteredQueryResult.AsQueryable(), request.Page, request.Length));
            }
        }

        [HttpGet("/api/Readers/{Id}/Status")]
        public async Task<IActionResult> QueryReaderStatus(
            [FromRoute] int id,
            CancellationToken ct = default)
        {
            // The reader row is read without change tracking; SingleOrDefaultAsync returns null
            // when no row matches and throws if more than one row has this id.
            var dbReader = await GetCurrentDatabaseContext().Readers.AsNoTracking().SingleOrDefaultAsync(d=>d.Id == id, ct);

            // An unknown reader id gives 404, which is kept apart from the not-connected error
            // returned at the end.
            if (dbReader == null)
            {
                return NotFound();
            }

            // Only Prox and STID readers have a live status here; any other reader type reaches
            // the final BadRequest.
            switch (dbReader.ReaderType)
            {
                case ReaderType.Prox:
                    // Prox data is looked up per door, by the reader's panel id and door number.
                    var reader = _panelDataManager.GetProxCollection(dbReader.PanelId, dbReader.DoorNumber);
                    // A null collection means no live data for this door, so the code breaks out
                    // and returns the not-connected error.
                    if (reader != null)
                    {
                        return Ok(new ReaderProxStatus
                        {
                            ReaderId = id,
                            LastSeenTimeUTC = reader.IsAlive() ? reader.GetLastSeenTimeUTC() : null,
                            BadCardReads = reader.GetBadCardReads(),
                            Status = reader.IsAlive() ? ConnectionStatus.Alive : ConnectionStatus.UnknownState,
                            ConfigurationStatus=reader.GetConfigurationStatus(),
                            PanelId=dbReader.PanelId,
                            DoorId = dbReader.DoorId,
                            DoorNumber=dbReader.DoorNumber,
                            ReaderNumber=dbReader.DoorNumber,
                            ReaderName ="Reader "+dbReader.DoorNumber,
                        });
                    }

                    break;
                case ReaderType.STID:
                    // STID data is held per panel, so one collection covers all numbered readers
                    // on that panel.
                    var mp200M = _panelDataManager.GetMP500Collection(dbReader.PanelId);
                    if (mp200M != null)
                    {
                        DateTime? lastSeenTimeUTC = null;
                        // The status object carries numbered fields for readers 1 to 4; the switch
                        // below copies the set matching this reader into the unnumbered fields
                        // that the response reads.
                        var status = mp200M.GetReaderStatuses();
                        ConfigationStatus config = ConfigationStatus.Unknown;
                        // For example, DoorNumber 3 copies Reader3Alive into ReaderAlive, Baud3
                        // into Baud and so on, and takes reader 3's last-seen time and
                        // configuration. A door number outside 1 to 4 copies nothing, leaving
                        // last-seen null, configuration Unknown and the unnumbered fields as
                        // GetReaderStatuses returned them.
                        switch (dbReader.DoorNumber)
                        {
                            case 1:
                                status.ReaderAlive = status.Reader1Alive;
                                status.Reader = status.Reader1;
                                status.InstallerCertificates = status.InstallerCertificates1;
                                status.AccessControlPlugins = status.AccessControlPlugins1;
                                status.GenericPlugins = status.GenericPlugins1;
                                status.LEDMode = status.LEDMode1;
                                status.HandedSecurityKeyLength = status.HandedSecurityKeyLength1;
                                status.BlueTooth = status.BlueTooth1;
                                status.UnlockTime = status.UnlockTime1;
                                status.UnlockToggle = status.UnlockToggle1;
                                status.Baud = status.Baud1;
                                lastSeenTimeUTC = mp200M.GetSTIDLastSeenTimeUtcR1();
                                config = mp200M.GetSTIDR1Config();
                                break;
                            case 2:
                                status.ReaderAlive = status.Reader2Alive;
                                status.Reader = status.Reader2;
                                status.InstallerCertificates = status.InstallerCertificates2;
                                status.AccessControlPlugins = status.AccessControlPlugins2;
                                status.GenericPlugins = status.GenericPlugins2;
                                status.LEDMode = status.LEDMode2;
                                status.HandedSecurityKeyLength = status.HandedSecurityKeyLength2;
                                status.BlueTooth = status.BlueTooth2;
                                status.UnlockTime = status.UnlockTime2;
                                status.UnlockToggle = status.UnlockToggle2;
                                status.Baud = status.Baud2;
                                lastSeenTimeUTC = mp200M.GetSTIDLastSeenTimeUtcR2();
                                config = mp200M.GetSTIDR2Config();
                                break;
                            case 3:
                                status.ReaderAlive = status.Reader3Alive;
                                status.Reader = status.Reader3;
                                status.InstallerCertificates = status.InstallerCertificates3;
                                status.AccessControlPlugins = status.AccessControlPlugins3;
                                status.GenericPlugins = status.GenericPlugins3;
                                status.LEDMode = status.LEDMode3;
                                status.HandedSecurityKeyLength = status.HandedSecurityKeyLength3;
                                status.BlueTooth = status.BlueTooth3;
                                status.UnlockTime = status.UnlockTime3;
                                status.UnlockToggle = status.UnlockToggle3;
                                status.Baud = status.Baud3;
                                lastSeenTimeUTC = mp200M.GetSTIDLastSeenTimeUtcR3();
                                config = mp200M.GetSTIDR3Config();
                                break;
                            case 4:
                                status.ReaderAlive = status.Reader4Alive;
                                status.Reader = status.Reader4;
                                status.InstallerCertificates = status.InstallerCertificates4;
                                status.AccessControlPlugins = status.AccessControlPlugins4;
                                status.GenericPlugins = status.GenericPlugins4;
                                status.LEDMode = status.LEDMode4;
                                status.HandedSecurityKeyLength = status.HandedSecurityKeyLength4;
                                status.BlueTooth = status.BlueTooth4;
                                status.UnlockTime = status.UnlockTime4;
                                status.UnlockToggle = status.UnlockToggle4;
                                status.Baud = status.Baud4;
                                lastSeenTimeUTC = mp200M.GetSTIDLastSeenTimeUtcR4();
                                config = mp200M.GetSTIDR4Config();
                                break;
                        }
                        // As with Prox, last-seen time is sent only when the selected reader is
                        // alive; the settings fields come from the numbered set copied above.
                        return Ok(new ReaderSTIDStatus
                        {
                            ReaderId = id,
                            LastSeenTimeUTC = status.ReaderAlive ? lastSeenTimeUTC : null,
                            Status = status.ReaderAlive ? ConnectionStatus.Alive : ConnectionStatus.UnknownState,
                            Reader = status.Reader,
                            InstallerCertificates = status.InstallerCertificates,
                            AccessControlPlugins = status.AccessControlPlugins,
                            GenericPlugins = status.GenericPlugins,
                            LEDMode = status.LEDMode,
                            HandedSecurityKeyLength = status.HandedSecurityKeyLength,
                            BlueTooth = status.BlueTooth,
                            UnlockTime = status.UnlockTime,
                            UnlockToggle = status.UnlockToggle,
                            Baud = status.Baud,
                            ConfigurationStatus = config,
                            PanelId = dbReader.PanelId,
                            DoorId = dbReader.DoorId,
                            DoorNumber=dbReader.DoorNumber,
                            ReaderNumber=dbReader.DoorNumber,
                            ReaderName = "Reader " + dbReader.DoorNumber,
                        });
                    }

                    break;
            }


            // Reached when the reader type has no live status or its collection was null; both
            // cases report the reader as not connected.
            return BadRequest(ErrorMessage.MakeMessage(ErrorMessage.Messages.READER_NOT_CONNECTED));
        }
    }
}
