/*
 * Handles mobile credential sign-in for phones. RegisterDevice exchanges a one-time registration
 * key, found on a Mobile-type card, for a first refresh token and records the phone's details.
 * GenerateAccessToken and GenerateRefreshToken then accept that refresh token under the
 * user-refresh scheme and issue new tokens. Each issue draws a fresh id from the token generator,
 * stores it and its time on the card's MobileCredential, and passes it into the token. The
 * database save comes only after the tokens are built, so a failure during generation leaves the
 * stored ids unchanged.
 */
using ProtectorNet.ACE.Server;
using ProtectorNet.Auth;
using ProtectorNet.CommonActors;
using ProtectorNet.MultiTenant.Database;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using ProtectorNet.WebServices;
using System.Security.Claims;
using System.Threading.Tasks;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.AdminActivity;
using ProtectorNet.Cameras.Abstract;
using ProtectorNet.Db;

namespace ProtectorNet.WebAPI.UserControllers.UserAuthService
{
    public class UserAuthService : UserServiceBase
    {
        /// <summary>
        /// Supplies new ids and builds each token from the tenant id, the card and the id stored on
        /// the credential.
        /// </summary>
        private readonly ITokenGenerator _tokenGenerator;

        public UserAuthService(IMultiTenantConfigurationManager multiTenantConfigurationManager, ITenantDatabaseLocator dbLocator, ILinkingManager linkingManager, IAdminActivityFactory adminActivityFactory, ITokenGenerator tokenGenerator)
            : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory)
        {
            _tokenGenerator = tokenGenerator;
        }

        /// <summary>
        /// Retrives Bearer token for authenticated user.
        /// </summary>
        /// <remarks>
        /// Sample request:
        ///
        ///     POST api/Mobile/Register
        ///     {
        ///         "RegistrationToken": "ef30ca75-3913-44c4-8533-4ba9069be086"
        ///         "DeviceId": "313aa3e022698333",
        ///         "DeviceType": "iPhone",
        ///         "Language": "English"    
        ///     }
        /// </remarks>
        /// <response code="200">Returns Refresh token</response>
        /// <response code="404">If the Registration Token is wrong or not found</response>            
        [HttpPost("/api/Mobile/Register")]
        [IgnoreLicenseRequestFilter]
        public async Task<IActionResult> RegisterDevice([FromBody] RegisterDevice request)
        {
            // Get tenant
            TenantConfig tenant = await GetTenant();

            // Get DB reference
            using MainDatabaseContext db = await GetDb();

            // An empty token is refused before any query. This also stops a blank token from
            // matching the empty key that a finished registration leaves behind.
            if (string.IsNullOrEmpty(request.RegistrationToken))
                return NotFound();

            // Find card with mobile credential type
            Card? card = await db.Cards
                .Include(e => e.MobileCredential)
                .Include(e => e.User)
                .FilterSoftDeleted()
                .Where(e => e.CredentialType == CredentialType.MobileCredential)
                .Where(e => e.MobileCredential.RegistrationKey == request.RegistrationToken)
                .FirstOrDefaultAsync();

            // A card whose credential type is no longer Mobile, such as one switched to WaveLynx
            // by the BLE credential call, is not found by the query and also gets this 404.
            if (card == null || card.MobileCredential == null)
            {
                return NotFound("Credential is Deleted");
            }

            // Find customer
            Customer? customer = await db.Customers.Where(e => e.Id == card.CustomerId).FirstAsync();

            // The expiry check below compares a nullable time. When RegistrationExpiry is null the
            // comparison is false, so a key with no expiry stays usable until it is consumed.
            MobileCredential credential = card.MobileCredential;

            // Compare provided token with user info
            if (credential.RegistrationExpiry < DateTime.UtcNow)
            {
                return NotFound("Registration Key Expired");
            }

            if (credential.RegistrationKey == null)
            {
                return NotFound("Registration link is already used.");
            }

            // Setting the key to an empty string still consumes it. The empty-token check above
            // means no later request can match it, so each key registers only one device.
            credential.RegistrationKey = string.Empty;
            credential.RegistrationExpiry = null;
            credential.DeviceId = request.DeviceId;
            credential.DeviceType = request.DeviceType;
            credential.Language = request.Language;
            // The new refresh id replaces any earlier one on this credential and is recorded with
            // its time before the token is built from it.
            credential.RefreshTokenId = _tokenGenerator.GenerateId();
            credential.LastRefreshGeneration = DateTime.UtcNow;

            // Generate refresh token
            string refreshToken = await _tokenGenerator.GenerateRefreshToken(tenant.Id, credential.Card, credential.RefreshTokenId);

            // The save runs after the token is generated. If generation throws, the key, expiry
            // and device fields keep their old values and the key can still be used.
            await db.SaveChangesAsync();

            return Ok(new { RefreshToken = refreshToken });
        }

