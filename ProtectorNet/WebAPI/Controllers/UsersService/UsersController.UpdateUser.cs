/*
 * Updates one user's record over HTTP PUT in a fixed order. It first loads the user through
 * partition permission filters, then rejects forbidden edits. Next it applies plain properties,
 * then reader panel actions for names prefixed RPA_, then custom fields for names prefixed
 * Custom_. Every early return comes before SaveChangesAsync, and the context is disposed when the
 * method ends, so a rejected request writes nothing. After the first save it notifies linked
 * systems, fills in panel-action links that needed new ids, saves again and clears the user's
 * cache entry.
 */
using System.Security.Claims;

using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.WebServices;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.CommonActors;
using ProtectorNet.NCE;
using ProtectorNet.Reports;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using System.Text.RegularExpressions;
using ProtectorNet.AdminActivity;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.ModelBinder;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ProtectorNet.EntraID.DTO;
using ProtectorNet.RealTime.Abstract;
using ProtectorNet.NCE.Expressions;

namespace ProtectorNet.WebAPI.Controllers.UsersService
{
    public partial class UsersController : SydeRo
    {

        [HttpPut("/api/Users/{id}")]
        public async Task<ActionResult<GenericUpdateResponse>> UpdateUser([FromRoute] int id, [FromBody] GenericUpdateRequest request)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();
            // Names are compared case-insensitively. This flag later decides whether
            // EditPartitionAccess must also be held over one of the user's partitions.
            var isEdittingPrimaryInfo = request.Properties.Any(x =>
                x.Name.ToLower() == nameof(Db.User.FirstName).ToLower() || x.Name.ToLower() == nameof(Db.User.LastName).ToLower()
                || x.Name.ToLower() == nameof(Db.User.Disabled).ToLower()
                || x.Name.ToLower() == nameof(Db.User.UserSource).ToLower()
                || x.Name.ToLower() == nameof(Card.CardNumber).ToLower());
            // Names starting with "rpa_" in any case, as the reader actions below take them, raise
            // the required permission from Edit_Users to Manage_Users_Actions for the lookup below.
            var isEdittingPanelAccess = request.Properties.Any(x => x.Name.ToLower().StartsWith("rpa_"));
            var requiredPermission = Permissions.Edit_Users;

            if (isEdittingPanelAccess)
            {
                requiredPermission = Permissions.Manage_Users_Actions;
            }

            // Starts from the customer's non-soft-deleted partitions and eager-loads each member's
            // partitions, panel actions, readers and panel action bodies. It flattens to
            // partition-user links, keeps only links the session holds requiredPermission on, then
            // projects to non-soft-deleted users.
            var permittedUsers = db.Partitions.BindCustomer(session.CustomerId).FilterSoftDeleted().Include(a => a.Users)
                        .ThenInclude(a => a.User)
                        .ThenInclude(a => a.Partitions).Include(a => a.Users)
                        .ThenInclude(a => a.User)
                        .ThenInclude(a => a.PanelActions).ThenInclude(a => a.Reader).Include(a => a.Users)
                        .ThenInclude(a => a.User)
                        .ThenInclude(a => a.PanelActions)
                        .ThenInclude(a => a.PanelAction)
                        .SelectMany(a => a.Users)
                        .FilterActorByPermission(session, e => e.PartitionId, e => e.UserId, requiredPermission).Select(a => a.User).FilterSoftDeleted();
            var result = await permittedUsers.Where(a => a.Id == id).FirstOrDefaultAsync();

            // A user who does not exist and a user the administrator lacks permission on both
            // produce the same UserNotFound error.
            if (result == null)
            {
                return await ReturnValidationError(request,
                    new ValidationResult(Validation.UserNotFound, new[] { nameof(Db.User.Id) }));
            }

            // Only a system administrator may send an isadmin property, whatever its value.
            if (request.Properties.Where(a => a.Name.ToLower() == "isadmin").Any() && !session.IsSysAdmin)
            {
                return await ReturnValidationError(request,
                    new ValidationResult(Validation.MasterRequiresSysAdmin));
            }

            // Users sourced from Active Directory keep their directory name and username; sending
            // either property rejects the whole request.
            if (result.UserSource == CommonActors.ObjectSource.LDAP
                    && (request.Properties.Where(a => a.Name.ToLower() == "fullname").Any()
                    || request.Properties.Where(a => a.Name.ToLower() == "username").Any()))
            {
                return await ReturnValidationError(request,
                    new ValidationResult(Validation.UserLDAPNameChange));
            }

