/*
 * Serves the HTTP endpoints a badge editor uses for card templates, template images, cards, and
 * the users and custom fields that fill them. Each action opens the tenant database through the
 * base class, gets the admin session, and narrows queries by customer, partition permission and
 * soft-delete state before returning a paged, find, add, update or delete response. Inline base64
 * images are decoded, hashed and matched against existing PhotoBadgeImage rows by looking for the
 * hash inside their Src. A new image gets its row saved first so its database Id can name the file
 * written under the tenant's CardTemplate upload folder. Template writes replace their image and
 * text rows wholesale, and front and back templates are paired through a shared Hash value.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.ACE.Server;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Storage;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebServices;
using ProtectorNet.WebServices.CustomFieldsService;
using SkiaSharp;
using System;
using System.Buffers;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;

namespace ProtectorNet.WebAPI.Controllers.PhotoBadgeService
{
    /// <summary>
    /// A caller must authenticate under one of these three schemes to reach any action; finer
    /// permission checks are applied inside each query rather than by attributes.
    /// </summary>
    [Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
    public class PhotoBadgeController: SydeRo
    {
        /// <summary>
        /// Resolves per-tenant upload folders; every file read, write and delete here goes through
        /// the CardTemplate upload path for the session's tenant.
        /// </summary>
        private readonly IPathLocator _pathLocator;
        /// <summary>
        /// Only QueryUsers uses this, to look up cardholder profile picture paths.
        /// </summary>
        private readonly IFileStorage _fileStorage;
        /// <summary>
        /// Built in the constructor rather than injected; it supplies the image hash, writes stored
        /// image files and removes them.
        /// </summary>
        private PBImageHelper _pbImageHelper;

        /// <summary>
        /// Passes the shared dependencies to the base class and keeps the path locator, file
        /// storage and image helper for the image endpoints.
        /// </summary>
        public PhotoBadgeController(
            ProtectorNet.CommonActors.IMultiTenantConfigurationManager multiTenantConfigurationManager,
            ITenantDatabaseLocator dbLocator,
            ILinkingManager linkingManager,
            IAdminActivityFactory adminActivityFactory,
            IPathLocator pathLocator,
            IPrivilegeCache privilegeCache,
            IFileStorage fileStorage)
            : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
        {
            _pathLocator = pathLocator;
            _pbImageHelper = new PBImageHelper();
            _fileStorage = fileStorage;
        }

        #region Queries
        /// <summary>
        /// Full template list with images and texts loaded; AsSplitQuery sends one SQL query per
        /// Include, so the two collections are not joined into one multiplied row set.
        /// </summary>
        [HttpGet("/api/PBTemplates")]
        public async Task<ActionResult<GenericPagedResponse<PhotoBadgeTemplate>>> QueryTemplates(
            [FromQuery] GenericPagedRequest<PhotoBadgeTemplate> request,
            CancellationToken ct = default)
        {

            using var db = await GetDb().ConfigureAwait(false);
            var session = await GetAdminSession().ConfigureAwait(false);

            // The permission filter runs first, then soft-deleted rows are dropped, then the
            // caller's optional filter is applied.
            var query = db.PhotoBadgeTemplates
                .AsSplitQuery()
                .Include(e => e.Images)
                .Include(e => e.Texts)
                .FilterActorByPermission(session, Permissions.View_CardTemplates)
                .FilterSoftDeleted()
                .OptionalFilter(request.Filter);

            // Name ascending is passed as the ordering definition to the shared paging helper,
            // which builds the page from the query.
            var response = await DefaultPagedResponse(query, request,
                    new OrderByDefinition(OrderByDirection.Asc, "Name"))
                .ConfigureAwait(false);
            return new OkObjectResult(response);
        }

        /// <summary>
        /// Lighter template list without images or texts, with optional narrowing from the route:
        /// position is compared with FrontOrBack, partition is either "all" or a numeric partition
        /// id, and type "Portrait" or "Landscape" picks the orientation while any other type value
        /// adds no orientation condition. For example /api/PBTemplates/all/Back/7/Landscape returns
        /// permitted, non-deleted Back templates in partition 7 whose Portrait is false.
        /// /api/PBTemplates/all and /api/CardTemplates return the unnarrowed list.
        /// </summary>
        [HttpGet("/api/PBTemplates/all")]
        [HttpGet("/api/PBTemplates/all/{position}/{partition}")]
        [HttpGet("/api/PBTemplates/all/{position}/{partition}/{type}")]
        [HttpGet("/api/CardTemplates")]
        public async Task<ActionResult<GenericPagedResponse<PhotoBadgeTemplate>>> QueryTemplatesMin(
            [FromQuery] GenericPagedRequest<PhotoBadgeTemplate> request,
            string position,
            string partition,
            string type,
            CancellationToken ct = default)
        {

            using var db = await GetDb().ConfigureAwait(false);
            var session = await GetAdminSession().ConfigureAwait(false);
            IQueryable<PhotoBadgeTemplate> query;

            // A null position means the route had no segments, so partition and type are not
            // looked at.
            if (position is not null)
            {
                // The literal "all" drops the partition condition and keeps only the side and
                // orientation checks.
                if (partition == "all")
                {
                    if (type is not null)
                    {
                        if (type == "Portrait")
                            query = db.PhotoBadgeTemplates.AsQueryable()
                            .FilterActorByPermission(session, Permissions.View_CardTemplates)
                            .FilterSoftDeleted()
                            .Where(e => e.FrontOrBack == position && e.Portrait == true)
                            .OptionalFilter(request.Filter);
                        else if (type == "Landscape")
                            query = db.PhotoBadgeTemplates.AsQueryable()
                            .FilterActorByPermission(session, Permissions.View_CardTemplates)
                            .FilterSoftDeleted()
                            .Where(e => e.FrontOrBack == position && e.Portrait == false)
                            .OptionalFilter(request.Filter);
                        else
                            query = db.PhotoBadgeTemplates.AsQueryable()
                            .FilterActorByPermission(session, Permissions.View_CardTemplates)
                            .FilterSoftDeleted()
                            .Where(e => e.FrontOrBack == position)
                            .OptionalFilter(request.Filter);
                    }
                    else
                        query = db.PhotoBadgeTemplates.AsQueryable()
                       .FilterActorByPermission(session, Permissions.View_CardTemplates)
                       .FilterSoftDeleted()
                       .Where(e => e.FrontOrBack == position)
                       .OptionalFilter(request.Filter);
                }
                else
                {
                    // Here partition must parse as an integer; int.Parse is evaluated while the
                    // query is built, so a value such as "abc" throws a FormatException instead of
                    // giving an empty page.
                    if (type is not null)
                    {
                        if (type == "Portrait")
                            query = db.PhotoBadgeTemplates.AsQueryable()
                            .FilterActorByPermission(session, Permissions.View_CardTemplates)
                            .FilterSoftDeleted()
                            .Where(e => e.FrontOrBack == position & e.PartitionId == int.Parse(partition) && e.Portrait == true)
                            .OptionalFilter(request.Filter);
                        else if (type == "Landscape")
                            query = db.PhotoBadgeTemplates.AsQueryable()
                            .FilterActorByPermission(session, Permissions.View_CardTemplates)
                            .FilterSoftDeleted()
                            .Where(e => e.FrontOrBack == position & e.PartitionId == int.Parse(partition) && e.Portrait == false)
                            .OptionalFilter(request.Filter);
                        else
                            query = db.PhotoBadgeTemplates.AsQueryable()
                            .FilterActorByPermission(session, Permissions.View_CardTemplates)
                            .FilterSoftDeleted()
                            .Where(e => e.FrontOrBack == position & e.PartitionId == int.Parse(partition))
                            .OptionalFilter(request.Filter);
                    }
                    else
                        query = db.PhotoBadgeTemplates.AsQueryable()
                        .FilterActorByPermission(session, Permissions.View_CardTemplates)
                        .FilterSoftDeleted()
                        .Where(e => e.FrontOrBack == position && e.PartitionId == int.Parse(partition))
                        .OptionalFilter(request.Filter);
                }

            }
            else
            {
                // Without route segments every permitted, non-deleted template is returned, still
                // passed through the caller's optional filter.
                query = db.PhotoBadgeTemplates.AsQueryable()
                    .FilterActorByPermission(session, Permissions.View_CardTemplates)
                    .FilterSoftDeleted()
                    .OptionalFilter(request.Filter);
            }

            var response = await DefaultPagedResponse(query, request,
                    new OrderByDefinition(OrderByDirection.Asc, "Name"))
                .ConfigureAwait(false);
            return new OkObjectResult(response);

        }

        /// <summary>
        /// Template images are visible by partition rather than by template: the partitions where
        /// the caller has View_TemplateImages are loaded into memory first, and an image is kept
        /// when its Partition is one of them.
        /// </summary>
        [HttpGet("/api/PBImages")]
        public async Task<ActionResult<GenericPagedResponse<PhotoBadgeImage>>> QueryImages(
            [FromQuery] GenericPagedRequest<PhotoBadgeImage> request,
            CancellationToken ct = default)
        {

            using var db = await GetDb().ConfigureAwait(false);
            var session = await GetAdminSession().ConfigureAwait(false);

            List<Partition> partitions = await db.Partitions
                .FilterPartitionByPermission(session, Permissions.View_TemplateImages)
                .FilterSoftDeleted().ToListAsync();

            if (partitions == null)
            {
                var response1 = await DefaultPagedResponse(Enumerable.Empty<PhotoBadgeImage>().AsQueryable(), request,
                    new OrderByDefinition(OrderByDirection.Asc, "Name"))
                .ConfigureAwait(false);
                return new OkObjectResult(response1);
            }

            // Soft-deleted images are dropped before the partition match and the caller's optional
            // filter.
            var query =  db.PhotoBadgeImages
                .FilterSoftDeleted()
                .Where(e => partitions.Any(f => f == e.Partition))
                .OptionalFilter(request.Filter);

            var response = await DefaultPagedResponse(query, request,
                    new OrderByDefinition(OrderByDirection.Asc, "Name"))
                .ConfigureAwait(false);
            return new OkObjectResult(response);
        }

        /// <summary>
        /// Returns one template with its texts from the permission-filtered query, then fills
        /// Images with a separate query on PhotoBadgeTemplateImages by template id. A template that
        /// is missing, soft-deleted or outside the caller's View_CardTemplates scope gives the same
        /// not-found response keyed on id.
        /// </summary>
        [HttpGet("/api/PBTemplates/{id}")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        public async Task<ActionResult<GenericFindResponse<PhotoBadgeTemplate>>> FindTemplate(
            [FromRoute] int id, CancellationToken ct = default)
        {

            using var db = await GetDb().ConfigureAwait(false);
            var session = await GetAdminSession().ConfigureAwait(false);

            var record = await db.PhotoBadgeTemplates
                .AsSplitQuery()
                .Include(e => e.Texts)
                .FilterActorByPermission(session, Permissions.View_CardTemplates)
                .FilterSoftDeleted()
                .Where(e => e.Id == id)
                .FirstOrDefaultAsync(ct)
                .ConfigureAwait(false);
            if (record == null) return ReturnNotFoundError(nameof(id), id);

            // Image rows are read by foreign key and assigned to the loaded record before it is
            // wrapped in the response.
            record.Images = await db.PhotoBadgeTemplateImages
                .Where(e => e.PhotoBadgeTemplateId == id)
                .ToListAsync()
                .ConfigureAwait(false);

            return Ok(new GenericFindResponse<PhotoBadgeTemplate>(record));
        }

        /// <summary>
        /// Returns at most ten cards held by users the caller may view. With user "true" the filter
        /// is a user id; with "false" it matches either SiteCode or CardNumber; any other or absent
        /// value returns the first ten visible cards. For example /api/Cards/false/1234 returns
        /// cards whose SiteCode or CardNumber is 1234.
        /// </summary>
        [HttpGet("/api/Cards")]
        [HttpGet("/api/Cards/{user}/{filter}")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        public async Task<ActionResult<GenericFindResponse<Card>>> GetCards(
            [FromQuery] GenericPagedRequest<Card> request, [FromRoute] int filter, [FromRoute] string user, CancellationToken ct = default)
        {

            using var db = await GetDb().ConfigureAwait(false);
            var session = await GetAdminSession().ConfigureAwait(false);

            // Ids of users linked to this customer's non-deleted partitions that pass the
            // View_Users check; the list is materialized so the Contains calls below become an IN
            // list in SQL.
            var users = await db.Partitions
                .BindCustomer(session.CustomerId)
                .FilterSoftDeleted()
                .SelectMany(a => a.Users)
                .FilterActorByPermission(session, 
                e => e.PartitionId, 
                e => e.UserId, Permissions.View_Users).Select(e => e.UserId).ToListAsync();

            // Cards without a holder are excluded by the UserId null check before the cast to int.
            IQueryable<Card> query = db.Cards
                .Where(e => e.UserId !=null && users.Contains((int)e.UserId))
                .FilterSoftDeleted()
                .Take(10);

            // Each branch rebuilds the query from db.Cards with the same holder restriction and
            // its own match on filter.
            if (user == "true")
                query = db.Cards.FilterSoftDeleted()
                .Where(e => e.UserId != null && users.Contains((int)e.UserId))
                .Where(e => e.UserId == filter).Take(10);
            else if (user == "false")
                query = db.Cards.FilterSoftDeleted()
                .Where(e => e.UserId != null && users.Contains((int)e.UserId))
                .Where(e => e.SiteCode == filter || e.CardNumber == filter).Take(10);

            // Take(10) is already part of the query handed to the paging helper, so a page holds
            // no more than ten cards whatever page size the request asks for.
            var response = await DefaultPagedResponse(query, request,
                    new OrderByDefinition(OrderByDirection.Asc, "CardNumber"))
                .ConfigureAwait(false);
            return new OkObjectResult(response);
        }

        /// <summary>
        /// Returns a card by id only when its holder is a non-deleted user the caller may view in
        /// one of this customer's partitions. The card is read first and the holder checked second;
        /// either miss gives the same not-found response keyed on the card id.
        /// </summary>
        [HttpGet("/api/Cards/{id}")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        public async Task<ActionResult<GenericFindResponse<Card>>> FindCard(
            [FromRoute] int id, CancellationToken ct = default)
        {

            using var db = await GetDb().ConfigureAwait(false);
            var session = await GetAdminSession().ConfigureAwait(false);

            var record = await db.Cards
                .FilterSoftDeleted()
                .Where(e => e.Id == id)
                .FirstOrDefaultAsync(ct)
                .ConfigureAwait(false);
            if (record == null) return ReturnNotFoundError(nameof(id), id);

            // Walks from the customer's partitions through their user links, applies the
            // View_Users check per partition and user, and looks for the card's UserId among the
            // resulting users.
            var user = await db.Partitions
                .BindCustomer(session.CustomerId)
                .FilterSoftDeleted()
                .SelectMany(a => a.Users)
                .FilterActorByPermission(session,
                e => e.PartitionId,
                e => e.UserId, Permissions.View_Users)
                .Select(a => a.User)
                .FilterSoftDeleted()
                .FirstOrDefaultAsync(a => a.Id == record.UserId)
                .ConfigureAwait(false);
            if (user == null) return ReturnNotFoundError(nameof(id), id);

            return Ok(new GenericFindResponse<Card>(record));
        }

        /// <summary>
        /// Finds the other template that shares the given Hash, excluding the template with this
        /// id; this is how the counterpart of a front and back pair is located. The {hash} route
        /// value binds to the Hash parameter because route binding ignores case. No match gives
        /// not-found keyed on id.
        /// </summary>
        [HttpGet("/api/PBTemplates/{id}/{hash}")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        public async Task<ActionResult<GenericFindResponse<PhotoBadgeTemplate>>> FindBackTemplate(
            [FromRoute] int id, string Hash, CancellationToken ct = default)
        {

            using var db = await GetDb().ConfigureAwait(false);
            var session = await GetAdminSession().ConfigureAwait(false);

            var record = await db.PhotoBadgeTemplates
                .Include(e => e.Texts)
                .Include(e => e.Images)
                .FilterActorByPermission(session, Permissions.View_CardTemplates)
                .FilterSoftDeleted()
                .Where(e => e.Hash == Hash && e.Id != id)
                .FirstOrDefaultAsync(ct)
                .ConfigureAwait(false);
            if (record == null) return ReturnNotFoundError(nameof(id), id);

            return Ok(new GenericFindResponse<PhotoBadgeTemplate>(record));
        }


        /// <summary>
        /// Returns every custom user field of the customer with its options. With an id, each field
        /// also carries that user's values, but only when the user is visible to the caller; an
        /// invisible user gives 200 with an empty list rather than not-found. Without an id the
        /// caller needs View_CardTemplates, and every FieldValues list comes back empty because the
        /// id check in the projection fails for each value.
        /// </summary>
        [HttpGet("/api/Users/CustomFields/all")]
        [HttpGet("/api/Users/CustomFields/all/{id}")]
        public async Task<ActionResult<QueryCustomFieldsForUserResponseAll>> QueryCustomFieldsForUserAll(
            [FromRoute] int? id,
            [FromQuery] QueryCustomFieldsForUser request)
        {
            using var db = await GetDb().ConfigureAwait(false);
            var session = await GetAdminSession();

            if (id != null)
            {
                // The same partition-based visibility check as FindCard, applied to the requested
                // user id.
                var user = await db.Partitions
                  .BindCustomer(session.CustomerId)
                  .FilterSoftDeleted()
                  .SelectMany(a => a.Users)
                  .FilterActorByPermission(session,
                  e => e.PartitionId,
                  e => e.UserId, Permissions.View_Users)
                  .Select(a => a.User)
                  .FilterSoftDeleted()
                  .FirstOrDefaultAsync(a => a.Id == id);

                if (user is null)
                    return new OkObjectResult(new QueryCustomFieldsForUserResponseAll() { Results = new List<UserCustomFieldAll>() });
            }

            else
            {
                if (!(session.HasPermission(Permissions.View_CardTemplates)))
                    return new OkObjectResult(new QueryCustomFieldsForUserResponseAll() { Results = new List<UserCustomFieldAll>() });
            }

            // The projection keeps only Name, the filtered values and the options, so the result
            // carries no other field columns.
            var query = await (db.UserDescriptionFields.AsQueryable()
                .Include(e => e.FieldOptions)
                .Include(e => e.FieldValues)
                .ThenInclude(a => a.DescriptionField)
                .Where(a => a.CustomerId == session.CustomerId)
                .OptionalFilter(request.Filter)
                .FilterSoftDeleted()
                .Select(a => new UserCustomFieldAll
                {
                    Name = a.Name,
                    FieldValues = a.FieldValues.Where(e => id != null && e.UserId == id).ToList(),
                    FieldOptions = a.FieldOptions.ToList()
                }))
            .ToListAsync();

            return new OkObjectResult(
                new QueryCustomFieldsForUserResponseAll
                {
                    Results = query,
                });
        }

        /// <summary>
        /// User search for the badge editor, returning visible users with CardHolderImage set where
        /// a profile picture exists. With only {filter} it searches names; with card "card" the
        /// filter is a space-separated list of user ids; with no filter the result is empty.
        /// </summary>
        [HttpGet("/api/Users/PhotoBadging")]
        [HttpGet("/api/Users/PhotoBadging/{filter}")]
        [HttpGet("/api/Users/PhotoBadging/{card}/{filter}")]
        public async Task<ActionResult<GenericPagedResponse<User>>> QueryUsers(
            [FromQuery] GenericPagedRequest<User> request,
            [FromRoute] string filter,
            [FromRoute] string card,
            CancellationToken ct = default)
        {
            using var db = await GetDb().ConfigureAwait(false);
            var session = await GetAdminSession().ConfigureAwait(false);

            // Links between users and partitions where both are non-deleted and the user belongs
            // to this customer; every branch below starts from this query.
            var userPartitions = db.Partitions
                .SelectMany(e => e.Users)
                .Where(e => e.User.DeletedOn == null
                    && e.Partition.DeletedOn == null
                    && e.User.CustomerId == session.CustomerId);

            // Used as is only when card is some value other than "card", giving up to ten visible
            // users.
            IQueryable<User> query = userPartitions
                .FilterActorByPermission(session,
                e => e.PartitionId,
                e => e.UserId, Permissions.View_Users)
                .Select(e => e.User)
                .Take(10)
                .Distinct();

            if (card is null)
            {
                if (filter is not null)
                {
                    // Two words match first and last name prefixes in either order: "Ann Lee"
                    // finds FirstName starting "Ann" with LastName starting "Lee", or FirstName
                    // "Lee" with LastName "Ann". One word, or three or more, is matched as one
                    // substring of either name, so "Mary Ann Lee" must appear whole inside
                    // FirstName or LastName.
                    var subs = filter.Split(' ');
                    if (subs.Length == 2)
                        query = userPartitions
                            .FilterActorByPermission(session,
                            e => e.PartitionId,
                            e => e.UserId, Permissions.View_Users)
                            .Select(e => e.User)
                            .FilterSoftDeleted()
                            .Where(e => e.FirstName.StartsWith(subs[0]) && e.LastName.StartsWith(subs[1])
                                || e.FirstName.StartsWith(subs[1]) && e.LastName.StartsWith(subs[0]))
                            .Take(10);
                    else
                        query = userPartitions
                            .FilterActorByPermission(session,
                            e => e.PartitionId,
                            e => e.UserId, Permissions.View_Users)
                            .Select(e => e.User)
                            .FilterSoftDeleted()
                            .Where(e => e.FirstName.Contains(filter) || e.LastName.Contains(filter))
                            .Take(10);
                }
                else
                    query = new List<User>().AsQueryable();
            }
            else if (card == "card")
            {
                if (filter is not null)
                {
                    var ids = filter.Split(' ');
                    // Each space-separated piece must parse as an integer: "12 40 7" becomes [12,
                    // 40, 7], while a non-number or a double space throws a FormatException.
                    var idList = ids.Select(int.Parse).ToArray();
                    query = userPartitions
                        .FilterActorByPermission(session,
                        e => e.PartitionId,
                        e => e.UserId, Permissions.View_Users)
                        .Select(e => e.User)
                        .FilterSoftDeleted()
                        .Where(t => idList.Contains(t.Id))
                        .Take(10);
                }
                else
                    query = new List<User>().AsQueryable();
            }

            // A user linked through several partitions appears once per link, so Distinct
            // collapses those repeats.
            query = query.Distinct();

            // Enumerating the query runs it against the database; for each user the stored file
            // path of "<id>.png" under that user's profile picture uploads is looked up, and only
            // a non-empty path replaces CardHolderImage.
            foreach (var user in query)
            {
                var imagePath = await _fileStorage.GetFilePathAsync(session, user.Id.ToString(),
                    ProtectorNet.Config.Abstract.UploadType.UserProfilePicture, user.Id.ToString() + ".png").ConfigureAwait(false);
                if (!string.IsNullOrEmpty(imagePath)) user.CardHolderImage = imagePath;
            }

            // Results are ordered by first name, then last name, within the paging helper.
            var response = await DefaultPagedResponse(query, request,
                    new OrderByDefinition(OrderByDirection.Asc, "FirstName"),
                    new OrderByDefinition(OrderByDirection.Asc, "LastName"))
                .ConfigureAwait(false);
            return new OkObjectResult(response);
        }

        #region Resize
        /// <summary>
        /// Serves the stored file for the template image whose Src contains the given hash, looking
        /// only at non-deleted images in this customer's non-deleted partitions. The file is
        /// "&lt;id&gt;.png" in the tenant's CardTemplate folder, replaced by
        /// "&lt;id&gt;_resize.png" when ResizeImage has produced one. An unknown hash gives 200
        /// with a null body; a missing folder or file gives 400 "Image Not Found".
        /// </summary>
        [HttpGet("/api/PhotoBadge/Image/{hash}")]
        public async Task<IActionResult> GetImageFromFolder([FromRoute] string hash)
        {
            using var db = await GetDb().ConfigureAwait(false);
            var session = await GetAdminSession().ConfigureAwait(false);
            var customerPartitions = db.Partitions
                .BindCustomer(session.CustomerId)
                .FilterSoftDeleted();
            var image = await db.PhotoBadgeImages.FilterSoftDeleted()
                .Where(e => customerPartitions.Any(p => p.Id == e.PartitionId))
                .Where(e => e.Src.Contains(hash)).FirstOrDefaultAsync();
            if (image == null)  return Ok(null);
            int id = image.Id;
            var tenantFolderPath = _pathLocator.GetUploadPath(session.TenantId, ProtectorNet.Config.Abstract.UploadType.CardTemplate);
            if (!Directory.Exists(tenantFolderPath)) return BadRequest("Image Not Found");
            // For image id 42 the original is "<folder>/42.png" and the preferred resized copy is
            // "<folder>/42_resize.png".
            var snapshotPath = tenantFolderPath + "/" + id.ToString() + ".png";
            if (!System.IO.File.Exists(snapshotPath)) return BadRequest("Image Not Found");
            var resizePath = tenantFolderPath + "/" + id.ToString() + "_resize.png";
            if (System.IO.File.Exists(resizePath)) snapshotPath = resizePath;
            var bytes = System.IO.File.ReadAllBytes(snapshotPath);
            return File(bytes, "image/jpeg");
        }

        /// <summary>
        /// Writes a copy of a stored image scaled to 2500 pixels wide with its aspect ratio kept,
        /// saved as "&lt;id&gt;_resize.png" beside the original, for an image in a partition where
        /// the caller has View_TemplateImages. An existing resized copy is never overwritten and
        /// gives 400. An image narrower than 2500 pixels returns 200 with no file written, so
        /// GetImageFromFolder keeps serving the original.
        /// </summary>
        [HttpPut("/api/PhotoBadge/Image/Resize/{id}")]
        public async Task<IActionResult> ResizeImage([FromRoute] int id)
        {
            using var db = await GetDb().ConfigureAwait(false);
            var session = await GetAdminSession().ConfigureAwait(false);
            var permittedPartitions = db.Partitions
                .BindCustomer(session.CustomerId)
                .FilterSoftDeleted()
                .FilterPartitionByPermission(session, Permissions.View_TemplateImages);
            var image = await db.PhotoBadgeImages.FilterSoftDeleted()
                .Where(e => permittedPartitions.Any(p => p.Id == e.PartitionId))
                .Where(e => e.Id == id)
                .FirstOrDefaultAsync();
            if (image == null) return Ok(null);
            var tenantFolderPath = _pathLocator.GetUploadPath(session.TenantId, ProtectorNet.Config.Abstract.UploadType.CardTemplate);
            if (!Directory.Exists(tenantFolderPath)) return BadRequest("Image Not Found");
            var outputPath = tenantFolderPath + "/" + id.ToString() + ".png";
            if (!System.IO.File.Exists(outputPath)) return BadRequest("Image Not Found");
            var resizePath = tenantFolderPath + "/" + id.ToString() + "_resize.png";
            if (System.IO.File.Exists(resizePath)) return BadRequest("Resized Image Already Exists");

            try
            {
                var imageBytes = System.IO.File.ReadAllBytes(outputPath);
                var setWidth = 2500;

                using (SKBitmap pbImage = UploadHelper.DecodeImage(imageBytes))
                {
                    if (pbImage.Width < setWidth) return Ok();
                    // The height is divided by the same ratio as the width: 5000x3000 gives ratio
                    // 2.0 and height 1500, and 3750x2000 gives ratio 1.5 and 1333.33, which the
                    // cast truncates to 1333.
                    float ratio = pbImage.Width / (float)setWidth;
                    var setHeight = pbImage.Height / ratio;
                    using (var resizeImage = UploadHelper.ResizeImage(pbImage, setWidth, (int)setHeight))
                    {
                        System.IO.File.WriteAllBytes(resizePath, UploadHelper.EncodePng(resizeImage));
                    }
                }
            }
            catch (Exception ex)
            {
                return BadRequest(ex.Message);
            }

            return Ok();
        }
        #endregion
        #endregion Queries

        #region Commands
        /// <summary>
        /// Creates a template in a partition where the caller has Add_CardTemplates, normalizing
        /// each image element first. Elements whose Src contains "Shape" and elements whose Filter
        /// lacks "NotBarcode NotQRCode" are left as sent. Inline base64 pictures are stored once
        /// per hash and replaced by the stored source. Dynamic and already-stored images have
        /// everything before "/content/" or "/api/PhotoBadge/Image" cut off. Then the template is
        /// saved, "Untitled" names get the new id appended, and an associated template is paired
        /// through Hash.
        /// </summary>
        [HttpPost("/api/PBTemplates")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        public async Task<ActionResult<GenericAddResponse>> AddTemplate([FromBody] AddTemplate request)
        {

            using var db = await GetDb().ConfigureAwait(false);
            var session = await GetAdminSession().ConfigureAwait(false);

            var partition = await db.Partitions
                .BindCustomer(session.CustomerId)
                .FilterSoftDeleted()
                .FilterPartitionByPermission(session, Permissions.Add_CardTemplates)
                .Where(e => e.Id == request.PartitionId)
                .FirstOrDefaultAsync();
            if (partition == null) return ReturnNotFoundError(nameof(request.PartitionId), request.PartitionId);

            // All non-deleted images in every partition are loaded into memory, so the hash match
            // below can reuse an image stored for another partition.
            var existingImages = await db.PhotoBadgeImages
                .FilterSoftDeleted().ToListAsync();

            // Elements already converted in this request; a second copy of the same picture in one
            // request is matched here and takes the first copy's stored Src instead of being
            // stored again.
            var duplicateImages = new List<TemplateImage>();

            foreach (var newImage in request.Images)
            {
                if (newImage.Src.Contains("Shape")) continue;
                if (newImage.Filter.Contains("NotBarcode NotQRCode")) 
                {
                    if (!newImage.Src.Contains("/api/PhotoBadge/Image") && !newImage.DynamicImage)
                    {
                        // Only the PNG and JPEG data URL prefixes are stripped; anything else left
                        // in the string makes Convert.FromBase64String throw, and that exception
                        // is not caught in this method.
                        var source = newImage.Src.Replace("data:image/png;base64,", "");
                        source = source.Replace("data:image/jpeg;base64,", "");
                        byte[] bytes = Convert.FromBase64String(source);
                        string hash = _pbImageHelper.GetHashSHA1(bytes);
                        // A match means the hash appears somewhere inside an image's Src string.
                        var existingImage = existingImages.Where(e => e.Src.Contains(hash)).FirstOrDefault();
                        var duplicateImage = duplicateImages.Where(e => e.Src.Contains(hash)).FirstOrDefault();
                        if (existingImage == null && duplicateImage == null)
                        {
                            // The row is saved with the placeholder Src "temp" so the database
                            // assigns its Id, which StoreImage uses with the hash to place the
                            // file; GetImageFromFolder later reads that file as "<id>.png". The
                            // returned source then replaces the placeholder.
                            existingImage = new PhotoBadgeImage
                            {
                                Name = "Image",
                                PartitionId = request.PartitionId,
                                Src = "temp",
                            };
                            db.PhotoBadgeImages.Add(existingImage);
                            _adminActivityFactory.Create(db, existingImage, ActivityType.Added);
                            try
                            {
                                // This save also flushes any earlier pending changes on the
                                // context. If saving or storing throws, the error is written to
                                // the console and the element takes whatever Src the new row
                                // holds.
                                await db.SaveChangesAsync().ConfigureAwait(false);
                                string newSource = _pbImageHelper.StoreImage(bytes, session.TenantId, existingImage.Id, hash, 
                                    _pathLocator.GetUploadPath(session.TenantId, ProtectorNet.Config.Abstract.UploadType.CardTemplate));
                                existingImage.Src = newSource;
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine(ex.ToString());
                            }
                        }
                        // The element takes the stored row's Src, or else the earlier duplicate
                        // element's Src; the new row's updated Src is persisted by the template
                        // save further down, since the row stays tracked.
                        newImage.Src = existingImage != null ? existingImage.Src : duplicateImage.Src;
                        duplicateImages.Add(newImage);
                    }

                    else if(newImage.DynamicImage)
                    {
                        string[] split = newImage.Src.Split("/content/");
                        if (split.Length > 1) newImage.Src = newImage.Src.Replace(split[0], "");
                    }
                    else
                    {
                        // The same prefix cut for images already served by this controller,
                        // leaving a Src that starts at "/api/PhotoBadge/Image".
                        string[] split = newImage.Src.Split("/api/PhotoBadge/Image");
                        if (split.Length > 1) newImage.Src = newImage.Src.Replace(split[0], "");
                    }
                }


            }

            // Template image and text rows are copied field by field from the request, so the
            // images carry the Src values normalized above.
            var pbTemplate = new PhotoBadgeTemplate
            {
                Name = request.Name,
                Description = request.Description,
                PartitionId = request.PartitionId,
                PartitionName = partition.Name,
                FrontOrBack = request.FrontOrBack,
                TemplateImage = request.TemplateImage,
                Portrait = request.Portrait,
                Images = request.Images?.Select(e => new PhotoBadgeTemplateImage
                {
                    Src = e.Src,
                    OffsetLeft = e.OffsetLeft,
                    OffsetTop = e.OffsetTop,
                    ImgHeight = e.ImgHeight,
                    ImgWidth = e.ImgWidth,
                    CanvasHeight = e.CanvasHeight,
                    CanvasWidth = e.CanvasWidth,
                    Background = e.Background,
                    DynamicImage = e.DynamicImage,
                    Cover = e.Cover,
                    Filter = e.Filter
                }).ToList(),
                Texts = request.Texts?.Select(e => new PhotoBadgeTemplateText
                {
                    Value = e.Value,
                    OffsetLeft = e.OffsetLeft,
                    OffsetTop = e.OffsetTop,
                    FontSize = e.FontSize,
                    FontFamily = e.FontFamily,
                    FontColor = e.FontColor,
                    TextDecoration = e.TextDecoration,
                    CanvasHeight = e.CanvasHeight,
                    CanvasWidth = e.CanvasWidth,
                    DynamicText = e.DynamicText,
                    Class = e.Class
                }).ToList(),
                Hash = request.Hash,
                Fill = request.Fill
            };

            db.PhotoBadgeTemplates.Add(pbTemplate);
            _adminActivityFactory.Create(db, pbTemplate, ActivityType.Added);
            // The first save assigns the Id; a name containing "Untitled" then gets " " plus the
            // Id and is saved again, so "Untitled Card" with Id 17 becomes "Untitled Card 17".
            await db.SaveChangesAsync().ConfigureAwait(false);
            pbTemplate.Name = pbTemplate.Name.Contains("Untitled") ? pbTemplate.Name + " " + pbTemplate.Id : pbTemplate.Name;
            await db.SaveChangesAsync().ConfigureAwait(false);

            // An associated template is only used when it is in the same partition. The new
            // template takes its name, and both end up with one Hash: the new template's Hash if
            // set, else the other's, else a random number from 0 to 99999 as a string, such as
            // "48213", written to both. FindBackTemplate finds the pair through this shared value.
            if (request.AssociatedTemplateId != null)
            {
                var otherTemplate = await db.PhotoBadgeTemplates
                    .Where(e => e.Id == request.AssociatedTemplateId && e.PartitionId == request.PartitionId)
                    .FirstOrDefaultAsync();
                if (otherTemplate != null)
                {
                    pbTemplate.Name = otherTemplate.Name;

                    if (!string.IsNullOrEmpty(pbTemplate.Hash))
                    {
                        otherTemplate.Hash = pbTemplate.Hash;
                    }

                    else if (!string.IsNullOrEmpty(otherTemplate.Hash))
                    {
                        pbTemplate.Hash = otherTemplate.Hash;
                    }
                    else
                    {
                        var randomNum = Random.Shared.Next(0, 100000).ToString();
                        otherTemplate.Hash = randomNum;
                        pbTemplate.Hash = randomNum;
                    }

                    await db.SaveChangesAsync().ConfigureAwait(false);
                }
            }

            return Ok(new GenericAddResponse() { Id = pbTemplate.Id });
        }

        /// <summary>
        /// Stores one uploaded base64 image for a partition where the caller has Add_CardTemplates.
        /// When a non-deleted image with the same Src or the same hash already exists, in any
        /// partition, its Id and Src are returned and nothing is written. Otherwise a new row and
        /// file are created and the response carries the new Id with the stored source in Message.
        /// </summary>
        [HttpPost("/api/PBImages")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        public async Task<ActionResult<GenericAddResponse>> AddImage([FromBody] AddImage request)
        {
            string hash;
            using (var db = await GetDb().ConfigureAwait(false))
            { 
                var session = await GetAdminSession().ConfigureAwait(false);

                var partition = await db.Partitions
                    .BindCustomer(session.CustomerId)
                    .FilterSoftDeleted()
                    .FilterPartitionByPermission(session, Permissions.Add_CardTemplates)
                    .Where(e => e.Id == request.PartitionId)
                    .FirstOrDefaultAsync();
                if (partition == null) return ReturnNotFoundError(nameof(request.PartitionId), request.PartitionId);

                byte[] bytes;
                // Decoding or hashing failures become the validation error "Incorrect Image
                // Format." keyed on the partition id.
                try
                {
                    var source = request.Src.Replace("data:image/png;base64,", "");
                    source = source.Replace("data:image/jpeg;base64,", "");
                    bytes = Convert.FromBase64String(source);
                    hash = _pbImageHelper.GetHashSHA1(bytes);
                }

                catch (Exception ex)
                {
                    return await ReturnValidationError(request.PartitionId,
                         new ValidationResult("Incorrect Image Format.")).ConfigureAwait(false);
                }

                var query = await db.PhotoBadgeImages
                .FilterSoftDeleted().Where(e => e.Src == request.Src || e.Src.Contains(hash))
                .FirstOrDefaultAsync().ConfigureAwait(false);
                if (query != null) return Ok(new GenericAddResponse() { Id = query.Id, Message = query.Src }); ;

                var pbImage = new PhotoBadgeImage()
                {
                    Name = request.Name,
                    PartitionId = request.PartitionId,
                    Src = "temp",
                };

                // Two saves are needed: the first assigns the Id that StoreImage uses for the
                // file, the second persists the returned source in place of "temp". Any failure
                // here is logged to the console and returned as a validation error carrying the
                // exception message.
                db.PhotoBadgeImages.Add(pbImage);
                _adminActivityFactory.Create(db, pbImage, ActivityType.Added);
                try
                {
                    await db.SaveChangesAsync().ConfigureAwait(false);
                    string newSource = _pbImageHelper.StoreImage(bytes, session.TenantId, pbImage.Id, hash,
                                    _pathLocator.GetUploadPath(session.TenantId, ProtectorNet.Config.Abstract.UploadType.CardTemplate));

                    pbImage.Src = newSource;
                    await db.SaveChangesAsync().ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                    return await ReturnValidationError(request.PartitionId,
                        new ValidationResult(ex.Message)).ConfigureAwait(false);
                }
                return Ok(new GenericAddResponse() { Id = pbImage.Id, Message = pbImage.Src });
               
            }

        }
        #endregion
        #region Modifications
        /// <summary>
        /// Soft-deletes a template the caller may delete under Delete_CardTemplates. Deleting a
        /// Back template clears Hash on every non-deleted Front template that shared it, so those
        /// fronts lose their pairing. The template's image rows are removed outright, its texts are
        /// cleared from the loaded collection, and the soft delete, activity record and these
        /// changes go out in one save.
        /// </summary>
        [HttpDelete("/api/PBTemplates/{id}")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        public async Task<ActionResult<GenericDeleteResponse>> DeleteTemplate([FromRoute] int id)
        {
            using var db = await GetDb().ConfigureAwait(false);
            var session = await GetAdminSession().ConfigureAwait(false);

            var record = await db.PhotoBadgeTemplates
                .Include(e => e.Images)
                .Include(e => e.Texts)
                .FilterActorByPermission(session, Permissions.Delete_CardTemplates)
                .FilterSoftDeleted()
                .Where(e => e.Id == id)
                .FirstOrDefaultAsync()
                .ConfigureAwait(false);
            if (record == null) return ReturnNotFoundError(nameof(id), id);

            if(record.FrontOrBack == "Back")
            {
                var connectedTemplates = await db.PhotoBadgeTemplates
                .FilterSoftDeleted()
                .Where(e => e.FrontOrBack == "Front" && e.Hash == record.Hash)
                .ToListAsync()
                .ConfigureAwait(false);

                foreach (var item in connectedTemplates) item.Hash = null;
            }

            var templateImages = await db.PhotoBadgeTemplateImages
                .Where(e => e.PhotoBadgeTemplateId == id)
                .ToListAsync()
                .ConfigureAwait(false);
            foreach (var item in templateImages) db.PhotoBadgeTemplateImages.Remove(item);
            // Clearing the loaded Texts detaches them from the template; what happens to the text
            // rows then depends on how the model configures that relationship.
            record.Texts.Clear();

            record.DoSoftDelete();
            _adminActivityFactory.Create(db, record, ActivityType.Deleted);
            await db.SaveChangesAsync().ConfigureAwait(false);
            return Ok(new GenericDeleteResponse(id));
        }

        /// <summary>
        /// Soft-deletes a template image and removes its stored file. A stored image, one whose Src
        /// contains "/api/PhotoBadge/Image", is refused while any template image Src contains its
        /// Src. The caller also needs Delete_TemplateImages on the image's partition; that check
        /// comes after the in-use check.
        /// </summary>
        [HttpDelete("/api/PBImages/{id}")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        public async Task<ActionResult<GenericDeleteResponse>> DeleteImage([FromRoute] int id)
        {
            using var db = await GetDb().ConfigureAwait(false);
            var session = await GetAdminSession().ConfigureAwait(false);

            var record = await db.PhotoBadgeImages
                .FilterSoftDeleted()
                .Where(e => e.Id == id)
                .FirstOrDefaultAsync()
                .ConfigureAwait(false);
            if (record == null) return ReturnNotFoundError(nameof(id), id);
            if (record.Src.Contains("/api/PhotoBadge/Image")) 
            {
                // Template image sources are stored with the host cut off, so a containment test
                // on the image's Src finds the template rows that point at it.
                var templateImage = await db.PhotoBadgeTemplateImages
                .Where(e => e.Src.Contains(record.Src))
                .FirstOrDefaultAsync()
                .ConfigureAwait(false);
                if (templateImage != null) return await ReturnValidationError(id,
                        new ValidationResult("Cannot Delete Image That Is Currently In Use By a Template"));
            }

            var partition = await db.Partitions
                .BindCustomer(session.CustomerId)
                .FilterSoftDeleted()
                .FilterPartitionByPermission(session, Permissions.Delete_TemplateImages)
                .Where(e => e.Id == record.PartitionId)
                .FirstOrDefaultAsync();
            if (partition == null) return ReturnNotFoundError(nameof(record.PartitionId), record.PartitionId);

            // The file is removed through the helper before SaveChangesAsync writes the soft
            // delete and activity record.
            record.DoSoftDelete();
            _pbImageHelper.DeleteImage(id, session.TenantId,
                _pathLocator.GetUploadPath(session.TenantId, ProtectorNet.Config.Abstract.UploadType.CardTemplate));
            _adminActivityFactory.Create(db, record, ActivityType.Deleted);
            await db.SaveChangesAsync().ConfigureAwait(false);
            return Ok(new GenericDeleteResponse(id));
        }

        /// <summary>
        /// Replaces a template's content: name, TemplateImage, Fill, Portrait, every image row and
        /// every text row, for a caller with Edit_CardTemplates. Images are normalized as in
        /// AddTemplate, with new image rows placed in the template's own partition. Validate runs
        /// before the final save, and the response carries that save's change count.
        /// </summary>
        [HttpPut("/api/PBTemplates/{id}")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        public async Task<ActionResult<GenericUpdateResponse>> UpdateTemplate(
            [FromRoute] int id, [FromBody] UpdateTemplate request)
        {
            using var db = await GetDb().ConfigureAwait(false);
            var session = await GetAdminSession().ConfigureAwait(false);

            var record = await db.PhotoBadgeTemplates
                .FilterActorByPermission(session, Permissions.Edit_CardTemplates)
                .FilterSoftDeleted()
                .Include(e => e.Images)
                .Include(e => e.Texts)
                .Where(e => e.Id == id)
                .FirstOrDefaultAsync()
                .ConfigureAwait(false);
            if (record == null) return ReturnNotFoundError(nameof(id), id);

            if (record.Name != request.Name) record.Name = request.Name;

            // Old image rows are removed and the full set from the request is added again below,
            // so the request must carry every image the template should keep.
            var templateImages = await db.PhotoBadgeTemplateImages.Where(e => e.PhotoBadgeTemplateId == id).ToListAsync().ConfigureAwait(false);
            foreach (var item in templateImages) db.PhotoBadgeTemplateImages.Remove(item);

            record.TemplateImage = request.TemplateImage;
            record.Fill = request.Fill;
            record.Portrait = request.Portrait;

            // Same in-memory hash matching as AddTemplate, across all non-deleted images in every
            // partition.
            var existingImages = await db.PhotoBadgeImages
                .FilterSoftDeleted().ToListAsync();

            var duplicateImages = new List<TemplateImage>();

            foreach (var newImage in request.Images)
            {
                if (newImage.Src.Contains("Shape")) continue;
                if (newImage.Filter.Contains("NotBarcode NotQRCode"))
                {
                    if (!newImage.Src.Contains("/api/PhotoBadge/Image") && !newImage.DynamicImage)
                    {
                        var source = newImage.Src.Replace("data:image/png;base64,", "");
                        source = source.Replace("data:image/jpeg;base64,", "");
                        byte[] bytes = Convert.FromBase64String(source);
                        string hash = _pbImageHelper.GetHashSHA1(bytes);
                        var existingImage = existingImages.Where(e => e.Src.Contains(hash)).FirstOrDefault();
                        var duplicateImage = duplicateImages.Where(e => e.Src.Contains(hash)).FirstOrDefault();
                        // New images get the template's PartitionId rather than one from the
                        // request.
                        if (existingImage == null && duplicateImage == null)
                        {
                            existingImage = new PhotoBadgeImage
                            {
                                Name = "Image",
                                PartitionId = record.PartitionId,
                                Src = "temp",
                            };
                            db.PhotoBadgeImages.Add(existingImage);
                            _adminActivityFactory.Create(db, existingImage, ActivityType.Added);
                            try
                            {
                                // A save here also commits the image row removals and field
                                // changes already made above, before validation runs.
                                await db.SaveChangesAsync().ConfigureAwait(false);
                                string newSource = _pbImageHelper.StoreImage(bytes, session.TenantId, existingImage.Id, hash,
                                    _pathLocator.GetUploadPath(session.TenantId, ProtectorNet.Config.Abstract.UploadType.CardTemplate));
                                existingImage.Src = newSource;
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine(ex.ToString());
                            }
                        }
                        // Takes the stored row's Src or the earlier duplicate's; the new row's
                        // updated Src is written by the final save.
                        newImage.Src = existingImage != null ? existingImage.Src : duplicateImage.Src;
                        duplicateImages.Add(newImage);
                    }

                    else if (newImage.DynamicImage)
                    {
                        // Cuts everything before "/content/"; Replace removes every occurrence of
                        // that first part.
                        string[] split = newImage.Src.Split("/content/");
                        if (split.Length > 1) newImage.Src = newImage.Src.Replace(split[0], "");
                    }
                    else
                    {
                        string[] split = newImage.Src.Split("/api/PhotoBadge/Image");
                        if (split.Length > 1) newImage.Src = newImage.Src.Replace(split[0], "");
                    }
                }


            }

            // New rows are tied to the template by PhotoBadgeTemplateId and added directly to the
            // image set, not through record.Images.
            var newTemplateImages = request.Images.Select(e => new PhotoBadgeTemplateImage
            {
                Src = e.Src,
                OffsetLeft = e.OffsetLeft,
                OffsetTop = e.OffsetTop,
                ImgHeight = e.ImgHeight,
                ImgWidth = e.ImgWidth,
                CanvasHeight = e.CanvasHeight,
                CanvasWidth = e.CanvasWidth,
                Background = e.Background,
                DynamicImage = e.DynamicImage,
                Cover = e.Cover,
                Filter = e.Filter,
                PhotoBadgeTemplateId = id,
            }).ToList();

            foreach (var item in newTemplateImages) db.PhotoBadgeTemplateImages.Add(item);
            // Each loaded text row is marked Deleted, and the collection is replaced by new rows
            // built from the request.
            foreach (var item in record.Texts)
            {
                db.Entry(item).State = EntityState.Deleted;
            }
            record.Texts = request.Texts.Select(e => new PhotoBadgeTemplateText
            {
                Value = e.Value,
                OffsetLeft = e.OffsetLeft,
                OffsetTop = e.OffsetTop,
                FontSize = e.FontSize,
                FontFamily = e.FontFamily,
                FontColor = e.FontColor,
                TextDecoration = e.TextDecoration,
                CanvasHeight = e.CanvasHeight,
                CanvasWidth = e.CanvasWidth,
                DynamicText = e.DynamicText,
                Class = e.Class
            }).ToList();
            // Validate comes from the base class; on failure its LastValidationResults are
            // returned, and the final save for this request does not run.
            if (!Validate(record)) return await ReturnValidationError(request,
                                LastValidationResults.ToArray()).ConfigureAwait(false);
            _adminActivityFactory.Create(db, record, ActivityType.Updated);
            // changeCount is the number of rows this last save wrote.
            var changeCount = await db.SaveChangesAsync().ConfigureAwait(false);
            return Ok(new GenericUpdateResponse(id, changeCount));
        }

        /// <summary>
        /// Changes only Name and Description of a template the caller may edit under
        /// Edit_CardTemplates. It runs no validation and writes no activity record; the response
        /// carries the save's change count.
        /// </summary>
        [HttpPut("/api/PBTemplates/edit/{id}")]
        public async Task<ActionResult<GenericUpdateResponse>> EditTemplate(
            [FromRoute] int id, [FromBody] UpdateTemplate request)
        {
            using var db = await GetDb().ConfigureAwait(false);
            var session = await GetAdminSession().ConfigureAwait(false);

            var record = await db.PhotoBadgeTemplates
                .FilterActorByPermission(session, Permissions.Edit_CardTemplates)
                .FilterSoftDeleted()
                .Where(e => e.Id == id)
                .FirstOrDefaultAsync()
                .ConfigureAwait(false);
            if (record == null) return ReturnNotFoundError(nameof(id), id);

            record.Name = request.Name;
            record.Description = request.Description;
           
            var changeCount = await db.SaveChangesAsync().ConfigureAwait(false);
            return Ok(new GenericUpdateResponse(id, changeCount));
        }

        /// <summary>
        /// Sets the template's Hash to request.Hash from the body; the {Hash} route segment only
        /// selects this route and is not bound to a parameter. The record is validated and an
        /// Updated activity is recorded in the same save.
        /// </summary>
        [HttpPut("/api/PBTemplates/{id}/{Hash}")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        public async Task<ActionResult<GenericUpdateResponse>> UpdateTemplateHash(
            [FromRoute] int id, [FromBody] UpdateTemplate request)
        {
            using var db = await GetDb().ConfigureAwait(false);
            var session = await GetAdminSession().ConfigureAwait(false);

            var record = await db.PhotoBadgeTemplates
                .Include(e => e.Images)
                .Include(e => e.Texts)
                .FilterActorByPermission(session, Permissions.Edit_CardTemplates)
                .FilterSoftDeleted()
                .Where(e => e.Id == id)
                .FirstOrDefaultAsync()
                .ConfigureAwait(false);
            if (record == null) return ReturnNotFoundError(nameof(id), id);

            record.Hash = request.Hash;

            if (!Validate(record)) return await ReturnValidationError(request,
                                LastValidationResults.ToArray()).ConfigureAwait(false);
            _adminActivityFactory.Create(db, record, ActivityType.Updated);
            var changeCount = await db.SaveChangesAsync().ConfigureAwait(false);
            return Ok(new GenericUpdateResponse(id, changeCount));
        }
        #endregion Modifications
    }
}
