/*
 * Keeps each tenant's people in step with a biometric access-control server and mirrors the
 * credentials it creates as rows in the tenant database's SupremaCredentials table. Each public
 * method resolves the tenant database through _dbLocator and builds an API client for the given
 * integrator through _apiFactory. It then sends one or more ApiCall requests and adds, updates or
 * removes local credential rows before a single SaveChangesAsync. Registration creates a card,
 * asks the server for the next user id, creates the user, links the card, and then attaches face
 * and fingerprint templates. Removal works from the stored BioStarUserId and BioStarCardId: it
 * clears templates by sending empty arrays, deletes the server user and frees the card. Scans,
 * photo checks and user lookups pass the server's deserialized response straight back.
 */
using ProtectorNet.Biometrics.Abstract;
using ProtectorNet.Biometrics.Abstract.Factories;
using ProtectorNet.Biometrics.Abstract.Interfaces;
using ProtectorNet.Biometrics.Suprema.DTOs;
using ProtectorNet.CommonActors;
using ProtectorNet.CommonActors.CardFormats;
using ProtectorNet.Db;
using ProtectorNet.DateHelpers;
using ProtectorNet.MultiTenant.Database;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;
using static ProtectorNet.Biometrics.Suprema.Server.SupremaApiClient;

namespace ProtectorNet.Biometrics.Suprema
{
    /// <summary>
    /// Keeps no per-call state besides the injected services, so every method that needs the
    /// database opens its own tenant context and disposes it before returning.
    /// </summary>
    public class SupremaUserAction : IBiometricUserAction
    {
        /// <summary>
        /// Resolves a separate database context for each tenant; the caller of LocateDatabase owns
        /// the context it returns and must dispose it.
        /// </summary>
        private readonly ITenantDatabaseLocator _dbLocator;
        /// <summary>
        /// Typed to SupremaSyncronizer, so entries from this class are logged under that type's
        /// category.
        /// </summary>
        private readonly ILogger<SupremaSyncronizer> _logger;
        /// <summary>
        /// Creates an IBiometricApiClient for one integrator; every ApiCall still passes tenantId
        /// and integrator explicitly.
        /// </summary>
        private readonly IBiometricApiClientFactory _apiFactory;
        /// <summary>
        /// All start, expiry, CreatedOn and UpdatedOn values come from this provider rather than
        /// from the system clock.
        /// </summary>
        private readonly ITimeProvider _timeProvider;

