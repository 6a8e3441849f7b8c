/*
 * Serves the mobile app's signed-in card holder: it lists the doors, partitions and elevators that
 * holder may use, sends the holder's card credential to a panel, and creates visitor access links.
 * Each action first resolves the tenant database and the caller's card and returns 401 when no
 * card is found. Every query then splits on the user's master flag: masters are scoped by their
 * partitions, other users by the readers and floors of their enabled, undeleted access privilege
 * groups. The two private lookups apply that same split to a single reader or elevator, and the
 * pulse and visitor-pass actions rely on them for permission.
 */
using System.ComponentModel.DataAnnotations;
using System.Globalization;

using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Query;

using ProtectorNet.ACE.Server;
using ProtectorNet.BiDirectionalLink;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.NCE;
using ProtectorNet.Notifications;
using ProtectorNet.WebServices;

using LinqKit;

namespace ProtectorNet.WebAPI.UserControllers.UserDoorsService
{
    /// <summary>
    /// Every action declares a route that starts with "/", which ASP.NET Core treats as absolute,
    /// so the "[controller]" prefix is not part of any of these URLs; all of them require the
    /// "user-access" authentication scheme.
    /// </summary>
    [Route("[controller]")]
    [Microsoft.AspNetCore.Authorization.Authorize(AuthenticationSchemes = "user-access")]
    public class UserDoorsService :UserServiceBase
    {
        /// <summary>
        /// Link used only by the two pulse actions to send a card's site code and number to a
        /// panel.
        /// </summary>
        private readonly IWebServerLink _webLink;
        /// <summary>
        /// Receives the "USER_APP_ACTION" notifications raised when a visitor pass is created.
        /// </summary>
        private readonly INotificationProcessor _notificationProcessor;


        #region Constructor

        /// <summary>
        /// The base class gets the tenant, database, linking and admin-activity dependencies, and
        /// this class keeps only the web link and the notification processor.
        /// </summary>
        public UserDoorsService(IMultiTenantConfigurationManager multiTenantConfigurationManager, ITenantDatabaseLocator dbLocator, ILinkingManager linkingManager, IWebServerLink webServerLink, AdminActivity.IAdminActivityFactory adminActivityFactory, INotificationProcessor notificationProcessor)
            : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory)
        {
            _webLink = webServerLink;
            _notificationProcessor = notificationProcessor;
        }


        #endregion

        #region Get Services

        /// <summary>
        /// Reports as the text "true" or "false", not as a JSON boolean, whether the caller's
        /// mobile credential has the visitor access link flag set.
        /// </summary>
        [HttpGet("/api/Mobile/VisitorPassPerm")]
        public async Task<ActionResult> HasVisitorPass()
        {
            var db = await GetDb();
            var card = await GetUserCard(db);
            if (card == null)
                return Unauthorized();

            return card.MobileCredential.HasVisitorAccessLink ? Ok("true") : Ok("false");
        }

        /// <summary>
        /// Lists the id and name of each undeleted partition linked to the caller's user, whether
        /// or not the user is a master.
        /// </summary>
        [HttpGet("/api/Mobile/Partitions")]
        public async Task<ActionResult> QueryPartitions()
        {
            var db = await GetDb();
            var card = await GetUserCard(db);
            if (card == null)
                return Unauthorized();

            // Starts from the caller's own card row so the soft-delete filters on card and user
            // apply, then flattens the user's partition links and loads each linked partition for
            // its name.
            var partitions = await db.Cards.FilterSoftDeleted().Where(e => e.Id == card.Id).FilterSoftDeleted().Select(e => e.User)
                 .FilterSoftDeleted().SelectMany(e => e.Partitions).Include(e => e.Partition).ToListAsync();

            if (partitions == null || partitions.Count() < 0)
                return ReturnNotFoundError("Not Found", partitions);

            // Each user-partition link becomes one template of the partition name and id, in query
            // order.
            List<PartitionTemplate> partitionTemplates = new();

            foreach (var partition in partitions)
            {
                partitionTemplates.Add(new PartitionTemplate(partition.Partition.Name, partition.PartitionId));
            }

            return new OkObjectResult(partitionTemplates);
        }

