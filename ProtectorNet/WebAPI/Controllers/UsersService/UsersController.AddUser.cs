/*
 * Handles the POST that creates one person record, running a fixed chain of steps on one shared
 * database context and admin session. It first checks the request's master flag and licensed user
 * counts, then, when the new add-user feature flag is on, decodes up to three uploaded images
 * before anything is saved. Once `_AddUserToDb` reports success, it emails QR codes for virtual
 * contactless cards, stores the images, fires linking triggers per partition, applies partition
 * permissions, registers the user with the DSR link and optionally with the biometric integration,
 * and records temporary users. Any validation failure returns early through
 * `BaseController.ReturnValidationError`.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.FeatureManagement;
using ProtectorNet.ACE;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.AdminActivity;
using ProtectorNet.Assa.Session.Abstract;
using ProtectorNet.Auth;
using ProtectorNet.Biometrics;
using ProtectorNet.Biometrics.DTOs.Users;
using ProtectorNet.CacheTools;
using ProtectorNet.CommonActors;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.EmailConfig;
using ProtectorNet.Email;
using ProtectorNet.Lang;
using ProtectorNet.Licensing;
using ProtectorNet.Licensing.Abstract;
using ProtectorNet.Licensing.Cloud;
using ProtectorNet.Linking;
using ProtectorNet.Linking.Triggers;
using ProtectorNet.Lockset.Schlage.Common;
using ProtectorNet.NCE.Expressions;
using ProtectorNet.Notifications.Abstract;
using ProtectorNet.RealTime.Abstract;
using ProtectorNet.Reports;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.Storage;
using ProtectorNet.TaskManager;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebServices;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.Biometrics.Abstract.Interfaces;
using ProtectorNet.Biometrics.Suprema.Server;

namespace ProtectorNet.WebAPI.Controllers.UsersService
{
    public partial class UsersController : SydeRo
    {
        /// <summary>
        /// Adds a new user to the system and sends both physical and virtual credentials if defined.
        /// </summary>
        /// <remarks>Requires the user to have the following permissions for the selected partition:
        /// 
        /// - Add Users</remarks>
        /// <returns>Status 200 - Returns AddUserWithImageResponse</returns>
        /// <response code="200">Returns AddUserWithImageResponse</response>
        [RequiresAccessToAnyPartition(Permissions.Add_Users)]
        [ServiceReturnType(typeof(GenericAddResponse))]
        [HttpPost("/api/Users")]
        public async Task<ActionResult<GenericAddResponse>> AddUser([FromBody] AddUser request)
        {
            if (!ValidateModelState(out var errResult))
                return errResult;

            // The context is disposed when the method returns, so every later step, including the
            // linking triggers and the permission add, shares this one instance.
            using var _db = await GetDb();

            // The session supplies the tenant and customer ids used by nearly every later call;
            // the customer row is loaded only so the license director can look up its license.
            var session = await GetAdminSession();
            var customer = await _db.Customers.FirstAsync(a => a.Id == session.CustomerId);

            // Only a system admin may create a master user; the check runs before any license or
            // database work.
            if (request.IsMaster && !session.IsSysAdmin)
                return await BaseController.ReturnValidationError(request, new ValidationResult(Validation.MasterRequiresSysAdmin));

            // Check if there is a valid license associated with this Customer
            var license = await _licenseDirector.GetLicense(session.TenantId, customer);
            // Soft-deleted users are excluded, so only live users count toward the licensed limit.
            var allUsers = await _db.Users.FilterSoftDeleted().CountAsync();
            if (license is CloudLicenseInfo cloudLicenseInfo)
            {
                // This extra gate applies only to cloud licenses. For example, a license for 2500
                // users that has expired with the user card unpaid rejects the add once 2000 live
                // users exist; at 1999 it passes here and is then checked against 2500 below.
                if (cloudLicenseInfo.NumberOfUsers > 2000 &&
                    cloudLicenseInfo.Status == LicenseStatus.Expired &&
                    !cloudLicenseInfo.UserCardPaid &&
                    allUsers >= 2000)
                    return await BaseController.ReturnValidationError(request, new ValidationResult(string.Format(Validation.LicenseExpiredUserCount)));
            }

            // The limit is inclusive of the user being added. With a license for 100 users, 99
            // existing users pass and the add brings the total to 100, while 100 existing users
            // are rejected.
            if (allUsers >= license.NumberOfUsers)
                return await BaseController.ReturnValidationError(request, new ValidationResult(string.Format(Validation.LicenseMaxUsers, license.NumberOfUsers)));

            // These stay null unless the feature flag is on and the matching request field is
            // non-empty. Later steps use that null state to decide whether to store images and
            // fill the image fields of the response.
            byte[]? bCardHolderImage = null;
            byte[]? bAccessoryImage1 = null;
            byte[]? bAccessoryImage2 = null;

            // Check if the image is set and is valid Format
            if (await _featureManager.IsEnabledAsync(VendorFeatureFlags.ProfilePictures.ToString()))
            {
                if (!string.IsNullOrEmpty(request.CardHolderImage))
                {
                    try
                    {
                        // Any exception from decoding becomes a validation error on the
                        // CardHolderImage field, with the exception message in the text, so a bad
                        // image stops the request before anything is saved.
                        bCardHolderImage = GetImage(request.CardHolderImage);
                    }
                    catch (Exception ex)
                    {
                        return await BaseController.ReturnValidationError(request, new ValidationResult(string.Format(Validation.InvalidImage, ex.Message), new List<string>() { "CardHolderImage" }));
                    }
                }

                if (!string.IsNullOrEmpty(request.AccessoryImage1))
                {
                    try
                    {
                        bAccessoryImage1 = GetImage(request.AccessoryImage1);
                    }
                    catch (Exception ex)
                    {
                        return await BaseController.ReturnValidationError(request, new ValidationResult(string.Format(Validation.InvalidImage, ex.Message), new List<string>() { "AccessoryImage1" }));
                    }
                }

                if (!string.IsNullOrEmpty(request.AccessoryImage2))
                {
                    try
                    {
                        bAccessoryImage2 = GetImage(request.AccessoryImage2);
                    }
                    catch (Exception ex)
                    {
                        return await BaseController.ReturnValidationError(request, new ValidationResult(string.Format(Validation.InvalidImage, ex.Message), new List<string>() { "AccessoryImage2" }));
                    }
                }
            }

            // Every step after this runs only on success and works on the returned `User` with its
            // saved id, cards and partitions.
            var addUserToDBResult = await _AddUserToDb(request, _db);

            if (addUserToDBResult.ValidationResult == ValidationResult.Success)
            {
                // Only cards of type `VirtualContactless` get an email. The email configuration
                // and QR settings are fetched again for each such card.
                foreach (var card in addUserToDBResult.User.Cards)
                {
                    if (card.CredentialType == CredentialType.QRCode)
                    {
                        /********* Send Virtual Credentials *********/
                        var emailConfiguration = await _emailConfigManager.GetEmailConfiguration(session.TenantId, session.CustomerId);
                        try
                        {
                            var qrSettings = await _db.GetQRSettings(session.CustomerId);
                            // The QR payload is encoded from the customer's configured encoder
                            // plus the card's site code and number. It is sent from the configured
                            // username to the new user's email address.
                            var virtualCredentialValues = ProtectorNet.CommonActors.CardFormats.QRCredentialEncoder.Encode(qrSettings.Encoder, card.SiteCode, card.CardNumber);

                            await EmailQRCode(emailConfiguration, virtualCredentialValues.Payload, emailConfiguration.Username, addUserToDBResult.User.Email);
                        }
                        catch (Exception) { }
                    }
                }

                var imageUri = "";
                // The flag is checked a second time, so images decoded above are stored only under
                // the same flag. The image-saving step needs the saved user id.
                if (await _featureManager.IsEnabledAsync(VendorFeatureFlags.ProfilePictures.ToString()))
                    imageUri = await HandleImages(session, addUserToDBResult.User.Id, bCardHolderImage, bAccessoryImage1, bAccessoryImage2);

                foreach (var partition in addUserToDBResult.User.Partitions)
                {
                    // Triggers fire once per partition the user belongs to, passing that partition
                    // id with the shared context.
                    await _linkingManager.TriggerDbUser(session.TenantId, session, _db, addUserToDBResult.User.CustomerId, partition.PartitionId, addUserToDBResult.User, UserDbTriggers.Added);
                }

                // Permissions are applied using only the first partition. `First()` requires the
                // saved user to have at least one partition.
                await _db.InclusivePartitionAdd(session, _privilegeCache, Permissions.Add_Users, addUserToDBResult.User.Partitions.First().PartitionId, addUserToDBResult.User);

                var isDSRUploaded = await _odysseyDSRLink.AddUserToDSR(session.TenantId, addUserToDBResult.User);

                // If there is a fingerprint or when there is a CRP and the image should be taken from the CRP then send a message
                if (request.BiometricTemplates.Count > 0 || request.Cards.Any(a => a.UseProfilePhotoAsSource))
                {
                    // The integrator is looked up by the request's `BiometricIntegrationId` within
                    // the session's customer and is null when no row matches.
                    var biometricVendor = _db.BiometricIntegrators.FirstOrDefault(b => b.Id == request.BiometricIntegrationId && b.Partition.CustomerId == session.CustomerId);
                    var profileCard = addUserToDBResult.User.Cards.Where(e => e.CredentialType == CredentialType.BiometricCredential).FirstOrDefault();
                    // The user action is always created for the `OrchestratedProtectorNet`
                    // integrator type; the vendor found above is passed separately to each call.
                    var biometricUserAction = _biometricFactory.CreateUserAction(BiometricIntegratorType.Suprema);
                    // Upload to Integration
                    if (request.Cards.Any(a => a.UseProfilePhotoAsSource))
                    {
                        // The profile photo is located by the user id, with the file name
                        // `{id}.png` under the profile photo upload type. A missing path or empty
                        // content rejects the request.
                        var fileName = await _fileStorage.GetFilePathAsync(session.TenantId, addUserToDBResult.User.Id.ToString(), UploadType.UserProfilePicture, $"{addUserToDBResult.User.Id}.png");

                        if (string.IsNullOrEmpty(fileName))
                            return await BaseController.ReturnValidationError(request, new ValidationResult(Validation.ImageRequired));

                        var file = await _fileStorage.GetFileAsync(fileName);

                        if (file?.Content == null)
                            return await BaseController.ReturnValidationError(request, new ValidationResult(Validation.ImageRequired));

                        using var ms = new MemoryStream();
                        await file.Content.CopyToAsync(ms);

                        // The photo is read fully into memory and sent as a Base64 string for the
                        // integration to check.
                        var sImage = System.Convert.ToBase64String(ms.ToArray());
                        var response = await biometricUserAction.CheckUploadPhoto<SupremaApiClient.CheckUploadPhotoResponse>(session.TenantId, sImage, biometricVendor);

                        // Only a response code of `"0"` counts as accepted; any other code returns
                        // the integration's message as a validation error.
                        if (response?.Response?.Code != "0")
                            return await BaseController.ReturnValidationError(request, new ValidationResult(response?.Response?.Message));

                        // Add to list Templates with the Profile
                        request.BiometricTemplates.Add(new AddBiometricViewModel()
                        {
                            Image = response.Image,
                            FaceTemplate = response.ImageTemplate,
                            FaceTemplate2 = response.ImageTemplate2
                        });
                    }

                    // Only templates with both parts set are used. Given a face template with just
                    // `FaceTemplate`, followed by one with both `FaceTemplate` and
                    // `FaceTemplate2`, the second is chosen. A request with no complete pair sends
                    // nulls for that biometric.
                    var faceTemplate = request.BiometricTemplates.FirstOrDefault(t => t.FaceTemplate != null && t.FaceTemplate2 != null);
                    var fingerTemplate = request.BiometricTemplates.FirstOrDefault(t => t.FingerTemplate != null && t.FingerTemplate2 != null);

                    // The registration is keyed to the profile card's site code and card number,
                    // passed as strings, along with the saved user id and name.
                    await biometricUserAction.AddUserRegistration<BiometricUserResponse>(session.TenantId, biometricVendor, new BiometricUser()
                    {
                        Id = addUserToDBResult.User.Id,
                        Name = addUserToDBResult.User.Name,
                        RawFaceImage = faceTemplate?.Image,
                        FaceTemplate1 = faceTemplate?.FaceTemplate,
                        FaceTemplate2 = faceTemplate?.FaceTemplate2,
                        FingerprintTemplate1 = fingerTemplate?.FingerTemplate,
                        FingerprintTemplate2 = fingerTemplate?.FingerTemplate2
                    }, profileCard.SiteCode.ToString(), profileCard.CardNumber.ToString(), false, false);
                }

                // Temporary users are handed to the temp user manager only after all other
                // registrations have run.
                if (addUserToDBResult.User.IsTemporary)
                    await _tempUserManager.AddTempUser(session.TenantId, addUserToDBResult.User.Id);

                var addUserResponse = new AddUserWithImageResponse();
                addUserResponse.Id = addUserToDBResult.User.Id;

                // Each image field in the response is filled only when that image was supplied.
                // Each filled field receives the value returned by `HandleImages`.
                if (bCardHolderImage is not null)
                    addUserResponse.CardHolderImage = imageUri;
                if (bAccessoryImage1 is not null)
                    addUserResponse.AccessoryImage1 = imageUri;
                if (bAccessoryImage2 is not null)
                    addUserResponse.AccessoryImage2 = imageUri;

                return Ok(addUserResponse);
            }
            else
            {
                // The database step's own validation result is returned, and none of the
                // credential, trigger, permission or biometric steps have run.
                return await BaseController.ReturnValidationError(request, addUserToDBResult.ValidationResult);
            }
        }
    }
}
