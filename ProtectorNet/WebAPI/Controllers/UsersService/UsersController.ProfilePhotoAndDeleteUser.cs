/*
 * Handles two admin operations on users. Both first confirm that the target user sits in a
 * partition the session may edit, and answer 404 otherwise. One operation sets or clears the
 * profile-photo flag on a user's face credential. The other either soft-deletes the user outright
 * or, when the admin can edit only some of the user's partitions and the caller forces it, strips
 * just those partitions and their access groups. Both delete paths save changes once, then run
 * linking triggers and remove cache entries for the user and its cards.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using ProtectorNet.Assa.Session.Abstract;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CacheTools;
using ProtectorNet.CommonActors;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Database;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.Linking.Triggers;
using ProtectorNet.MultiTenant.Abstract;
using ProtectorNet.NCE.Expressions;
using ProtectorNet.Notifications;
using ProtectorNet.Notifications.Abstract;
using ProtectorNet.Reports;
using ProtectorNet.STID;
using ProtectorNet.STID.Server;
using ProtectorNet.STID.Server.DTO;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebServices;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Security.Claims;
using ProtectorNet.Cameras.Abstract;
using System.Threading.Tasks;
using ProtectorNet.Health.Abstract;
using ProtectorNet.Obsidian.Kaba;
using ProtectorNet.Kaba;
using ProtectorNet.AdminActivity;
using ProtectorNet.DateHelpers;
using ProtectorNet.Biometrics.Abstract.Interfaces;
using ProtectorNet.Biometrics.Abstract.Factories;

namespace ProtectorNet.WebAPI.Controllers.UsersService
{
    public partial class UsersController : SydeRo
    {
        /// <summary>
        /// Sets the profile-photo flag of one face credential; the request body is a bare boolean,
        /// so true marks the credential and false clears it.
        /// </summary>
        [HttpPut("/api/Users/{id}/BiometricCredential/{cardId}/ProfilePhoto")]
        public async Task <IActionResult> UpdateBiometricAsProfilePhoto([FromRoute] int id,[FromRoute] int cardId, [FromBody] bool isProfilePhoto)
        {
            using var db = await GetDb();

            try
            {

                HCCustomSession session = await GetAdminSession();
                // The user counts as accessible only through a non-deleted partition of the
                // session's customer where the session holds Edit permission; a user who exists
                // only elsewhere still gets 404.
                bool userAccessible = await db.Partitions.BindCustomer(session.CustomerId).FilterSoftDeleted()
                    .SelectMany(a => a.Users)
                    .FilterActorByPermission(session, e => e.PartitionId, e => e.UserId, Permissions.Edit_Users)
                    .Select(a => a.User)
                    .Where(a => a.Id == id)
                    .AnyAsync();
                if (!userAccessible)
                {
                    return new NotFoundObjectResult(id);
                }
                // Matches on card id, owning user and face type together, so a non-face credential
                // or one belonging to another user is never changed.
                var bioCred = await db.SupremaCredentials.Where(s => s.CardId == cardId && s.userId == id && s.CredentialType == SupremaCredentialType.Face).FirstOrDefaultAsync();
                // When no such credential exists, nothing is saved and the call still answers 200
                // OK.
                if (bioCred != null)
                {
                    bioCred.IsProfilePhoto = isProfilePhoto;
                    await db.SaveChangesAsync();
                }
                return Ok();
            }
            finally
            {

            }
        }

        /// <summary>
        /// Deletes a user, or only the partitions this admin may edit; forceDelete decides whether
        /// a partial removal is carried out or rejected.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Delete_Users)]
        [ServiceReturnType(typeof(GenericDeleteResponse))]
        [HttpDelete("/api/Users/{id}")]
        [IgnoreLicenseRequestFilter]
        public async Task<ActionResult<GenericDeleteResponse>> DeleteUser([FromRoute] int id, [FromQuery] bool? forceDelete = false)
        {
            HCCustomSession session;
            using MainDatabaseContext db = await GetDb();

            try
            {
                session = await GetAdminSession();
                // Loads the user with cards, partition links, access group links and biometric
                // credentials in one query, since every later branch reads them. The user must be
                // reachable through an Edit-permitted partition and must not be soft-deleted.
                User? result = await db.Partitions.BindCustomer(session.CustomerId).FilterSoftDeleted()
                    .Include(a => a.Users).ThenInclude(a => a.User).ThenInclude(a => a.Cards)
                    .Include(a => a.Users).ThenInclude(a => a.User).ThenInclude(a => a.Partitions)
                    .Include(a => a.Users).ThenInclude(a => a.User).ThenInclude(a => a.AccessPrivillegeGroups)
                    .Include(a => a.Users).ThenInclude(a => a.User).ThenInclude(a => a.SupremaCredentials)
                    .SelectMany(a => a.Users)
                    .FilterActorByPermission(session, e => e.PartitionId, e => e.UserId, Permissions.Delete_Users)
                    .Select(a => a.User)
                    .FilterSoftDeleted()
                    .Where(a => a.Id == id)
                    .FirstOrDefaultAsync();
                // Read for its STID access token, which gates virtual card revocation below.
                Customer? customer = await db.Customers.Where(a => a.Id == session.CustomerId).FirstOrDefaultAsync();


                if (result == null)
                {
                    return new NotFoundObjectResult(id);
                }
                // Users from LDAP or Entra ID sources are rejected with the same validation message,
                // and nothing is changed.
                if (result.UserSource == ObjectSource.LDAP)
                {
                    return await ReturnValidationError(id, new ValidationResult(Validation.UserCannotDeleteLDAP));
                }

                if (result.UserSource == ObjectSource.EntraId)
                {
                    return await ReturnValidationError(id, new ValidationResult(Validation.UserCannotDeleteLDAP));
                }

                // Limited mode means only the admin's editable partitions are taken from the user,
                // instead of deleting it.
                bool limitedDeletedMode = false;
                List<int> partToRemove = new List<int>();
                if (!session.IsSysAdmin)
                {
                    PermissionResult permissionResults = new PermissionResult(session, Permissions.Delete_Users);
                    // Only an admin without global Edit collects partitions; a global-Edit admin
                    // keeps partToRemove empty and falls through to a full delete. For example, a
                    // user in partitions 3 and 7 with an admin allowed only in 3 gives
                    // partToRemove [3] and limited mode.
                    if (!permissionResults.GlobalAllow)
                    {
                        limitedDeletedMode = true;
                        foreach (UserPartitions p in result.Partitions)
                        {
                            if (permissionResults.PartitionAllow.Contains(p.PartitionId))
                                partToRemove.Add(p.PartitionId);
                        }
                    }

                    // If the admin can edit every partition the user has, such as both 3 and 7, a
                    // partial removal would leave nothing, so a full delete is done instead.
                    if (partToRemove.Count == result.Partitions.Count)
                        limitedDeletedMode = false;
                }

                if (!limitedDeletedMode)
                {
                    foreach (Card card in result.Cards)
                    {
                        // Virtual cards are revoked and then deleted on the STID server only when
                        // the card has a site and the customer has an STID token.
                        if (card.CredentialType == CredentialType.StidCredential && card.StidSiteId != null && customer.StidAccessToken != null)
                        {
                            STIDResponse stidresult = await _stidServer.RevokeVirtualCard(session.TenantId, (Int32)card.StidSiteId, new long[] { card.StidCardId.Value });
                            STIDResponse deleteresult = await _stidServer.DeleteVirtualCard(session.TenantId, (Int32)card.StidSiteId, new long[] { card.StidCardId.Value });
                        }
                        // Lock credentials already marked deleted are skipped. A failed
                        // lock-system delete saves the card soft deletes made so far, whose lock
                        // credentials are already gone, and then returns without deleting the user.
                        if (!String.IsNullOrEmpty(card.KabaCredentialId) && card.Deleted == false)
                        {
                            KabaAPIResponse<bool> kabaResponse = await _kabaServer.DeleteCredential(session.TenantId, card.KabaCredentialId);
                            if (!kabaResponse.IsSuccess)
                            {
                                await db.SaveChangesAsync();
                                return await ReturnValidationError(id, new ValidationResult(kabaResponse.ErrorMessage));
                            }

                            // ExecuteDeleteAsync runs straight against the database rather than
                            // waiting for SaveChangesAsync, removing reader assignments that point
                            // at this credential.
                            await db.EvoSaffireReaderAssignments.Where(e => e.CredentialId == card.KabaCredentialId).ExecuteDeleteAsync();
                        }

                        // Every card is soft-deleted, whatever its type, before the user itself.
                        card.DoSoftDelete();
                    }

                    result.DoSoftDelete();
                    // Removes the user from the DSR link after the user has been marked deleted in
                    // memory.
                    bool response = await _odysseyDSRLink.DeleteUserFromDSR(session.TenantId, result);

                    // The biometric service is asked to remove the user only when the user has at
                    // least one Suprema credential.
                    if (result.SupremaCredentials.Count != 0 )
                    {
                        IBiometricUserAction userAction = _biometricFactory.CreateUserAction(BiometricIntegratorType.Suprema);
                        bool supremaResponse = await userAction.RemoveUser(session.TenantId, id);

                    }
                    // Profile images and the admin activity record are produced only on a full
                    // delete.
                    await DeleteUserProfileImages(session.TenantId, session, result.Id);
                    _adminActivityFactory.Create(db, result, ActivityType.Deleted);
                }
                else
                {
                    // A null forceDelete compares unequal to false, so only an explicit false gets
                    // this rejection; true or null go on to remove partitions.
                    if (forceDelete == false)
                    {
                        return await ReturnValidationError(id, new ValidationResult("User has access to more partitions than you have permission to edit."));
                    }

                    foreach (int toRemove in partToRemove)
                    {
                        // First cannot fail here, because every id in partToRemove came from
                        // result.Partitions.
                        UserPartitions part = result.Partitions.Where(a => a.PartitionId == toRemove).First();
                        // These are the active access groups of the removed partition, and the
                        // user loses membership in any of them it holds. For example, if partition
                        // 3 has groups 11 and 12 and the user is only in 12, just 12 is removed.
                        List<AccessPrivilegeGroup> accessGroups = await db.AccessPrivilegeGroups.Where(a => a.DeletedOn == null && a.PartitionId == part.PartitionId).ToListAsync();
                        result.Partitions.Remove(part);
                        foreach (AccessPrivilegeGroup apg in accessGroups)
                        {
                            if (!result.AccessPrivillegeGroups.Where(a => a.AccessPrivilegeGroupId == apg.Id).Any())
                            {
                            }
                            else
                                result.AccessPrivillegeGroups.Remove(result.AccessPrivillegeGroups.Where(a => a.AccessPrivilegeGroupId == apg.Id).First());
                        }
                    }
                }

                // One save commits either the soft deletes or the partition and group removals;
                // the triggers below run only after it.
                await db.SaveChangesAsync();
                // Limited mode fires a Deleted trigger tagged PartitionRemoval for each removed
                // partition, while a full delete fires SoftDeleted for every partition the user
                // still lists.
                if(limitedDeletedMode)
                {
                    foreach (int part in partToRemove)
                    {
                        await _linkingManager.TriggerDbUser(session.TenantId, session, db, result.CustomerId, part, result, UserDbTriggers.Deleted, "PartitionRemoval", part);
                    }
                }
                else
                {
                    foreach (UserPartitions part in result.Partitions)
                        await _linkingManager.TriggerDbUser(session.TenantId, session, db, result.CustomerId, part.PartitionId, result, UserDbTriggers.Deleted);
                }
                _cacheClient.Remove(session.TenantId, "Comm::User::" + result.Id.ToString() + "::Cards");

                // In limited mode, result.Partitions no longer holds the removed partitions, so
                // card cache keys are also cleared for each partition in partToRemove. A key looks like
                // Comm::Card::3::12::4501 for partition 3, site code 12 and card number 4501.
                foreach (Card card in result.Cards)
                {
                    _messageGenerator.ClearCacheEntry(session.TenantId, "Card::" + card.Id.ToString());
                    if (limitedDeletedMode)
                        foreach (int removedPart in partToRemove)
                            _cacheClient.Remove(session.TenantId, "Comm::Card::" +
                                                               removedPart.ToString() + "::" +
                                                               card.SiteCode.ToString() + "::" +
                                                               card.UnsignedCardNumber.ToString());
                    foreach (UserPartitions partition in result.Partitions)
                        _cacheClient.Remove(session.TenantId, "Comm::Card::" +
                                                           partition.PartitionId.ToString() + "::" +
                                                           card.SiteCode.ToString() + "::" +
                                                           card.UnsignedCardNumber.ToString());
                }

                // User-level cache entries are cleared last, after all card entries.
                _cacheClient.Remove(session.TenantId, "Comm::User::" + result.Id.ToString());
                _messageGenerator.ClearCacheEntry(session.TenantId, "User::" + result.Id.ToString());
                return new OkObjectResult(new GenericDeleteResponse());
            }
            finally
            {

            }


        }
    }

}