        /// <summary>
        /// Returns the readers the caller may use, grouped into one entry per site, with the site
        /// name and partition details taken from the sites table.
        /// </summary>
        [Microsoft.AspNetCore.Mvc.HttpGet("/api/Mobile/Doors")]
        public async Task<ActionResult> QuerySiteDoors()
        {
            var db = await GetDb();
            var card = await GetUserCard(db);
            if (card == null)
                return Unauthorized();

            IQueryable<Reader> groupedByReaders;

            // Master users see every undeleted reader whose panel has at least one door and sits
            // in one of their partitions. Other users see only readers reached through their
            // enabled access privilege groups.
            if (card.User.IsMaster)
                groupedByReaders = db.Readers.FilterSoftDeleted().Include(e => e.ParentPanel).ThenInclude(e => e.Partition)
                    .Where(e => e.ParentPanel.Doors.Count() > 0 && card.User.Partitions.Select(x => x.PartitionId).Contains(e.ParentPanel.PartitionId));
            else
                groupedByReaders = db.Cards.FilterSoftDeleted().Where(e => e.Id == card.Id)
                .Select(e => e.User).FilterSoftDeleted().SelectMany(e => e.AccessPrivillegeGroups).Select(e => e.AccessPrivilegeGroup).Where(e => !e.Disabled)
                .FilterSoftDeleted().SelectMany(e => e.ReadersAssigned).Where(e => e.Reader.DeletedOn == null)
                .Select(e => e.Reader);

            // The visitor flag is read once per request; each reader template then gets 0 when it
            // is true and 1 when it is false.
            var visitorAccess = await db.MobileCredentials.Where(a => a.CardId == card.Id).Select(a => a.HasVisitorAccessLink).FirstOrDefaultAsync();

            // Collects the distinct site ids of the visible readers so that only those sites are
            // loaded, for example readers at sites 4, 4 and 7 give the list [4, 7].
            var siteIds = new List<int>();

            foreach (var def in groupedByReaders.Select(a => new { a.Id, a.Name, a.ParentPanel.SiteId }).ToList())
            {
                if (!siteIds.Contains(def.SiteId))
                {
                    siteIds.Add(def.SiteId);
                }
            }

            // The in-memory id list used in Contains becomes an IN filter in SQL, and soft-deleted
            // sites are dropped here.
            var holderList = await db.Sites.FilterSoftDeleted().Where(a => siteIds.Contains(a.Id))
                .Select(a => new SiteAndDeployment(a.Id, a.Name, a.PartitionId, a.Partition.Name)).ToListAsync();

            // This enumerates groupedByReaders a second time, so the reader query runs again in
            // the database, now projected into templates.
            var readerList = await groupedByReaders.Select(a => new ReaderTemplate(a.Name, a.ParentPanel.Site.Name, a.Id,
              a.ParentPanel.SiteId, visitorAccess ? 0 : 1, a.ParentPanel.PartitionId)).ToListAsync();

            List<SiteAndReaderTemplate> returnableList = new();

            // Groups readers by site in arrival order: the first reader of a site creates its
            // entry and later readers of that site are appended, so readers at sites 4, 7, 4 give
            // two entries, site 4 holding two readers.
            foreach (var readerData in readerList)
            {
                var siteAndReader = returnableList.FirstOrDefault(a => a.SiteId == readerData.ParentPanelSiteId);

                if (siteAndReader != null)
                {
                    siteAndReader.Readers.Add(readerData);
                }
                else
                {
                    // The site name comes from the loaded site row matched by site id, and the
                    // partition name from the first loaded site row whose partition matches the
                    // reader's partition.
                    returnableList.Add(new SiteAndReaderTemplate(holderList.FirstOrDefault(a => a.SiteId == readerData.ParentPanelSiteId).SiteName,
                        holderList.FirstOrDefault(a => a.PartitionId == readerData.ParentPartitionId).PartitionName, readerData.ParentPanelSiteId, readerData.ParentPartitionId, readerData));
                }
            }

            return new OkObjectResult(returnableList);
        }