        /// <summary>
        /// Retrives access token for authenticated user.
        /// </summary>
        /// <remarks>
        /// Sample request:
        ///
        ///     POST api/Mobile/Auth
        ///     *** refresh bearer token ***
        /// </remarks>
        /// <response code="200">Returns Refresh and Access tokens</response>
        /// <response code="401">If no card is found for the refresh token</response>            
        [Authorize(AuthenticationSchemes = "user-refresh")]
        [HttpPost("/api/Mobile/Auth")]
        [IgnoreLicenseRequestFilter]
        public async Task<IActionResult> GenerateAccessToken()
        {
            // Renews both tokens for a refresh-token caller: the refresh token first, then the
            // access token. Each gets its own new id and time.
            TenantConfig tenant = await GetTenant();
            using MainDatabaseContext db = await GetDb();

            // When the base lookup finds no card for the authenticated caller, the request gets
            // 401 and nothing changes.
            Card? card = await GetUserCard(db);

            if (card == null)
                return Unauthorized();

            card.MobileCredential.RefreshTokenId = _tokenGenerator.GenerateId();
            card.MobileCredential.LastRefreshGeneration = DateTime.UtcNow;

            // Generate refresh token
            string refreshToken = await _tokenGenerator.GenerateRefreshToken(tenant.Id, card, card.MobileCredential.RefreshTokenId);

            card.MobileCredential.AccessTokenId = _tokenGenerator.GenerateId();
            card.MobileCredential.LastAccessGeneration = DateTime.UtcNow;

            // Generate access token
            string accessToken = await _tokenGenerator.GenerateAccessToken(tenant.Id, card, card.MobileCredential.AccessTokenId);

            // One save stores both new ids and times. It runs after both tokens exist, so a
            // failure in either generation stores neither.
            await db.SaveChangesAsync();

            return Ok(new { RefreshToken = refreshToken, AccessToken = accessToken });
        }

        /// <summary>
        /// Retrives refresh token for authenticated user.
        /// </summary>
        /// <remarks>
        /// Sample request:
        ///
        ///     POST api/Mobile/Refresh
        ///     *** refresh bearer token ***
        /// </remarks>
        /// <response code="200">Returns Refresh token</response>
        /// <response code="401">If no card is found for the refresh token</response>            
        [Authorize(AuthenticationSchemes = "user-refresh")]
        [HttpPost("/api/Mobile/Refresh")]
        [IgnoreLicenseRequestFilter]
        public async Task<IActionResult> GenerateRefreshToken()
        {
            // Same rotation as GenerateAccessToken, but for the refresh token only. AccessTokenId
            // and LastAccessGeneration are left as they were.
            TenantConfig tenant = await GetTenant();
            using MainDatabaseContext db = await GetDb();
            Card? card = await GetUserCard(db);

            if (card == null)
                return Unauthorized();

            card.MobileCredential.RefreshTokenId = _tokenGenerator.GenerateId();
            card.MobileCredential.LastRefreshGeneration = DateTime.UtcNow;

            // Generate refresh token
            string refreshToken = await _tokenGenerator.GenerateRefreshToken(tenant.Id, card, card.MobileCredential.RefreshTokenId);

            await db.SaveChangesAsync();

            return Ok(new { RefreshToken = refreshToken });
        }
    }

    /// <summary>
    /// Request body for RegisterDevice. Only RegistrationToken is checked; DeviceId, DeviceType and
    /// Language are copied onto the credential as sent, nulls included.
    /// </summary>
    public class RegisterDevice
    {
        public string RegistrationToken { get; set; }
        public string DeviceId { get; set; }
        public string DeviceType { get; set; }
        public string Language { get; set; }
    }
}
