/*
 * Issues signed JWTs for an entity of one customer within a tenant: a short-lived access token and
 * a long-lived refresh token. Both are built by GenerateToken with the same issuer, a "cid" claim
 * holding the entity id and a "tkid" claim holding the caller's token id. Each token is signed
 * with the key the key store returns for the tenant and customer pair.
 */
using Microsoft.Extensions.Logging;
using Microsoft.IdentityModel.Tokens;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Config.Abstract;
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Threading.Tasks;

namespace ProtectorNet.Auth.Jwt;

public class TokenGenerator : ITokenGenerator
{
    private readonly ILogger<TokenGenerator> _logger;
    private readonly ISigningKeyStore _signingKeyStore;
    private readonly AuthOptions _authOptions;

    public TokenGenerator(ILogger<TokenGenerator> logger, AuthOptions authOptions, ISigningKeyStore signingKeyStore)
    {
        _logger = logger;
        _signingKeyStore = signingKeyStore;
        _authOptions = authOptions;
    }

    public string GenerateId()
    {
        // The "N" format gives 32 lowercase hex digits without hyphens.
        return Guid.NewGuid().ToString("N");
    }

    public async Task<string> GenerateAccessToken(Guid tenantId, ITokenEntity entity, string tokenId)
    {
        // Access tokens use the "user-access" audience and expire one minute after issue.
        var token = await GenerateToken(
            tenantId,
            entity.CustomerId,
            _authOptions.Issuer,
            $"user-access",
            TimeSpan.FromMinutes(1),
            new Claim("cid", entity.Id.ToString()),
            new Claim("tkid", tokenId)
        );
        return token;
    }

    public async Task<string> GenerateRefreshToken(Guid tenantId, ITokenEntity entity, string tokenId)
    {
        // Refresh tokens last 365 days and differ from access tokens by the "refresh" audience and
        // an extra refresh claim.
        var token = await GenerateToken(
            tenantId,
            entity.CustomerId,
            _authOptions.Issuer,
            "refresh",
            TimeSpan.FromDays(365),
            new Claim("cid", entity.Id.ToString()),
            new Claim("refresh", "true"),
            new Claim("tkid", tokenId)
        );
        return token;
    }

    private async Task<string> GenerateToken(Guid tenantId, int customerId, string issuer, string audience,
        TimeSpan expiry, params Claim[] claims)
    {
        var tokenHandler = new JwtSecurityTokenHandler();
        // The key is fetched on every call, so a key changed in the store applies to the next
        // token issued.
        var signingKey = await _signingKeyStore.GetSigningKey(tenantId, customerId);
        // Signing uses the XML-DSig identifier for HMAC-SHA256, a symmetric scheme, so the same
        // per-tenant, per-customer key both signs and verifies. Expiry is counted from UtcNow at
        // issue time.
        var token = tokenHandler.CreateToken(new SecurityTokenDescriptor
        {
            Subject = new ClaimsIdentity(claims),
            Audience = audience,
            Issuer = issuer,
            Expires = DateTime.UtcNow.Add(expiry),
            SigningCredentials =
                new SigningCredentials(signingKey, "http://www.w3.org/2001/04/xmldsig-more#hmac-sha256")
        });
        // WriteToken serialises the token into compact header.payload.signature form.
        return tokenHandler.WriteToken(token);
    }
}