        /// <summary>
        /// Same elevator listing as QueryElevators but limited to panels in the partition given in
        /// the route; route values bind to partitionId without regard to case.
        /// </summary>
        [HttpGet("/api/Mobile/Elevators/{PartitionId}")]
        public async Task<ActionResult> QueryElevatorsByPartition([FromRoute] int partitionId)
        {
            var db = await GetDb();
            var card = await GetUserCard(db);
            List<Elevator> baseQuery = new();
            if (card == null)
                return Unauthorized();

            List<Floor> assignedFloors = new();

            if (card.User.IsMaster)
            {
                // For masters, the floor list is every floor of every elevator whose panel is in
                // the requested partition, reached by going from each floor to its parent elevator
                // and back down to all its floors.
                assignedFloors = await db.Floors.FilterSoftDeleted().Include(e => e.Parent).Select(e => e.Parent).Where(e => e.ParentPanel.PartitionId == partitionId).SelectMany(e => e.Floors).Distinct().ToListAsync();

                // Masters see undeleted elevators whose panel is in the requested partition, that
                // partition is one of theirs, and the panel has at least one elevator.
                baseQuery = await db.Elevators.FilterSoftDeleted().Include(e => e.Reader).Include(e => e.ParentPanel).ThenInclude(e => e.Site).ThenInclude(e => e.Partition).FilterSoftDeleted().Distinct().Where(e => e.ParentPanel.Elevators.Count > 0 && e.ParentPanel.PartitionId == partitionId && card.User.Partitions.Select(x => x.PartitionId).Contains(e.ParentPanel.PartitionId)).ToListAsync();
            }
            else
            {
                // Non-master users get only the floors granted by their enabled access privilege
                // groups.
                assignedFloors = await db.Cards.FilterSoftDeleted().Where(e => e.Id == card.Id).Select(e => e.User).FilterSoftDeleted()
                    .SelectMany(e => e.AccessPrivillegeGroups).Select(e => e.AccessPrivilegeGroup).Where(e => !e.Disabled).FilterSoftDeleted().SelectMany(e => e.FloorsAssigned).Select(e => e.Floor).ToListAsync();


                // The join yields one row per granted floor, for example three granted floors on
                // one elevator give three rows, and Distinct collapses them into one elevator
                // before loading its reader, panel, site and partition.
                baseQuery = await db.Cards.FilterSoftDeleted().Where(e => e.Id == card.Id).Select(e => e.User).FilterSoftDeleted().
                    SelectMany(e => e.AccessPrivillegeGroups).Select(e => e.AccessPrivilegeGroup).Where(e => !e.Disabled).FilterSoftDeleted().SelectMany(e => e.FloorsAssigned)
                    .Join(db.Elevators, e => e.Floor.ParentlId, e => e.Id, (a, e) => e).Include(e => e.Reader).Include(e => e.ParentPanel).ThenInclude(e => e.Site).ThenInclude(e => e.Partition).FilterSoftDeleted().Where(e => e.ParentPanel.PartitionId == partitionId).Distinct().ToListAsync();
            }

            // Replaces each loaded elevator's Floors with only the floors found above for that
            // elevator, so a non-master's list shows only granted floors and a master's shows all
            // floors from the floor query.
            foreach (var item in baseQuery)
            {
                item.Floors = assignedFloors.Where(e => e.ParentlId == item.Id).ToList();
            }

            // Read after the elevators are built so each nested reader template gets 0 when the
            // credential's visitor flag is true and 1 otherwise.
            var visitorAccess = await db.MobileCredentials.Where(a => a.CardId == card.Id).Select(a => a.HasVisitorAccessLink).FirstOrDefaultAsync();

            List<ElevatorTemplate> elevators = new();

            foreach (var elevator in baseQuery)
            {
                List<FloorTemplate> floors = new();
                foreach (var floor in elevator.Floors)
                {
                    floors.Add(new(floor.Id, floor.Name, floor.ParentlId, floor.Parent.Name));
                }

                // Each elevator template nests a reader template for the elevator's reader, a
                // partition template for its panel's partition, and the floor templates built just
                // above.
                elevators.Add(new(elevator.Name, elevator.Id, new(elevator.Reader.Name, elevator.ParentPanel.Site.Name, elevator.Reader.Id,
                 elevator.ParentPanel.SiteId, visitorAccess ? 0 : 1,elevator.ParentPanel.PartitionId), new(elevator.ParentPanel.Partition.Name, elevator.ParentPanel.Partition.Id),
                 floors));
            }

            return new OkObjectResult(elevators);
        }

