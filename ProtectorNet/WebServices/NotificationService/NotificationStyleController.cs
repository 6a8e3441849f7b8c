/*
 * Serves the REST endpoints that list, read, create, update and delete notification styles in the
 * caller's tenant database. Each action opens the tenant database with GetDb, loads the admin
 * session, and limits styles to non-deleted partitions the session may reach, either through the
 * privilege cache or through FilterPartitionByPermission. Writes follow a fixed path: check scope
 * and permissions, parse the filter expression against the style's notification types, store the
 * entity and any image or sound through file storage, then register the rule with the rule
 * metadata manager under the style id and push the style to the realtime reporter. Delete removes
 * both the row and that rule.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Db;
using ProtectorNet.Controllers;
using ProtectorNet.Notifications;
using ProtectorNet.ACE.Server;
using ProtectorNet.ModelBinder;
using ProtectorNet.NCE;
using ProtectorNet.NCE.Expressions;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.CommonActors;
using ProtectorNet.Lang;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Storage;
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Authorization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.DateHelpers;
using IO = System.IO;

namespace ProtectorNet.WebServices.NotificationService
{
    /// <summary>
    /// A request authenticated by any one of the three listed schemes (cookie, API key or the
    /// second key scheme) reaches these actions; GetAdminSession then supplies the tenant, customer
    /// and administrator that every query is scoped by.
    /// </summary>
    [Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
    public class NotificationStyleController : SydeRo
    {
        /// <summary>
        /// Only SaveSound reads the path locator; the actions themselves write media through
        /// _filesStorage.
        /// </summary>
        private readonly IPathLocator _pathLocator;
        private readonly IRealtimeNotificationReporter _realtimeNotificationReporter;
        /// <summary>
        /// The rule metadata manager keeps one live rule per style, keyed by tenant and
        /// style.Id.ToString(); Add, Update and Delete all use that same key, so removing and
        /// re-adding a rule replaces it.
        /// </summary>
        private readonly IRuleMetadataManager _ruleMetadataManager;
        private readonly ITimeProvider _timeProvider;
        private readonly IFileStorage _filesStorage;

        /// <summary>
        /// The tenant configuration, database locator, linking, admin activity and privilege cache
        /// dependencies go to SydeRo; the rest are kept for this controller's own media and
        /// rule handling.
        /// </summary>
        public NotificationStyleController(
                IMultiTenantConfigurationManager multiTenantConfigurationManager,
                ITenantDatabaseLocator dbLocator,
                ILinkingManager linkingManager,
                IPathLocator pathLocator,
                IRuleMetadataManager ruleMetadataManager,
                IRealtimeNotificationReporter realtimeNotificationReporter,
                IAdminActivityFactory adminActivityFactory,
                IPrivilegeCache privilegeCache,
                ITimeProvider timeProvider,
                IFileStorage filesStorage
        ) : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
        {
            _pathLocator = pathLocator;
            _ruleMetadataManager = ruleMetadataManager;
            _realtimeNotificationReporter = realtimeNotificationReporter;
            _timeProvider = timeProvider;
            _filesStorage = filesStorage;
        }

        [HttpGet("/api/NotificationStyles")]
        [HttpGet("/api/Partitions/{partitionId}/NotificationStyles")]
        public async Task<IActionResult> QueryNotificationStyles(
                [FromQuery] QueryNotificationStyles request,
                [FromRoute] int? partitionId = null,
                CancellationToken ct = default
        )
        {
            // The database context is disposed when the action returns, so every query below must
            // be awaited before then.
            using var db = await GetDb();

            // Find Session
            var session = await GetAdminSession();
            // Filter is optional: with none given, the query starts from every style in the tenant
            // database and is narrowed only by the partition and owner conditions below.
            var rules = db.NotificationStyles.OptionalFilter(request.Filter);
            // A partition id in the route wins over one in the query string; with neither, the
            // query covers every partition the session may see.
            partitionId = partitionId ?? request.PartitionId;
            // possiblePartitions comes from the privilege cache for this tenant and administrator,
            // and both branches below keep only partitions that appear in it.
            var possiblePartitions = await _privilegeCache.GetPartitions(session.TenantId, session.AdministratorId);

            if (partitionId != null)
            {
                // Specific Partition. Validate it's an authorized partition
                var partition = await db.Partitions
                    .FilterSoftDeleted()
                    .Where(e => possiblePartitions.Contains(e.Id))
                    .FirstOrDefaultAsync(e => e.Id == partitionId.Value, default);

                // A partition that exists but is soft deleted or outside the session's partitions
                // gets the same PartitionNotFound error as one that does not exist.
                if (partition is null) return await ReturnValidationError(request, new[] { new ValidationResult(Validation.PartitionNotFound) });
                rules = rules.Where(e => e.PartitionId == partition.Id);
            }
            else
            {
                // This is a query for all partitions.
                var partitions = await db.Partitions
                    .FilterSoftDeleted()
                    .Where(e => possiblePartitions.Contains(e.Id))
                    .Select(e => e.Id)
                    .ToListAsync(default);
                // The id list is loaded first so the style query can test membership against a
                // plain list of ids.
                rules = rules.Where(e => partitions.Contains(e.PartitionId));
            }

            // The scopes are checked in order, so GlobalOnly wins when both flags are set; with
            // neither flag the caller gets the global styles plus their own, never another
            // administrator's.
            if (request.GlobalOnly) rules = rules.Where(e => e.AdministratorId == null);
            else if (request.AdminOnly) rules = rules.Where(e => e.AdministratorId == session.AdministratorId);
            else rules = rules.Where(e => e.AdministratorId == null || e.AdministratorId.Value == session.AdministratorId);

            // Return a super lightweight query given extra query parameter
            if (request.StyleOnly.HasValue && request.StyleOnly.Value)
            {
                // StyleOnly projects just the display fields, leaving out schedule, expression and
                // ownership, for callers that only need to render a notification.
                var scoped = rules.Select(e => new ScopedNotificationStyle()
                {
                    Id = e.Id,
                    Color = e.Color,
                    Image = e.Image,
                    Sound = e.Sound,
                    IsBackgroundColor = e.IsBackgroundColor
                });
                // This branch counts and returns the whole filtered set without paging, so
                // TotalRecords always equals the number of results.
                var response = new GenericPagedResponse<ScopedNotificationStyle>()
                {
                    TotalRecords = await scoped.CountAsync(ct),
                    Results = await scoped.ToListAsync(ct)
                };
                // Null fields are left out of the JSON, so a style without an image or sound has
                // no Image or Sound key at all.
                return new JsonResult(response, new Newtonsoft.Json.JsonSerializerSettings()
                {
                    NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore
                });
            }
            else
            {
                // DefaultPagedResponse pages the query with the paging fields of the request;
                // results come ordered by Id ascending.
                var response = await DefaultPagedResponse(
                        rules,
                        request,
                        new OrderByDefinition(OrderByDirection.ASC, nameof(NotificationStyle.Id))
                );
                return new OkObjectResult(response);
            }
        }

        [HttpGet("/api/NotificationStyles/{id}")]
        public async Task<ActionResult<GenericFindResponse<NotificationStyle>>> FindNotificationStyle([FromRoute] Guid id)
        {
            // Uses Read Rule Permission, The Existence of the rule model is not critical to calling features (Notification tent/list/alert are not calling features)
            using var db = await GetDb();
            var session = await GetAdminSession();
            // Reading a style needs only PartitionRead on its partition; the style is reached
            // through its partition, so styles of soft-deleted partitions are not found. Another
            // administrator's style is found only by a system administrator, as on update.
            var style = await db.Partitions
                .FilterSoftDeleted()
                .FilterPartitionByPermission(session, Permissions.View_Notification_Settings)
                .SelectMany(e => e.NotificationStyles)
                .FirstOrDefaultAsync(e => e.Id == id && (e.AdministratorId == null || e.AdministratorId == session.AdministratorId || session.IsSysAdmin));

            if (style is null) return new NotFoundObjectResult(id);
            return new OkObjectResult(new GenericFindResponse<NotificationStyle>(style));
        }

        [HttpPost("/api/NotificationStyles")]
        public async Task<ActionResult<GenericGUIDAddResponse>> AddNotificationStyle([FromBody] AddNotificationStyle request)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();

            // An administrator-scoped style needs the admin rule permission on the partition, and
            // a global style needs the global rule permission.
            var permission = request.AdministratorId.HasValue
                ? Permissions.Manage_Admin_Notification_Styles
                : Permissions.Manage_Global_Notification_Styles;
            var partition = await db.Partitions
                .FilterSoftDeleted()
                .FilterPartitionByPermission(session, permission)
                .FirstOrDefaultAsync(e => e.Id == request.PartitionId);

            // An unknown partition and a partition without the needed permission both return
            // PartitionNotFound.
            if (partition is null) return await ReturnValidationError(request, new[] { new ValidationResult(Validation.PartitionNotFound) });
            // Only a system administrator may create a style on behalf of another administrator;
            // anyone else gets AdminNotFound unless the id is their own.
            if (request.AdministratorId.HasValue && !session.IsSysAdmin && session.AdministratorId != request.AdministratorId.Value)
                return await ReturnValidationError(request, new[] { new ValidationResult(Validation.AdminNotFound) });

            // Times are given the UTC kind without being shifted: SpecifyKind marks the value as
            // UTC, so ToUniversalTime leaves it unchanged, and an input of 08:00 with no kind is
            // stored as 08:00 UTC.
            var style = new NotificationStyle()
            {
                PartitionId = partition.Id,
                AdministratorId = request.AdministratorId,
                Color = request.Color,
                IsBackgroundColor = request.IsBackgroundColor,
                StartTime = request.StartTime != null ? DateTime.SpecifyKind(request.StartTime.Value, DateTimeKind.Utc).ToUniversalTime() : request.StartTime,
                EndTime = request.EndTime != null ? DateTime.SpecifyKind(request.EndTime.Value, DateTimeKind.Utc).ToUniversalTime() : request.EndTime,
                DayOfWeek = request.DayOfWeek,
                NotificationTypesCSV = request.NotificationTypesCSV,
                CustomerId = session.CustomerId,
                Expression = request.Expression
            };

            // The parser is built from the style's notification types, and the expression is
            // parsed before the style is added, so if Parse throws nothing has been written.
            var expressionBuilder = ExpressionHelper.GetParser(db, style.NotificationTypes);
            var builtExpression = expressionBuilder.Parse(style.Expression);
            db.NotificationStyles.Add(style);
            // This first save stores the row; the media names set below follow from style.Id and
            // are written by the second save.
            await db.SaveChangesAsync(default);

            if (!string.IsNullOrEmpty(request.ImageData))
            {
                // Image files are named from style.Id in "N" format (32 hex digits without
                // hyphens) plus ".png", and style.Image holds just that file name.
                var image = UploadHelper.GetImageAsPng(request.ImageData, 5);
                await _filesStorage.SaveFileAsync(image, session, style.Id.ToString("N"), UploadType.NotificationImage, $"{style.Id.ToString("N")}.png");
                style.Image = $"{style.Id.ToString("N")}.png";
            }

            if (!string.IsNullOrEmpty(request.SoundData))
            {
                // We have sounds. Save them
                int baseStart = request.SoundData.IndexOf("base64,", StringComparison.CurrentCultureIgnoreCase);
                // The base64 payload begins right after the marker, whose length is 7; for
                // "data:audio/mpeg;base64,AAAA" IndexOf returns 16, so decoding starts at index 23
                // with "AAAA".
                byte[] soundBytes = Convert.FromBase64String(request.SoundData.Substring(baseStart + 7));
                // The 5,000,000 byte limit applies to the decoded bytes, not to the base64 text,
                // which is about a third larger.
                if (soundBytes.Length > 5000000) throw new InvalidOperationException("Sound Exceeds 5MB");
                await _filesStorage.SaveFileAsync(soundBytes, session, style.Id.ToString("N"), UploadType.NotificationSound);
                style.Sound = $"{style.Id.ToString("N")}.mp3";
            }

            // The second save stores the Image and Sound names set above.
            await db.SaveChangesAsync(default);

            // Add metadata rule
            var ruleManager = _ruleMetadataManager;
            // The rule gets the already parsed expression, the name "style-" plus the id in "N"
            // format, the partition, and the schedule window; DayOfWeek is cast to the
            // CommonActors flag type.
            ruleManager.AddRule(session.TenantId, new PartitionedNotificationMetadataRule(session.TenantId, style.Id.ToString(), builtExpression, "style-" + style.Id.ToString("N"), style.PartitionId, style.StartTime, style.EndTime)
            {
                DayOfWeek = (ProtectorNet.CommonActors.DayOfWeekMultiSelection)style.DayOfWeek,
                NotificationTypes = new HashSet<String>(style.NotificationTypes.Select(a => a.ToString())),
                DestinationId = style.AdministratorId.ToString(),
                OwnerId = style.AdministratorId.ToString()
            });

            // The realtime reporter is told only after both saves, so it receives the style with
            // its final Image and Sound names.
            await _realtimeNotificationReporter.AddOrUpdateNotificationStyle(session.TenantId, session.CustomerId, style);

            // Return Style ID
            return new OkObjectResult(new GenericGUIDAddResponse() { Id = style.Id });
        }

        [HttpPut("/api/NotificationStyles/{id}")]
        public async Task<ActionResult<GenericGUIDUpdateResponse>> UpdateNotificationStyle([FromRoute] Guid id, [FromBody] UpdateNotificationStyle request)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();

            // Administrator and its Credentials are loaded so that an administrator-scoped style
            // can be passed to the reporter together with its owner at the end of the update.
            var style = await db.Partitions
                .FilterSoftDeleted()
                .FilterPartitionByPermission(session, Permissions.View_Notification_Settings)
                .SelectMany(e => e.NotificationStyles)
                .Include(e => e.Administrator)
                    .ThenInclude(e => e.Credentials)
                .FirstOrDefaultAsync(e => e.Id == id);

            if (style is null) return new NotFoundObjectResult(id);
            // Three checks in a row: another administrator's style is refused unless the caller is
            // a system administrator, an administrator-scoped style also needs the admin rule
            // permission, and every update needs the global rule permission on the style's
            // partition.
            if (style.AdministratorId != null && style.AdministratorId != session.AdministratorId && !session.IsSysAdmin)
                return await ReturnValidationError(request, new[] { new ValidationResult(Validation.RequestDenied) });
            if (style.AdministratorId != null && !session.HasPermission(style.PartitionId, Permissions.Manage_Admin_Notification_Styles))
                return await ReturnValidationError(request, new[] { new ValidationResult(Validation.RequestDenied) });
            if (!session.HasPermission(style.PartitionId, Permissions.Manage_Global_Notification_Styles))
                return await ReturnValidationError(request, new[] { new ValidationResult(Validation.RequestDenied) });

            // ImageData and SoundData are not entity fields and are handled below; identity and
            // ownership fields are never taken from the request, so an update cannot move a style
            // to another partition, owner or customer.
            string[] ignoreProperties = new[]
            {
                "ImageData",
                "SoundData",
                nameof(style.Id),
                nameof(style.PartitionId),
                nameof(style.AdministratorId),
                nameof(style.Administrator),
                nameof(style.CustomerId)
            };

            // Only the properties named in the request are written onto the tracked entity; any
            // field left out keeps its stored value.
            await ModelBinder.ModelBinder.Bind(style, request.Properties.Where(e => !ignoreProperties.Contains(e.Name)).ToList());
            // Times are relabelled as UTC only when the request sent them, so a stored time is not
            // converted again on an update that leaves it out.
            if (request.Properties.Any(e => e.Name == nameof(style.StartTime)) && style.StartTime != null) style.StartTime = DateTime.SpecifyKind(style.StartTime.Value, DateTimeKind.Utc).ToUniversalTime();
            if (request.Properties.Any(e => e.Name == nameof(style.EndTime)) && style.EndTime != null) style.EndTime = DateTime.SpecifyKind(style.EndTime.Value, DateTimeKind.Utc).ToUniversalTime();

            var imageData = request.Properties.FirstOrDefault(e => e.Name == "ImageData");
            // New image data replaces the file under the same "N"-format name, so the stored file
            // is overwritten rather than added beside the old one.
            if (imageData != null && !string.IsNullOrEmpty(imageData.Value?.ToString()))
            {
                var newImage = UploadHelper.GetImageAsPng(imageData.Value.ToString(), 5);
                await _filesStorage.SaveFileAsync(newImage, session, $"{style.Id:N}", UploadType.NotificationImage, $"{style.Id:N}.png");
                style.Image = $"{style.Id:N}.png";
            }
            else if (!string.IsNullOrEmpty(style.Image))
            {
                // See if we're trying to delete
                var existingImage = request.Properties.FirstOrDefault(e => e.Name == nameof(style.Image));
                // This branch runs only when no new image data came and the style has an image;
                // the file is deleted when the request sends an Image property whose value is null
                // or empty.
                if (existingImage != null && string.IsNullOrEmpty(existingImage.Value?.ToString()))
                {
                    // The deleted file is found by a path built from the tenant id and the style's
                    // "N"-format id.
                    await _filesStorage.DeleteFileAsync($"Uploads/NotificationImages/{session.TenantId}/{style.Id.ToString("N")}.png", session, UploadType.NotificationImage, $"{style.Id.ToString("N")}.png");
                }
            }

            var soundData = request.Properties.FirstOrDefault(e => e.Name == "SoundData");
            if (soundData != null && !string.IsNullOrEmpty(soundData.Value?.ToString()))
            {
                // We have sounds. Save them
                int baseStart = soundData.Value.ToString().IndexOf("base64,", StringComparison.CurrentCultureIgnoreCase);
                // The decode works as in AddNotificationStyle: everything after "base64," is
                // decoded, and the 5,000,000 byte limit is checked on the result.
                byte[] soundBytes = Convert.FromBase64String(soundData.Value.ToString().Substring(baseStart + 7));
                if (soundBytes.Length > 5000000) throw new InvalidOperationException("Sound Exceeds 5MB");
                await _filesStorage.SaveFileAsync(soundBytes, session, style.Id.ToString("N"), UploadType.NotificationSound);
                style.Sound = $"{style.Id.ToString("N")}.mp3";
            }
            else if (!string.IsNullOrEmpty(style.Sound))
            {
                // See if we're trying to delete the sound
                var existingSound = request.Properties.FirstOrDefault(e => e.Name == nameof(style.Sound));
                // As with the image, a Sound property sent with a null or empty value deletes the
                // stored .mp3 file under the tenant's sound upload path.
                if (existingSound != null && string.IsNullOrEmpty(existingSound.Value?.ToString()))
                {
                    await _filesStorage.DeleteFileAsync($"Uploads/NotificationSounds/{session.TenantId}/{style.Id.ToString("N")}.mp3", session, UploadType.NotificationSound, $"{style.Id.ToString("N")}.mp3");
                }
            }

            // The parser uses the notification types after binding, so a changed type list affects
            // how the new expression is read.
            var expressionBuilder = ExpressionHelper.GetParser(db, style.NotificationTypes);
            var builtExpression = expressionBuilder.Parse(style.Expression);

            // Find metadata manager associated with this partition
            var metadataRuleManager = _ruleMetadataManager;
            // The old rule is removed and a new one is built from the bound values, so schedule,
            // types and expression changes take effect in the live rules.
            metadataRuleManager.RemoveRule(session.TenantId, id.ToString());

            // Add metadata rule
            metadataRuleManager.AddRule(session.TenantId, new PartitionedNotificationMetadataRule(session.TenantId, style.Id.ToString(), builtExpression, "style-" + style.Id.ToString("N"), style.PartitionId, style.StartTime, style.EndTime)
            {
                DayOfWeek = (ProtectorNet.CommonActors.DayOfWeekMultiSelection)style.DayOfWeek,
                NotificationTypes = new HashSet<String>(style.NotificationTypes.Select(a => a.ToString())),
                DestinationId = style.AdministratorId?.ToString(),
                OwnerId = style.AdministratorId?.ToString()
            });

            // The overload that takes the owner is called only when the style has a loaded
            // Administrator; global styles use the overload without an owner.
            if (style.Administrator is null) await _realtimeNotificationReporter.AddOrUpdateNotificationStyle(session.TenantId, session.CustomerId, style);
            else await _realtimeNotificationReporter.AddOrUpdateNotificationStyle(session.TenantId, session.CustomerId, style, style.Administrator);

            // Return Style ID
            return new OkObjectResult(new GenericGUIDUpdateResponse()
            {
                Changes = await db.SaveChangesAsync(default),
                Id = style.Id
            });
        }

        [HttpDelete("/api/NotificationStyles/{id}")]
        public async Task<ActionResult<GenericGUIDDeleteResponse>> DeleteNotificationStyle([FromRoute] Guid id)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();

            var style = await db.Partitions
                .FilterSoftDeleted()
                .FilterPartitionByPermission(session, Permissions.View_Notification_Settings)
                .SelectMany(e => e.NotificationStyles)
                .FirstOrDefaultAsync(e => e.Id == id && (e.AdministratorId == null && session.IsSysAdmin || e.AdministratorId != null && e.AdministratorId.Value == session.AdministratorId));

            if (style is null) return new NotFoundObjectResult(id);
            // The same three permission checks as in update are applied; for a global style only
            // the last check, PartitionGlobalRuleUpdate, can still refuse the request.
            if (style.AdministratorId != null && style.AdministratorId != session.AdministratorId && !session.IsSysAdmin)
                return await ReturnValidationError(id, new[] { new ValidationResult(Validation.RequestDenied) });
            if (style.AdministratorId != null && !session.HasPermission(style.PartitionId, Permissions.Manage_Admin_Notification_Styles))
                return await ReturnValidationError(id, new[] { new ValidationResult(Validation.RequestDenied) });
            if (!session.HasPermission(style.PartitionId, Permissions.Manage_Global_Notification_Styles))
                return await ReturnValidationError(id, new[] { new ValidationResult(Validation.RequestDenied) });

            // The row is deleted before the live rule is removed, using the same
            // style.Id.ToString() key that AddRule used.
            db.NotificationStyles.Remove(style);
            await db.SaveChangesAsync(default);

            var metadataManager = _ruleMetadataManager;
            metadataManager.RemoveRule(session.TenantId, style.Id.ToString());

            return new OkObjectResult(new GenericGUIDDeleteResponse()
            {
                Id = style.Id
            });
        }

        /// <summary>
        /// Decodes a data URL's base64 payload with the same marker and 5,000,000 byte limit as the
        /// actions, then writes it to the local disk as id plus ".mp3" under the tenant's sound
        /// upload path.
        /// </summary>
        private void SaveSound(Guid tenantId, string id, string data)
        {
            int baseStart = data.IndexOf("base64,", StringComparison.CurrentCultureIgnoreCase);
            byte[] soundBytes = Convert.FromBase64String(data.Substring(baseStart + 7));
            if (soundBytes.Length > 5000000) throw new InvalidOperationException("Sound Exceeds 5MB");

            string path = _pathLocator.GetUploadPath(tenantId, UploadType.NotificationSound);
            // The directory is created when missing so that WriteAllBytes has a folder to write
            // into; an existing file with the same name is overwritten.
            if (!IO.Directory.Exists(path)) IO.Directory.CreateDirectory(path);
            IO.File.WriteAllBytes(IO.Path.Combine(path, id + ".mp3"), soundBytes);
        }
    }
}
