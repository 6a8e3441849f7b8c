/*
 * Updates one user from a list of named property changes. All edits go through one database
 * context and are written by a single SaveChangesAsync call. The user is loaded only within the
 * caller's customer and only when the caller holds the needed edit permission. Sensitive
 * properties are then checked. Ordinary properties are bound by the model binder, while properties
 * prefixed RPA_ or Custom_ are handled by hand as reader panel actions and description field
 * values. Description field changes are collected into a list for the admin activity builder.
 * After validation the changes are saved, a linking trigger runs for each of the user's
 * partitions, and the user's cache entry is cleared.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.EntityFrameworkCore;
using RegEngine = System.Text.RegularExpressions;
using ProtectorNet.Db;
using ProtectorNet.CommonActors;
using ProtectorNet.Lang;
using ProtectorNet.NCE;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.AdminActivity;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.ModelBinder;
using ProtectorNet.Linking;
using Newtonsoft.Json;
using ProtectorNet.Linking.Triggers;
using ProtectorNet.Controllers.Gen1.Abstract;

namespace ProtectorNet.WebServices.UsersService
{
    public partial class UsersController : SydeRo
    {
        /// <summary>
        /// PATCH and PUT both reach this method, with or without an id segment in the route. Every
        /// path ends either in ReturnValidationError or in an OK result holding the saved row count
        /// and the id.
        /// </summary>
        [HttpPatch, HttpPut]
        [Route("{id}")]
        [Route("")]
        [AProtectorFunctionDesc("Update user properties")]
        [AProtectorParameterDesc("Object containing the update request", "Request")]
        [AProtectorParameterDesc("Object containing the update response", "Response")]
        [HealthyTWR(false)]
        [SensiTrack(ApiAccessSensitivity.Medium, PermittedAccessClass.InternalUIOnly)]
        public async Task<ActionResult<GenericUpdateResponse>> PatchUser(int id, [FromBody]
                                    GenericUpdateRequest request)
        {
            // Loading, binding, reader action edits and description field edits all go through
            // this one context, so nothing is written until SaveChangesAsync runs near the end.
            var dbContext = await GetDb();

            //See if we can get the user
            var reqCf = await GetAdminSession();

            // A request that touches CanReadAll needs the wider EditAllUsers permission even to
            // find the user; any other request needs only Edit_Users.
            bool updatingRead = request.Properties.Any(a => a.Name.Equals("CanReadAll", StringComparison.CurrentCultureIgnoreCase));
            Permissions requiredPermission = updatingRead ? Permissions.EditAllUsers : Permissions.Edit_Users;

            // The includes load each user's partitions and reader panel actions, with their
            // readers and panel actions, which later steps read from result. A user is found only
            // when it belongs to a partition of the caller's customer, passes
            // FilterActorByPermission for the chosen permission and is not soft deleted; anything
            // else gives null.
            var result = await dbContext.Partitions.BindCustomer(reqCf.CustomerId).FilterSoftDeleted().Include(a => a.Users)
                           .ThenInclude(a => a.User).ThenInclude(a => a.Partitions).Include(a => a.Users).ThenInclude(a => a.User)
                           .ThenInclude(a => a.PanelActions).ThenInclude(a => a.Reader).Include(a => a.Users)
                           .ThenInclude(a => a.User).ThenInclude(a => a.PanelActions).ThenInclude(a => a.PanelAction)
                           .SelectMany(a => a.Users).FilterActorByPermission(reqCf, e => e.PartitionId, e => e.UserId, requiredPermission)
                           .Select(a => a.User).FilterSoftDeleted().Where(a => a.Id == id).FirstOrDefaultAsync();

            // A user that exists but is outside the caller's reach gets the same not found answer
            // as a missing user.
            if (result == null)
            {
                return await ReturnValidationError(request, new ValidationResult(Validation.UserNotFound, "Id".AsArray()));
            }

            // Even with EditAllUsers, setting CanReadAll is refused unless the session belongs to
            // a system administrator.
            if (request.Properties.Where(a => a.Path.Equals("CanReadAll", StringComparison.CurrentCultureIgnoreCase)).Any() &&
                !reqCf.IsSysAdmin)
            {
                return await ReturnValidationError(request, new ValidationResult(Validation.MasterRequiresSysAdmin));
            }


            // This check uses the stored source, before binding, so Name and Initials of an LDAP
            // user cannot be changed in the same request that changes the source.
            if (result.UserSource == ObjectSource.LDAP &&
                (request.Properties.Where(a => a.Path.Equals("Name", StringComparison.CurrentCultureIgnoreCase)).Any() ||
                 request.Properties.Where(a => a.Path.Equals("Initials", StringComparison.CurrentCultureIgnoreCase)).Any()))
            {
                return await ReturnValidationError(request, new ValidationResult(Validation.UserLDAPNameChange));
            }

            // The source is read before and after binding because the request itself may set
            // UserSource.
            var originalSource = result.UserSource;
            // RPA_ and Custom_ properties are kept out of binding because they are handled
            // separately below.
            await ProtectorNet.ModelBinder.ModelBinder.Bind<User, MainDatabaseContext>(result,
                request.Properties.Where(a => !a.Path.StartsWith("RPA_") && !a.Path.StartsWith("Custom_", StringComparison.CurrentCultureIgnoreCase)).ToArray(),
                null);
            var newSource = result.UserSource;

            //A user may not be moved to or from the LDAP source
            if (originalSource != newSource && (originalSource == ObjectSource.LDAP || newSource == ObjectSource.LDAP))
            {
                // Moves between two non-LDAP sources are allowed; only moves into or out of LDAP
                // are refused. Binding has already changed result, but returning here means
                // nothing is saved.
                return await ReturnValidationError(request, new ValidationResult(
                    Validation.UserSourceChange, "UserSource".AsArray()));
            }

            //This method is the old method for handling reader permissions
            //We only want to check this if we're updating reader rights
            if (request.Properties.Where(a => a.Path.StartsWith("RPA_")).Any())
            {
                //We need to work out if the requesting admin may change the reader actions of this user
                var canSetReaderActions = await dbContext.Partitions.SelectMany(e => e.Users).FilterActorByPermission(reqCf, e => e.PartitionId, e => e.UserId, Permissions.SetUserReaderActions).Where(e => e.UserId == id).AnyAsync();
                // The permission is checked against the target user's partition memberships, not
                // against each reader.
                if (!canSetReaderActions)
                {
                    return await ReturnValidationError(request, new ValidationResult(Validation.NoPermissionsTo));
                }

                // The reader id is the text after the RPA_ prefix, so a property named RPA_12
                // targets reader 12. A suffix that is not a number makes Convert.ToInt32 throw.
                var readerIds = request.Properties.Where(a => a.Path.StartsWith("RPA_")).Select(a => Convert.ToInt32(a.Name.Replace("RPA_", "", StringComparison.CurrentCultureIgnoreCase))).ToList();
                // The query is not run here. It runs at CountAsync, and again for each new panel
                // action below.
                var relevantReaders = dbContext.Readers.BindCustomer(reqCf.CustomerId).Where(a => readerIds.Contains(a.Id)).Select(a => new { ReaderId = a.Id, PanelId = a.ParentPanelId });
                // Comparing against the distinct count lets a repeated id through, while an
                // unknown id or an id from another customer lowers the found count and refuses the
                // whole request. For example, ids 3, 3 and 8 need exactly two matching readers.
                if (await relevantReaders.CountAsync() != readerIds.Distinct().Count())
                {
                    return await ReturnValidationError(request, new ValidationResult(Validation.NoPermissionsTo));
                }



                foreach (var readerUpdate in request.Properties.Where(a => a.Path.StartsWith("RPA_")))
                {
                    var readerId = Convert.ToInt32(readerUpdate.Name.Replace("RPA_", "", StringComparison.CurrentCultureIgnoreCase));
                    // An empty or null value leaves that reader's action as it is; removing an
                    // action needs an explicit NONE action type.
                    if (string.IsNullOrEmpty(readerUpdate.Value?.ToString())) continue;
                    // The value is the JSON text of a panel action; only the fields copied below
                    // are used.
                    var value = JsonConvert.DeserializeObject<ProtectorNet.Db.PanelAction>(readerUpdate.Value.ToString());

                    // The lookup uses the user's loaded panel actions, so the PanelActions include
                    // is what lets an existing action be found.
                    var existing = result.PanelActions.Where(a => a.ReaderId == readerId).FirstOrDefault();
                    //Handle no action
                    if ((value.ActionType) == Controllers.Gen1.Abstract.PanelActionCode.NONE && existing != null)
                    {
                        // Both the link row and its panel action are marked deleted, so the panel
                        // action is not left behind. NONE with no existing action matches neither
                        // branch and changes nothing.
                        dbContext.Entry(existing).State = EntityState.Deleted;
                        dbContext.Entry(existing.PanelAction).State = EntityState.Deleted;
                    }
                    else if (value.ActionType != PanelActionCode.NONE)
                    {
                        //Handle if an action is creating a new record
                        if (existing is null)
                        {
                            // A new reader action links the user to the reader through a fresh
                            // panel action.
                            existing = new UserReaderPanelAction()
                            {
                                ReaderId = readerId,
                                UserId = result.Id
                            };
                            // The parent panel comes from the reader. First cannot fail here
                            // because the count check above confirmed the reader exists in the
                            // caller's customer.
                            existing.PanelAction = new PanelAction();
                            //Get the parent panel id for this reader
                            existing.PanelAction.ParentPanelId = relevantReaders.Where(a => a.ReaderId == readerId).Select(a => a.PanelId).First();

                            // Both the link and the panel action are added explicitly so both are
                            // inserted on save.
                            dbContext.UserReaderPanelActions.Add(existing);
                            dbContext.PanelActions.Add(existing.PanelAction);

                        }
                        //Once we know our new/existing record
                        //We want to update it (If it's new the update will do nothing
                        //Except copy the value to a new record in the db, not overwriting the default one)
                        existing.PanelAction.ActionFinishReport = value.ActionFinishReport;
                        existing.PanelAction.ActionOnly = value.ActionOnly;
                        existing.PanelAction.ActionStartReport = value.ActionStartReport;
                        existing.PanelAction.ActionType = value.ActionType;
                        existing.PanelAction.Condition = value.Condition;
                        existing.PanelAction.ConditionTarget = value.ConditionTarget;
                        existing.PanelAction.LinkedActionIndex = value.LinkedActionIndex;
                        existing.PanelAction.Param1 = value.Param1;
                        existing.PanelAction.Param2 = value.Param2;
                        existing.PanelAction.Target = value.Target;

                    }

                }

            }
            var changes = FindChanges(dbContext, result.Id, e => e.Entity.Id);

            // Collects each description field change as property, old value and new value; the
            // list is handed to the admin activity builder.
            var cfOverides = new List<AdminActivityChange>();
            // System administrators skip the enable and disable check entirely.
            if (!reqCf.IsSysAdmin && request.Properties.Any(a => a.Path.Equals("CanRead", StringComparison.CurrentCultureIgnoreCase)))
            {
                //Load the current user's partitions
                var enableUser = request.Properties.FirstOrDefault(a => a.Path.Equals("CanRead", StringComparison.CurrentCultureIgnoreCase))?.Value.ToString();

                // The result carries a global allow flag, explicit actor denials and the allowed
                // partitions for EnableDisableUsers.
                PermissionResult permissionResults = new PermissionResult(reqCf, Permissions.EnableDisableUsers);

                // Without a global allow, the change is refused when the user is explicitly denied
                // or shares no partition with the allowed list. For example, a user in partitions
                // 2 and 5 passes when 5 is allowed and the user is not denied.
                if (!permissionResults.GlobalAllow && (permissionResults.ActorDeny.Contains(id) || !result.Partitions.Any(a => permissionResults.PartitionAllow.Contains(a.PartitionId))))
                {
                    //If the object is being enabled and the user has enableuserdenied then return a validation error

                    if (enableUser == "true")
                    {
                        // Only the exact text true selects the enable message; every other value
                        // selects the disable message.
                        return await ReturnValidationError(request, new ValidationResult(Validation.UserEnabledDenied));
                    }
                    else
                    {
                        return await ReturnValidationError(request, new ValidationResult(Validation.UserDisableDenied));

                    }

                }
            }
            // The check runs after binding, but a refusal returns before anything is saved.
            if (request.Properties.Any(a => a.Path.Equals("Partitions", StringComparison.CurrentCultureIgnoreCase)))
            {
                //Only allow access to the users part of the groups that they do currently, or have permission to grant rights to for other users
                var relevantPartitionIds = await dbContext.Partitions.SelectMany(e => e.Users).FilterActorByPermission(reqCf, e => e.PartitionId, e => e.UserId, Permissions.SetUserPartitions).Where(e => e.UserId == id).AnyAsync();
                if (!relevantPartitionIds)
                {
                    return await ReturnValidationError(request, new ValidationResult(Validation.NoPermissionsTo));

                }
            }

            if (request.Properties.Any(a => a.Path.StartsWith("Custom_", StringComparison.CurrentCultureIgnoreCase)))
            {
                // Each Custom_ property names a description field. The suffix is matched to the
                // field name ignoring case, within the caller's customer, and soft deleted fields
                // are excluded.
                foreach (var cf in request.Properties.Where(a => a.Path.StartsWith("Custom_", StringComparison.CurrentCultureIgnoreCase)))
                {
                    var modName = cf.Name.Replace("Custom_", "", StringComparison.CurrentCultureIgnoreCase);
                    var relevantField = await dbContext.UserDescriptionFields.BindCustomer(reqCf.CustomerId)
                                                 .Include(a => a.FieldValues)
                                                 .Include(a => a.FieldOptions)
                                                 .FilterSoftDeleted()
                                                 .Where(a => a.Name.ToLower() == modName.ToLower()).FirstOrDefaultAsync();
                    //Validate our parameters
                    if (relevantField is null)
                    {
                        // An unknown field name refuses the whole request, even when the other
                        // fields are valid.
                        return await ReturnValidationError(request, new ValidationResult(string.Format(Validation.InvalidCustomField, cf.Name)));
                    }

                    //If our user was ldap imported then we don't want the UI to be able to override fields that are mapped to LDAP
                    if (result.UserSource == ObjectSource.LDAP && !string.IsNullOrEmpty(relevantField.MappedToLDAPField))
                    {
                        // A field mapped to LDAP on an LDAP user is skipped silently rather than
                        // refused, and no change is logged for it.
                        continue;
                    }

                    //Check if our mandatory field are filled in fine
                    if (string.IsNullOrEmpty(cf.Value?.ToString()))
                    {
                        // An empty value clears the field unless the field is mandatory, in which
                        // case the request is refused.
                        if (relevantField.Mandatory)
                        {
                            return await ReturnValidationError(request, new ValidationResult(string.Format(Validation.CustomFieldMandatory, relevantField.Name), cf.Name.AsArray()));
                        }
                        else
                        {
                            // Values are matched by comparing the user reference with result,
                            // within the FieldValues loaded by the include.
                            var current = relevantField.FieldValues.Where(e => e.User == result).FirstOrDefault();
                            if (current is not null)
                            {
                                // The value is removed from both the loaded collection and the
                                // context, so its row is deleted on save.
                                relevantField.FieldValues.Remove(current);
                                dbContext.UserDescriptionFieldValues.Remove(current);
                                // The removal is logged only when the stored text differs from the
                                // request value.
                                if (current.Value != (string)cf.Value)
                                {
                                    cfOverides.Add(new AdminActivityChange()
                                    {
                                        Property = relevantField.Name,
                                        OriginalValue = current.Value,
                                        NewValue = cf.Value?.ToString() ?? string.Empty
                                    });
                                }
                            }

                        }
                        // Empty values skip the format and option checks below.
                        continue;
                    }
                    //Check if the format of our field matches the required formatting
                    if (relevantField.Type == UserDescriptionType.TEXT && !string.IsNullOrEmpty(relevantField.FormatString) &&
                        !RegEngine.Regex.Match(cf.Value.ToString(), relevantField.FormatString).Success)
                    {

                        // TEXT fields with a format string must match it as a regular expression.
                        // Match succeeds on a match anywhere in the value unless the pattern is
                        // anchored, so the pattern [0-9]+ accepts abc1.
                        return await ReturnValidationError(request, new ValidationResult(string.Format(Validation.CustomFieldFormat, relevantField.Name), cf.Name.AsArray()));

                    }
                    //Check if a selection option is valid
                    if (relevantField.Type == UserDescriptionType.SELECTION && !relevantField.FieldOptions.Where(a => a.Name == cf.Value.ToString()).Any())
                    {
                        // A SELECTION value must equal an option name exactly, including case.
                        return await ReturnValidationError(request, new ValidationResult(string.Format(Validation.CustomFieldValidOption, relevantField.Name), cf.Name.AsArray()));

                    }

                    //Update our value
                    var value = relevantField.FieldValues.Where(e => e.User == result).FirstOrDefault();
                    if (value is not null)
                    {
                        // An existing value is logged even when the new text equals the old text.
                        cfOverides.Add(new AdminActivityChange()
                        {
                            Property = relevantField.Name,
                            OriginalValue = value.Value,
                            NewValue = cf.Value?.ToString() ?? string.Empty
                        });
                        //If we already have a value then just update the string
                        value.Value = cf.Value.ToString();
                    }
                    else
                    {
                        //If we don't have a value then create a new record and add it to the list
                        value = new UserDescriptionFieldValue()
                        {
                            User = result,
                            Value = cf.Value.ToString(),
                            DescriptionField = relevantField
                        };
                        // A new value links the user and the field, and is logged with a null
                        // original value.
                        dbContext.UserDescriptionFieldValues.Add(value);
                        cfOverides.Add(new AdminActivityChange()
                        {
                            Property = relevantField.Name,
                            OriginalValue = null,
                            NewValue = cf.Value?.ToString() ?? string.Empty
                        });
                    }

                }
            }
            // The builder is created before validation, so it is built even when validation fails.
            // It receives the collected description changes through the callback.
            var adminActivityBuilder = _adminActivityFactory.Create(dbContext,
                    result, ActivityType.Modified, (i) => i.AddRange(cfOverides));

            //prepare the response
            var umapResult = new GenericUpdateResponse();

            //valiate and push update
            if (Validate(result))
            {
                // The row count from SaveChangesAsync is returned to the client as Changes.
                var row = await dbContext.SaveChangesAsync();
                umapResult.Changes = row;

                // The triggers run after saving, once for each partition the user belongs to, so a
                // user in three partitions fires three UserEdit triggers.
                foreach (var partition in result.Partitions)
                {
                    await _linkingManager.TriggerDbUser(
                        reqCf.TenantId,
                        reqCf,
                        dbContext,
                        result.CustomerId,
                        partition.PartitionId,
                        result,
                        UserDbTriggers.Edit,
                        "UserEdit",
                        0);
                }

                //Finally, bust cache
                _messageGenerator.ClearCacheEntry(reqCf.TenantId, $"User::{result.Id}");
            }
            else
            {
                // A validation failure returns the results from Validate without saving, so the
                // edits stay only in this context.
                return await ReturnValidationError(request, LastValidationResults.ToArray());
            }


            //Attach some small details about the change in the response
            umapResult.Id = id;

            // The response carries the id from the request and the saved row count.
            return new OkObjectResult(umapResult);
        }
    }
}