        /// <summary>
        /// Lists the caller's elevators across all partitions in the same shape as
        /// QueryElevatorsByPartition.
        /// </summary>
        [HttpGet("/api/Mobile/Elevators")]
        public async Task<ActionResult> QueryElevators()
        {
            var db = await GetDb();
            var card = await GetUserCard(db);
            List<Elevator> baseQuery = new();
            List<Floor> assignedFloors = new();
            if (card == null)
                return Unauthorized();

            if (card.User.IsMaster)
            {
                // For masters this floor list has no partition filter; it holds every floor whose
                // parent elevator is reached through an undeleted floor, and the loop below
                // matches floors to elevators by parent id.
                assignedFloors = await db.Floors.FilterSoftDeleted().Include(e => e.Parent).Select(e => e.Parent).SelectMany(e => e.Floors).Distinct().ToListAsync();

                // Masters get every undeleted elevator on a panel in one of their partitions.
                baseQuery = await db.Elevators.FilterSoftDeleted().Include(e => e.Reader).Include(e => e.ParentPanel).ThenInclude(e => e.Site).ThenInclude(e => e.Partition).Where(e => card.User.Partitions.Select(x => x.PartitionId).Contains(e.ParentPanel.PartitionId)).FilterSoftDeleted().Distinct().ToListAsync();
            }
            else
            {
                assignedFloors = await db.Cards.FilterSoftDeleted().Where(e => e.Id == card.Id).Select(e => e.User).FilterSoftDeleted()
                    .SelectMany(e => e.AccessPrivillegeGroups).Select(e => e.AccessPrivilegeGroup).Where(e => !e.Disabled).FilterSoftDeleted().SelectMany(e => e.FloorsAssigned).Select(e => e.Floor).ToListAsync();


                // Same floor-to-elevator join as the partition-scoped action, without the
                // partition filter, with Distinct keeping one row per elevator.
                baseQuery = await db.Cards.FilterSoftDeleted().Where(e => e.Id == card.Id).Select(e => e.User).FilterSoftDeleted().
                    SelectMany(e => e.AccessPrivillegeGroups).Select(e => e.AccessPrivilegeGroup).Where(e => !e.Disabled).FilterSoftDeleted().SelectMany(e => e.FloorsAssigned)
                    .Join(db.Elevators, e => e.Floor.ParentlId, e => e.Id, (a, e) => e).Include(e => e.Reader).Include(e => e.ParentPanel).ThenInclude(e => e.Site).ThenInclude(e => e.Partition).FilterSoftDeleted().Distinct().ToListAsync();
            }

            // Swaps each elevator's floors for those in assignedFloors whose parent id equals the
            // elevator's id.
            foreach (var item in baseQuery)
            {
                item.Floors = assignedFloors.Where(e => e.ParentlId == item.Id).ToList();
            }

            var visitorAccess = await db.MobileCredentials.Where(a => a.CardId == card.Id).Select(a => a.HasVisitorAccessLink).FirstOrDefaultAsync();

            List<ElevatorTemplate> elevators = new();

            foreach (var elevator in baseQuery)
            {
                List<FloorTemplate> floors = new();
                foreach (var floor in elevator.Floors)
                {
                    floors.Add(new(floor.Id, floor.Name, floor.ParentlId, floor.Parent.Name));
                }

                elevators.Add(new(elevator.Name, elevator.Id, new(elevator.Reader.Name, elevator.ParentPanel.Site.Name, elevator.Reader.Id,
                 elevator.ParentPanel.SiteId, visitorAccess ? 0 : 1, elevator.ParentPanel.PartitionId), new(elevator.ParentPanel.Partition.Name, elevator.ParentPanel.Partition.Id),
                 floors));
            }

            return new OkObjectResult(elevators);
        }