            if (result.UserSource == CommonActors.ObjectSource.EntraId
                 && (request.Properties.Where(a => a.Name.ToLower() == "fullname").Any()
                 || request.Properties.Where(a => a.Name.ToLower() == "username").Any()))
            {
                return await ReturnValidationError(request,
                    new ValidationResult(Validation.UserEntraNameChange));
            }

            // Captured before binding, so the source can be compared once the request's values
            // have been applied.
            var oldUserSource = result.UserSource;
            // Every property except the rpa_ and custom_ ones (prefix checked case-insensitively)
            // is applied to the tracked user. Those two groups are handled separately below.
            await ProtectorNet.ModelBinder.ModelBinder.Bind<User, MainDatabaseContext>(
                result,
                request.Properties.Where(a => !a.Name.ToLower().StartsWith("rpa_") && !a.Name.ToLower().StartsWith("custom_")).ToArray(),
                null);

            // The edit stamp is set here, before the source check, but it is never saved if that
            // check fails.
            result.UpdatedOn = this._timeProvider.UtcNow();
            result.UpdatedBy = session.AdministratorId;

            var newUserSource = result.UserSource;

            // A change into or out of ActiveDirectory is refused, for example ActiveDirectory to
            // Entra. A change between two other sources is allowed.
            if (oldUserSource != newUserSource
                    && (oldUserSource == CommonActors.ObjectSource.LDAP || newUserSource == CommonActors.ObjectSource.LDAP))
            {
                return await ReturnValidationError(request,
                    new ValidationResult(Validation.UserSourceChange, new[] { nameof(Db.User.UserSource) }));
            }

            // Maps an earlier action in a chain to a newly added PanelAction. The new action has
            // no database Id until the first SaveChangesAsync, so its link is filled in
            // afterwards.
            Dictionary<PanelAction, PanelAction> toRelink = new Dictionary<PanelAction, PanelAction>();

