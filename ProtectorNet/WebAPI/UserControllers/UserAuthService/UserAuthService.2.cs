/*
 * Mobile credential endpoints: a device exchanges a one-time registration key for a refresh token,
 * then uses that refresh token to obtain new tokens. Each issuing step stores a fresh id and
 * timestamp on the card's mobile credential, passes that id to the token generator and saves
 * before answering. Registration clears the stored key so the same link cannot be reused. The
 * other two endpoints require the user-refresh scheme and find the card through GetUserCard.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.ACE.Server;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Db.Enums;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.WebAPI.Common.Filters;
using ProtectorNet.WebAPI.Common.Models;
using ProtectorNet.WebAPI.Documentation;
using ProtectorNet.WebServices;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace ProtectorNet.WebAPI.UserControllers.UserAuthService;

public class UserAuthService : UserServiceBase
{
    /// <summary>
    /// Creates the token ids and the refresh and access tokens returned by these endpoints.
    /// </summary>
    private readonly ITokenGenerator _tokenGenerator;

    /// <summary>
    /// constructor for user auth service
    /// </summary>
    /// <param name="multiTenantConfigurationManager"></param>
    /// <param name="dbLocator"></param>
    /// <param name="linkingManager"></param>
    /// <param name="adminActivityFactory"></param>
    /// <param name="tokenGenerator"></param>
    public UserAuthService(IMultiTenantConfigurationManager multiTenantConfigurationManager, ITenantDatabaseLocator dbLocator, ILinkingManager linkingManager, IAdminActivityFactory adminActivityFactory, ITokenGenerator tokenGenerator) :
        base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory)
    {
        _tokenGenerator = tokenGenerator;
    }

    [HttpPost("/api/Mobile/Register")]
    [IgnoreLicenseRequestFilter]
    public async Task<IActionResult> RegisterDevice([FromBody] RegisterDevice request)
    {
        var tenant = await GetTenant();
        var db = await GetDb();

        // Matches only cards that pass FilterSoftDeleted, are of mobile credential type and whose
        // RegistrationKey equals the submitted token.
        var card = await db.Cards
            .Include(e => e.MobileCredential)
            .Include(e => e.User)
            .FilterSoftDeleted()
            .Where(e => e.CredentialType == CredentialType.MobileCredential)
            .Where(e => e.MobileCredential.RegistrationKey == request.RegistrationToken)
            .FirstOrDefaultAsync();
        if (card == null || card.MobileCredential == null)
            return NotFound("Credential is Deleted");

        var customer = await db.Customers
            .Where(e => e.Id == card.CustomerId)
            .FirstAsync();

        // An unset RegistrationExpiry means the key never expires; a set one is compared against
        // the current UTC time.
        if (card.MobileCredential.RegistrationExpiry.HasValue && card.MobileCredential.RegistrationExpiry.Value < DateTime.UtcNow)
            return NotFound("Registration Key Expired");
        // A used key is stored as empty, so this check rejects an empty submitted token that
        // matched an already registered credential.
        if (string.IsNullOrEmpty(card.MobileCredential.RegistrationKey))
            return NotFound("Registration link is already used.");
        card.MobileCredential.RegistrationKey = string.Empty;
        card.MobileCredential.RegistrationExpiry = null;
        card.MobileCredential.DeviceId = request.DeviceId;
        card.MobileCredential.DeviceType = request.DeviceType;
        card.MobileCredential.Language = request.Language;
        // Registration re-enables the card as it binds the device.
        card.MobileCredential.Card.Disabled = false;
        card.MobileCredential.RefreshTokenId = _tokenGenerator.GenerateId();
        card.MobileCredential.LastRefreshGeneration = DateTime.UtcNow;

        // The token is created before SaveChangesAsync, and the new RefreshTokenId and cleared key
        // are persisted in that single save before the response is sent.
        var refreshToken = await _tokenGenerator.GenerateRefreshToken(tenant.Id, card.MobileCredential.Card, card.MobileCredential.RefreshTokenId);

        await db.SaveChangesAsync();



        return Ok(new { refreshToken });
    }

    [Authorize(AuthenticationSchemes = "user-refresh")]
    [HttpPost("/api/Mobile/Auth")]
    [IgnoreLicenseRequestFilter]
    public async Task<IActionResult> GenerateAccessToken()
    {
        var tenant = await GetTenant();
        var db = await GetDb();
        var card = await GetUserCard(db);
        if (card == null)
            return Unauthorized();
        // Both token ids are replaced on each call, so the response carries a new refresh token as
        // well as the access token.
        card.MobileCredential.RefreshTokenId = _tokenGenerator.GenerateId();
        card.MobileCredential.LastRefreshGeneration = DateTime.UtcNow;
        var refreshToken = await _tokenGenerator.GenerateRefreshToken(tenant.Id, card, card.MobileCredential.RefreshTokenId);

        card.MobileCredential.AccessTokenId = _tokenGenerator.GenerateId();
        card.MobileCredential.LastAccessGeneration = DateTime.UtcNow;
        var accessToken = await _tokenGenerator.GenerateAccessToken(tenant.Id, card, card.MobileCredential.AccessTokenId);

        await db.SaveChangesAsync();

        return Ok(new { refreshToken, accessToken });
    }

    [Authorize(AuthenticationSchemes = "user-refresh")]
    [HttpPost("/api/Mobile/Refresh")]
    [IgnoreLicenseRequestFilter]
    public async Task<IActionResult> GenerateRefreshToken()
    {
        var tenant = await GetTenant();
        var db = await GetDb();
        var card = await GetUserCard(db);
        if (card == null)
            return Unauthorized();

        // Only the refresh token id and its timestamp change here; AccessTokenId keeps its
        // previous value.
        card.MobileCredential.RefreshTokenId = _tokenGenerator.GenerateId();
        card.MobileCredential.LastRefreshGeneration = DateTime.UtcNow;
        var refreshToken = await _tokenGenerator.GenerateRefreshToken(tenant.Id, card, card.MobileCredential.RefreshTokenId);

        await db.SaveChangesAsync();

        return Ok(new { refreshToken });
    }
}

/// <summary>
/// Body of the registration request: RegistrationToken must match a pending key, and the other
/// three values are copied onto the mobile credential.
/// </summary>
public class RegisterDevice
{
    public string RegistrationToken { get; set; }
    public string DeviceId { get; set; }
    public string DeviceType { get; set; }
    public string Language { get; set; }
}