        /// <summary>
        /// Door listing limited to one partition: for masters the reader must be in that partition
        /// and the partition must be one of theirs, and sites are also filtered to that partition
        /// before grouping.
        /// </summary>
        [HttpGet("/api/Mobile/Doors/{PartitionId}")]
        public async Task<ActionResult> GetDoorsByPartition([FromRoute] int partitionId)
        {
            var db = await GetDb();
            var card = await GetUserCard(db);
            if (card == null)
                return Unauthorized();

            IQueryable<Reader> groupedByReaders;

            if (card.User.IsMaster)
                groupedByReaders = db.Readers.FilterSoftDeleted().Include(e => e.ParentPanel)
                    .Where(e => e.ParentPanel.Doors.Count() > 0 && e.ParentPanel.PartitionId == partitionId && card.User.Partitions.Select(x => x.PartitionId).Contains(e.ParentPanel.PartitionId));
            else
                groupedByReaders = db.Cards.FilterSoftDeleted().Where(e => e.Id == card.Id)
                .Select(e => e.User).FilterSoftDeleted().SelectMany(e => e.AccessPrivillegeGroups).Select(e => e.AccessPrivilegeGroup).Where(e => !e.Disabled)
                .FilterSoftDeleted().SelectMany(e => e.ReadersAssigned).Where(e => e.Reader.DeletedOn == null)
                .Select(e => e.Reader).Where(e => e.ParentPanel.PartitionId == partitionId);

            var visitorAccess = await db.MobileCredentials.Where(a => a.CardId == card.Id).Select(a => a.HasVisitorAccessLink).FirstOrDefaultAsync();

            var siteIds = new List<int>();

            // Runs the reader query once just to gather the distinct site ids; the projections
            // below run it again.
            foreach (var def in (await groupedByReaders.Select(a => new { a.Id, a.Name, a.ParentPanel.SiteId }).ToListAsync()))
            {
                if (!siteIds.Contains(def.SiteId))
                {
                    siteIds.Add(def.SiteId);
                }
            }

            // Kept as a query here and run later by ToListAsync; sites in other partitions are
            // dropped even if a reader refers to them.
            var siteData = db.Sites.FilterSoftDeleted().Where(a => siteIds.Contains(a.Id) && a.PartitionId == partitionId)
                .Select(a => new SiteAndDeployment(a.Id, a.Name, a.PartitionId,a.Partition.Name));

            // Still a query: the visitor flag is captured as a constant, and nothing runs until
            // the ToListAsync below.
            var reader = groupedByReaders.Select(a => new ReaderTemplate(a.Name, a.ParentPanel.Site.Name, a.Id,
              a.ParentPanel.SiteId, visitorAccess ? 0 : 1,a.ParentPanel.PartitionId));

            var holderList = await siteData.ToListAsync();

            var readerList = await reader.ToListAsync();

            List<SiteAndReaderTemplate> returnableList = new();

            // Builds one entry per site in the order readers arrive, the same way QuerySiteDoors
            // does.
            foreach (var readerData in readerList)
            {
                var siteAndReader = returnableList.FirstOrDefault(a => a.SiteId == readerData.ParentPanelSiteId);

                if (siteAndReader != null)
                {
                    siteAndReader.Readers.Add(readerData);
                }
                else
                {
                    returnableList.Add(new SiteAndReaderTemplate(holderList.FirstOrDefault(a => a.SiteId == readerData.ParentPanelSiteId).SiteName,
                        holderList.FirstOrDefault(a => a.PartitionId == readerData.ParentPartitionId).PartitionName, readerData.ParentPanelSiteId, readerData.ParentPartitionId, readerData));
                }
            }

            return new OkObjectResult(returnableList);
        }

        #endregion

        #region Send Credential