            if (request.Properties.Where(a => a.Name.ToLower().StartsWith("rpa_")).Any())
            {
                // Reader changes also need Manage_Users_Actions on at least one partition link of this user.
                // Otherwise the request fails before any reader is touched.
                var rdrs = from s in db.Partitions.SelectMany(e => e.Users)
                           .FilterActorByPermission(session, e => e.PartitionId, e => e.UserId, Permissions.Manage_Users_Actions)
                           where s.UserId == id
                           select s;

                if (!await rdrs.AnyAsync())
                {
                    return await ReturnValidationError(request,
                        new ValidationResult(Validation.NoPermissionsTo));
                }

                var readersToUpdate = request.Properties.Where(a => a.Name.ToLower().StartsWith("rpa_"));
                // The reader id is the name with RPA_ removed, so "RPA_12" gives 12. A non-numeric
                // remainder makes Convert.ToInt32 throw.
                var readerIds = readersToUpdate.Select(a => Convert.ToInt32(a.Name.Replace("RPA_", "", StringComparison.CurrentCultureIgnoreCase))).ToList();
                // This stays an unexecuted query. Each FirstOrDefault on it below runs its own
                // database lookup.
                var currentReaders = db.Readers.Where(a => readerIds.Contains(a.Id)).Select(a => new { ReaderId = a.Id, PanelId = a.ParentPanelId, PanelModel = a.ParentPanel.PanelModel });

                foreach (var readerAction in readersToUpdate)
                {
                    var readerId = Convert.ToInt32(readerAction.Name.Replace("RPA_", "", StringComparison.CurrentCultureIgnoreCase));

                    // An empty value leaves that reader's existing action untouched.
                    if (String.IsNullOrEmpty(readerAction?.Value?.ToString()))
                    {
                        continue;
                    }

                    var reader = currentReaders.FirstOrDefault(a => a.ReaderId == readerId);

                    // Ids that match no reader are skipped without an error.
                    if (reader == null)
                    {
                        continue;
                    }

                    // Taken from the eager-loaded collection, so at most one link per reader is
                    // treated as the head of its chain.
                    var existingAction = result.PanelActions.Where(a => a.ReaderId == readerId).FirstOrDefault();

                    // For these three panel models the value is a JSON list of PanelAction entries
                    // chained through LinkedActionIndex. For every other model the value names a
                    // ReaderSpecialActionCode.
                    if (reader.PanelModel == "PRS-Door-Master" || reader.PanelModel == "PRS-Door-Master-OSDP" || reader.PanelModel == "PRS-Elevator-Master")
                    {
                        // Collects the whole existing chain into toRemove, starting at the head
                        // and following LinkedActionIndex. The walk stops at a null index or an
                        // index with no matching row.
                        var bindRead = JsonConvert.DeserializeObject<List<PanelAction>>(readerAction.Value.ToString());
                        var toRemove = new List<UserReaderPanelAction>();

                        if (existingAction != null)
                        {
                            toRemove.Add(existingAction);
                            var linkedIndex = existingAction.PanelAction.LinkedActionIndex;

                            while (linkedIndex != null)
                            {
                                var existingActions = await db.UserReaderPanelActions.FirstOrDefaultAsync(e => e.PanelActionId == linkedIndex.Value);

                                if (existingActions != null)
                                {
                                    toRemove.Add(existingActions);
                                    linkedIndex = existingActions.PanelAction.LinkedActionIndex;
                                }
                                else
                                {
                                    break;
                                }
                            }
                        }

                        PanelAction? lastPanelAction = null;

                        // The first entry always goes into the chain head. Later entries reuse the
                        // remaining old chain rows in order, then create new actions. Example:
                        // with A->B->C stored and [x,y] sent, A takes x, B takes y, A is linked to
                        // B, and C is deleted.
                        if (bindRead.Count > 0)
                        {
                            //modify existing etc
                            if (existingAction == null)
                            {
                                // A new head belongs to the reader's parent panel and is attached
                                // through the user's collection, so its UserReaderPanelAction row
                                // is inserted with it.
                                lastPanelAction = new PanelAction { ParentPanelId = currentReaders.FirstOrDefault(e => e.ReaderId == readerId).PanelId };
                                lastPanelAction.Update(bindRead.FirstOrDefault());
                                bindRead.RemoveAt(0);

                                result.PanelActions.Add(new UserReaderPanelAction
                                {
                                    PanelAction = lastPanelAction,
                                    ReaderId = readerId,
                                    UserId = result.Id,
                                });
                            }
                            else
                            {
                                lastPanelAction = existingAction.PanelAction;
                                existingAction.PanelAction.Update(bindRead.FirstOrDefault());
                                bindRead.RemoveAt(0);
                                // The reused head must leave toRemove, or the cleanup loop below
                                // would delete it.
                                toRemove.Remove(existingAction);
                                db.Entry(existingAction).State = EntityState.Modified;
                            }

                            foreach (var action in bindRead)
                            {
                                // Takes the oldest unused row of the old chain, which keeps the
                                // reuse order the same as the stored chain order.
                                var existingAct = toRemove.FirstOrDefault();

                                if (existingAct != null)
                                {
                                    toRemove.RemoveAt(0);
                                    existingAct.PanelAction.Update(action);
                                    db.Entry(existingAct).State = EntityState.Modified;

                                    if (lastPanelAction != null)
                                    {
                                        lastPanelAction.LinkedActionIndex = existingAct.PanelActionId;
                                    }

                                    lastPanelAction = existingAct.PanelAction;
                                }
                                else
                                {
                                    //we need to create panel action
                                    var newActionPA = new PanelAction { ParentPanelId = currentReaders.FirstOrDefault(e => e.ReaderId == readerId).PanelId };
                                    newActionPA.Update(action);
                                    // Follow-on actions are added as bare PanelAction rows with no
                                    // UserReaderPanelAction of their own. They are reachable only
                                    // through the previous action's link.
                                    db.PanelActions.Add(newActionPA);

                                    if (lastPanelAction != null)
                                    {
                                        // The previous action cannot point at newActionPA yet
                                        // because its Id is unassigned. The pair is resolved after
                                        // the first save.
                                        toRelink.Add(lastPanelAction, newActionPA);
                                    }

                                    lastPanelAction = newActionPA;
                                    newActionPA = null;
                                }
                            }
                        }
                        else if (existingAction != null)
                        {
                            //we need to remove what we no longer need to avoid any actions.;
                            db.PanelActions.Remove(existingAction.PanelAction);

                            //remove from context result.PanelActions
                            result.PanelActions.Remove(existingAction);
                        }

                        //remove anything left over
                        foreach (var upaToRemove in toRemove)
                        {
                            // Whatever is still in toRemove was not reused by the request, so both
                            // the link row and its action body are deleted.
                            if (upaToRemove.PanelAction != null)
                            {
                                //we need to remove what we no longer need to avoid any actions.
                                db.PanelActions.Remove(upaToRemove.PanelAction);
                            }

                            db.UserReaderPanelActions.Remove(upaToRemove);
                        }
                    }
                    else
                    {
                        // Enum.TryParse accepts a case-sensitive member name or a numeric string.
                        // Any other value skips this reader silently.
                        if (!Enum.TryParse<ReaderSpecialActionCode>(readerAction.Value.ToString(), out ReaderSpecialActionCode action))
                        {
                            continue;
                        }

                        // Do_nothing clears an existing special action. Do_nothing sent for a reader
                        // with no action does nothing.
                        if (existingAction != null && action == ReaderSpecialActionCode.Do_nothing)
                        {
                            db.Entry(existingAction).State = EntityState.Deleted;
                        }
                        else if (action != ReaderSpecialActionCode.Do_nothing)
                        {
                            // Checked against the reader's parent panel. The first failing reader
                            // aborts the whole request, including changes already staged for
                            // earlier readers.
                            var validate = await this._panelActionValidator.ValidateSpecialActionCode(db, action, reader.PanelId, "");

                            if (validate != ValidationResult.Success)
                            {
                                return await ReturnValidationError(request, validate);
                            }
                            if (existingAction == null)
                            {
                                // A special action link stores only the code, with no PanelAction
                                // body.
                                existingAction = new UserReaderPanelAction { ReaderId = readerId, UserId = result.Id, POEAction = action };
                                db.UserReaderPanelActions.Add(existingAction);
                            }
                            else
                            {
                                existingAction.POEAction = action;
                            }
                        }
                    }
                }
            }

