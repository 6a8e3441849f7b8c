using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;
using Microsoft.FeatureManagement;
using ProtectorNet.Auth;
using ProtectorNet.CacheTools;
using ProtectorNet.Controllers.BothGen;
using ProtectorNet.Controllers.Gen1;
using ProtectorNet.Db;
using ProtectorNet.Db.Sql;
using ProtectorNet.Hashes;
using ProtectorNet.Linking;
using ProtectorNet.CommonActors;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.DateHelpers;
using ProtectorNet.Topology;
using ProtectorNet.ACE;
using ProtectorNet.Email;
using ProtectorNet.Licensing.Abstract;
using ProtectorNet.MultiTenant.Abstract;
using ProtectorNet.Notifications.Abstract;
using ProtectorNet.Notifications.MessageGenerator;
using ProtectorNet.Db.SQL.Abstract;
using ProtectorNet.NCE;
using ProtectorNet.NCE.Expressions;
using System.Security.Claims;
using LinqKit;
using System.Net.Mail;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Database;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.TaskManager;
using System.Net.Http;
using static ProtectorNet.WebAPI.Common.DTOs.CountResult;
using ProtectorNet.Lang;
using ProtectorNet.ModelBinder;
using Newtonsoft.Json;
using ProtectorNet.RealTime;
using Microsoft.AspNetCore.SignalR;
using System.Transactions;
using ProtectorNet.Topology.Interfaces;


