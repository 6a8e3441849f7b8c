/*
 * Issues HMAC-SHA256-signed JWTs for a tenant's customer. Access and refresh tokens share one
 * builder and differ only in audience, lifetime and claims. Both carry the entity id as "cid" and
 * the caller's token id as "tkid", and the refresh token adds "refresh" = "true". The signing key
 * is fetched from the key store for the given tenant and customer on every build.
 */
using Microsoft.Extensions.Logging;
using Microsoft.IdentityModel.Tokens;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Config.Abstract;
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

    /// <summary>
    /// The "N" format gives 32 hex digits with no hyphens or braces.
    /// </summary>
    public string GenerateId()
        => Guid.NewGuid().ToString("N");

    public async Task<string> GenerateAccessToken(Guid tenantId, ITokenEntity entity, string tokenId)
    {
        // The access token's audience is "user-access" and it expires one minute after issue.
        return await GenerateToken(tenantId, entity.CustomerId, _authOptions.Issuer, "user-access", TimeSpan.FromMinutes(1),
            new Claim("cid", entity.Id.ToString()),
            new Claim("tkid", tokenId));
    }

    public async Task<string> GenerateRefreshToken(Guid tenantId, ITokenEntity entity, string tokenId)
    {
        // 60 * 24 * 365 = 525600 minutes, so a 365-day year with no leap day.
        return await GenerateToken( tenantId, entity.CustomerId, _authOptions.Issuer, "refresh", TimeSpan.FromMinutes(60 * 24 * 365), //1 year
            new Claim("cid", entity.Id.ToString()),
            new Claim("refresh", "true"),
            new Claim("tkid", tokenId));
    }

    private async Task<string> GenerateToken(Guid tenantId, int customerId,  string issuer, string audience, TimeSpan expiry, params Claim[] claims)
    {
        var tokenHandler = new JwtSecurityTokenHandler();

        // The key is looked up here on each call rather than held in a field.
        var signingKey = await _signingKeyStore.GetSigningKey(tenantId, customerId);

        // The expiry is DateTime.UtcNow plus the given span, so a token's lifetime counts from the
        // moment it is built.
        var token = tokenHandler.CreateToken(new SecurityTokenDescriptor
        {
            Subject = new ClaimsIdentity(claims),
            Audience = audience,
            Issuer = issuer,
            Expires = DateTime.UtcNow.Add(expiry),
            SigningCredentials = new SigningCredentials(signingKey, SecurityAlgorithms.HmacSha256Signature)
        });

        return tokenHandler.WriteToken(token);
    }
}