            var changeTracker = this.FindChanges<User, int>(db, result.Id, a => a.Entity.Id);

            // Custom field values are separate entities, so their before and after values are
            // gathered here and added to the audit entry by hand.
            var cfOverides = new List<AdminActivityChange>();

            if (request.Properties.Any(a => a.Name.ToLower().StartsWith("custom_")) && !session.IsSysAdmin)
            {
                // Used only to choose which error message is returned below. The comparison is
                // with "true" after lowercasing, and a missing property counts as not "true".
                var eoType = request.Properties.FirstOrDefault(a => a.Name.ToLower() == "employ_occupational_type")?.Value.ToString()?.ToLower();

                var identity = new PermissionResult(session, Permissions.Manage_Users_Actions, null, false);

                // Applies only to a non-system administrator whose Manage_Users_Actions is
                // partition-scoped rather than global.
                if (!identity.GlobalAllow && (identity.PartitionAllow.Count > 0 || identity.PartitionDeny.Count > 0))
                {
                    if (result.Partitions.Any(a =>
                    (identity.PartitionAllow.Contains(a.PartitionId) && !identity.PartitionDeny.Contains(a.PartitionId))))
                    {
                        // Both branches return an error. The only difference is the message,
                        // chosen by eoType.
                        if (eoType == "true")
                        {
                            return await ReturnValidationError(
                                request,
                                new ValidationResult(Validation.UserEnabledDenied)
                            );
                        }
                        else
                        {
                            return await ReturnValidationError(
                                request,
                                new ValidationResult(Validation.UserDisableDenied)
                            );
                        }
                    }
                }
            }

            // These partitions limit which partition-specific custom fields the request may set.
            IEnumerable<int> partitionIds = result.Partitions.Select(a => a.PartitionId);

            if (isEdittingPrimaryInfo)
            {
                //Only check if they have permissions to remove our existing partitions
                var hasPartitionAccess = await (from s in db.Partitions.SelectMany(e => e.Users)
                                  .FilterActorByPermission(session, e => e.PartitionId, e => e.UserId, Permissions.Edit_Users)
                                  where s.UserId == result.Id
                                  select s).AnyAsync();

                // Partition access must cover at least one of the user's existing links before
                // primary fields may change.
                if (!hasPartitionAccess)
                {
                    return await ReturnValidationError(
                            request,
                            new ValidationResult(Validation.NoPermissionsTo)
                        );
                }

                // The user's own partition list is empty, so the ids come from GetPartitionIds
                // instead. This fallback runs only when primary info is edited.
                if (partitionIds.Count() == 0)
                {
                    partitionIds = result.GetPartitionIds(db);
                }
            }

