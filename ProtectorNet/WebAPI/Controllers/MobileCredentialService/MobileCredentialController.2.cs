/*
 * Exposes HTTP endpoints that enroll a new mobile credential for a user and update an existing
 * one, along with the request and response shapes they use. Both actions get the tenant database
 * and admin session, then look up the user through the customer's partitions that are not
 * soft-deleted. They keep only users the session may create or update, and return not-found when
 * none match. After their own email checks, both hand the work to the mobile credential helper and
 * return its result with status 200.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using ProtectorNet.ACE.Server;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Lockset.Schlage.Common;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebServices;
using ProtectorNet.WebServices.MobileCredential;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Auth;
using ProtectorNet.NCE;
using ProtectorNet.NCE.Actors;
using ProtectorNet.Database.SQL;
using ProtectorNet.WebService.Model;
using ProtectorNet.WebService.Model.VigilantPlateReader;
using ProtectorNet.CacheTools;
using ProtectorNet.Config.Abstract;
using ProtectorNet.HardwareDeviceCommandQueue;
using ProtectorNet.AdminActivity;
using ProtectorNet.TaskManagement;
using ProtectorNet.NCE.Database;
using ProtectorNet.Database.Core.InMemory;
using ProtectorNet.Db.ACE;
using ProtectorNet.WebServices.CoreSystem.HardwareDiscovery.Queue.ZwaveController;
using static ProtectorNet.CommonActors.Privileges;
using ProtectorNet.WebService.Model.Erf;
using IAdminSession = ProtectorNet.Auth.Abstract.IAdminSession;
using IPrivilegeCache = ProtectorNet.Auth.Abstract.IPrivilegeCache;
using ProtectorNet.WebService.Model.NVR;
using ProtectorNet.WebAPI.Controllers.DoorService;
using ProtectorNet.Email;
using ProtectorNet.EmailConfig;

namespace ProtectorNet.WebAPI.Controllers.MobileCredentialService
{
    /// <summary>
    /// Requests must authenticate through either the cookie scheme or the apikey scheme; the
    /// actions then take customer and tenant scope from GetAdminSession.
    /// </summary>
    [Authorize(AuthenticationSchemes = "Cookies,apikey")]
    public class MobileCredentialController : SydeRo
    {
        private readonly IDatabaseOperations _dbOperations;
        private readonly IEmailConfigManager _emailConfigManager;
        private readonly AuthOptions _authOptions;
        /// <summary>
        /// Does the actual enrollment and update work; the actions here only load and check the
        /// user and gather inputs for it.
        /// </summary>
        private readonly IMobileCredentialHelper _mobileCredentialHelper;

        /// <summary>
        /// Five dependencies go to the base constructor and the other four are kept in fields.
        /// </summary>
        public MobileCredentialController(
            IMultiTenantConfigurationManager multiTenantConfigurationManager,
            ITenantDatabaseLocator dbLocator,
            ILinkingManager linkingManager,
            IAdminActivityFactory adminActivityFactory,
            IDatabaseOperations databaseOperations,
            AuthOptions authOptions,
            IEmailConfigManager emailConfigManager, 
            IMobileCredentialHelper mobileCredentialHelper,
            IPrivilegeCache privilegeCache)
            : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
        {
            _mobileCredentialHelper = mobileCredentialHelper;
            _authOptions = authOptions;
            _dbOperations = databaseOperations;
            _emailConfigManager = emailConfigManager;
        }

        /// <summary>
        /// Adds a mobile credential to the specified user
        /// </summary>
        [HttpPost("/api/Users/{UserId}/MobileCredential")]
        public async Task<IActionResult> Enroll([FromRoute] int UserId, [FromBody] EnrollDeviceRequest request)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            // Starts from partitions bound to the session's customer and drops soft-deleted ones.
            // It then flattens to partition-user links and keeps links where the session holds
            // CREATE or UPDATE on that partition and user, then drops soft-deleted users. So a
            // user the admin lacks rights to gets the same not-found response as a missing id.
            var user = await db.Partitions
                .BindCustomer(session.CustomerId)
                .FilterSoftDeleted()
                .SelectMany(a => a.Users)
                .FilterActorByPermission(session, e => e.PartitionId, e => e.UserId, Permissions.CREATE | Permissions.UPDATE)
                .Select(a => a.User)
                .FilterSoftDeleted()
                .Where(a => a.Id == UserId)
                .FirstOrDefaultAsync();

            if (user == null)
                return ReturnNotFoundError("UserId", UserId);
            
            // Enrollment needs an address from somewhere: stored Email empty and request Email
            // null is rejected, but stored empty with a request email present passes and uses the
            // request's.
            if(string.IsNullOrEmpty(user.Email) && 
               string.IsNullOrEmpty(request.Email))
                return await ReturnValidationError(request,
                    new ValidationResult(
                        "User requires email set to enroll mobile credential"));


            // The email settings are looked up per tenant and customer. A null Result means none
            // exist, which is reported as not found with UserId as the id.
            var emailConfig = _emailConfigManager.GetEmailConfiguration(session.TenantId, session.CustomerId);

            if (emailConfig.Result == null)
                return ReturnNotFoundError("Email Settings not configured", UserId);
            
            
            // A non-empty request email replaces the address on the loaded user entity before the
            // helper runs, so the helper sees the new address.
            if (!string.IsNullOrEmpty(request.Email))
                user.Email = request.Email;

            // The PIN passes through as a nullable int, so enrolling without a PIN is allowed at
            // this layer.
            var card = await _mobileCredentialHelper.EnrollMobileCredential(db, session, Request, user, request.Name, request.HasVisitorAccessLink, request.PinNumber);
            

            // Whatever the helper returns is sent with status 200; this action adds no translation
            // of the helper's outcome.
            return Ok(card);
        }

       
        /// <summary>
        /// userId binds from the {UserId} route segment because route value names match
        /// case-insensitively; Id is the card id.
        /// </summary>
        [HttpPut("api/Users/{UserId}/MobileCredential/{Id}")]
        public async Task<IActionResult> UpdateMobileCredential([FromRoute] int userId, [FromRoute] int Id, [FromBody] GenericUpdateRequest request)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            var user = await db.Partitions
                .BindCustomer(session.CustomerId)
                .FilterSoftDeleted()
                .SelectMany(a => a.Users)
                .FilterActorByPermission(session, e => e.PartitionId, e => e.UserId, Permissions.CREATE | Permissions.UPDATE)
                .Select(a => a.User)
                .FilterSoftDeleted()
                .Where(a => a.Id == userId)
                .FirstOrDefaultAsync();

            if (user == null)
                return ReturnNotFoundError("userId", userId);
            // Unlike Enroll, this request cannot supply an email, so a user without a stored email
            // is always rejected here.
            if (string.IsNullOrEmpty(user.Email))
                return await ReturnValidationError(request,
                    new ValidationResult(
                        "User requires email set to enroll mobile credential"));

            // Both lookups use the same Id, matched against Card.Id and MobileCredential.CardId,
            // and both require the card to belong to userId. The mobile record also requires
            // CredentialType.Mobile, so a non-mobile card gives a card but a null mobileCred;
            // either value may be null and is passed on unchanged.
            var cred = await db.Cards.Where(x => x.Id == Id && x.UserId == userId).FirstOrDefaultAsync();
            var mobileCred = await db.MobileCredentials.Where(x => x.CardId == Id && x.Card.UserId == userId && x.Card.CredentialType == CredentialType.Mobile).FirstOrDefaultAsync();

            var creds = await _mobileCredentialHelper.UpdateMobileCredential(db, session, Request, user, cred, mobileCred, request);

            return Ok(creds);

        }

    }
    /// <summary>
    /// Body for Enroll. Email is optional and, when non-empty, overrides the user's stored address.
    /// PinNumber may be null.
    /// </summary>
    public class EnrollDeviceRequest
    {
        public string Name { get; set; }
        public bool HasVisitorAccessLink { get; set; }
        public int? PinNumber { get; set; }
        public string? Email { get; set; }
    }

    /// <summary>
    /// Pairs a validation outcome with the credential it produced; the credential defaults to null,
    /// so a failed result can carry only the validation error.
    /// </summary>
    public class AddMobileCredentialForUserResult
    {
        public AddMobileCredentialForUserResult(ValidationResult validationResult, MobileCredential credential = null)
        {
            ValidationResult = validationResult;
            MobileCredential = credential;
        }

        public ValidationResult ValidationResult { get; }
        public MobileCredential MobileCredential { get; }
    }

    /// <summary>
    /// Flat view of an edited credential that carries its owning user id; CardNumber is unsigned
    /// here, while CredentialInfo uses a signed int.
    /// </summary>
    public class EditMobileCredentialResponse
    {

        [Description("Unique id of the associated user")]
        public int UserId { get; set; }

        /// <summary>
        /// Credential name
        /// </summary>
        [Description("Credential Name")]
        public string Name { get; set; }

        [Description("Type of credential")]
        public CredentialType Type { get; set; }

        [Description("Credential Card Number")]
        public uint CardNumber { get; set; }

        [Description("Credential Pin Number")]
        public int PinNumber { get; set; }

        [Description("Credential Site Code")]
        public int SiteCode { get; set; }

        [Description("Is this credential disabled")]
        public bool Disabled { get; set; }

        [Description("Has visitor pass access link")]
        public bool VisitorPass { get; set; }

        [Description("Unique Credential Id")]
        public int Id { get; set; }
    }
    /// <summary>
    /// Wraps a credential's details with its owning user id and a response status.
    /// </summary>
    public class AssociateMobileCredentialResponse
    {
        [Description("Unique id of the associated user")]
        public int UserId { get; set; }
        public ResponseStatus ResponseStatus { get; set; }

        [Description("Credential Info")]
        public CredentialInfo Credential { get; set; }
    }

    /// <summary>
    /// Same credential fields as the edit response but without UserId or VisitorPass.
    /// </summary>
    public class CredentialInfo
    {
        /// <summary>
        /// Credential name
        /// </summary>
        [Description("Credential Name")]
        public string Name { get; set; }

        [Description("Type of credential")]
        public CredentialType Type { get; set; }

        [Description("Credential Card Number")]
        public int CardNumber { get; set; }

        [Description("Credential Pin Number")]
        public int PinNumber { get; set; }

        [Description("Credential Site Code")]
        public int SiteCode { get; set; }

        [Description("Is this credential disabled")]
        public bool Disabled { get; set; }

        [Description("Unique Credential Id")]
        public int Id { get; set; }
    }
    /// <summary>
    /// Has no properties, and Validate yields nothing, so validating this type never adds errors.
    /// </summary>
    public class AssociateMobileCredentialRequest : IValidatableObject
    {
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            yield break;
        }
    }
}