        /// <summary>
        /// Sends the caller's card credential for a reader the caller may use; the route value is
        /// the reader id, and license request filtering is skipped for this action.
        /// </summary>
        [HttpPost("/api/Mobile/Doors/Pulse/{ReaderId}")]
        [IgnoreLicenseRequestFilter]
        public async Task<ActionResult> SendCredentialToPanel([FromRoute]int readerId)
        {
            var db = await GetDb();
            var tenant = await GetTenant();
            var card = await GetUserCard(db);
            if (card == null)
                return Unauthorized();

            // Null here covers both an unknown reader and one the caller has no permission for,
            // and both give the same not-found result.
            var reader = await FindReaderByUserPermission(card, readerId);

            if (reader == null)
                return ReturnNotFoundError("readerId", readerId);

            // Sends the panel's MAC address, the reader's index on that panel, the panel and site
            // ids, and the card's site code and unsigned number; the action returns Result 1 once
            // this call returns.
            _webLink.SendMobileCredential(tenant.Id, 1, reader.ParentPanel.PanelMacAddress, reader.IndexOnPanel, reader.ParentPanel.Id, reader.ParentPanel.SiteId,card.SiteCode, card.UnsignedCardNumber);

            return Ok(new { Result = 1 });
        }

        /// <summary>
        /// The route value is matched against the elevator's reader id, not the elevator id, and
        /// the index sent is that reader's index on its panel.
        /// </summary>
        [HttpPost("/api/Mobile/Elevators/Pulse/{ReaderId}")]
        [IgnoreLicenseRequestFilter]
        public async Task<ActionResult> SendCredentialToElevatorPanel([FromRoute] int readerId)
        {
            var db = await GetDb();
            var tenant = await GetTenant();
            var card = await GetUserCard(db);
            if (card == null)
                return Unauthorized();

            // Null when no permitted elevator has this reader id.
            var elevator = await FindElevatorByUserPermission(card, readerId);

            if (elevator == null)
                return ReturnNotFoundError("readerId", readerId);

            _webLink.SendMobileCredential(tenant.Id, 1, elevator.ParentPanel.PanelMacAddress, elevator.Reader.IndexOnPanel, elevator.ParentPanel.Id, elevator.ParentPanel.SiteId, card.SiteCode, card.UnsignedCardNumber);

            return Ok(new { Result = 1 });
        }

        #endregion

        #region Visitor Pass

        /// <summary>
        /// Creates a visitor link for a reader the caller may use, bounded by optional start and
        /// end dates and a number of uses, and returns the link's new GUID.
        /// </summary>
        [HttpPost("/api/Mobile/VisitorPass")]
        [IgnoreLicenseRequestFilter]
        public async Task<ActionResult> GenerateVisitorLink([FromBody] VisitorLinkRequest request)
        {
            var db = await GetDb();
            var tenant = await GetTenant();
            var card = await GetUserCard(db);
            if (card == null)
                return Unauthorized();

            var reader = await FindReaderByUserPermission(card, request.ReaderId);

            if (reader == null)
                return ReturnNotFoundError("ReaderId", request.ReaderId);

            // Checks that each non-empty date parses before the parse below, so ParseExact cannot
            // throw on bad input.
            if ((!string.IsNullOrEmpty(request.StartDate) && !DateTime.TryParseExact(request.StartDate, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out _))
                || (!string.IsNullOrEmpty(request.EndDate) && !DateTime.TryParseExact(request.EndDate, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out _)))
                return await ReturnValidationError(request, new ValidationResult(ProtectorNet.Lang.Validation.InvalidDate));

            DateTime? startDate = null;

            // Dates must match "dd/MM/yyyy HH:mm:ss" exactly under the invariant culture; any
            // other shape, or an end before the start, gives a validation error. A null or empty
            // value leaves the pass without a start bound.
            if(!string.IsNullOrEmpty(request.StartDate))
                startDate = DateTime.ParseExact(request.StartDate, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture);

            DateTime? endDate = null;

            if(!string.IsNullOrEmpty(request.EndDate))
                endDate = DateTime.ParseExact(request.EndDate, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture);

            // Comparing nullable dates gives false when either side is null, so an open start or
            // end never fails this check; only two dates with the end earlier than the start do.
            if (endDate < startDate)
                return await ReturnValidationError(request, new ValidationResult(ProtectorNet.Lang.Validation.InvalidDate));

            // The link keeps the requested number of uses as given, a fresh random GUID as its
            // identifier, and the permitted reader's id.
            VisitorAccessLink link = new()
            {
                NumOfUses = request.NumOfUses,
                ExpiresOn = endDate,
                StartedOn = startDate,
                Identifier = Guid.NewGuid(),
                ReaderId = reader.Id
            };

            // The link is added through the card's tracked mobile credential, so the
            // SaveChangesAsync below inserts it.
            card.MobileCredential.VisitorAccessLinks.Add(link);

            // Takes the first door with this reader on either side; with no such door the
            // notification is built with a null door.
            var door = await db.Doors.Where(e => e.InsideReaderId == reader.Id || e.OutsideReaderId == reader.Id).FirstOrDefaultAsync();

            // The notification carries the card's customer, the reader's partition, both UTC and
            // local time, the reader, user, panel and door, and the number of uses under
            // "CREATED_VISITOR_PASS".
            var notification = NotificationHelpers.CreateNotification(card.CustomerId, reader.ParentPanel.PartitionId, DateTime.UtcNow, DateTime.Now, "USER_APP_ACTION").AddReader(reader).AddUser(card.User, card).AddPanel(reader.ParentPanel).AddDoor(door).WithStateVal("CREATED_VISITOR_PASS", request.NumOfUses);

            // The notification is processed before the save, so if Process throws, the link is
            // never stored and no identifier is returned.
            await _notificationProcessor.Process(tenant.Id, notification.Finalize());

            await db.SaveChangesAsync();

            // The returned GUID is the value the link is stored and identified by.
            return Ok(link.Identifier);
        }