        public SupremaUserAction(ILogger<SupremaSyncronizer> log, ITenantDatabaseLocator dbLocator, IBiometricApiClientFactory apiFactory, ITimeProvider timeProvider)
        {
            _logger = log;
            _dbLocator = dbLocator;
            _apiFactory = apiFactory;
            _timeProvider = timeProvider;
        }
        /// <summary>
        /// Returns a BiometricUserResponse holding the local card id and the numeric server user id
        /// when T is BiometricUserResponse, and default(T) for any other T. Server calls happen in
        /// a fixed order: card, next user id, user, card link, face, then fingerprint. Local rows
        /// are written only after all of these calls have returned.
        /// </summary>
        public async Task<T> AddUserRegistration<T>(Guid tenantId, IBiometricIntegrator integrator, IBiometricUser biometricUser, string siteCode, string cardNumber, bool userExist = false, bool useProfilePhoto = false)
        {
            // The context is obtained before the try, so a failure here skips the finally; on
            // every later path the finally disposes it.
            var db = await _dbLocator
             .LocateDatabase(tenantId);

            try
            {
                IBiometricApiClient client = _apiFactory.Create(integrator);

                // Both strings must parse as numbers before any server call is made; for example,
                // "12" and "3456" become 12 and 3456L. Non-numeric or out-of-range text throws
                // FormatException or OverflowException here.
                var qr = QRCredentialEncoder.Encode(QREncoder.Suprema, int.Parse(siteCode), long.Parse(cardNumber));
                // An invalid encoding is turned into a validation error that names both input
                // members, so callers can attach the message to those fields.
                if (!qr.IsValid) throw new ValidationErrorException(new ValidationResult(qr.Error, new[] { nameof(siteCode), nameof(cardNumber) }));

                // Exactly one card is sent. The server card id is the encoded payload, and the
                // display id joins the raw strings with a hyphen, so "12" and "3456" give
                // "12-3456".
                var cards = new CardRequest[1];
                cards[0] = new CardRequest()
                {
                    CardId = qr.Payload,
                    DisplayCardId = siteCode + "-" + cardNumber
                };

                // Total is sent as the count in text form, which is "1" for the single card above.
                AddCardRequest addCardRequest = new AddCardRequest
                {
                    AddCardRequestBody = new AddCardRequestBody
                    {
                        Total = cards.Length.ToString(),
                        Cards = cards
                    }
                };

                // The card is created before the user exists; its response is used later only if
                // it lists at least one card.
                AddCardResponse addCardResponse = await client.ApiCall<AddCardResponse>("api/cards", HttpMethod.Post, tenantId, integrator, addCardRequest);


                // The server allocates the user id; no id is chosen locally.
                NextUserIdResponse? nextUserResponse = await client.ApiCall<NextUserIdResponse>(
                    "api/users/next_user_id", HttpMethod.Get, tenantId, integrator);

                // A null reply ends registration with a plain Exception before the user is
                // created; the catch rethrows it and the finally disposes the context.
                if (nextUserResponse == null) throw new Exception();

                // The user is given an empty group and a validity window from ten years before to
                // ten years after the time provider's current time.
                AddUserRequest addUserRequest = new AddUserRequest
                {
                    User = new UserSuprema
                    {
                        Name = biometricUser.Name,
                        UserId = nextUserResponse.User.UserId,
                        UserGroup = new UserGroup(),
                        StartDate = _timeProvider.Now().AddYears(-10),
                        ExpiryDate = _timeProvider.Now().AddYears(10)
                    }
                };


                // Every later call and every credential row uses the id of the first user in this
                // response.
                AddUserResponse putResponse = await client.ApiCall<AddUserResponse>(
                    "api/users",
                    HttpMethod.Post,
                    tenantId,
                    integrator,
                    addUserRequest);

                var userId = putResponse.UserResponseBody.Users[0].UserId;
                // Stays null when card creation returned no cards; the user then gets no card
                // link, and the credential rows store a null BioStarCardId.
                string cardId = null;

                if (addCardResponse?.CardCollection?.Cards?.Any() == true)
                {
                    // Only the first created card's server Id is linked to the user.
                    cardId = addCardResponse.CardCollection.Cards.First().Id;
                    var addUserCardRequest = new AddCardUser
                    {
                        CardId = cardId
                    };

                    AddCardUser[] addUserCard = new AddCardUser[1];
                    addUserCard[0] = addUserCardRequest;
                    // This object is sent as the request body of the PUT that assigns the card to
                    // the user; the call's reply is not inspected.
                    var userCardResponse = new AddUserCardResponse
                    {
                        UserCards = new AddUserCards
                        {
                            Cards = addUserCard
                        }
                    };

                    var response = await client.ApiCall<Response>(
                    $"api/users/{putResponse.UserResponseBody.Users[0].UserId}",
                        HttpMethod.Put,
                        tenantId,
                        integrator,
                        userCardResponse);
                }

                // Both face templates are sent together with the normalized image in a single
                // visual face entry, and their credential type strings go to the server unchanged.
                VisualFaceTemplate[] templates = new VisualFaceTemplate[2];

                templates[0] = new VisualFaceTemplate()
                {
                    CredentialType = "5",
                    TemplateEx = biometricUser.FaceTemplate1
                };

                templates[1] = new VisualFaceTemplate()
                {
                    CredentialType = "9",
                    TemplateEx = biometricUser.FaceTemplate2
                };

                VisualFace[] visualFace = new VisualFace[1];
                visualFace[0] = new VisualFace()
                {
                    NormalizedImage = biometricUser.RawFaceImage,
                    Templates = templates
                };

                AddVisualFaceRequest faceRequest = new AddVisualFaceRequest()
                {
                    AddVisualFaceBody = new AddVisualFaceBody(visualFace)
                };

                AddUserVisualFaceRequest AddUserVisualFaceRequest = new AddUserVisualFaceRequest
                {
                    AddVisualFaceRequest = faceRequest
                };

                // One fingerprint entry carries both templates, with FingerMask set to false.
                FingerPrintTemplate[] fingerPrint = new FingerPrintTemplate[1];

                fingerPrint[0] = new FingerPrintTemplate()
                {
                    FingerMask = false,
                    Template0 = biometricUser.FingerprintTemplate1,
                    Template1 = biometricUser.FingerprintTemplate2
                };

                AddUserFingerPrintRequest AddUserFingerPrintRequest = new AddUserFingerPrintRequest()
                {
                    AddFingerPrintBody = new AddFingerPrintBody(fingerPrint)
                };



                // Looks up the local card by the same numeric card number and site code that were
                // encoded above. Its Id goes into every credential row and into the returned
                // result.
                var card = await db.Cards.FirstOrDefaultAsync(c => c.CardNumber == int.Parse(cardNumber) && c.SiteCode == int.Parse(siteCode));

                // Face data is sent only when both face templates are present; if only one is
                // present, no request is made and no row is added.
                if (biometricUser.FaceTemplate1 != null && biometricUser.FaceTemplate2 != null)
                {
                    var addVisualFaceResponse = await client.ApiCall<Response>(
                    $"api/users/{userId}",
                     HttpMethod.Put,
                     tenantId,
                     integrator,
                     AddUserVisualFaceRequest);

                    // Each row ties the local user, local card and integrator to the server's user
                    // and card ids. Only face rows record whether the photo is the profile photo.
                    var sRequest = new SupremaCredential()
                    {
                        BiometricIntegratorId = integrator.Id,
                        CardId = card.Id,
                        BioStarUserId = userId,
                        BioStarCardId = cardId,
                        userId = biometricUser.Id,
                        CredentialType = SupremaCredentialType.Face,
                        CreatedOn = _timeProvider.Now(),
                        IsProfilePhoto = useProfilePhoto

                    };

                    // The row is only tracked at this point. If the fingerprint call then throws,
                    // nothing is saved locally, even though the server already holds the face
                    // data.
                    db.SupremaCredentials.Add(sRequest);


                }
                var jsonString = JsonConvert.SerializeObject(AddUserFingerPrintRequest);
                // Same rule for fingerprints: both templates must be present before the request is
                // sent and a FingerPrint row is added.
                if (biometricUser.FingerprintTemplate1 != null && biometricUser.FingerprintTemplate2 != null)
                {
                    var addFingerPrintResponse = await client.ApiCall<Response>(
                    $"api/users/{userId}",
                     HttpMethod.Put,
                     tenantId,
                     integrator,
                     AddUserFingerPrintRequest);

                    var fRequest = new SupremaCredential()
                    {
                        BiometricIntegratorId = integrator.Id,
                        CardId = card.Id,
                        BioStarUserId = userId,
                        BioStarCardId = cardId,
                        userId = biometricUser.Id,
                        CredentialType = SupremaCredentialType.FingerPrint,
                        CreatedOn = _timeProvider.Now()

                    };

                    db.SupremaCredentials.Add(fRequest);
                }

                // One save persists the face row, the fingerprint row, both of them, or neither.
                await db.SaveChangesAsync();
                // The result shape is chosen at run time from T. For example, server user id "17"
                // gives a response holding the local card id and 17.
                if (typeof(T) == typeof(BiometricUserResponse))
                {
                    BiometricUserResponse result = new BiometricUserResponse(card.Id, int.Parse(userId));

                    // Boxing through object is needed because the compiler cannot convert
                    // BiometricUserResponse to an open T directly.
                    return await Task.FromResult((T)(object)result);
                }
                // For any other T, the caller gets default(T), which is null for reference types.
                return await Task.FromResult(default(T));
            }
            catch (Exception ex)
            {
                var error = ex.Message;
                // The bare throw keeps the original stack trace, and the finally still disposes
                // the context.
                throw;

            }
            finally
            {
                if (db != null)
                    db.Dispose();
            }
        }

