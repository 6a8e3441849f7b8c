/*
 * Serves the user endpoints for refreshing a wallet credential's mobile token, adding and updating
 * user templates, replacing a user's notes and linking a tag to a user. Each action opens a
 * database context, gets the admin session and looks up its record through a query scoped to that
 * session. A missing or out-of-reach record becomes a validation error. Templates and notes are
 * stored as the JSON text of the request body. Each action ends with one SaveChangesAsync call.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.ACE;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CacheTools;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.Email;
using ProtectorNet.Lang;
using ProtectorNet.NCE;
using ProtectorNet.NCE.Expressions;
using ProtectorNet.Lockset.Schlage.Common;
using ProtectorNet.MultiTenant.Abstract;
using ProtectorNet.Notifications.Abstract;
using ProtectorNet.Reports;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebServices;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using ProtectorNet.Kaba;
using ProtectorNet.Obsidian.Kaba;
using Microsoft.Extensions.Options;
using ProtectorNet.Obsidian;

namespace ProtectorNet.WebAPI.Controllers.UsersService
{
    [Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
    [ServiceDescription("Users service", "Manage users")]
    public partial class UsersController : SydeRo
    {
        [HttpPost("/api/Users/{userId}/Credentials/{credentialId}/KabaTokenRefresh")]
        public async Task<Microsoft.AspNetCore.Mvc.IActionResult> GenerateKabaMobileToken(
            [FromRoute] int userId,
            [FromRoute] int credentialId)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();
            // The user is read only through the ModifyCredentials-filtered query, so a user
            // outside the session's reach gets the same UserNotFound as one that doesn't exist.
            // Cards is included because the credential is then searched in memory.
            var user = await FilterUsersByActorPermissionsCustomerPartition(db, session, Permissions.Manage_Users_Credentials)
                .Include(a => a.Cards)
                .Where(a => a.Id == userId)
                .FirstOrDefaultAsync();
            if (user == null)
                return await ReturnValidationError(null,
                    new ValidationResult(Validation.UserNotFound, new[] { "Id" }));

            var credential = user.Cards.Where(a => a.Id == credentialId).FirstOrDefault();
            if (credential == null)
                return await ReturnValidationError(null,
                    new ValidationResult(Validation.CredentialNotFound, new[] { "Id" }));

            // A credential that exists but is not of the Wallet type gets the same
            // CredentialNotFound error, so only wallet credentials reach the refresh call.
            if(credential.CredentialType != CommonActors.CredentialType.KabaMobileCredential)
                return await ReturnValidationError(null,
                    new ValidationResult(Validation.CredentialNotFound, new[] { "Id" }));

            // Joins user id, card number and PIN with hyphens: user 12, card 4455 and PIN 7 give
            // "12-4455-7". This value is sent with the tenant id and echoed back in the response.
            var customId = $"{userId}-{credential.CardNumber}-{credential.PinNumber}";

            var response = await _kabaServer.RefreshMobileToken(
                session.TenantId,
                customId);

            // On failure, the lock service's error message becomes the validation error text.
            if (!response.IsSuccess)
                return await ReturnValidationError(null,
                    new ValidationResult(response.ErrorMessage));

            // The token is the second ":::"-separated segment of the response text: for
            // "a:::b:::c" it is "b".
            return new OkObjectResult(new CustomCredentialRefreshResponse
            {
                Token = response.ResponseObject.Split(":::")[1],
                CustomId = customId
            });
        }

        [HttpPost("/api/Users/Templates")]
        [RequiresAccessToAnyPartition(Permissions.Edit_Users)]
        public async Task<ActionResult<GenericAddResponse>> AddUserTemplate([FromBody]AddUserTemplate request)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();
            // Loads only the requested partitions in which the session may modify users and which
            // are not soft-deleted.
            var partitionsSelected = await db.Partitions
                .FilterPartitionByPermission(session, Permissions.Edit_Users)
                .FilterSoftDeleted()
                .Where(a => request.Partitions.Contains(a.Id))
                .ToListAsync();

            // The whole request, including Name, Global and Partitions, becomes the stored
            // template body.
            var template = Newtonsoft.Json.JsonConvert.SerializeObject(request);

            // An empty list is rejected here because the loop below would find nothing to check
            // and let it through.
            if (request.Partitions.Count == 0)
                return await ReturnValidationError(request, new ValidationResult(Validation.UserRequiresPartitions));

            // Every requested id must be in the filtered list. Requesting partitions 3 and 9 when
            // only 3 is permitted fails with the message formatted with 9, and the first missing
            // id ends the check.
            foreach (var partitionId in request.Partitions)
            {
                var partition = partitionsSelected.Where(a => a.Id == partitionId).FirstOrDefault();
                if (partition == null)
                    return await ReturnValidationError(request, new ValidationResult(string.Format(Validation.PartitionRequiredId, partitionId)));
            }

            // Global is kept only for system administrators. Anyone else always gets a non-global
            // template owned by their administrator id.
            var dbTemplate = new UserTemplate()
            {
                Name = request.Name,
                Template = template,
                Global = session.IsSysAdmin ? request.Global : false,
                AdministratorId = session.AdministratorId
            };

            db.UserTemplates.Add(dbTemplate);

            await db.SaveChangesAsync();

            // The id is read after SaveChangesAsync, once the database has assigned it.
            return new OkObjectResult(new GenericAddResponse { Id = dbTemplate.Id });
        }

        [HttpPut("/api/Users/{id}/Notes")]
        public async Task<Microsoft.AspNetCore.Mvc.IActionResult> UpdateUserNotes(
            [FromRoute] int id,
            [FromBody] List<Note> request)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();

            // Scoping by ContactUsers means only users the session may contact can have their
            // notes replaced.
            var result = await FilterUsersByActorPermissionsCustomerPartition(db, session, Permissions.Edit_Users)
                .Where(a=> a.Id == id)
                .FirstOrDefaultAsync();
            if (result == null)
                return await ReturnValidationError(null,
                    new ValidationResult(Validation.UserNotFound, new[] { "Id" }));

            // The list replaces any earlier notes as JSON text, and an empty list is stored as
            // "[]". The response is deserialized from that same text, so it matches what was saved
            // rather than the bound object.
            var notes = Newtonsoft.Json.JsonConvert.SerializeObject(request);
            var notesDTO = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Note>>(notes);

            result.Notes = notes;

            await db.SaveChangesAsync();

            return Ok(notesDTO);
        }

        [HttpPut("/api/Users/Templates/{id}")]
        [RequiresAccessToAnyPartition(Permissions.Edit_Users)]
        public async Task<ActionResult<GenericUpdateResponse>> UpdateUserTemplate([FromRoute]int id, [FromBody]UpdateUserTemplate request)
        {
            var session = await GetAdminSession();
            using var db = await GetDb();
            // Matches only a template that is not soft-deleted and either belongs to the session's
            // administrator or is global with a system-admin session. Non-sysadmins therefore
            // can't edit others' global templates, and sysadmins can't edit another
            // administrator's non-global ones.
            var template = await db.UserTemplates.FilterSoftDeleted().FirstOrDefaultAsync(e => e.Id == id
                                        && ((e.Global && session.IsSysAdmin)
                                        || e.AdministratorId == session.AdministratorId));

            if (template == null)
                return await ReturnValidationError(request, new ValidationResult(string.Format(Validation.UserTemplateRequiredId, id)));

            template.Name = request.Name;
            // As when adding, the full request overwrites the stored template body.
            template.Template = Newtonsoft.Json.JsonConvert.SerializeObject(request);
            // A non-sysadmin saving a global template they own makes it non-global.
            template.Global = session.IsSysAdmin ? request.Global : false;

            // Marking the entry Modified makes SaveChangesAsync write every column, not only the
            // ones changed.
            db.Entry(template).State = EntityState.Modified;

            await db.SaveChangesAsync();

            return new OkObjectResult(new GenericUpdateResponse { Id = template.Id });
        }

        [HttpPut("/api/Users/{userId}/Tags/{tagId}")]
        [RequiresAccessToAnyPartition(Permissions.Edit_Users)]
        public async Task<Microsoft.AspNetCore.Mvc.IActionResult> AddTag(
            [FromRoute] int userId,
            [FromRoute] int tagId)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();
            // Tags is included so the user's existing tag collection is loaded before the new tag
            // joins it.
            var user = await FilterUsersByActorPermissionsCustomerPartition(db, session, Permissions.Edit_Users)
                .Include(a => a.Tags)
                .Where(a => a.Id == userId)
                .FirstOrDefaultAsync();
            if (user == null)
                return await ReturnValidationError(userId,
                new ValidationResult(Validation.UserNotFound, new[] { "Id" }));

            // Looked up synchronously by id alone; SingleOrDefault gives null when no tag has this
            // id.
            var tag = db.Tags.Where(t => t.Id == tagId).SingleOrDefault();
            if (tag == null)
                return await ReturnValidationError(tagId,
                    new ValidationResult(Validation.NotFound, new[] { "Id" }));

            // Adding to the loaded collection makes SaveChangesAsync store the user-tag link. The
            // response carries the tag id, not the user id.
            user.Tags.Add(tag);
            
            await db.SaveChangesAsync();
            return new OkObjectResult(new GenericUpdateResponse() { Id = tagId });
        }

        /// <summary>
        /// The live users of the session's customer reached through a live partition where the session
        /// holds the permission.
        /// </summary>
        private static IQueryable<User> FilterUsersByActorPermissionsCustomerPartition(MainDatabaseContext db, IAdminSession session, Permissions permission)
        {
            // A query over Users (not a Select through the join) so that callers may Include the user's Cards and Tags.
            var userIds = db.Partitions.BindCustomer(session.CustomerId).FilterSoftDeleted()
                .SelectMany(a => a.Users)
                .FilterActorByPermission(session, e => e.PartitionId, e => e.UserId, permission)
                .Select(a => a.UserId);
            return db.Users.Where(a => userIds.Contains(a.Id)).FilterSoftDeleted();
        }
    }
}
