/*
 * Handles three administrator delete endpoints on the users controller. Credential removal runs in
 * stages. A first database context loads the user, customer, optional biometric integrator and
 * card, and checks permissions. Kaba, STID and a remote biometric integrator are then called
 * outside any context. A second context soft-deletes the card, records activity, fires linking
 * triggers, clears cache keys and notifies the DSR link. A Kaba failure or a missing STID
 * permission returns an error, and a refused biometric removal returns success, each before the
 * card is soft-deleted. Template deletion and tag detachment each use one context that is disposed
 * in a finally block.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CacheTools;
using ProtectorNet.CommonActors;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.Kaba;
using ProtectorNet.Lang;
using ProtectorNet.Obsidian.Kaba;
using ProtectorNet.STID.Server;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebServices;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.Linking;
using ProtectorNet.Linking.Triggers;
using ProtectorNet.Cameras.Abstract;
using ProtectorNet.Reports;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using ProtectorNet.Assa.Session.Abstract;
using LinqKit;
using ProtectorNet.Notifications.Abstract;
using ProtectorNet.Controllers.Gen1;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Config.Abstract;
using ProtectorNet.StatusManager.Abstract;
using System.Linq;
using Microsoft.FeatureManagement.Mvc;
using ProtectorNet.Biometrics.Abstract.Interfaces;
using ProtectorNet.Biometrics.Abstract.Factories;

namespace ProtectorNet.WebAPI.Controllers.UsersService
{
    public partial class UsersController : SydeRo
    {
        /// <summary>
        /// The card is chosen by priority: a body's site code and card number win, then a non-zero
        /// credentialId, then the route's siteCode and cardNumber. For example, DELETE
        /// /api/Users/7/Credentials/42/Delete with no body leaves siteCode and cardNumber at 0 and
        /// matches card 42 of user 7.
        /// </summary>
        [HttpDelete("/api/Users/{userId}/Credentials")]
        [HttpDelete("/api/Users/{userId}/Credentials/{siteCode}/{cardNumber}/Delete")]
        [HttpDelete("/api/Users/{userId}/Credentials/{credentialId}/Delete")]
        [RequiresAccessToAnyPartition(Permissions.Manage_Users_Credentials)]
        [IgnoreLicenseRequestFilter]
        public async Task<ActionResult<GenericDeleteResponse>> DeleteUserCredential([FromRoute] int userId, [FromRoute] int siteCode, [FromRoute] int cardNumber, [FromRoute] int credentialId, [FromBody] RemoveCredentialRequest request)
        {
            // These are declared outside the first using block so the later external calls and the
            // second context can still read them.
            Card cardToRemove;
            BiometricIntegrator bioIntegrator = null;
            var session = await GetAdminSession();
            Customer customer;

            await using (var db = await GetDb())
            {
                var secureManualPin = await db.Customers.Where(a => a.Id == session.CustomerId).Select(a => a.SecureManualPin).FirstAsync();
                // Finds the user through partitions of the session's customer, skipping
                // soft-deleted partitions and users and applying the UsersChangeState filter;
                // Partitions is included because the permission check, triggers and cache keys all
                // iterate it.
                var user = await db.Partitions.BindCustomer(session.CustomerId).FilterSoftDeleted().SelectMany(a => a.Users).Include(a => a.User).ThenInclude(a => a.Partitions).FilterActorByPermission(session, e => e.PartitionId, e => e.UserId, Permissions.Manage_Users_Credentials).Select(a => a.User).FilterSoftDeleted().Where(a => a.Id == userId).FirstOrDefaultAsync();
                // The customer is kept for the STID access token check after this context is
                // disposed.
                customer = await db.Customers.Where(a => a.Id == session.CustomerId).FirstOrDefaultAsync();

                if(request?.BiometricIntegrationId != null && request?.BiometricIntegrationId > 0)
                {
                    // The integrator is matched by Id within the session's customer; if none is
                    // found it stays null and the biometric step is skipped.
                    bioIntegrator = await db.BiometricIntegrators.Where(b => b.Id == request.BiometricIntegrationId && b.Partition.CustomerId == session.CustomerId).FirstOrDefaultAsync();
                }

                if (user == null)
                {
                    return await ReturnValidationError(request, new ValidationResult(Validation.UserNotFound, new string[] { "UserId" }));
                }
                if (request != null)
                {
                    cardToRemove = await db.Cards.Where(a => a.SiteCode == request.SiteCode && a.CardNumber == request.CardNumber && a.UserId == userId && a.DeletedOn == null).FirstOrDefaultAsync();
                }
                else if (credentialId != 0)
                {
                    cardToRemove = await db.Cards.Where(a => a.Id == credentialId && a.UserId == userId && a.DeletedOn == null).FirstOrDefaultAsync();
                }
                else cardToRemove = await db.Cards.Where(a => a.SiteCode == siteCode && a.CardNumber == cardNumber && a.UserId == userId && a.DeletedOn == null).FirstOrDefaultAsync();

                // The same error covers a card that does not exist, belongs to another user, or
                // already has DeletedOn set.
                if (cardToRemove == null)
                {
                    return await ReturnValidationError(request, new ValidationResult(Validation.CredentialNotFound));
                }

                if (cardToRemove.CardSource == ObjectSource.EntraId || cardToRemove.CardSource == ObjectSource.EntraId)
                {
                    return await ReturnValidationError(request, new ValidationResult(Validation.APGCannotChangeEntraIDUsers)); //user not allow to edit or delete entra id managed users
                }

                //if not sys admin, check permissions
                if (!session.IsSysAdmin)
                {
                    var permissionResults = new PermissionResult(session, Permissions.Manage_Users_Credentials);
                    // A user is denied unless the permission is global, the user is not in
                    // ActorDeny, and every partition the user belongs to is in PartitionAllow and
                    // not in PartitionDeny. For example, a user in partitions 3 and 5 with only 3
                    // allowed is refused.
                    if (!permissionResults.GlobalAllow && (permissionResults.ActorDeny.Contains(user.Id) || user.Partitions.Any(e => !permissionResults.PartitionAllow.Contains(e.PartitionId) || permissionResults.PartitionDeny.Contains(e.PartitionId))))
                    {
                        return await ReturnValidationError(userId, new ValidationResult(Validation.CredentialDeleteDenied));
                    }
                }
            }

            if (cardToRemove.CredentialType == CredentialType.StidCredential && cardToRemove.StidSiteId != null && customer.StidAccessToken != null && !session.HasPermission(Permissions.Manage_STidCredentials))
            {
                return await ReturnValidationError(userId, new ValidationResult(Validation.CredentialDeleteDenied));
            }

            // Kaba deletion comes first; a failure returns before STID, biometric or database
            // changes happen.
            if (!string.IsNullOrEmpty(cardToRemove.KabaCredentialId))
            {
                //delete credential from kaba
                var kabaResponse = await _kabaServer.DeleteCredential(session.TenantId, cardToRemove.KabaCredentialId);

                if (!kabaResponse.IsSuccess)
                {
                    return await ReturnValidationError(request, new ValidationResult(kabaResponse.ErrorMessage));
                }
            }

            // STID is only involved for virtual cards with an STID site while the customer holds
            // an access token; the permission was checked before any Kaba credential was
            // deleted.
            if (cardToRemove.CredentialType == CredentialType.StidCredential && cardToRemove.StidSiteId != null && customer.StidAccessToken != null)
            {
                //soft delete virtual card from stid
                await _stidServer.RevokeVirtualCard(session.TenantId, cardToRemove.StidSiteId.Value, new long[] { cardToRemove.StidCardId.Value });
                // The card is revoked before it is deleted on the same STID site.
                await _stidServer.DeleteVirtualCard(session.TenantId, cardToRemove.StidSiteId.Value, new long[] { cardToRemove.StidCardId.Value });
            }

            //call biometric integration api to remove credential if it's remote type
            bool canDelete = true;
            if (request?.BiometricIntegrationId != null && request?.BiometricIntegrationId > 0)
            {
                //remove credential via biometric integrator api
                if(bioIntegrator != null)
                {
                    // Only Remote integrators are called; any other type leaves canDelete true so
                    // the database deletion proceeds.
                    if (bioIntegrator.IntegratorType == BiometricIntegratorType.Suprema)
                    {
                        var userAction = _biometricFactory.CreateUserAction(BiometricIntegratorType.Suprema);
                        canDelete = await userAction.RemoveUserCredential(session.TenantId, userId, bioIntegrator, (int)request.BiometricType.Value, cardToRemove.Id);
                    }
                }
            }

            // A fresh context is needed because the first one was disposed and its entities are no
            // longer tracked.
            await using (var db = await GetDb()) //reset cache
            {
                if (!canDelete)
                {
                    // When the integrator refuses, the response still reports success with the
                    // card id, but the card is left undeleted in the database.
                    return new OkObjectResult(new GenericDeleteResponse() { Id = cardToRemove.Id });
                }
                else
                {
                    // The user is reloaded so that the audit fields set below are tracked and
                    // saved by this context.
                    var user = await db.Partitions.BindCustomer(session.CustomerId).FilterSoftDeleted().SelectMany(a => a.Users).Include(a => a.User).ThenInclude(a => a.Partitions).FilterActorByPermission(session, e => e.PartitionId, e => e.UserId, Permissions.Manage_Users_Credentials).Select(a => a.User).FilterSoftDeleted().Where(a => a.Id == userId).FirstOrDefaultAsync();

                    cardToRemove = await db.Cards.Where(c => c.Id == cardToRemove.Id).FirstOrDefaultAsync(); //reload card; changes were lost because of db instance replacement

                    // ExecuteDeleteAsync runs its SQL immediately rather than waiting for
                    // SaveChangesAsync, so these assignment rows are gone even if the save below
                    // fails.
                    if (!string.IsNullOrEmpty(cardToRemove.KabaCredentialId))
                    {
                        await db.EvoSaffireReaderAssignments.Where(e => e.CredentialId == cardToRemove.KabaCredentialId).ExecuteDeleteAsync(); //cannot use DoSoftDelete as EvoSaffireReaderAssignment does not have a DeletedOn column
                    }

                    // The card row is kept. The soft delete, the user's audit fields and the
                    // activity record are written together by the single SaveChangesAsync below.
                    cardToRemove.DoSoftDelete();

                    user.UpdatedBy = session.AdministratorId;
                    user.UpdatedOn = _timeProvider.UtcNow();

                    _adminActivityFactory.Create(db, user, ActivityType.RemovedChildFromTarget, cardToRemove);
                    await db.SaveChangesAsync();

                    // Triggers run only after the save, once per partition the user belongs to.
                    foreach (var part in user.Partitions)
                    {
                        await _linkingManager.TriggerDbUser(session.TenantId, session, db, session.CustomerId, part.PartitionId, user, UserDbTriggers.Updated, "CredentialDelete", cardToRemove.Id);
                    }

                    // Two cache key shapes are cleared: the user's card list and each partition's
                    // card lookup. For example, user 7 in partition 3 with site 12 and card 345
                    // loses "Comm::User::7::Cards" and "Comm::Card::3::12::345".
                    _cacheClient.Remove(session.TenantId, "Comm::User::" + userId + "::Cards");

                    foreach (var partition in user.Partitions)
                    {
                        _cacheClient.Remove(session.TenantId, "Comm::Card::" + partition.PartitionId + "::" + cardToRemove.SiteCode + "::" + cardToRemove.UnsignedCardNumber);
                    }

                    // Door-system removal is the last step, after the database and cache work are
                    // done.
                    var response = await _odysseyDSRLink.DeleteCredentialFromDSR(session.TenantId, cardToRemove, user);
                    return new OkObjectResult(new GenericDeleteResponse() { Id = cardToRemove.Id });
                }
            }
        }

        /// <summary>
        /// Deletes a user template.
        /// </summary>
        /// <param name="id">Id of the user template.</param>
        [HttpDelete("/api/Users/Templates/{id}")]
        [RequiresAccessToAnyPartition(Permissions.Delete_Users)]
        public async Task<ActionResult<GenericDeleteResponse>> DeleteUserTemplate([FromRoute] int id)
        {
            // The context is created before the try so the finally block disposes it on every
            // return path.
            var db = await GetDb();
            try
            {
                var session = await GetAdminSession();
                // Global templates can be deleted only by a system administrator; any other
                // template only by the administrator who owns it.
                var template = await db.UserTemplates.FilterSoftDeleted().FirstOrDefaultAsync(e => e.Id == id && ((e.Global && session.IsSysAdmin) || e.AdministratorId == session.AdministratorId));
                if (template == null)
                {
                    // Missing, already soft-deleted and other administrators' templates all give
                    // the same 404 carrying the requested id.
                    return new NotFoundObjectResult(id);
                }
                template.DoSoftDelete();
                // Marking the entry Modified makes SaveChangesAsync write the soft-delete change.
                db.Entry(template).State = EntityState.Modified;
                await db.SaveChangesAsync();
                return new OkObjectResult(new GenericDeleteResponse() { Id = template.Id });
            }
            finally
            {
                db?.Dispose();
            }
        }


        [HttpDelete("/api/Users/{userId}/Tags/{tagId}")]
        public async Task<IActionResult> DeleteTag([FromRoute] int userId, [FromRoute] int tagId)
        {
            var db = await GetDb();
            try
            {
                var session = await GetAdminSession();
                // Unlike credential deletion, this filter uses UsersUpdate; Tags is included so
                // the collection is loaded and the removal below can be tracked.
                var user = await db.Partitions.BindCustomer(session.CustomerId).FilterSoftDeleted().Include(a => a.Users).ThenInclude(a => a.User).ThenInclude(a => a.Tags).SelectMany(a => a.Users).FilterActorByPermission(session, e => e.PartitionId, e => e.UserId, Permissions.Edit_Users).Select(a => a.User).FilterSoftDeleted().Where(a => a.Id == userId).FirstOrDefaultAsync();

                if (user == null)
                    return await ReturnValidationError(userId, new ValidationResult(Validation.UserNotFound, new string[] { "Id" }));

                // The tag is matched by id alone, without a customer filter.
                var tag = db.Tags.Where(t => t.Id == tagId).SingleOrDefault();

                if (tag == null)
                    return await ReturnValidationError(tagId, new ValidationResult(Validation.NotFound, new string[] { "Id" }));

                // Removing it from the loaded navigation changes only the user-tag relationship,
                // which SaveChangesAsync then persists.
                user.Tags.Remove(tag);
                await db.SaveChangesAsync();

                // The response carries the tag id, not the user id.
                return new OkObjectResult(new GenericDeleteResponse() { Id = tagId });
            }
            finally
            {
                db?.Dispose();
            }
        }
    }
}
