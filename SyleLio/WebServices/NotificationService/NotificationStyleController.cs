/*
 * Serves an HTTP API for notification style rules, which pair a match expression, a schedule and
 * notification types with a color, an image and a sound. Each action gets the tenant database and
 * the admin session from the base controller, then limits access by the partitions the session may
 * see and by whether a style is global (no administrator) or owned by one administrator. Writes
 * keep three stores in step: the database row, the image and sound files named after the style's
 * Id, and the rule held by the metadata rule manager under that Id's string form. Adds and updates
 * also push the style to the realtime notification reporter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Controllers;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.ModelBinder;
using ProtectorNet.NCE;
using ProtectorNet.Notifications;
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebServices.NotificationService
{
    /// <summary>
    /// Either cookie or API key authentication gets a caller in; what they may then do is decided
    /// per action by partition permissions and style ownership.
    /// </summary>
    [Authorize(AuthenticationSchemes = "Cookies,apikey")]
    [ServiceDescription("Notification Styles Service", "Manage notification style rules")]
    public class NotificationStyleController : SydeRo
    {
        /// <summary>
        /// Resolves the per-tenant upload folders where style images and sounds are written.
        /// </summary>
        private readonly IPathLocator _pathLocator;
        /// <summary>
        /// Holds the compiled style rules, keyed by tenant and by the style Id in its default
        /// hyphenated string form, so add, update and delete must all use that same form.
        /// </summary>
        private readonly IRuleMetadataManager _ruleMetadataManager;
        /// <summary>
        /// Receives each added or updated style so that connected clients learn of the change.
        /// </summary>
        private readonly IRealtimeNotificationReporter _realtimeNotificationReporter;

        public NotificationStyleController(
             CommonActors.IMultiTenantConfigurationManager multiTenantConfigurationManager,
             MultiTenant.Database.ITenantDatabaseLocator dbLocator,
             ACE.Server.ILinkingManager linkingManager,
             IPathLocator pathLocator,
             IRuleMetadataManager ruleMetadataManager,
             IRealtimeNotificationReporter realtimeNotificationReporter,
             AdminActivity.IAdminActivityFactory adminActivityFactory,
             IPrivilegeCache privilegeCache
             ) : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
        {
            _pathLocator = pathLocator;
            _ruleMetadataManager = ruleMetadataManager;
            _realtimeNotificationReporter = realtimeNotificationReporter;
        }

        /// <summary>
        /// A partition given in the route wins over the one in the query string, so
        /// /api/Partitions/7/NotificationStyles?PartitionId=9 lists partition 7.
        /// </summary>
        [HttpGet("/api/NotificationStyles")]
        [HttpGet("/api/Partitions/{PartitionId}/NotificationStyles")]
        public async Task<IActionResult> QueryNotificationStyles([FromQuery] QueryNotificationStyles request, [FromRoute] int? partitionId = null, CancellationToken ct = default)
        {
            var db = await GetDb();
            var session = await GetAdminSession();
            // The caller's optional filter is applied first; the partition and ownership
            // conditions below are added to it and can only narrow the result.
            var rules = db.NotificationStyles.OptionalFilter(request.Filter);

            if (partitionId == null)
                partitionId = request.PartitionId;

            // The partition Ids this administrator may use, taken from the privilege cache rather
            // than from the database.
            var possiblePartitions = await _privilegeCache.GetPartitions(session.TenantId, session.AdministratorId);

            if (partitionId.HasValue)
            {
                // A requested partition must be neither soft-deleted nor outside the permitted
                // set; either case gives a validation error, not an empty list.
                var partition = await db.Partitions
                    .FilterSoftDeleted()
                    .Where(e => possiblePartitions.Contains(e.Id))
                    .FirstOrDefaultAsync(e => e.Id == partitionId.Value);

                if (partition is null)
                    return await ReturnValidationError(request, new ValidationResult(Validation.PartitionNotFound));

                rules = rules.Where(e => e.PartitionId == partition.Id);
            }
            else
            {
                // With no partition named, styles are limited to every live partition the
                // administrator may use.
                var partitions =
                    await db.Partitions
                    .FilterSoftDeleted()
                    .Where(e => possiblePartitions.Contains(e.Id))
                    .Select(e => e.Id)
                    .ToListAsync();

                rules = rules.Where(e => partitions.Contains(e.PartitionId));
            }

            // GlobalOnly is checked first, so it wins when both flags are set; with neither flag,
            // the result is global styles plus the caller's own, never another administrator's.
            if (request.GlobalOnly)
                rules = rules.Where(e => e.AdministratorId == null);
            else if (request.AdminOnly)
                rules = rules.Where(e => e.AdministratorId == session.AdministratorId);
            else
                rules = rules.Where(e => e.AdministratorId == null || e.AdministratorId.Value == session.AdministratorId);

            // StyleOnly returns just the visual fields and skips paging: the count and the list
            // run over the same query, so TotalRecords always equals the number of Results.
            if (request.StyleOnly.HasValue && request.StyleOnly.Value)
            {
                var scoped = rules.Select(e => new ScopedNotificationStyle
                {
                    Id = e.Id,
                    Color = e.Color,
                    Image = e.Image,
                    Sound = e.Sound
                });

                var response = new GenericPagedResponse<ScopedNotificationStyle>
                {
                    TotalRecords = await scoped.CountAsync(ct),
                    Results = await scoped.ToListAsync(ct)
                };

                // Null fields, such as a style with no sound, are left out of the JSON instead of
                // being sent as null.
                return new JsonResult(response, new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore
                });
            }

            // The normal path pages and orders through the base controller, sorting by Id
            // ascending by default.
            return new OkObjectResult(await DefaultPagedResponse(rules, request,
                new OrderByDefinition(OrderByDirection.Ascending, nameof(NotificationStyle.Id))));

        }

        [HttpGet("/api/NotificationStyles/{Id}")]
        public async Task<ActionResult<GenericFindResponse<NotificationStyle>>> FindNotificationStyle([FromRoute] Guid id)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            // The style is only reachable through a partition the session can view, so a style in
            // a soft-deleted or unpermitted partition returns 404, as does another administrator's
            // style unless the session is a system administrator.
            var style = await db.Partitions
                .FilterSoftDeleted()
                .FilterPartitionByPermission(session, Permissions.ViewGlobalRule | Permissions.ViewAdminRule)
                .SelectMany(e => e.NotificationStyles)
                .FirstOrDefaultAsync(e => e.Id == id && (e.AdministratorId == null || e.AdministratorId == session.AdministratorId || session.IsSysAdmin));

            if (style is null)
                return new NotFoundObjectResult(id);

            return new OkObjectResult(new GenericFindResponse<NotificationStyle>(style));
        }

        [HttpPost("/api/NotificationStyles")]
        public async Task<ActionResult<GenericGUIDAddResponse>> AddNotificationStyle([FromBody] AddNotificationStyle request)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            // A style with no administrator is global and needs the global-rule permission in its
            // partition; an owned style needs the admin-rule permission.
            var perm = request.AdministratorId == null
                ? Permissions.AddGlobalRule
                : Permissions.AddAdminRule;

            // The partition must be live and must grant the chosen permission, otherwise the
            // request fails as though the partition did not exist.
            var partition = await db.Partitions
                .FilterSoftDeleted()
                .FilterPartitionByPermission(session, perm)
                .FirstOrDefaultAsync(e => e.Id == request.PartitionId);

            if (partition is null)
                return await ReturnValidationError(request, new ValidationResult(Validation.PartitionNotFound));

            // Only a system administrator may create a style owned by someone else; administrator
            // 4 asking to create one for administrator 5 gets AdminNotFound.
            if (request.AdministratorId != null && !session.IsSysAdmin && session.AdministratorId != request.AdministratorId.Value)
                return await ReturnValidationError(request, new ValidationResult(Validation.AdminNotFound));


            var style = new NotificationStyle()
            {
                PartitionId = partition.Id,
                AdministratorId = request.AdministratorId,
                Color = request.Color,
                StartTime = request.StartTime.HasValue ? DateTime.SpecifyKind(request.StartTime.Value, DateTimeKind.Utc).ToUniversalTime() : request.StartTime,
                EndTime = request.EndTime.HasValue ? DateTime.SpecifyKind(request.EndTime.Value, DateTimeKind.Utc).ToUniversalTime() : request.EndTime,
                DayOfWeek = request.DayOfWeek,
                NotificationTypesCSV = request.NotificationTypesCSV,
                CustomerId = session.CustomerId,
                Expression = request.Expression
            };

            // The expression is parsed before the style is added, so an expression that fails to
            // parse throws before anything is saved.
            var expressionBuilder = ExpressionHelper.GetParser(db, style.NotificationTypes);

            var builtExpression = expressionBuilder.Parse(style.Expression);

            db.NotificationStyles.Add(style);

            // The row is stored before any file is written, and the second save below then records
            // the image and sound names that were set on the row.
            await db.SaveChangesAsync();

            if (!string.IsNullOrEmpty(request.ImageData))
            {
                // The "N" format gives 32 hex digits with no hyphens, so each style has at most
                // one image file and one sound file, and a new upload replaces the old one.
                style.Image = style.Id.ToString("N") + ".png";
                var image = new Bitmap(UploadHelper.GetImage(request.ImageData, 5));
                UploadHelper.SaveImage(image, session.TenantId, _pathLocator, style.Id.ToString("N"), UploadType.SignalIcon);
            }

            if (!string.IsNullOrEmpty(request.SoundData))
            {
                style.Sound = style.Id.ToString("N") + ".mp3";
                SaveSound(session.TenantId, style.Id.ToString("N"), request.SoundData);
            }

            await db.SaveChangesAsync();

            var ruleManager = _ruleMetadataManager;

            // The rule Id is the hyphenated Guid, which update and delete later pass to
            // RemoveRule, while the "STYLE-" name uses the unhyphenated form.
            ruleManager.AddRule(
                session.TenantId,
                new PartitionedNotificationMetadataRule(
                    session.TenantId,
                    style.Id.ToString(),
                    builtExpression,
                    "STYLE-" + style.Id.ToString("N"),
                    style.PartitionId,
                    style.StartTime,
                    style.EndTime)
                {
                    DayOfWeek = (DayOfWeekMultiSelection)style.DayOfWeek,
                    NotificationTypes = new HashSet<string>(style.NotificationTypes.Select(a => a.ToString())),
                    DestinationId = style.AdministratorId.ToString(),
                    OwnerId = style.AdministratorId.ToString()
                });

            // The create style.Administrator is null because the db did not save this rules information.
            await _realtimeNotificationReporter.AddOrUpdateNotificationStyle(session.TenantId, session.CustomerId, style);

            return new OkObjectResult(new GenericGUIDAddResponse { Id = style.Id });
        }

        [HttpPut("/api/NotificationStyles/{Id}")]
        public async Task<ActionResult<GenericGUIDUpdateResponse>> UpdateNotificationStyle([FromRoute] Guid id, [FromBody] UpdateNotificationStyle request)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            // Loads the style only through a partition the session can view, together with its
            // administrator and credentials, which are passed to the realtime reporter at the end.
            var style = await db.Partitions
                .FilterSoftDeleted()
                .FilterPartitionByPermission(session, Permissions.ViewGlobalRule | Permissions.ViewAdminRule)
                .SelectMany(e => e.NotificationStyles)
                .Include(e => e.Administrator).ThenInclude(e => e.Credentials)
                .FirstOrDefaultAsync(e => e.Id == id);


            if (style is null)
                return new NotFoundObjectResult(id);

            // These checks run on the stored values: the caller must own an administrator's style
            // or be a system administrator, and needs the admin-rule permission for an owned style
            // and the global-rule permission for any style.
            if (style.AdministratorId != null && session.AdministratorId != style.AdministratorId && !session.IsSysAdmin)
                return await ReturnValidationError(request, new ValidationResult(Validation.RequestDenied));

            if (style.AdministratorId != null && !PermissionQueryableHelpers.HasPermission(session, style.PartitionId, Permissions.AddAdminRule))
                return await ReturnValidationError(request, new ValidationResult(Validation.RequestDenied));

            if (!PermissionQueryableHelpers.HasPermission(session, style.PartitionId, Permissions.AddGlobalRule))
                return await ReturnValidationError(request, new ValidationResult(Validation.RequestDenied));


            // Files and the identity and customer columns cannot be set through Bind; the image
            // and sound are handled separately below.
            var ignoreProperties = new[] { nameof(request.ImageData), nameof(request.SoundData), nameof(NotificationStyle.Id), nameof(NotificationStyle.CustomerId) };

            // Binding can change PartitionId or AdministratorId, so the ownership and partition
            // checks are repeated afterwards on the new values.
            await style.Bind<NotificationStyle, MainDatabaseContext>(request.Properties.Where(e => !ignoreProperties.Contains(e.Name)).ToList(), null);

            if (style.AdministratorId != null && !session.IsSysAdmin && session.AdministratorId != style.AdministratorId.Value)
                return await ReturnValidationError(request, new ValidationResult(Validation.AdminNotFound));

            var targetPerm = style.AdministratorId == null
                ? Permissions.AddGlobalRule
                : Permissions.AddAdminRule;

            // The target partition must grant the permission that matches the style's new scope,
            // so moving a style to a partition without that permission is refused.
            var targetPartitionAllowed = await db.Partitions
                .FilterSoftDeleted()
                .FilterPartitionByPermission(session, targetPerm)
                .AnyAsync(e => e.Id == style.PartitionId);

            if (!targetPartitionAllowed)
                return await ReturnValidationError(request, new ValidationResult(Validation.PartitionNotFound));

            if (style.AdministratorId != null && !PermissionQueryableHelpers.HasPermission(session, style.PartitionId, Permissions.AddAdminRule))
                return await ReturnValidationError(request, new ValidationResult(Validation.RequestDenied));

            if (!PermissionQueryableHelpers.HasPermission(session, style.PartitionId, Permissions.AddGlobalRule))
                return await ReturnValidationError(request, new ValidationResult(Validation.RequestDenied));


            // Times are marked UTC only when the request set them, so a stored time that was not
            // part of the update is left as it is.
            if (request.Properties.Any(e => e.Name == nameof(NotificationStyle.StartTime)) && style.StartTime.HasValue)
                style.StartTime = DateTime.SpecifyKind(style.StartTime.Value, DateTimeKind.Utc).ToUniversalTime();

            if (request.Properties.Any(e => e.Name == nameof(NotificationStyle.EndTime)) && style.EndTime.HasValue)
                style.EndTime = DateTime.SpecifyKind(style.EndTime.Value, DateTimeKind.Utc).ToUniversalTime();


            // New image data is decoded and saved over the style's existing icon file, and the
            // style then points at that file name.
            var imageData = request.Properties.FirstOrDefault(e => e.Name == nameof(request.ImageData));
            if (imageData is not null && !string.IsNullOrEmpty(imageData.Value?.ToString()))
            {
                var newImage = new Bitmap(UploadHelper.GetImage(imageData.Value.ToString(), 5));
                UploadHelper.SaveImage(newImage, session.TenantId, _pathLocator, style.Id.ToString("N"), UploadType.SignalIcon);
                style.Image = style.Id.ToString("N") + ".png";
            }
            else if (!string.IsNullOrEmpty(style.Image))
            {
                var existingImage = request.Properties.FirstOrDefault(e => e.Name == nameof(NotificationStyle.Image));
                if (existingImage is not null && string.IsNullOrEmpty(existingImage.Value?.ToString()))
                    UploadHelper.DeleteUpload(session.TenantId, _pathLocator, style.Id.ToString("N") + ".png", UploadType.SignalIcon);
            }


            // New sound data is written by SaveSound and replaces any earlier file of the same
            // name.
            var soundData = request.Properties.FirstOrDefault(e => e.Name == nameof(request.SoundData));
            if (soundData is not null && !string.IsNullOrEmpty(soundData.Value?.ToString()))
            {
                SaveSound(session.TenantId, style.Id.ToString("N"), soundData.Value.ToString());
                style.Sound = style.Id.ToString("N") + ".mp3";
            }
            else if (!string.IsNullOrEmpty(style.Sound))
            {
                var existingSound = request.Properties.FirstOrDefault(e => e.Name == nameof(NotificationStyle.Sound));
                if (existingSound is not null && string.IsNullOrEmpty(existingSound.Value?.ToString()))
                    UploadHelper.DeleteUpload(session.TenantId, _pathLocator, style.Id.ToString("N") + ".mp3", UploadType.NotificationSound);
            }

            // The expression is rebuilt from the bound values, so a change to the expression or
            // the notification types takes effect in the new rule.
            var expressionBuilder = ExpressionHelper.GetParser(db, style.NotificationTypes);
            var builtExpression = expressionBuilder.Parse(style.Expression);

            var metadataRuleManager = _ruleMetadataManager;
            // Remove comes before add so the engine never holds two rules under one id. The parse
            // runs before the removal, so if it throws, the style keeps its old rule.
            metadataRuleManager.RemoveRule(session.TenantId, id.ToString());

            metadataRuleManager.AddRule(
                session.TenantId,
                new PartitionedNotificationMetadataRule(
                    session.TenantId,
                    style.Id.ToString(),
                    builtExpression,
                    "STYLE-" + style.Id.ToString("N"),
                    style.PartitionId, style.StartTime, style.EndTime)
                {
                    DayOfWeek = (DayOfWeekMultiSelection)style.DayOfWeek,
                    NotificationTypes = new HashSet<string>(style.NotificationTypes.Select(a => a.ToString())),
                    DestinationId = style.AdministratorId?.ToString(),
                    OwnerId = style.AdministratorId?.ToString()
                });


            // The overload that takes an administrator is used only when the loaded style has one.
            if (style.Administrator == null)
                await _realtimeNotificationReporter.AddOrUpdateNotificationStyle(session.TenantId, session.CustomerId, style);
            else
                await _realtimeNotificationReporter.AddOrUpdateNotificationStyle(session.TenantId, session.CustomerId, style, style.Administrator);

            // The database save runs last, after the rule and the realtime update, and Changes
            // reports how many rows it wrote.
            return new OkObjectResult(new GenericGUIDUpdateResponse { Changes = await db.SaveChangesAsync(), Id = style.Id });
        }

        [HttpDelete("/api/NotificationStyles/{Id}")]
        public async Task<ActionResult<GenericGUIDDeleteResponse>> DeleteNotificationStyle([FromRoute] Guid id)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            // The query already limits deletion: global styles only for a system administrator,
            // owned styles only for their owner; anything else is reported as not found.
            var style = await db.Partitions
                .FilterSoftDeleted()
                .FilterPartitionByPermission(session, Permissions.ViewGlobalRule | Permissions.ViewAdminRule)
                .SelectMany(e => e.NotificationStyles)
                .FirstOrDefaultAsync(e => e.Id == id && ((e.AdministratorId == null && session.IsSysAdmin) || (e.AdministratorId != null && e.AdministratorId == session.AdministratorId)));

            if (style is null)
                return new NotFoundObjectResult(id);

            if (style.AdministratorId != null && session.AdministratorId != style.AdministratorId && !session.IsSysAdmin)
                return await ReturnValidationError(id, new ValidationResult(Validation.RequestDenied));

            // Even the owner needs the admin-rule permission in the style's partition, and every
            // style needs the global-rule permission there.
            if (style.AdministratorId != null && !PermissionQueryableHelpers.HasPermission(session, style.PartitionId, Permissions.AddAdminRule))
                return await ReturnValidationError(id, new ValidationResult(Validation.RequestDenied));

            if (!PermissionQueryableHelpers.HasPermission(session, style.PartitionId, Permissions.AddGlobalRule))
                return await ReturnValidationError(id, new ValidationResult(Validation.RequestDenied));

            db.NotificationStyles.Remove(style);

            // The row is deleted before the rule is removed, so if the save throws the compiled
            // rule stays in place.
            await db.SaveChangesAsync();

            var metadataManager = _ruleMetadataManager;
            metadataManager.RemoveRule(session.TenantId, style.Id.ToString());

            return new OkObjectResult(new GenericGUIDDeleteResponse { Id = style.Id });
        }

        /// <summary>
        /// Decodes a base64 sound payload and writes it as the style Id followed by ".mp3" in the
        /// tenant's notification sound folder, overwriting any file already there.
        /// </summary>
        private void SaveSound(Guid tenantId, string id, string data)
        {
            // Finds the "base64," marker of a data URL, ignoring case; the seven characters added
            // skip the marker itself.
            var i = data.IndexOf("base64,", StringComparison.CurrentCultureIgnoreCase);
            var str = data[(i + 7)..];

            var bytes = Convert.FromBase64String(str);

            // The limit is on decoded bytes: 5,000,000 bytes is accepted and 5,000,001 throws
            // before anything is written.
            if (bytes.Length > 5000000)
                throw new InvalidOperationException("Sound Exceeds 5MB");

            var path = _pathLocator.GetUploadPath(tenantId, Config.Abstract.UploadType.NotificationSound);

            // Creates the tenant's sound folder on first use so that the write below has a folder
            // to write into.
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);

            System.IO.File.WriteAllBytes(System.IO.Path.Combine(path, id + ".mp3"), bytes);
        }
    }
}
