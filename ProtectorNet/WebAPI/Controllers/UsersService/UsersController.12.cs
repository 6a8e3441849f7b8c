/*
 * Two credential and image endpoints share one request-scoped database context each and return
 * early with an HTTP error at the first failing step. AddUserCredential assigns the card first. If
 * any integrator with a positive PrestigioKey exists, it then pushes the credential to the
 * biometric service for biometric profile requests, and it removes a card it generated itself when
 * the service reports a non-zero code. After that, if the customer has a full Kaba cloud
 * configuration, it registers the credential with the lock service. AddUserImage decodes the
 * uploaded image and rejects repeats of the stored image. For biometric photos it checks face
 * quality and may forward the photo to a Suprema server, then writes the image rows and user
 * changes in one SaveChangesAsync call at the end.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.FeatureManagement.Mvc;
using Newtonsoft.Json;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.Biometrics.DTOs;
using ProtectorNet.Biometrics.DTOs.Users;
using ProtectorNet.Biometrics.Suprema.Exceptions;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.EmailConfig;
using ProtectorNet.Kaba;
using ProtectorNet.ModelBinder;
using ProtectorNet.NCE;
using ProtectorNet.Notifications;
using ProtectorNet.Notifications.Abstract;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.StatusManager.Abstract.Entities;
using ProtectorNet.Storage.Models;
using ProtectorNet.WebServices;
using ProtectorNet.Biometrics.Abstract.Interfaces;
using SendImageProtectionException = ProtectorNet.Biometrics.Abstract.Exceptions.SendImageProtectionException;

namespace ProtectorNet.WebAPI.Controllers.UsersService
{
    public partial class UsersController : SydeRo
    {
        /// <summary>
        /// Assigns a credential and propagates it to biometric devices and the Kaba cloud, in that
        /// order. It responds with the credential type text and, when one was built, the QR code.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Users_View_Assign_Cards)]
        [HttpPost("/api/Users/{userId}/Credentials")]
        public async Task<ActionResult<AddCredentialResponse>> AddUserCredential([FromRoute] int userId, [FromBody] AddCredentialRequest request)
        {
            using MainDatabaseContext dbContext = DbContextFactory.Create();
            // The session is passed both to the card assignment and to the rollback in
            // RemoveCardForUser, so both act for the same caller.
            HCCustomSession session = await HttpContext.GetHCSessionAsync();
            var customer = await dbContext.GetCustomerAsync();
            // An unknown user gets 404 before any card, device or lock change is made.
            var user = await dbContext.LoadUserAsync(userId);
            if (user == null)
            {
                Logger.Warn($"Unable to assign credentials to user {userId}, user was not found");
                return NotFound();
            }

            // The card is assigned before any device call, so later failures must undo it
            // explicitly. The credential type text is pulled from the ObjectResult value, and if
            // that is missing the request still runs the Prestigio and Kaba steps before answering
            // 404 at the end.
            var cardAssignResult = await AddCardForUser(session, customer, user, request.Credential, dbContext);
            string result = (cardAssignResult.actionResult as ObjectResult)?.Value as string;

            IBiometricUserAction biometricService = null;
            // This counts every integrator in the database with a positive PrestigioKey, not only
            // the one linked to this user, so one such integrator is enough to enter the branch
            // for any user.
            var biometricIntegrators = await dbContext.Set<BiometricIntegrator>().Where(bi => bi.PrestigioKey > 0).ToListAsync();
            bool areAnyPrestigios = biometricIntegrators.Count > 0;
            CredentialInfo credentialInfo = null;
            //try to send image if it's NOT suprema
            //if it's, it's set up in the Suprema Service Bus Handlers
            if (areAnyPrestigios)
            {
                // A second context reloads the customer and user, and the integrator key is read
                // through the first user partition, its employee's first partition employee and
                // that partition's integrator. First() throws if either collection is empty.
                using var prestigioDbContext = DbContextFactory.Create();
                var customerForPrestigio = await prestigioDbContext.GetCustomerAsync();
                var userForPrestigio = await prestigioDbContext.LoadUserAsync(userId);

                int prestigioKey = userForPrestigio.UserPartitions.First().Employee.PartitionEmployees.First().Partition.BiometricIntegrator.PrestigioKey;

                // A zero key means the user's own integrator is not a Prestigio one, and this
                // throws instead of returning an HTTP response.
                if (prestigioKey == 0)
                {
                    throw new NoIntegratorException("Integrator for the current user was not found!");
                }
                biometricService = await this.GetBiometricUserActionsService(customerForPrestigio, prestigioKey);

                // The API02 builder needs only the request, while the API01 builder also receives
                // the session and the main context.
                credentialInfo = customerForPrestigio.IsAPI02Prestigio
                    ? BuildCredentialsForCustomerWithApi02Prestigio(request)
                    : BuildCredentialsForCustomerWithApi01Prestigio(request, session, dbContext);

                // Only biometric profile requests talk to the device, and other types keep
                // credentialInfo so its QR code can still be returned.
                if (request.ProfileImageType == ProfileImageType.Biometric)
                {
                    if (credentialInfo.Format == CredentialFormat.Card)
                    {
                        try
                        {
                            var sendImageResponse = await biometricService.SendImage((int)user.e_user_id, credentialInfo);
                            // A non-zero ReturnValue is a device-side failure, and
                            // GetSendImageResultError maps it to the HTTP status code (Key) and
                            // description (Value) used in the response.
                            if (sendImageResponse.ReturnValue != 0)
                            {
                                KeyValuePair<int, string> errorDetails = GetSendImageResultError(sendImageResponse.ReturnValue);
                                // Only a card ID generated by this request is removed, so a card
                                // the user already had survives a failed device sync.
                                if (cardAssignResult.cardIDWasGenerated)
                                {
                                    await RemoveCardForUser(session, customer, user, userId, dbContext);
                                }

                                Logger.Error($"Error send image data, status code: {sendImageResponse.ReturnValue}, description: {errorDetails.Value}");
                                return StatusCode(errorDetails.Key, $"Error send image data. {errorDetails.Value}");
                            }
                        }
                        catch (SendImageProtectionException)
                        {
                            // A protection exception from the device is reported as 409, and the
                            // catch handlers do not call RemoveCardForUser.
                            return Conflict("Credential is already assigned in biometric device.");
                        }
                        catch (Exception e)
                        {
                            Logger.Error("Error send image data!");
                            Logger.Error($"Exception message: {e.Message}. Stack Trace: {e.StackTrace}");

                            // Any other failure is logged with its stack trace and turned into a
                            // 400 with a fixed message.
                            return BadRequest("Error send image data to prestigio");
                        }
                    }
                    else if (credentialInfo.Format == CredentialFormat.BarCode)
                    {
                        // create string bytes end set into Prestigio
                        var stringForSaveInPrestigio = $"{customer.CustomerName}_{userId}_{credentialInfo.QrCode}";

                        try
                        {
                            // The same string goes in as the first two text arguments, and the raw
                            // QR code goes in last. For customer "Acme", user 42 and QR "X1" the
                            // string is "Acme_42_X1".
                            var sendStringResponse = await biometricService.DirectRegistration((int)user.e_user_id, stringForSaveInPrestigio, stringForSaveInPrestigio, credentialInfo.QrCode);
                            if (sendStringResponse.ReturnValue != 0)
                            {
                                KeyValuePair<int, string> errorDetails = GetSendImageResultError(sendStringResponse.ReturnValue);
                                if (cardAssignResult.cardIDWasGenerated)
                                {
                                    await RemoveCardForUser(session, customer, user, userId, dbContext);
                                }
                                Logger.Error($"Error send string data, status code: {sendStringResponse.ReturnValue}, description: {errorDetails.Value}");
                                // Rollback and status mapping match the card-image path above.
                                return StatusCode(errorDetails.Key, $"Error send string data. {errorDetails.Value}");
                            }
                        }
                        catch (SendImageProtectionException)
                        {
                            return Conflict("Credential is already assigned in biometric device.");
                        }
                        catch (Exception e)
                        {
                            Logger.Error("Error send string data!");
                            Logger.Error($"Exception message: {e.Message}. Stack Trace: {e.StackTrace}");

                            return BadRequest("Error send string data to prestigio");
                        }
                    }
                    else
                    {
                        // Only Card and BarCode formats can be pushed for biometric requests, and
                        // anything else gets 400 after the card was already assigned.
                        return BadRequest($"Wrong card format or code: {credentialInfo.Format}");
                    }
                }
            }

            //kaba
            var notIndividualKaba = string.IsNullOrEmpty(customer.KabaConfig.CloudAppId) ||
                                    string.IsNullOrEmpty(customer.KabaConfig.CloudAppAccessKey);
            // Kaba sync runs only when both CloudAppId and CloudAppAccessKey are set, and it is
            // independent of the Prestigio branch.
            if (!notIndividualKaba)
            {
                // A lock code is created only once per user, and the new code is also recorded on
                // the customer as LastKabaLockCode before both are passed to ManageCredentials.
                if (string.IsNullOrEmpty(user.LockCode))
                {
                    await KabaActions.CreateLockCode(user, customer.KabaConfig);
                    customer.LastKabaLockCode = user.LockCode;
                    await dbContext.SaveChangesAsync();
                }
                var responseKabaManageCreds = await KabaActions.ManageCredentials(request.Credential, request.Description,
                    customer.KabaConfig, user.LockCode, customer.LastKabaLockCode);
                // Either an unsuccessful call or an empty Result counts as failure and returns 409
                // with a failed view model carrying the service message.
                if (!responseKabaManageCreds.IsSuccessful || string.IsNullOrEmpty(responseKabaManageCreds.Result))
                {
                    return Conflict(ResponseViewModelFactory.CreateFailed("Fail with send info to kaba!", responseKabaManageCreds.Message));
                }
            }

            // A missing credential type text from the card assignment is checked only here, after
            // all external calls.
            if (result == null)
            {
                return NotFound();
            }
            var output = new AddCredentialResponse
            {
                CredentialType = result
            };
            // QrCode stays unset unless a non-empty code was built in the Prestigio branch.
            if (!string.IsNullOrEmpty(credentialInfo?.QrCode))
            {
                output.QrCode = credentialInfo.QrCode;
            }
            return Ok(output);
        }

        /// <summary>
        /// Stores a profile or biometric image for a user of the caller's customer, and is
        /// reachable only while the UseBiometricIntegration feature flag is on.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Users_Add_Modify_Full)]
        [HttpPost("/api/Users/{id}/Images/{imageType}")]
        [FeatureGate(VendorFeatureFlags.UseBiometricIntegration)]
        public async Task<ActionResult<AddUserImageResponse>> AddUserImage([FromRoute]int id, [FromRoute]ProfileImageType imageType, [FromBody]AddUserImage request)
        {
            using MainDatabaseContext dbContext = DbContextFactory.Create();
            HCCustomSession session = await HttpContext.GetHCSessionAsync();
            // The user must belong to a partition of the session's customer, so an ID from another
            // customer also gets 404.
            var user = await dbContext.Users
                .Include(u => u.UserPartitions)
                .Where(u => u.e_user_id == id && u.UserPartitions.Any(up => up.Partition.c_CustomerID == session.Customer.c_CustomerID)).FirstOrDefaultAsync();
            if (user == null)
            {
                Logger.Warn($"Unable to add image to user {id}, user was not found!");
                return NotFound();
            }

            // An empty or null Path is rejected before any decryption work.
            if (string.IsNullOrEmpty(request.Path))
            {
                Logger.Warn($"A blank 'Path' payload was passed to handler!");
                return BadRequest();
            }

            // Bad debit card image and thumbnail types are refused outright.
            if (imageType == ProfileImageType.BadDebitCardImage || imageType == ProfileImageType.BadDebitCardThumbnail)
            {
                return BadRequest("Temporary not available");
            }
            
            // A null result from DecryptByteImageAsync means the image could not be obtained, and
            // the request ends with 400.
            var byteData = await DecryptByteImageAsync(imageType, request.Path);
            if (byteData == null)
            {
                Logger.Error($"Error request image, path: {request.Path}");
                return BadRequest("Error request image!");
            }
            
            string imageString;
            Logger.Debug($"Encoding image: {request.Path}...");
            // The Base64 form is used both for the repeat check and as the returned biometric
            // template.
            imageString = Convert.ToBase64String(byteData);
            Logger.Debug("Compare packages: REQUEST !!!!!!! lenght -> " + imageString.Length);
            Logger.Debug("Compare packages: DB !!!!!!! lenght -> " + user.ImageString?.Length);
            // An upload identical to the stored ImageString is refused with 400 and no further
            // work.
            if (imageString.Equals(user.ImageString))
            {
                Logger.Warn("Un-necessary operation by client!!!");
                return BadRequest("Un-necessary operation by client!");
            }

            // Image info is created before the type checks because it is linked to the UserImage
            // row saved at the end.
            var imageInfo = await CreateImageInfoAsync(byteData, dbContext, id);

            // PhotoTemplate uploads never change the user state, and other types change it only
            // when the request asks for it.
            if (imageType != ProfileImageType.PhotoTemplate)
            {
                //change state user to active
                if (request.ChangeState)
                {
                    user.e_status = (int) UserStatus.Active;
                    user.NextStateLabelID = (int) ModerationLabel.None;
                    Logger.Debug($"Change state user: {user.e_user_id} to active");
                }
            }
            
            AddUserImageResponse addUserImageResponse = new AddUserImageResponse();
            if (imageType == ProfileImageType.Biometric)
            {
                // A photo without IsAvailable ends with 422 carrying the first reported error
                // code.
                BiometricPhotoInfo biometricPhotoInfo = await CheckQuality(byteData);

                if (biometricPhotoInfo.IsAvailable)
                {
                    // If a biometric image already exists, its ImageInfo is returned with 200
                    // before SaveChangesAsync, so the state change above is not saved on this
                    // path.
                    var userImage = user.UserImages.LastOrDefault(j => j.ImageInfo.ProfileImageTypeID == ProfileImageType.Biometric);
                    if (userImage != null)
                    {
                        addUserImageResponse.Image = userImage.ImageInfo;
                        Logger.Error("Some strange operation from KACTUS1000, for this user photo have been already send, re-sending the same photo is not necessary!");
                        return addUserImageResponse;
                    }
              
                    // The first upload time is set when it was never set (DateTime.MinValue) or
                    // still equals UploadTime, and it uses local time.
                    if (user.FirstImageUploadTime == DateTime.MinValue || user.FirstImageUploadTime == user.UploadTime)
                    {
                        var date = DateTime.Now;
                        user.FirstImageUploadTime = date;
                        Logger.Debug($"Set 'FirstImageUploadTime' for user {id}: {user.FirstImageUploadTime} for user {id}");
                    }

                    Logger.Debug($"Set 'LastImageUploadTime' for user {id}: {user.LastImageUploadTime}");

                    // Suprema is used only when the integrator of the user's first partition has a
                    // positive SupremaKey or SupremaDesktopKey.
                    var partition = await user.GetFirstPartitionAsync(dbContext);
                    var biometricIntegratorWithSuprema = await dbContext.Set<BiometricIntegrator>().Where(bi => (bi.SupremaKey > 0 || bi.SupremaDesktopKey > 0) && bi.BiometricIntegratorId == partition.BiometricIntegratorId).FirstOrDefaultAsync();

                    if (biometricIntegratorWithSuprema != null)
                    {
                        try
                        {
                            // When CheckExistOfProD returns true, the Suprema send is skipped and
                            // processing continues as if it had succeeded.
                            if (!CheckExistOfProD(dbContext, session))
                            {
                                // SupremaKey wins when positive. For example, SupremaKey 0 and
                                // SupremaDesktopKey 7 gives 7.
                                long supremaKey = biometricIntegratorWithSuprema.SupremaKey > 0
                                    ? biometricIntegratorWithSuprema.SupremaKey
                                    : biometricIntegratorWithSuprema.SupremaDesktopKey;
                                var supremaApiResponse = await SendPhotoToSuprema(user, supremaKey);

                                // An already-registered user is only logged and treated as
                                // success, and any code other than the success code ends with 400.
                                if (supremaApiResponse.result_code == SupremaErrorResponseCode.AlreadyRegisteredUser.Code)
                                {
                                    Logger.Info($"Received information from Suprema Server that user with ID {user.ProD2000ID} already has photo on the device {user.LastDeviceName}.");
                                }
                                else if (supremaApiResponse.result_code !=
                                         SupremaErrorResponseCode.UserPhotoRegistrationSuccess.Code)
                                {
                                    Logger.Error($"Incorrect response about sent photo for user ID {user.ProD2000ID} has been received. Result code : {supremaApiResponse.result_code}.");
                                    return BadRequest("Error send image to suprema!");
                                }
                            }
                        }
                        catch (SendImageProtectionException)
                        {
                            return Conflict("Biometric photo is already assigned in biometric device.");
                        }
                        catch (SupremaApiException supremaApiException)
                        {
                            Logger.Error(supremaApiException.Message);
                            // The HTTP code carried by the Suprema exception is forwarded to the
                            // caller unchanged.
                            return StatusCode((int)supremaApiException.HttpResponseCode, supremaApiException.Message);
                        }
                        catch (Exception e)
                        {
                            Logger.Error($"Exception message: {e.Message}");
                            Logger.Error($"Stack Trace: {e.StackTrace}");
                            return BadRequest("Error send image to suprema!");
                        }
                    }

                    // Base64 text is empty only when the decoded byte array was empty.
                    if (imageString != "")
                        addUserImageResponse.PhotoBiometricTemplate = imageString;
                }
                else
                {
                    Logger.Warn($"Face is not detected, error code: {biometricPhotoInfo.Errors[0]}");
                    return UnprocessableEntity($"Face is not detected, error code: {biometricPhotoInfo.Errors[0]}");
                }
            }

            if (addUserImageResponse.Image != null)
            {
                return Ok(addUserImageResponse);
            }
            else if (imageString != string.Empty)
            {
                var image = new UserImage
                {
                    CreatedAt = DateTime.UtcNow,
                    ImageInfo = imageInfo,
                    ImageInfoId = imageInfo.ImageInfoId,
                    e_user_id = user.e_user_id,
                };

                //remove old version of photo templates and biometric templates photo which was saved in prestigios
                if (imageType == ProfileImageType.PhotoTemplate || imageType == ProfileImageType.Biometric)
                {
                    // Both the old ImageInfo rows and their UserImage links of the uploaded type are
                    // removed before the new link is added, so a user keeps one image of that type
                    // after saving.
                    dbContext.ImageInfoes.RemoveRange(user.UserImages.Where(x => x.ImageInfo.ProfileImageTypeID == imageType).Select(x => x.ImageInfo));
                    dbContext.UserImages.RemoveRange(user.UserImages.Where(x => x.ImageInfo.ProfileImageTypeID == imageType));
                    dbContext.UserImages.Add(image);
                }
                else
                {
                    dbContext.UserImages.Add(image);
                }

                // This one save writes the state change, the first upload time, the removals and
                // the new image row together.
                await dbContext.SaveChangesAsync();

                return Ok(addUserImageResponse);
            }
            else
            {
                return UnprocessableEntity("Some unknown error!");
            }
        }
    }
}