            var entraData = await db.EntraIDConfigs.FirstOrDefaultAsync();
            // A missing config, a null mapping or an empty mapping string all give an empty list,
            // so no field counts as Entra-mapped.
            var entraMapping = entraData?.UserMapping != null && entraData?.UserMapping != "" ? JsonConvert.DeserializeObject<List<EntraMapping>>(entraData.UserMapping) ?? new List<EntraMapping>() : new List<EntraMapping>();

            foreach (var cfBind in request.Properties.Where(a => a.Name.ToLower().StartsWith("custom_")))
            {
                // Replace removes every occurrence case-insensitively, not just the prefix, so
                // "custom_Badge" becomes "Badge".
                var modName = cfBind.Name.Replace("Custom_", "", StringComparison.CurrentCultureIgnoreCase);
                // Looks up the field by name case-insensitively within the customer. It must be
                // global (null PartitionId) or belong to one of the user's partitions. Only this
                // user's value is loaded with it.
                var fieldQuery = db.UserDescriptionFields.BindCustomer(session.CustomerId).Include(a => a.FieldValues.Where(v => v.UserId == result.Id))
                            .Include(a => a.FieldOptions).FilterSoftDeleted()
                            .Where(a => a.Name.ToLower() == modName.ToLower())
                            .Where(a => a.PartitionId == null || partitionIds.Contains(a.PartitionId.GetValueOrDefault()));

                var cfRecord = await fieldQuery.FirstOrDefaultAsync();

                // An unknown, soft-deleted or out-of-scope field rejects the whole request.
                if (cfRecord == null)
                {
                    //we are being asked to modify an record that the user has no access to
                    return await ReturnValidationError(request, new ValidationResult(string.Format(Validation.InvalidCustomField, cfBind.Name)));
                }

                // Directory-fed fields are skipped without an error, so the rest of the request
                // still saves.
                if (result.UserSource == CommonActors.ObjectSource.LDAP && !String.IsNullOrEmpty(cfRecord.MappedToLDAPField))
                {
                    //Operation not permitted
                    continue;
                }
                else if (result.UserSource == CommonActors.ObjectSource.EntraId && entraMapping.Any(a => a.CustomId == cfRecord.Id))
                {
                    //Operation not permitted
                    continue;
                }
                else if (cfBind.Value == null || String.IsNullOrEmpty((cfBind.Value).ToString()))
                {
                    // A blank value is refused for a mandatory field. For an optional field it
                    // removes the stored value.
                    if (cfRecord.Mandatory)
                    {
                        return await ReturnValidationError(request,
                                new ValidationResult(string.Format(Validation.CustomFieldMandatory, cfRecord.Name), new[] { cfBind.Name }));
                    }

                    var cFValue = cfRecord.FieldValues.FirstOrDefault(a => a.UserId == result.Id);

                    if (cFValue != null)
                    {
                        db.UserDescriptionFieldValues.Remove(cFValue);

                        // A change is audited only when the stored value differs from the blank
                        // sent, so an already empty value logs nothing.
                        if (cFValue.Value != (string)cfBind.Value)
                        {
                            cfOverides.Add(new AdminActivityChange() { Property = cfRecord.Name, OriginalValue = cFValue.Value, NewValue = cfBind.Value?.ToString() ?? "" });
                        }
                    }
                }
                else
                {
                    //Check if formatting is correct
                    if (cfRecord.Type == UserDescriptionType.String && !String.IsNullOrEmpty(cfRecord.FormatString))
                    {
                        // Regex.Match succeeds on any substring match. A pattern such as \d{4}
                        // accepts "ab1234cd" unless it is anchored with ^ and $.
                        if (!Regex.Match((cfBind.Value).ToString(), cfRecord.FormatString).Success)
                        {
                            return await ReturnValidationError(request,
                                new ValidationResult(string.Format(Validation.CustomFieldFormat, cfRecord.Name, cfRecord.FormatString), new[] { cfBind.Name }));
                        }
                    }
                    else if (cfRecord.Type == UserDescriptionType.Dropdown && cfRecord.FieldOptions.FirstOrDefault(a => a.Name == (string)cfBind.Value) == null)
                    {
                        // Reached when a Select field's value equals none of its options under
                        // exact, case-sensitive string comparison. Text fields without a
                        // FormatString and all other types are not checked.
                        return await ReturnValidationError(request,
                                new ValidationResult(string.Format(Validation.CustomFieldValidOption, cfRecord.Name), new[] { cfBind.Name }));
                    }

                    //now do the bind.
                    var cFValue = cfRecord.FieldValues.FirstOrDefault(a => a.UserId == result.Id);

                    if (cFValue != null)
                    {
                        // An existing value is always overwritten and audited, even when the new
                        // value is identical.
                        cfOverides.Add(new AdminActivityChange() { Property = cfRecord.Name, OriginalValue = cFValue.Value, NewValue = cfBind.Value?.ToString() ?? "" });

                        cFValue.Value = cfBind.Value.ToString();
                    }
                    else
                    {
                        // A new value row is linked to both the user and the field, so it is
                        // inserted in the same save.
                        var newCFAdditional = new UserDescriptionFieldValue
                        {
                            User = result,
                            Value = cfBind.Value.ToString(),
                            DescriptionField = cfRecord
                        };

                        db.UserDescriptionFieldValues.Add(newCFAdditional);
                        cfOverides.Add(new AdminActivityChange() { Property = cfRecord.Name, OriginalValue = null, NewValue = cfBind.Value?.ToString() ?? "" });
                    }
                }
            }