        /// <summary>
        /// Visitor-link creation for an elevator, where request.ReaderId is the elevator's reader
        /// id; date handling and the order of notify then save match GenerateVisitorLink.
        /// </summary>
        [HttpPost("/api/Mobile/Elevator/VisitorPass")]
        [IgnoreLicenseRequestFilter]
        public async Task<ActionResult> GenerateElevatorVisitorLink([FromBody] VisitorLinkRequest request)
        {
            var db = await GetDb();
            var tenant = await GetTenant();
            var card = await GetUserCard(db);
            if (card == null)
                return Unauthorized();

            // The elevator found here supplies the reader stored on the link and the panel used in
            // the notification.
            var readerAssignment = await FindElevatorByUserPermission(card, request.ReaderId);
            
            if (readerAssignment == null)
                return ReturnNotFoundError("ReaderId", request.ReaderId);

            if ((!string.IsNullOrEmpty(request.StartDate) && !DateTime.TryParseExact(request.StartDate, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out _))
                || (!string.IsNullOrEmpty(request.EndDate) && !DateTime.TryParseExact(request.EndDate, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out _)))
                return await ReturnValidationError(request, new ValidationResult(ProtectorNet.Lang.Validation.InvalidDate));

            DateTime? startDate = null;

            if(!string.IsNullOrEmpty(request.StartDate))
                startDate = DateTime.ParseExact(request.StartDate, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture);

            DateTime? endDate = null;

            if(!string.IsNullOrEmpty(request.EndDate))
                endDate = DateTime.ParseExact(request.EndDate, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture);

            if (endDate < startDate)
                return await ReturnValidationError(request, new ValidationResult(ProtectorNet.Lang.Validation.InvalidDate));

            // The link stores the elevator's reader id, not the elevator id.
            VisitorAccessLink link = new()
            {
                NumOfUses = request.NumOfUses,
                ExpiresOn = endDate,
                StartedOn = startDate,
                Identifier = Guid.NewGuid(),
                ReaderId = readerAssignment.Reader.Id
            };

            card.MobileCredential.VisitorAccessLinks.Add(link);

            // Queries the elevator again by its reader id only to attach it to the notification.
            var elevator = await db.Elevators.Where(e => e.ReaderId == readerAssignment.ReaderId).FirstOrDefaultAsync();

            // Same notification as a door pass, with the elevator attached in place of a door and
            // the partition taken from the reader's panel.
            var notification = NotificationHelpers.CreateNotification(card.CustomerId, readerAssignment.Reader.ParentPanel.PartitionId, DateTime.UtcNow, DateTime.Now, "USER_APP_ACTION").AddReader(readerAssignment.Reader).AddUser(card.User, card).AddPanel(readerAssignment.Reader.ParentPanel).AddElevator(elevator).WithStateVal("CREATED_VISITOR_PASS", request.NumOfUses);

            await _notificationProcessor.Process(tenant.Id, notification.Finalize());

            // Only this save stores the new link, after the notification has been processed.
            await db.SaveChangesAsync();

            return Ok(link.Identifier);
        }