namespace ProtectorNet.WebServices.UsersService
{
    /// <summary>
    /// Manage users
    /// </summary>
    /// <response code="401">Caller has not authenticated yet</response>
    /// <response code="500">Internal server error. If happens, retry the same request repetitively as this error is normally caused by deadlock or connection error to database.</response>
    public partial class UsersController : SydeRo
    {
        /// <summary>
        /// Creates a new user
        /// </summary>
        /// <remarks>
        /// To be able to use the endpoint, caller must hold the permission [Add Users] at least On-Self in [Actor Main] action node. For root user, make sure the flag [OwnsAllPartitions] is checked.
        ///
        /// <h2>Partitions</h2>
        /// This parameter is a list of partitions in which the new user will account or build up a parent-children relation. This list can not be empty and must contains DIRECT parents of
        /// the new user (IDs of parent nodes).<br />
        /// All items of this list must be valid ID of exisiting partitions on which the caller of the endpoint has sufficient privileges to execute the action.<br />
        ///
        /// <h2>Groups</h2>
        /// This parameter is a list of groups in which the new user will listed as member. If any group is specified, all its parent groups will inherit the new user as children.<br />
        /// This parameter is not mandatory and can be null or empty list.
        ///
        /// <h2>MaxPasswordAge</h2>
        /// This parameter indicates the maximum time in day in which password of user remains valid. Expiration of this period results to blocging the next password change request for the user
        /// until when password is changed by a system administrator or a manager.<br />
        /// If the value of this number is specified 255, it means that password has no expiration.
        ///
        /// <h2>IsActive</h2>
        /// This parameter indicates if the new user can access the system. If null or not specified, then the value of this flag is null which equals the value False (user is disabled).
        ///
        /// <h2>ExpirationTime</h2>
        /// This parameter is the time in which the user will become unable to access the system. To secure the system, this is highly recommended to have valid time expiration for new user.<br />
        /// If this parameter is not specified, then it will take value from parent's highest reverse inherited expiration time. If parent does not have own expiration time, then it must be the
        /// highest reverse inherited expiration time from parent of parent and so forth. However, this gives no guarantee for securing the system. It is highly recommended to specify  valid date.
        ///
        /// <h2>Auth Source</h2>
        /// AuthType can be specified as a mandatory parameter or optional. This indicates that the authenticatin is handled by external identity providers including Active Directory.<br />
        /// If Active Directory is selected and there are multiple domains configured in the system, then it is mandatory to specify "AuthSourceId" to determine the domain in which the user is supposed
        /// to be authenticated.<br />
        /// AuthType can have 5 valid values:<br />
        /// <b>1: Full Authentication:</b> Uses built-in authentication engine which uses username and password combination for authentication. Returns "valid" if username and password match.<br />
        /// <b>2: Active Directory:</b> Use Active directory authentication system for any authentication request. Make sure that global permission allows usage of this method. Refer to "Config Active Directory" tab.<br />
        /// <b>3: Exclusive Authentication:</b> This authentication system does not requires INCORRUPTIBLE authentication from this endpoint (such as UsernameAndOneTimePassword for webportal);<br />
        /// however, a successful authentication against this will ALLOW the requested user to print badges and use ASSA Guard System feature. A more convenient user for this authentication is Remote Users.<br />
        /// <b>4: QR Corruptible:</b> This authentication requires the subject to submit correct PUK of a printed badge which holds valid credential data;<br />
        /// this is the default authentication method for remote users.<br />
        /// <b>5: Onetime QR Authentication:</b> (Mobile APP) This authentication scan the QR which contains credential of type QR for a subject.
        /// </remarks>
        /// <response code="200">New user has been created</response>
        /// <response code="401">Caller has not authenticated yet</response>
        /// <response code="403">Caller does not have sufficient privilege to execute the action</response>
        /// <response code="422">One or more validation erros</response>
        /// <response code="500">Internal server error</response>
        [HttpPost("")]
        [ServiceDescription("Add user", "Creates a new user")]
        [ServiceApiGroup(new[] { "Users" })]
        [Consumes("application/json")]
        [Produces("application/json")]
        [ProducesResponseType(typeof(GenericAddResponse), 201)]
        [ProducesResponseType(typeof(ValidationProblemDetails), 403)]
        [ProducesResponseType(typeof(ValidationProblemDetails), 405)]
        [ProducesResponseType(typeof(ValidationProblemDetails), 422)]
        [ProducesResponseType(typeof(ValidationProblemDetails), 500)]
        public async Task<ActionResult<GenericAddResponse>> Add([FromBody] AddUser request)
        {
            // Model binding errors return right away, before any database access.
            if (!ValidateModelState(out var errs))
                return errs;

            #region === [Retrieve Session Info] ===
            // This one context is reused for the licence count, the insert, the triggers and the
            // partition cache update.
            MainDatabaseContext db = await GetDb();
            var session = await GetAdminSession();
            // FirstAsync throws if the session's customer row is missing, which ends the request
            // as a server error rather than a validation error.
            var customer = await db.Customers.
                            FirstAsync(a => a.Id == session.CustomerId);
            #endregion

            // Only a system administrator may create a master user. Any other caller gets a
            // validation error before the licence is loaded.
            if (request.IsMaster && !session.IsSysAdmin)
                return await ReturnValidationError(request, new ValidationResult(Validation.MasterRequiresSysAdmin)) as ActionResult;

            // The licence is resolved for the caller's tenant and customer. The user limit below
            // is read from it.
            var license = await _licenseDirector.GetLicense(session.TenantId, customer, false);
            // Business Rule: License should not allow to add more users after it has reached number of users, specified on license
            var users = await db.Users.FilterSoftDeleted().CountAsync();
            // The check uses >=, so a licence for 10 users rejects the request once 10 non-deleted
            // users already exist. Users that are soft deleted are not counted. The count and the
            // later insert are separate steps.
            if (users >= license.NumberOfUsers)
                return await ReturnValidationError(request, new ValidationResult(string.Format(Validation.LicenseMaxUsers, license.NumberOfUsers))) as ActionResult;

            // These start as null so that any image which is absent or skipped is passed on as
            // null.
            System.Drawing.Image CardHolderImage = null;
            System.Drawing.Image AccessoryImage1 = null;
            System.Drawing.Image AccessoryImage2 = null;

            // Images are parsed only when the ProfilePictures feature flag is on. When it is off, any
            // image data in the request is ignored and the three images stay null.
            if (await _featureManager.IsEnabledAsync(VendorFeatureFlags.ProfilePictures.ToString()) == true)
            {
                // Business Rule: CardHolderImage as well as accessory images should be validated for image format and errors should be shown
                if (!string.IsNullOrEmpty(request.CardHolderImage))
                {
                    try
                    {
                        // Constructing a Bitmap forces the payload to decode. Bad data throws here
                        // and becomes a 422 error on the CardHolderImage field, with the exception
                        // message inside the text.
                        CardHolderImage = new System.Drawing.Bitmap(GetImage(request.CardHolderImage));
                    }
                    catch (Exception ex)
                    {
                        return await ReturnValidationError(request, new ValidationResult(string.Format(Validation.InvalidImage, ex.Message), new string[] { nameof(request.CardHolderImage) })) as ActionResult;
                    }
                }

                if (!string.IsNullOrEmpty(request.AccessoryImage1))
                {
                    try
                    {
                        AccessoryImage1 = new System.Drawing.Bitmap(GetImage(request.AccessoryImage1));
                    }
                    catch (Exception ex)
                    {
                        CardHolderImage?.Dispose();
                        return await ReturnValidationError(request, new ValidationResult(string.Format(Validation.InvalidImage, ex.Message), new string[] { nameof(request.AccessoryImage1) })) as ActionResult;
                    }
                }

                if (!string.IsNullOrEmpty(request.AccessoryImage2))
                {
                    try
                    {
                        AccessoryImage2 = new System.Drawing.Bitmap(GetImage(request.AccessoryImage2));
                    }
                    catch (Exception ex)
                    {
                        CardHolderImage?.Dispose();
                        AccessoryImage1?.Dispose();
                        return await ReturnValidationError(request, new ValidationResult(string.Format(Validation.InvalidImage, ex.Message), new string[] { nameof(request.AccessoryImage2) })) as ActionResult;
                    }
                }
            }

            // The images are decoded before this call, so a bad image rejects the request before
            // anything is written. Any failure reported in ValidationResult is returned as a
            // validation error, and no triggers or cache update run.
            var result = await _AddUserToDb(request, db, true);
            if (result.ValidationResult == ValidationResult.Success)
            {
                // Facial recognition
                if (await _featureManager.IsEnabledAsync(VendorFeatureFlags.ProfilePictures.ToString()) == true)
                    HandleImages(session.TenantId, result.User.Id, CardHolderImage, AccessoryImage1, AccessoryImage2);
                
                // One UserCreated trigger is fired per partition the user was stored in. A user in
                // three partitions fires three triggers, all against the same db context.
                foreach (var p in result.User.Partitions)
                    await _linkingManager.TriggerDbUser(session.TenantId, session, db, result.User.CustomerId, p.PartitionId, result.User, Linking.Triggers.UserDbTriggers.UserCreated);

                // Runs only after the user is stored, because it needs the new user's Id. It takes
                // the first partition, which relies on the stored user having at least one
                // partition; with none, First() throws after the user already exists.
                await db.InclusivePartitionAdd(session, _privilegeCache, ProtectorNet.Db.Permissions.Add_Users, result.User.Partitions.First().PartitionId, result.User);
                return Ok(new GenericAddResponse() { Id = result.User.Id });
            }
            else
            {
                CardHolderImage?.Dispose();
                AccessoryImage1?.Dispose();
                AccessoryImage2?.Dispose();
                return await ReturnValidationError(request, result.ValidationResult) as ActionResult;
            }
        }
    }
}