            // Created before saving, so it can capture the pending edit together with the custom
            // field changes collected above.
            var adminActivity = _adminActivityFactory.Create<User>(db, result, ActivityType.Modified, a => a.AddRange(cfOverides));
            //Very likely result has changed!
            if (Validate(result))
            {
                // Changes counts the rows written by this first save only. The relink save below
                // is not included.
                var changes = await db.SaveChangesAsync();

                // The linked system is called only when name, source, PIN, card number or status
                // was sent. The flags passed say whether status, name or any custom field was
                // included.
                if (request.Properties.Length > 0
                    && request.Properties.Where(a =>
                    a.Name.ToLower() == nameof(Db.User.FirstName).ToLower() || a.Name.ToLower() == nameof(Db.User.LastName).ToLower()
                    || a.Name.ToLower() == nameof(Db.User.UserSource).ToLower()
                    || a.Name.ToLower() == nameof(Card.PinNumber).ToLower()
                    || a.Name.ToLower() == nameof(Card.CardNumber).ToLower()
                    || a.Name.ToLower() == nameof(Db.User.Disabled).ToLower()).Count() > 0)
                {
                    var linkingResult = await this._odysseyDSRLink.ModifyUser(
                        session.TenantId,
                        result,
                        request.Properties.Any(a => a.Name.ToLower() == nameof(Db.User.Disabled).ToLower()),
                        request.Properties.Any(a => a.Name.ToLower() == nameof(Db.User.FirstName).ToLower() || a.Name.ToLower() == nameof(Db.User.LastName).ToLower()),
                        request.Properties.Any(a => a.Name.ToLower().StartsWith("custom_"))
                        );
                }

                // Raises one Modified trigger for each partition the user belongs to.
                foreach (var pId in result.Partitions)
                {
                    await _linkingManager.TriggerDbUser(session.TenantId, session, db, result.CustomerId, pId.PartitionId, result, Linking.Triggers.UserDbTriggers.Updated, "UserEdit");
                }

                // New PanelActions now have database ids, so each earlier action is pointed at its
                // successor and a second save writes the links.
                if (toRelink.Count > 0)
                {
                    foreach (var pA in toRelink)
                    {
                        pA.Key.LinkedActionIndex = pA.Value.Id;
                        db.Entry(pA.Key).State = EntityState.Modified;
                    }

                    await db.SaveChangesAsync();
                }

                // Drops the cached entry keyed "User::" plus the id, so the next read reflects the
                // saved changes.
                this._messageGenerator.ClearCacheEntry(session.TenantId, "User::" + result.Id);

                return new OkObjectResult(new GenericUpdateResponse
                {
                    Changes = changes,
                    Id = id
                });
            }
            else
            {
                // The entity failed validation after all the changes were applied, so nothing is
                // saved and the collected results are returned instead.
                return await ReturnValidationError(request, LastValidationResults.ToArray());
            }

        }
    }
}
