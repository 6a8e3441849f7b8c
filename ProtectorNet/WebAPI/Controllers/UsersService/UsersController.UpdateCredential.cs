/*
 * Edits one stored credential of one user after checking the caller's rights. It first loads the
 * user through partitions the admin may edit, then copies the credential's current values into
 * working variables and overwrites them from whichever request properties are present. One of four
 * paths then runs: a name-only edit changes the row in place; a fingerprint or face JSON blob
 * pushes templates to the biometric server and leaves the stored card alone; any other change
 * soft-deletes the old credential and creates a replacement, then syncs the Kaba server, DSR,
 * caches and linked triggers; an empty property list echoes the credential back. The first failed
 * check returns through ReturnValidationError.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json.Linq;
using ProtectorNet.ACE;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Biometrics;
using ProtectorNet.Biometrics.Abstract;
using ProtectorNet.Biometrics.DTOs.Users;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.Linking.Triggers;
using ProtectorNet.ModelBinder;
using ProtectorNet.Reports;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebServices;
using ProtectorNet.Kaba;
using System.IO;
namespace ProtectorNet.WebAPI.Controllers.UsersService
{

    public partial class UsersController : SydeRo
    {


        #region credentials


        /// <summary>
        /// The attribute only needs EditUsers in some partition; the query below narrows this to
        /// partitions and users this admin may edit.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Edit_Users)]
        [HttpPut("/api/Users/{userId}/Credentials/{id}")]
        public async Task<ActionResult<AddCredentialResponse>> UpdateUserCredential([FromRoute] int id, [FromRoute] int userId, [FromBody] GenericUpdateRequest request)
        {
            // The context is disposed when the method returns, so every path, including early
            // validation returns, releases it.
            using var _db = await GetDb();
            // The session supplies CustomerId, TenantId, IsSysAdmin and the permission data used
            // by the filters and the later permission check.
            var session = await GetAdminSession();

            // Starts from the customer's live partitions, eagerly loads each member user's Cards
            // and Partitions, flattens to partition-user links and drops links the admin cannot
            // edit. It then projects to live users and picks the requested id. A user in several
            // partitions gives one row per partition, and FirstOrDefault takes any of them.
            var user = await _db.Partitions.BindCustomer(session.CustomerId).FilterSoftDeleted()
                .Include(a => a.Users)
                .ThenInclude(a => a.User)
                .ThenInclude(a => a.Cards)
                .Include(a => a.Users).ThenInclude(a => a.User).ThenInclude(a => a.Partitions)
                .SelectMany(a => a.Users)
                .FilterActorByPermission(session, e => e.PartitionId, e => e.UserId, Permissions.Edit_Users)
                .Select(a => a.User)
                .FilterSoftDeleted()
                .Where(a => a.Id == userId).FirstOrDefaultAsync();

            // A user outside the admin's editable partitions, soft-deleted, or belonging to
            // another customer is reported as not found.
            if (user is null)
            {
                return await ReturnValidationError(request, new System.ComponentModel.DataAnnotations.ValidationResult(Validation.UserNotFound, new[] { "Id" }));
            }

            // The credential must belong to the loaded user, so a credential id of another user
            // gives CredentialNotFound.
            var credential = user.Cards.Where(a => a.Id == id && a.DeletedOn == null).FirstOrDefault();
            if (credential is null)
            {
                return await ReturnValidationError(request, new System.ComponentModel.DataAnnotations.ValidationResult(Validation.CredentialNotFound, new[] { "Id" }));
            }


            // Credentials whose source is EntraID cannot be edited here and are refused before any
            // value is read from the request.
            if (credential.CardSource == ObjectSource.EntraId
                || credential.CardSource == ObjectSource.EntraId)
            {
                return await ReturnValidationError(request,
                    new System.ComponentModel.DataAnnotations.ValidationResult(Validation.APGCannotChangeEntraIDUsers)
                );
            }

            // The customer's SecureManualPin flag is only passed on to AddCardForUser when a
            // replacement card is created. FirstAsync throws if the customer row is missing.
            var secureManualPin = await _db.Customers.Where(a => a.Id == session.CustomerId).Select(a => a.SecureManualPin).FirstAsync();
            Card? updateCard = null;
            // Working copies start from the stored credential, so any property missing from the
            // request keeps its current value in the replacement card.
            int cardPin = credential.PinNumber;
            int siteCode = credential.SiteCode;
            uint cardNumber = credential.UnsignedCardNumber;
            bool cardDisabled = credential.Disabled;
            string cardName = credential.Name;
            ProtectorNet.CommonActors.CardType cardCardType = credential.CardType;
            CredentialAction credentialAction = credential.CredentialAction;

            // These holders are filled only from the fingerprint or face JSON blobs and are read
            // only by the biometric update paths.
            FingerTemplateResult fingerTemplate = new FingerTemplateResult();
            FaceTemplateResult faceTemplate = new FaceTemplateResult();

            // Collects change records that are later attached to the admin activity entry.
            List<AdminActivityChange> cfOverides = new();

            // Site code info and card type info may only be changed by a system admin, or by an
            // admin who passes the application-level permission check below.
            if (session.IsSysAdmin is false &&
                request.Properties.Any(p => p.Name == CustomFieldNames.SiteCodeInfoCard || p.Name == CustomFieldNames.CardTypeInfoCard))
            {

                string? cardTypeOrSiteCodePropName = request.Properties.FirstOrDefault(p => p.Name == CustomFieldNames.SiteCodeInfoCard || p.Name == CustomFieldNames.CardTypeInfoCard).ToString();

                // The permission check is evaluated by hand here because the request is not tied
                // to an actor. Access is denied when EditUsers is not granted globally and either
                // the user is on the actor deny list or any of the user's partitions is on the
                // partition deny list.
                PermissionResult permissionResults = new PermissionResult(session, Permissions.Edit_Users);
                //Perform the permission on app level becaus we dont have an actor parameter
                if (permissionResults.GlobalAllow == false
                    && (permissionResults.ActorDeny.Contains(user.Id)
                        || user.Partitions.Any(partition => true == permissionResults.PartitionDeny.Contains(partition.PartitionId)))
                )
                {

                    if (cardTypeOrSiteCodePropName == "true")
                    {
                        return await ReturnValidationError(request, new System.ComponentModel.DataAnnotations.ValidationResult(ProtectorNet.Lang.Validation.CredentialEnableDenied));
                    }

                    return await ReturnValidationError(request, new System.ComponentModel.DataAnnotations.ValidationResult(ProtectorNet.Lang.Validation.CredentialDisableDenied));
                }
            }

            //Checking for pin update code.
            if (request.Properties.Any(p => p.Name == CustomFieldNames.PinNumber))
            {

                // First is safe because Any confirmed the property exists; only the first matching
                // entry is used when a name is repeated.
                object pinValue = request.Properties.Where(p => p.Name == CustomFieldNames.PinNumber).Select(s => s.Value).First();

                // The value is parsed as a decimal int; text such as "12a" fails and returns
                // InvalidPIN. The parsed number goes into cardPin, which is later passed as the
                // pinNumber argument of AddCardForUser.
                if (!int.TryParse(pinValue.ToString(), out int pinNumber))
                {
                    return await ReturnValidationError(request, new System.ComponentModel.DataAnnotations.ValidationResult(Validation.InvalidPIN, new[] { "PinNumber" }));
                }
                cardPin = pinNumber;
            }

            // Card number and site code edits only take effect when the stored credential has a
            // nonzero site code; otherwise these properties are ignored.
            if (siteCode != 0 && request.Properties.Any(p => p.Name == CustomFieldNames.SiteCodeCredential))
            {

                object siteCodeValue = request.Properties.Where(p => p.Name == CustomFieldNames.SiteCodeCredential).Select(s => s.Value).First();

                // For Kaba credentials the number arrives as hex text. For example "FF" becomes
                // 255, is turned back into the text "255" and then parsed below. Text that is not
                // hex makes Convert.ToInt64 throw instead of returning a validation error.
                if (credential.KabaCredentialId is not null)
                {
                    siteCodeValue = (uint)Convert.ToInt64(siteCodeValue.ToString(), 16);
                }

                // Without a Kaba id the value is read as decimal; negative or non-numeric text
                // returns InvalidCard.
                if (!UInt32.TryParse(siteCodeValue.ToString(), out uint newCardNumber))
                {
                    return await ReturnValidationError(request, new System.ComponentModel.DataAnnotations.ValidationResult(Validation.InvalidCard, new[] { "PinNumber" }));
                }

                // The SiteCodeCredential property supplies the new card number, not the site code.
                cardNumber = newCardNumber;
            }

            if (siteCode != 0 && request.Properties.Any(p => p.Name == CustomFieldNames.SiteCodeNumber))
            {

                // The SiteCodeNumber property supplies the new site code, parsed as a decimal int.
                object siteCodeValue = request.Properties.Where(p => p.Name == CustomFieldNames.SiteCodeNumber).Select(s => s.Value).First();

                if (!int.TryParse(siteCodeValue.ToString(), out int newSiteCode))
                {
                    return await ReturnValidationError(request, new System.ComponentModel.DataAnnotations.ValidationResult(Validation.InvalidSiteCode, new[] { "PinNumber" }));
                }

                siteCode = newSiteCode;
            }

            //General props
            if (request.Properties.Any(p => p.Name == CustomFieldNames.CredentialName))
            {
                // FirstOrDefault with a null value leaves cardName null, which the special-update
                // check below treats as empty.
                object nameValue = request.Properties.Where(p => p.Name == CustomFieldNames.CredentialName).Select(s => s.Value).FirstOrDefault();
                cardName = nameValue?.ToString();
            }


            // The Type property is cast straight to CardType; values that are not numeric are
            // silently ignored, and any int is accepted without a range check.
            if (request.Properties.Any(p => p.Name == CustomFieldNames.Type))
            {
                object typeValue = request.Properties.Where(p => p.Name == CustomFieldNames.Type).Select(s => s.Value).FirstOrDefault();

                if (int.TryParse(typeValue?.ToString(), out int value))
                {
                    cardCardType = (ProtectorNet.CommonActors.CardType)value;
                }
            }

            // CredentialAction follows the same rule: a numeric value is cast, anything else
            // leaves the stored action.
            if (request.Properties.Any(p => p.Name == CustomFieldNames.CredentialAction))
            {
                object actionValue = request.Properties.Where(p => p.Name == CustomFieldNames.CredentialAction).Select(s => s.Value).FirstOrDefault();

                if (int.TryParse(actionValue?.ToString(), out int value))
                {
                    credentialAction = (CredentialAction)value;
                }
            }


            // This flag selects the fingerprint path later; a property that is present but null
            // does not set it.
            var fingerUpdateWithJsonBlob = false;
            if (request.Properties.Any(p => p.Name == CustomFieldNames.FingerprintCredentialTemplates))
            {
                var property = request.Properties
                    .FirstOrDefault(p => p.Name == CustomFieldNames.FingerprintCredentialTemplates);

                if (property?.Value is not null)
                {
                    fingerUpdateWithJsonBlob = true;
                    // Expects an object like {"templates":{"template0":...,"template1":...}}.
                    // Missing keys give null templates, and invalid JSON makes Parse throw.
                    var fpjson = JObject.Parse(property.Value.ToString());
                    fingerTemplate.Template0 = (string?)fpjson!["templates"]?["template0"];
                    fingerTemplate.Template1 = (string?)fpjson!["templates"]?["template1"];
                }
            }

            // Marks that a face blob was supplied; when the fingerprint flag is not set, this
            // selects the face path.
            var faceUpdateWithJsonBlob = false;
            string? faceTemplate2 = null;
            if (request.Properties.Any(p => p.Name == CustomFieldNames.FaceCredentialTemplates))
            {
                var property = request.Properties
                    .FirstOrDefault(p => p.Name == CustomFieldNames.FaceCredentialTemplates);

                if (property?.Value is not null)
                {
                    faceUpdateWithJsonBlob = true;
                    // Reads the image under "image" and the template under "image_template".
                    var fpjson = JObject.Parse(property.Value.ToString());
                    faceTemplate.Image = (string?)fpjson!["image"];
                    faceTemplate.Template0 = (string?)fpjson!["image_template"];
                    faceTemplate2 = (string?)fpjson!["image_template_2"];
                }
            }

            // A lone special-update property on a Card-type credential is refused when the
            // credential would end up with an empty name. Here cardName still holds the stored
            // name, because no name property was sent.
            if (request.Properties.Any(p => p.Name == CustomFieldNames.CredentialUpdateSpecial)
                && request.Properties.Count() == 1
                && credential.CredentialType == CommonActors.CredentialType.CardAndPin
                && string.IsNullOrEmpty(cardName))
            {
                return await ReturnValidationError(request,
                    new System.ComponentModel.DataAnnotations.ValidationResult(String.Format(Validation.CustomFieldMandatory, "Credential Name"), new string[] { "Name" })
                );
            }
            else if (request.Properties.Any(p => p.Name == CustomFieldNames.CredentialName)
                && request.Properties.Count() == 1)
            {
                cfOverides.Add(new AdminActivityChange
                {
                    Property = credential.Name,
                    OriginalValue = credential.Name,
                    NewValue = cardName
                });
                credential.Name = cardName;

                updateCard = credential;

                // The save comes before the activity record is created, so the rename is stored
                // even if logging fails.
                await _db.SaveChangesAsync();

                _adminActivityFactory.Create<User>(_db, user, ActivityType.ModifiedChild, changes => changes.AddRange(cfOverides));
            }
            //if the properties count is greater than 0
            else if (request.Properties.Count() > 0)
            {
                if (fingerUpdateWithJsonBlob)
                {
                    // A name change cannot be combined with a biometric template update in one
                    // request.
                    if (request.Properties.Any(p => p.Name == CustomFieldNames.CredentialName))
                    {
                        return await ReturnValidationError(request,
                            new System.ComponentModel.DataAnnotations.ValidationResult(String.Format(Validation.CustomFieldMandatory, "Credential Name"), new string[] { "Name" })
                            );
                    }

                    // The biometric mapping row links this user and card to the server's user id,
                    // card id and integrator.
                    var cred = await _db.SupremaCredentials.FirstOrDefaultAsync(s => s.userId == Convert.ToInt32(userId) && s.CardId == Convert.ToInt32(id));
                    if (cred is null)
                    {
                        return await ReturnValidationError(request, new System.ComponentModel.DataAnnotations.ValidationResult("Credential not found"));
                    }
                    var integrator = _db.BiometricIntegrators.Where(b => b.Id == cred.BiometricIntegratorId).FirstOrDefault();
                    if (integrator is null)
                    {
                        return await ReturnValidationError(request, new System.ComponentModel.DataAnnotations.ValidationResult("Biometric Integrator not found"));
                    }

                    // Only the Suprema integrator type is used here. Face fields are sent as null,
                    // so only the fingerprint templates are replaced on the biometric server.
                    var biometricUserAction = _biometricFactory.CreateUserAction(BiometricIntegratorType.Suprema);
                    try
                    {
                        await biometricUserAction.UpdateUserRegistration<BiometricUserResponse>(session.TenantId, integrator, new BiometricUser()
                        {
                            Id = Convert.ToInt32(cred.BioStarUserId),
                            RawFaceImage = null,
                            FaceTemplate1 = null,
                            FaceTemplate2 = null,
                            FingerprintTemplate1 = fingerTemplate?.Template0,
                            FingerprintTemplate2 = fingerTemplate?.Template1

                        }, Convert.ToInt32(cred.BioStarCardId));
                        // The stored card is not modified on this path, so the response shows its
                        // unchanged values.
                        updateCard = user.Cards.Where(c => c.Id == id).FirstOrDefault();


                        return new OkObjectResult(new AddCredentialResponse()
                        {
                            UserId = Convert.ToInt32(cred.userId),
                            Credential = new CredentialInfo()
                            {
                                Name = updateCard.Name,
                                Id = updateCard.Id,
                                CardNumber = Convert.ToUInt32(updateCard.CardNumber),
                                SiteCode = updateCard.SiteCode,
                                PinNumber = updateCard.PinNumber,
                                Type = updateCard.CredentialType,
                                CardType = (int)updateCard.CardType,
                                CredentialAction = (int)updateCard.CredentialAction
                            }
                        });
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                }
                else if (faceUpdateWithJsonBlob)
                {
                    // Same rule as the fingerprint path: a name change is refused alongside a face
                    // update.
                    if (request.Properties.Any(p => p.Name == CustomFieldNames.CredentialName))
                    {
                        return await ReturnValidationError(request, new System.ComponentModel.DataAnnotations.ValidationResult(String.Format(Validation.CustomFieldMandatory, "Credential Name"), new string[] { "Name" }));
                    }

                    var cred = await _db.SupremaCredentials.FirstOrDefaultAsync(s => s.userId == Convert.ToInt32(userId) && s.CardId == Convert.ToInt32(id));
                    if (cred is null)
                    {
                        return await ReturnValidationError(request, new System.ComponentModel.DataAnnotations.ValidationResult("Credential not found"));
                    }
                    var integrator = _db.BiometricIntegrators.Where(b => b.Id == cred.BiometricIntegratorId).FirstOrDefault();
                    if (integrator is null)
                    {
                        return await ReturnValidationError(request, new System.ComponentModel.DataAnnotations.ValidationResult("Biometric Integrator not found"));
                    }

                    // Sends the raw image and the parsed face templates, reusing the first template
                    // when no second one was given, with fingerprint fields null.
                    var biometricUserAction = _biometricFactory.CreateUserAction(BiometricIntegratorType.Suprema);
                    try
                    {
                        await biometricUserAction.UpdateUserRegistration<BiometricUserResponse>(session.TenantId, integrator, new BiometricUser()
                        {
                            Id = Convert.ToInt32(cred.BioStarUserId),
                            RawFaceImage = faceTemplate?.Image,
                            FaceTemplate1 = faceTemplate?.Template0,
                            FaceTemplate2 = faceTemplate2 ?? faceTemplate?.Template0,
                            FingerprintTemplate1 = null,
                            FingerprintTemplate2 = null

                        }, Convert.ToInt32(cred.BioStarCardId));
                        // As with fingerprints, the database card is left unchanged and echoed
                        // back.
                        updateCard = user.Cards.Where(c => c.Id == id).FirstOrDefault();


                        return new OkObjectResult(new AddCredentialResponse()
                        {
                            UserId = Convert.ToInt32(cred.userId),
                            Credential = new CredentialInfo()
                            {
                                Name = updateCard.Name,
                                Id = updateCard.Id,
                                CardNumber = Convert.ToUInt32(updateCard.CardNumber),
                                SiteCode = updateCard.SiteCode,
                                PinNumber = updateCard.PinNumber,
                                Type = updateCard.CredentialType,
                                CardType = (int)updateCard.CardType,
                                CredentialAction = (int)updateCard.CredentialAction
                            }
                        });
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                }
                else
                {
                    //normal update mechanisms.

                    credential.DeletedOn = DateTime.UtcNow;
                    // The old credential is marked deleted and removed from the DSR before a
                    // replacement is built from the working values.
                    var resultFromDSR = await _odysseyDSRLink.DeleteCredentialFromDSR(session.TenantId, credential, user);

                    var hasFingerPrintOrFaceChanges = resultFromDSR;
                    // The card number is kept only when the site code is nonzero. For example,
                    // siteCode 12 with cardNumber 4567 passes 4567, and siteCode 0 passes 0.
                    uint cardNumberRep = siteCode != 0 ? cardNumber : 0;

                    // Compares the stored action with the requested one; AddCardForUser receives
                    // this flag.
                    var credentialActionChanged = credential.CredentialAction != credentialAction;

                    // The removal of the old credential is logged as a DeleteCredential activity.
                    _adminActivityFactory.Create(_db, user, ActivityType.RemovedChildFromTarget, credential);

                    cfOverides.Add(new AdminActivityChange
                    {
                        Property = "credentialAction",
                        OriginalValue = credential.Name,
                        NewValue = cardName
                    });

                    // Creates the replacement card from the merged values. Its credential type
                    // always comes from the old credential, so this path cannot change the type.
                    var addCardResult = await AddCardForUser(_db, session, user, cardName, secureManualPin, siteCode, cardNumberRep, cardPin, credential.CredentialType, credentialActionChanged, false, cardCardType, credentialAction);
                    if (addCardResult.ValidationResult != System.ComponentModel.DataAnnotations.ValidationResult.Success)
                    {
                        return await ReturnValidationError(request, addCardResult.ValidationResult);
                    }

                    // Later steps work on the new card, while `credential` still refers to the
                    // old, soft-deleted one.
                    updateCard = addCardResult.Card;
                    // The requested action is set again on the new card, so the response and the
                    // save carry it.
                    updateCard.CredentialAction = credentialAction;

                    //Update/Delete Kaba credential if applicable
                    if (credential.KabaCredentialId != null)
                    {
                        // For Kaba credentials the new card is registered on the Kaba side first
                        // and its Kaba id stored. Only then is the old Kaba credential deleted,
                        // and its EVO Saffire reader assignments are removed by the old id.
                        var responseOne = await _kabaHandler.HandleKabaCredential(updateCard, session.TenantId, user);
                        if (responseOne.ResponseObject is null)
                        {
                            return await ReturnValidationError(request, new System.ComponentModel.DataAnnotations.ValidationResult(responseOne.ErrorMessage));
                        }

                        updateCard.KabaCredentialId = responseOne.ResponseObject;

                        var response = await _kabaServer.DeleteCredential(session.TenantId, credential.KabaCredentialId);
                        if (!response.IsSuccess)
                        {
                            return await ReturnValidationError(request, new System.ComponentModel.DataAnnotations.ValidationResult(response.ErrorMessage));
                        }
                        // Remove EVO Saffire Assignment
                        await _db.EvoSaffireReaderAssignments.Where(e => e.CredentialId == credential.KabaCredentialId).ExecuteDeleteAsync();
                    }
                    // Saves the soft delete, the new card and its Kaba id in one call.
                    await _db.SaveChangesAsync();

                    // The replacement is added to the DSR under the id of the newly created card.
                    var containsCredential = await _odysseyDSRLink.AddCredentialToDSR(session.TenantId, updateCard, addCardResult.Card.Id);

                    foreach (var partition in user.Partitions)
                    {
                        // Cache entries are keyed by the old site code and card number in each of
                        // the user's partitions. For example, partition 3, site 12, card 4567
                        // gives "Comm::Card::3::12::4567". Each partition also fires the
                        // CredentialUpdate trigger with the old credential id.
                        _panelDataManager.ClearCacheEntry(session.TenantId, "Comm::Card::" + partition.PartitionId + "::" + credential.SiteCode + "::" + credential.UnsignedCardNumber);

                        await _linkingManager.TriggerDbUser(session.TenantId, session, _db, user.CustomerId, partition.PartitionId, user, UserDbTriggers.Updated, "CredentialUpdate", credential.Id);
                    }

                    // The message generator's cache is cleared for the old credential id, not the
                    // new one.
                    _messageGenerator.ClearCacheEntry(session.TenantId, "Card::" + credential.Id);


                    // The response describes the new card, including its new id, so callers must
                    // use the returned id for later requests.
                    var addCredentialResp = new AddCredentialResponse()
                    {
                        UserId = user.Id,
                        Credential = new CredentialInfo()
                        {
                            Name = updateCard.Name,
                            Id = updateCard.Id,
                            CardNumber = updateCard.UnsignedCardNumber,
                            SiteCode = updateCard.SiteCode,
                            PinNumber = updateCard.PinNumber,
                            Type = updateCard.CredentialType,
                            CardType = (int)updateCard.CardType,
                            CredentialAction = (int)updateCard.CredentialAction
                        }
                    };
                    // The response credential goes through ApplyQRPayload before it is returned,
                    // the same as on the final shared path.
                    await ApplyQRPayload(_db, session, addCredentialResp.Credential);

                    return new OkObjectResult(addCredentialResp);
                }
            }

            else
            {
                // An empty property list changes nothing and simply returns the stored credential.
                updateCard = credential;
            }

            // Shared response for the rename and empty-request paths; updateCard is the original
            // credential row, so the id is unchanged.
            var addCredentialRespEntra = new AddCredentialResponse()
            {
                UserId = user.Id,
                Credential = new CredentialInfo()
                {
                    Name = updateCard.Name,
                    Id = updateCard.Id,
                    CardNumber = updateCard.UnsignedCardNumber,
                    SiteCode = updateCard.SiteCode,
                    PinNumber = updateCard.PinNumber,
                    Type = updateCard.CredentialType,
                    CardType = (int)updateCard.CardType,
                    CredentialAction = (int)updateCard.CredentialAction
                }
            };

            await ApplyQRPayload(_db, session, addCredentialRespEntra.Credential);

            return new OkObjectResult(addCredentialRespEntra);
        }

        #endregion
    }
}