        /// <summary>
        /// Deletes the local user from every integrator on which they hold credentials. Returns
        /// true once the loop finishes, because per-integrator server failures are logged and
        /// skipped rather than thrown.
        /// </summary>
        public async Task<bool> RemoveUser(Guid tenantId, int userId)
        {
            // The await using declaration disposes the context when the method exits, whether it
            // returns or throws.
            await using var db = await _dbLocator.LocateDatabase(tenantId);
            try
            {
                // Groups all of the user's credential rows by integrator and loads each row's
                // integrator, so a client can be built for every group.
                var users = await db.SupremaCredentials
                                        .Include(x => x.BiometricIntegrator)
                                        .Where(s => s.userId == userId)
                                        .GroupBy(x => x.BiometricIntegratorId)
                                        .ToListAsync();
                foreach (var integratorId in users)
                {
                    // The group key is only an integrator id, so the integrator object is taken
                    // from the group's first row.
                    var client = _apiFactory.Create(integratorId.FirstOrDefault()?.BiometricIntegrator);

                    // Takes a single distinct pair of server user id and server card id per
                    // integrator. If the rows hold different pairs, only the first one returned is
                    // handled.
                    var integrationUser = await db.SupremaCredentials
                        .Include(s => s.User)
                        .Where(x => x.BiometricIntegratorId == integratorId.Key && x.userId == userId)
                        .Select(x => new
                        {
                            x.BioStarUserId,
                            x.BioStarCardId
                        }).Distinct()
                        .FirstOrDefaultAsync();

                    if (integrationUser != null)
                    {
                        try
                        {
                            // The server user id must be numeric. int.Parse throws otherwise, and
                            // the inner catch logs the error and moves on to the next integrator.
                            if (!string.IsNullOrEmpty(integrationUser.BioStarUserId))
                            {
                                var putResponse = await client.ApiCall<GenericReponse<Response>>($"/api/users?id={int.Parse(integrationUser.BioStarUserId)}", HttpMethod.Delete,
                                    tenantId, integratorId.FirstOrDefault()?.BiometricIntegrator, null);

                                // Only response code "0" counts as success. In that case, every
                                // local row matching the integrator, the user and both
                                // server ids is marked for removal.
                                if (putResponse?.Response?.Code == "0")
                                    db.SupremaCredentials.RemoveRange(db.SupremaCredentials.Where(x => x.BiometricIntegratorId == integratorId.Key &&
                                     x.userId == userId && x.BioStarUserId == integrationUser.BioStarUserId && x.BioStarCardId == integrationUser.BioStarCardId));
                            }

                            // The card is freed whether or not the user deletion succeeded, and
                            // its response is not inspected.
                            if (!string.IsNullOrEmpty(integrationUser.BioStarCardId))
                            {
                                var cPutResponse = await client.ApiCall<GenericReponse<Response>>($"/api/cards/unassigned?id={int.Parse(integrationUser.BioStarCardId)}", HttpMethod.Delete,
                               tenantId, integratorId.FirstOrDefault()?.BiometricIntegrator, null);
                            }
                        }
                        catch (Exception err)
                        {
                            // The error is logged and the loop continues, so one unreachable
                            // integrator does not stop removal on the others.
                            _logger.LogError($"While deleting user from the Suprema Server. Happened unexpected error on the api call : Error ${err}" +
                                $" Odyssey UserId : {integrationUser.BioStarUserId},Biometric User Card {integrationUser.BioStarCardId}");
                        }
                    }
                }

                // A single save persists every row removed across all integrators.
                await db.SaveChangesAsync();
                return true;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Removes the credential that matches user, type and local card. Whenever the server still
        /// knows the user, it clears that credential type; it deletes the server user and frees the
        /// card only when no other credential of that server user remains. The local row is removed even when the server
        /// calls fail. Returns false only when no matching row exists.
        /// </summary>
        public async Task<bool> RemoveUserCredential(Guid tenantId, int userId, IBiometricIntegrator integrator, int biometricType, int cardId)
        {
            var db = await _dbLocator.LocateDatabase(tenantId);

            try
            {
                // The stored enum is compared as an int. The branches below treat 0 as face and 1
                // as fingerprint.
                var biometricCredential = await db.SupremaCredentials
                    .Where(s => s.userId == userId && (int)s.CredentialType == biometricType && s.CardId == cardId)
                    .FirstOrDefaultAsync();

                // The client is created before the null check, so a factory failure throws even
                // when there is nothing to remove.
                IBiometricApiClient client = _apiFactory.Create(integrator);

                if (biometricCredential == null)
                {
                    _logger.LogWarning("User credential not found. UserId: {UserId}, BiometricType: {BiometricType}", userId, biometricType);
                    return false;
                }
                try
                {
                    // A non-numeric BioStarUserId becomes 0, so the lookup below asks the server
                    // for user 0.
                    if (!int.TryParse(biometricCredential.BioStarUserId, out int biostarUserId))
                        biostarUserId = 0;
                    // GetUser returns default when the server reports the user as not found, and
                    // then every server call below is skipped.
                    var biostarUser = await GetUser<Response>(tenantId, integrator, biostarUserId);
                    if (biostarUser != null)
                    {
                        // Face data is cleared by sending a PUT whose visual face list is empty.
                        if (biometricType == (int)SupremaCredentialType.Face)
                        {
                            AddUserVisualFaceRequest AddUserVisualFaceRequest = new AddUserVisualFaceRequest() { AddVisualFaceRequest = new AddVisualFaceRequest() { AddVisualFaceBody = new AddVisualFaceBody(new VisualFace[] { }) } };
                            var removeVisualFaceResponse = await client.ApiCall<GenericReponse<Response>>(
                            $"api/users/{biometricCredential.BioStarUserId}",
                             HttpMethod.Put,
                             tenantId,
                             integrator,
                             AddUserVisualFaceRequest);
                            // A code other than "0" is only logged; the method carries on to the
                            // user delete below.
                            if (removeVisualFaceResponse?.Response?.Code != "0")
                            {
                                _logger.LogWarning("No biometric credential found for UserId: {UserId}, BiometricType: {BiometricType}.", userId, biometricType);
                            }
                        }
                        else if (biometricType == (int)SupremaCredentialType.FingerPrint)
                        {
                            // Fingerprints are cleared the same way, with an empty template array.
                            AddUserFingerPrintRequest fingerprintRequest = new AddUserFingerPrintRequest();
                            fingerprintRequest.AddFingerPrintBody = new AddFingerPrintBody(new FingerPrintTemplate[] { });

                            var removeVisualFaceResponse = await client.ApiCall<GenericReponse<Response>>(
                            $"api/users/{biometricCredential.BioStarUserId}",
                             HttpMethod.Put,
                             tenantId,
                             integrator,
                             fingerprintRequest);

                            if (removeVisualFaceResponse?.Response?.Code != "0")
                            {
                                _logger.LogError("Failed to remove biometric data for UserId: {UserId}, BiometricType: {BiometricType}. StatusCode: {StatusCode}, Reason: {ReasonPhrase}",
                                    userId, biometricType, removeVisualFaceResponse?.Response?.Code, removeVisualFaceResponse?.Response?.Message);
                            }
                        }


                        // The server user is deleted only when no other credential of it remains.
                        // A non-numeric id makes int.Parse throw, and the catch below logs it as a warning.
                        if (!await db.SupremaCredentials.AnyAsync(s => s.BiometricIntegratorId == biometricCredential.BiometricIntegratorId &&
                            s.BioStarUserId == biometricCredential.BioStarUserId && s.CredentialType != biometricCredential.CredentialType))
                        {
                        var result = await client.ApiCall<Response>(
                                    "/api/users?id=" + int.Parse(biometricCredential.BioStarUserId),
                                    HttpMethod.Delete,
                                    tenantId,
                                    integrator,
                                    null);

                        // A null or non-numeric BioStarCardId makes int.Parse throw here, after
                        // the user delete has already been sent.
                        var deletedCard = await client.ApiCall<Response>(
                                "/api/cards/unassigned?id=" + int.Parse(biometricCredential.BioStarCardId),
                                HttpMethod.Delete,
                                tenantId,
                                integrator,
                                null);

                        // Any Code other than default is logged as a failed deletion; the method
                        // still goes on.
                        if (result.Code != default)
                        {
                            _logger.LogError("Failed to delete user with BioStarUserId: {BioStarUserId}. StatusCode: {StatusCode}, Reason: {ReasonPhrase}",
                                biometricCredential.BioStarUserId, result.Code, result.Message);
                        }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Server errors are logged as a warning only, so the local row is still
                    // removed below.
                    _logger.LogWarning(ex, "Could not remove credential from BioStar2 for UserId: {UserId}, BiometricType: {BiometricType}, Integrator: {IntegratorId}. Removing credential from Odyssey only.",
                        userId, biometricType, integrator.Id);
                }

                // The local row is removed whatever happened on the server.
                db.SupremaCredentials.Remove(biometricCredential);
                await db.SaveChangesAsync();
                return true;
            }
            finally
            {
                if (db != null)
                    db.Dispose();
            }
        }

        /// <summary>
        ///     This function removes a user credential (face or fingerprint) from BioStar and deletes its database record
        /// </summary>
        /// <param name="tenantId"></param>
        /// <param name="userId">The BioStar user is deleted once no credentials of that user remain</param>
        /// <param name="biometricType"></param>
        /// <returns>
        ///     True if no credentials of the user remain and the user has been deleted from BioStar, otherwise false
        /// </returns>
        public async Task<bool> RemoveUserCredential(Guid tenantId, int userId, IBiometricIntegrator integrator, int biometricType)
        {
            var db = await _dbLocator.LocateDatabase(tenantId);

            try
            {
                // There is no card filter, so if several rows share this type, the first one the
                // database returns is the one used.
                var biometricCredential = await db.SupremaCredentials
                    .Where(s => s.userId == userId && (int)s.CredentialType == biometricType)
                    .FirstOrDefaultAsync();

                // Created before the null check, as in the overload above.
                IBiometricApiClient client = _apiFactory.Create(integrator);

                if (biometricCredential == null)
                {
                    _logger.LogWarning("User credential not found. UserId: {UserId}, BiometricType: {BiometricType}", userId, biometricType);
                    return false;
                }

                // A biometricType other than 0 or 1 sends nothing and removes nothing, but still
                // goes on to the count check below.
                if (biometricType == (int)SupremaCredentialType.Face)
                {
                    AddUserVisualFaceRequest faceRequest = new AddUserVisualFaceRequest();
                    faceRequest.AddVisualFaceRequest = new AddVisualFaceRequest() { AddVisualFaceBody = new AddVisualFaceBody(new VisualFace[] { }) };

                    var removeVisualFaceResponse = await client.ApiCall<GenericReponse<Response>>(
                    $"api/users/{biometricCredential.BioStarUserId}",
                     HttpMethod.Put,
                     tenantId,
                     integrator,
                     faceRequest);

                    if (removeVisualFaceResponse?.Response?.Code != "0")
                    {
                        _logger.LogWarning("No biometric credential found for UserId: {UserId}, BiometricType: {BiometricType}.", userId, biometricType);
                    }
                    else
                    {
                        // The local row is removed only when the server confirms with code "0"; on
                        // any other code it stays.
                        db.SupremaCredentials.Remove(biometricCredential);
                    }
                }
                else if (biometricType == (int)SupremaCredentialType.FingerPrint)
                {
                    AddUserFingerPrintRequest fingerprintRequest = new AddUserFingerPrintRequest();
                    fingerprintRequest.AddFingerPrintBody = new AddFingerPrintBody(new FingerPrintTemplate[] { });

                    var removeVisualFaceResponse = await client.ApiCall<GenericReponse<Response>>(
                    $"api/users/{biometricCredential.BioStarUserId}",
                     HttpMethod.Put,
                     tenantId,
                     integrator,
                     fingerprintRequest);

                    if (removeVisualFaceResponse?.Response?.Code != "0")
                    {
                        _logger.LogError("Failed to remove biometric data for UserId: {UserId}, BiometricType: {BiometricType}. StatusCode: {StatusCode}, Reason: {ReasonPhrase}",
                            userId, biometricType, removeVisualFaceResponse?.Response?.Code, removeVisualFaceResponse?.Response?.Message);
                    }
                    else
                    {
                        db.SupremaCredentials.Remove(biometricCredential);
                    }
                }

                // Saving before counting makes the removal above show up in the count.
                await db.SaveChangesAsync();

                // Counts the user's rows across all integrators. For example, a user with a face
                // row and a fingerprint row who removes the face still has one row, so the method
                // returns false and the server user is kept.
                if (await db.SupremaCredentials.CountAsync(s => s.userId == userId) > 0)
                {
                    return false;
                }
               
                // Reached only when the user has no rows left; the ids come from the row just
                // removed.
                var result = await client.ApiCall<Response>(
                            "/api/users?id=" + int.Parse(biometricCredential.BioStarUserId),
                            HttpMethod.Delete,
                            tenantId,
                            integrator,
                            null);

                // Registration stores a null BioStarCardId when no card was created, so the card
                // is freed only when an id is present.
                if (!string.IsNullOrEmpty(biometricCredential.BioStarCardId))
                {
                var deletedCard = await client.ApiCall<Response>(
                        "/api/cards/unassigned?id=" + int.Parse(biometricCredential.BioStarCardId),
                        HttpMethod.Delete,
                        tenantId,
                        integrator,
                        null);
                }

                // A failed delete is only logged, and the method still returns true.
                if (result.Code != default)
                {
                    _logger.LogError("Failed to delete user with BioStarUserId: {BioStarUserId}. StatusCode: {StatusCode}, Reason: {ReasonPhrase}",
                        biometricCredential.BioStarUserId, result.Code, result.Message);
                }

                return true;
            }
            finally
            {
                if (db != null)
                    db.Dispose();
            }
        }


        /// <summary>
        /// Finds the row whose server user id equals biometricUser.Id and whose server card id
        /// equals cardId, both compared as strings. The server calls also address the user by
        /// biometricUser.Id. Always returns default(T).
        /// </summary>
        public async Task<T> UpdateUserRegistration<T>(Guid tenantId, IBiometricIntegrator integrator, IBiometricUser biometricUser, int cardId)
        {
            var db = await _dbLocator
             .LocateDatabase(tenantId);

            try
            {

                var supremaCred = await db.SupremaCredentials
                    .FirstOrDefaultAsync(s => s.BioStarUserId == biometricUser.Id.ToString() && s.BioStarCardId == cardId.ToString());

                // Throws before any server call when no row matches.
                if (supremaCred == null)
                    throw new InvalidOperationException("Suprema credential not found.");

                IBiometricApiClient client = _apiFactory.Create(integrator);

                // The face and fingerprint requests are built exactly as in AddUserRegistration.
                VisualFaceTemplate[] templates = new VisualFaceTemplate[2];

                templates[0] = new VisualFaceTemplate()
                {
                    CredentialType = "5",
                    TemplateEx = biometricUser.FaceTemplate1
                };

                templates[1] = new VisualFaceTemplate()
                {
                    CredentialType = "9",
                    TemplateEx = biometricUser.FaceTemplate2
                };

                VisualFace[] visualFace = new VisualFace[1];
                visualFace[0] = new VisualFace()
                {
                    NormalizedImage = biometricUser.RawFaceImage,
                    Templates = templates
                };

                AddVisualFaceRequest faceRequest = new AddVisualFaceRequest()
                {
                    AddVisualFaceBody = new AddVisualFaceBody(visualFace)
                };

                AddUserVisualFaceRequest AddUserVisualFaceRequest = new AddUserVisualFaceRequest
                {
                    AddVisualFaceRequest = faceRequest
                };

                FingerPrintTemplate[] fingerPrint = new FingerPrintTemplate[1];

                fingerPrint[0] = new FingerPrintTemplate()
                {
                    FingerMask = false,
                    Template0 = biometricUser.FingerprintTemplate1,
                    Template1 = biometricUser.FingerprintTemplate2
                };

                AddUserFingerPrintRequest AddUserFingerPrintRequest = new AddUserFingerPrintRequest()
                {
                    AddFingerPrintBody = new AddFingerPrintBody(fingerPrint)
                };

                // Sent only when both face templates are present; the reply is not inspected.
                if (biometricUser.FaceTemplate1 != null && biometricUser.FaceTemplate2 != null)
                {

                    var addVisualFaceResponse = await client.ApiCall<Response>(
                        $"api/users/{biometricUser.Id}",
                         HttpMethod.Put,
                         tenantId,
                         integrator,
                         AddUserVisualFaceRequest);

                    // The matched row's UpdatedOn is bumped for face and fingerprint updates
                    // alike, since one row stands for both here.
                    supremaCred.UpdatedOn = _timeProvider.Now();

                   
                }

                var jsonString = JsonConvert.SerializeObject(AddUserFingerPrintRequest);
                // Sent only when both fingerprint templates are present; the reply is not
                // inspected.
                if (biometricUser.FingerprintTemplate1 != null && biometricUser.FingerprintTemplate2 != null)
                {
                    var addFingerPrintResponse = await client.ApiCall<Response>(
                        $"api/users/{biometricUser.Id}",
                         HttpMethod.Put,
                         tenantId,
                         integrator,
                         AddUserFingerPrintRequest);

                    supremaCred.UpdatedOn = _timeProvider.Now();
                }
                
                // Only UpdatedOn is persisted. No rows are added for credential types the user did
                // not have before.
                await db.SaveChangesAsync();

                return await Task.FromResult(default(T));
            }
            catch (Exception ex)
            {
                var error = ex.Message;
                throw;

            }
            finally
            {
                if (db != null)
                    db.Dispose();
            }
        }

        /// <summary>
        /// The type parameter shares the response class's name, so the caller's type argument
        /// decides how the reply is deserialized. The image string is sent as Photo in a PUT, and
        /// the server's reply is returned as is.
        /// </summary>
        public async Task<CheckUploadPhotoResponse> CheckUploadPhoto<CheckUploadPhotoResponse>(Guid tenantId, string image, IBiometricIntegrator integrator)
        {
            var db = await _dbLocator.LocateDatabase(tenantId);

            try
            {
                IBiometricApiClient client = _apiFactory.Create(integrator);
                return await client.ApiCall<CheckUploadPhotoResponse>(
                                    "api/users/check/upload_picture",
                                    HttpMethod.Put, tenantId, integrator, new CheckUploadPhotoRequest { Photo = image });
            }
            finally
            {
                if (db != null)
                    db.Dispose();
            }
        }

        /// <summary>
        /// Asks the given device for a face capture with a GET, using the query exactly as written,
        /// and returns the deserialized reply. Any exception reaches the caller after the finally
        /// disposes the context.
        /// </summary>
        public async Task<EnrollFaceCredentialResponse> EnrollFaceCredential<EnrollFaceCredentialResponse>(Guid tenantId, string deviceId, IBiometricIntegrator integrator)
        {
            var db = await _dbLocator.LocateDatabase(tenantId);

            try
            {
                IBiometricApiClient client = _apiFactory.Create(integrator);
                return await client.ApiCall<EnrollFaceCredentialResponse>(
                    $"/api/devices/{deviceId}/credentials/face?pose_sensitivity=4",
                    HttpMethod.Get,
                    tenantId, integrator);
            }
            finally
            {
                if (db != null)
                    db.Dispose();
            }
        }

        /// <summary>
        /// Asks the given device to scan a fingerprint, posting an empty request body. It opens no
        /// database.
        /// </summary>
        public async Task<ScanFingerPrintCredentialResponse> ScanFingerPrint<ScanFingerPrintCredentialResponse>(Guid tenantId, string deviceId,
            IBiometricIntegrator integrator)
        {
            try
            {
                IBiometricApiClient client = _apiFactory.Create(integrator);
                return await client.ApiCall<ScanFingerPrintCredentialResponse>(
                        $"/api/devices/{deviceId}/scan_fingerprint",
                        HttpMethod.Post,
                        tenantId, integrator,
                        new ScanFingerPrintCredentialRequest());
            }
            catch (Exception err)
            {
                // Only the exception message is logged, along with the tenant, device and
                // integrator id; the exception is not rethrown.
                _logger.LogError("Failed to scanned device for tenant {tenantId}, deviceId : {deviceId}, BiometricIntegrator: {integrator}. Error Message: {err}",
                    tenantId, deviceId, integrator.Id, err.Message);
            }
            // Reached only after a logged failure, so callers get default, which is null for
            // reference types, and must check for it.
            return default(ScanFingerPrintCredentialResponse);
        }

        /// <summary>
        /// Reads one server user by numeric id. Only a "not found" message is treated as an absent
        /// user; every other failure is rethrown. RemoveUserCredential relies on this to skip
        /// server calls for users that are already gone.
        /// </summary>
        public async Task<BiometricUserDetailResponse> GetUser<BiometricUserDetailResponse>(Guid tenantId, IBiometricIntegrator integrator, int bioUserId)
        {
            IBiometricApiClient client = _apiFactory.Create(integrator);
            // Starts at default so that the swallowed not-found case returns it.
            BiometricUserDetailResponse result = default;
            try
            {
                result = await client.ApiCall<BiometricUserDetailResponse>($"/api/users/{bioUserId}", HttpMethod.Get, tenantId, integrator);
            }
            catch (Exception ex)
            {
                // The match is on a substring of the exception message, so a change in the
                // server's or client's message wording would turn "not found" into a thrown error.
                if (!ex.Message.Contains("User can not be found with id"))
                    throw;
            }
            return result;
        }

    }
}
