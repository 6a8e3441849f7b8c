/*
 * Handles a PUT that updates one user, matching only users with no partition or with a partition
 * among the session's user partitions. The method builds a chain of update rules from the
 * session's permissions and shared actions, then opens a transaction and returns a forbidden
 * result if the simulated update is not allowed. For each of panel actions, reader panel actions,
 * groups, description fields and partitions, it compares the stored values with the updater's
 * values and logs an administrative activity when they differ; a log that returns a
 * DTOErrorResponse turns into a 400 with code 299. It ends by returning the user's readable
 * properties, plus the changed object keys when anything changed.
 */
using Microsoft.AspNetCore.Authorization;
using ProtectorNet.WebServices.PartitionService;
using ProtectorNet.WebAPI.Common.DTOs;
using Microsoft.AspNetCore.Mvc;
using ProtectorNet.ModelBinder;
using ProtectorNet.Licensing.Abstract;
using ProtectorNet.Db;
using System;
using System.Collections.Generic;
using System.Linq;
using LinqKit;
using System.Threading.Tasks;

namespace ProtectorNet.WebServices.UsersService
{
    [ServiceDescription("Users service", "Manage users")]
    [Authorize(AuthenticationSchemes = "Cookies,apikey")]
    public partial class UsersController : SydeRo
    {
        [HttpPut("/users/update/{id}", Name = "Update user object")]
        public async Task<ActionResult<GenericUpdateResponse>> Update(
            [FromRoute(Name="id")] int id,
            [FromBody] GenericUpdateRequest request) {
            // Both the context and the session are disposed when the request ends, and the rule
            // lambdas below capture the session, so neither may be released before the transaction
            // is used.
            await using var db = await GetDatabaseContext();
            await using var session = await GetSessionAsync();
            // The licensing check runs before any permission or query work, so an invalid module
            // gets Forbid without touching user data.
            if (!await db.Licensing.CheckIfModuleIsValid(ModuleName.ProtectorNet))
                return Forbid();

            // These flags are read once and captured by the rule chain: canManageUsers gates the
            // Enabled and Partition updaters, and writeFull gates the Username updater.
            var canManageUsers = session.Permissions.CheckPermission(
                PermissionPath.UsersUsersHasWriteAccess);

            var writeFull = session.Permissions.CheckPermission(
                PermissionPath.UsersUsersUsernameWriteFullAccess);

            var writeFullValues = session.Permissions.CheckPermission(
                PermissionPath.UsersUsersHasFullValueWriteAccess);
            // Group ids pass only if the session holds that group. The reader and panel action
            // updaters are added only when the partition shares at least one such action, and then
            // only shared ids pass. The Partition updater requires a root partition and
            // canManageUsers, and a simulation yielding PartitionsDisabled raises error 99.
            var update = await db.Users
                .Where(x => x.Partition == null || 
                    session.Partition.UserPartitions.Any(y => y.PartitionId == x.PartitionId))
                .UpdateObjectId(this, request, id, update => update
                    .Decide(ctx => ctx.TargetType == TargetType.Parameters)
                    .Then(r => r.AddUpdater<User>(
                        u => u.UserGroups,
                        x => x.AsArray(y => session.UserGroups.Any(z => z.Id == y))))
                    .Next()
                        .Decide(ctx => session.Partition.SharedReaderPanelActions.Any())
                        .Then(r => r.AddUpdater<User>(
                            x => x.ReaderPanelActions,
                            x => x.AsArray(y => session.Partition.SharedReaderPanelActions.Any(z => z.Id == y))))
                    .Next()
                        .Decide(ctx => session.Partition.SharedPanelActions.Any())
                        .Then(r => r.AddUpdater<User>(
                            x => x.PanelActions,
                            x => x.AsArray(y => session.Partition.SharedPanelActions.Any(z => z.Id == y))))
                    .Next()
                        .Decide(
                            sim => canManageUsers,
                            exec => exec
                                .Then(exc => exc.AddUpdater<User>(
                                    x => x.Enabled,
                                    x => x.Type().AsBool(canManageUsers))))
                    .Decide(sim => writeFull)
                        .Then(exc => exc.AddUpdater<User>(
                            x => x.Username,
                            x => x.Type().AsString(writeFull)))
                    .Decide(
                        sim => session.Partition.PartitionType == Db.PartitionType.RootPartition && canManageUsers,
                        exec => exec
                            .Then(r => r.AddUpdater<User>(
                                u => u.Partition,
                                u => u.ConnectOrUpdate2()))
                            .Decide(r => r.Sim() is PartitionsDisabled)
                                .Then(z => z.Error(99))))
                .CreateTransaction();
            // On denial, the body reports panel action and reader panel action statuses from the
            // simulation, each checked for ActionView against the session partition.
            if(!await update.IsAllowed())
                return new ObjectUpdateForbidden(request, update.Database, new[] {
                    PermissionStatus<PanelAction>.FromResult(
                        update.Simulation.DatabaseSimulation.Result<PanelAction>(),
                        p => p.ToStatus(session.Partition, PanelPermission.ActionView)),
                    PermissionStatus<UserReaderPanelAction>.FromResult(
                        update.Simulation.DatabaseSimulation.Result<UserReaderPanelAction>(),
                        p => p.ToStatus(session.Partition, PanelPermission.ActionView))
                });
            // This user becomes the Target of every activity logged below.
            var user = await update.Database.FirstAsync<User>();
            
            // Each caller treats an ObjectResult whose Value is a DTOErrorResponse as a rate-limit
            // failure and stops with code 299, so a later category is not logged once one fails.
            ActionResult log_update(AdministrativeActivityAction action)
            {
                return LogResult(update.UpdateAdministrativeActivity(
                    new AdministrativeActivity { Action = action, User = session.User, Target = user }));
            }

            // Renaming the account named "admin" is refused with code 199 when the session user
            // has a PasswordHash, and this check runs before any activity is logged.
            if (user.Username == "admin" && update.AnyChanges(x => x.Username) && session.User.PasswordHash != null)
            {
                return BadRequest(new { Error = "Attempt to change username of admin with retained password", ErrorCode = 199 });
            }

            // GetUpdater returns null when the rule chain did not add that updater, for example
            // when no reader actions are shared, and then the block is skipped.
            var readerUpdater = update.Builder.GetUpdater<User>(x => x.ReaderPanelActions);

            if (readerUpdater != null)
            {
                var origReader = update.Database.Table<UserReaderPanelAction, int>()
                    .Where(x => x.UserId == user.Id)
                    .Select(x => x.PanelActionId)
                    .ToSets();
                // The user's stored action ids, as a set, are compared with UpdatedIds: stored
                // {3,5} against updated {3,5} logs nothing, while updated {3} logs one change.
                if (await origReader != readerUpdater.UpdatedIds)
                {
                    if (log_update(AdministrativeActivityAction.UserReaderPanelActionsChanged) is ObjectResult { Value: DTOErrorResponse })
                        return BadRequest(new { Error = "Permissions could not be updated due to rate limiting", ErrorCode = 299 });
                }
            }

            // Same comparison as for reader actions, against the UserPanelAction rows.
            var actionsUpdater = update.Builder.GetUpdater<User>(x => x.PanelActions);

            if (actionsUpdater != null)
            {
                var origActions = update.Database.Table<UserPanelAction, int>()
                    .Where(x => x.UserId == user.Id)
                    .Select(x => x.PanelActionId)
                    .ToSets();
                if (await origActions != actionsUpdater.UpdatedIds)
                {
                    if (log_update(AdministrativeActivityAction.UserPanelActionsChanged) is ObjectResult{Value:DTOErrorResponse})
                        return BadRequest(new { Error = "Permissions could not be updated due to rate limiting", ErrorCode = 299 });
                }
            }
            var groupsUpdater = update.Builder.GetUpdater<User>(x => x.UserGroups);
            if (groupsUpdater != null)
            {
                // Group links are keyed by MemberId, and their GroupId values are compared with
                // the updater's ids.
                var origGroups = update.Database.Table<UserUserGroup, int>()
                    .Where(x => x.MemberId == user.Id)
                    .Select(x => x.GroupId)
                    .ToSets();
                if (await origGroups != groupsUpdater.UpdatedIds)
                {
                    if (log_update(AdministrativeActivityAction.UserGroupsChanged) is ObjectResult { Value: DTOErrorResponse })
                        return BadRequest(new { Error = "Permissions could not be updated due to rate limiting", ErrorCode = 299 });
                }
            }

            var descFieldsUpdater = update.Builder.GetUpdater<User>(x => x.UserDescription, x => x.FieldValues);

            if (descFieldsUpdater != null)
            {
                var origFields = update.Database.Table<UserDescriptionField>();
                // Every description field is checked, and a field id missing from UpdatedValues
                // compares against its default.
                foreach (var field in await origFields)
                {
                    var origFieldValue = update.Database.Table<UserDescriptionFieldValue>()
                        .Where(x => x.UserDescriptionFieldId == field.Id && x.UserId == user.Id);
                    
                    if (await origFieldValue != descFieldsUpdater.UpdatedValues.GetValueOrDefault(field.Id))
                    {
                        if (log_update(AdministrativeActivityAction.UserDescriptionFieldsChanged) is ObjectResult { Value: DTOErrorResponse })
                            return BadRequest(new { Error = "Permissions could not be updated due to rate limiting", ErrorCode = 299 });
                        // After the first differing field the loop stops, so at most one
                        // UserDescriptionFieldsChanged entry is logged however many fields change.
                        break;
                    }
                }
            }

            var groupUpdater = update.Builder.GetUpdater<User>(x => x.Partition);

            if (groupUpdater != null)
            {
                var origPartitions = update.Database.Table<UserPartitions>().Where(x => x.UserId == user.Id);
                // Only removals are logged: if every existing partition link is still in
                // UpdatedPartitions, adding new partitions alone records no UnlinkFromPartition.
                if (origPartitions.Any(x => !groupUpdater.UpdatedPartitions.Contains(x.PartitionId)))
                {
                    if (log_update(AdministrativeActivityAction.UnlinkFromPartition) is ObjectResult{Value: DTOErrorResponse})
                        return BadRequest(new { Error = "Permissions could not be updated due to rate limiting", ErrorCode = 299 });

                }
            }

            // With changes, ControllerLog supplies the user returned in the response, filtered by
            // the UserRead property permissions, along with the keys of every object the builder
            // touched.
            if (update.Builder.AnyChanges())
            {
                user = await session.ControllerLog(update, user);
                var builtResponse = await user.DeflateQuery(session, session.PropertyPermissions.UserRead);
                return Ok(new GenericUpdateResponse(builtResponse.Result(), update.Builder.Objects.Select(x => new ObjectProperty { Value = x.Key }).ToArray()));
            }
            else
            {
                // Without changes, the current rows are returned through the same read
                // permissions, with an empty property list.
                var builtResponse = await update.Database.ToList(x => x.DeflateQuery(session, session.PropertyPermissions.UserRead));
                return Ok(new GenericUpdateResponse(builtResponse, Array.Empty<ObjectProperty>()));
            }
        }
    }
}