        #endregion

        #region Private Methods

        /// <summary>
        /// Returns the reader only when this card's user may use it, otherwise null. Masters may
        /// use any undeleted reader on an undeleted panel in their partitions; other users only
        /// readers granted by their enabled access privilege groups.
        /// </summary>
        private async Task<Reader> FindReaderByUserPermission(Card card, int readerId)
        {
            var db = await GetDb();
            if (card.User.IsMaster)
            {
                // The partition ids come from the user's loaded partition links and become an IN
                // filter in SQL.
                int[] partIds = card.User.Partitions.Select(e => e.PartitionId).ToArray();

                // Starts from undeleted panels in the master's partitions, so a reader on a
                // deleted panel or outside those partitions is not found.
                return await db.Panels.FilterSoftDeleted().Where(e => partIds.Contains(e.PartitionId)).SelectMany(e => e.Readers)
                    .Include(e => e.ParentPanel).FilterSoftDeleted().Where(e => e.Id == readerId).FirstOrDefaultAsync();
            }
            else
            {
                // Joins each granted reader assignment to its reader, drops soft-deleted readers,
                // and requires the reader's panel to be undeleted before matching the id; a reader
                // granted by several groups still yields one result.
                return await db.Users.Where(e => e.Id == card.UserId)
                .SelectMany(e => e.AccessPrivillegeGroups).Select(e => e.AccessPrivilegeGroup).Where(e => !e.Disabled)
                .FilterSoftDeleted().SelectMany(e => e.ReadersAssigned)
                .Join(db.Readers, e => e.ReaderId, e => e.Id, (a, e) => e).Include(e => e.ParentPanel).FilterSoftDeleted().FirstOrDefaultAsync(e => e.Id == readerId && e.ParentPanel.DeletedOn == null);
            }
        }

        /// <summary>
        /// Finds the elevator whose reader has the given id, only if the caller may use it,
        /// otherwise returns null; the elevator's panel and its reader's panel are both loaded for
        /// the callers.
        /// </summary>
        private async Task<Elevator> FindElevatorByUserPermission(Card card, int readerId)
        {
            var db = await GetDb();
            if (card.User.IsMaster)
            {
                // As for readers, a master's scope is the set of partition ids on the user's
                // loaded partition links.
                int[] partIds = card.User.Partitions.Select(e => e.PartitionId).ToArray();

                // Masters match among elevators on undeleted elevator panels in their partitions,
                // and the match is on the elevator's reader id.
                return await db.Panels.OfType<ElevatorPanel>().FilterSoftDeleted().Where(e => partIds.Contains(e.PartitionId)).SelectMany(e => e.Elevators)
                    .Include(e => e.ParentPanel).Include(e => e.Reader).ThenInclude(e => e.ParentPanel).FilterSoftDeleted().Where(e => e.ReaderId == readerId).FirstOrDefaultAsync();
            }
            else
            {
                // A non-master may use an elevator if any one of its floors is granted by an
                // enabled group, and the elevator's reader and that reader's panel must both be
                // undeleted.
                return await db.Users.Where(e => e.Id == card.UserId)
                .SelectMany(e => e.AccessPrivillegeGroups).Select(e => e.AccessPrivilegeGroup).Where(e => !e.Disabled)
                .FilterSoftDeleted().SelectMany(e => e.FloorsAssigned).
                Select(e => e.Floor).Join(db.Elevators, e => e.ParentlId, e => e.Id, (a, e) => e)
                .Include(e => e.Reader).ThenInclude(e => e.ParentPanel).Include(e => e.ParentPanel)
                .FirstOrDefaultAsync(e => e.Reader.DeletedOn == null && e.ReaderId == readerId && e.Reader.ParentPanel.DeletedOn == null);
            }
        }

        #endregion

    }
}
