/*
 * Handles the OAuth authorization-code callback for an administrator login. It resolves the
 * tenant's auth config and the provider named in the route, then checks the returned state against
 * a nonce kept in the session. It exchanges the code for an ID token at the provider's token URL
 * and reads an identifier claim and an email claim from that token. It then finds the
 * administrator, links credentials on first use, resets login counters, builds the admin session,
 * records the login and redirects. Each rejected check in the callback returns NotFound, and
 * TokenRequest supplies the form field names for the token exchange.
 */
using Microsoft.AspNetCore.Mvc;
using System.IdentityModel.Tokens.Jwt;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.WebServices;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Microsoft.IdentityModel.Tokens;
using System.Security.Claims;
using ProtectorNet.Auth.Abstract.Config;
using System.Net.Mime;
using System.Runtime.Serialization;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.AdminActivity;
using ProtectorNet.ACE.Server;
using ProtectorNet.Auth.Abstract;

namespace ProtectorNet.WebAPI.Controllers.AuthenticationService
{
    public class OAuthService : SydeRo
    {
        private readonly IAuthConfigManager _authConfigManager;
        private readonly ILogger<OAuthService> _logger;

        public OAuthService(IMultiTenantConfigurationManager multiTenantConfigurationManager, ITenantDatabaseLocator dbLocator, ILinkingManager linkingManager, IAdminActivityFactory adminActivityFactory, IPrivilegeCache privilegeCache, IAuthConfigManager authConfigManager, ILogger<OAuthService> logger) : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
        {
            _logger = logger;
            _authConfigManager = authConfigManager;
        }

        /// <summary>
        /// Lookups run in order: tenant config, provider, session nonce, token exchange, claims,
        /// then administrator; the first failing step ends the request.
        /// </summary>
        [HttpGet("/oauth/{providerId}")]
        public async Task<IActionResult> Callback([FromRoute] string providerId, [FromQuery] string code, [FromQuery] string state, [FromQuery] string error)
        {
            var tenant = await GetTenant();
            var dbContext = await GetDb();

            if (!_authConfigManager.TryGetConfig(tenant.Id, out var authConfig)) 
            {
                _logger.LogWarning("Attempt to perform OAuth callback but no auth config found for tenant {tenantId} from IP {requestIp}", tenant.Id, GetRequestIPAddress());
                return NotFound();
            }

            // Provider ids are matched case-insensitively, so a configured id "MyIdP" matches the
            // route value "myidp".
            var config = authConfig.OAuth.FirstOrDefault(e => e.Id.ToLowerInvariant() == providerId.ToLowerInvariant());

            if(config == null)
            {
                _logger.LogWarning("Attempt to perform OAuth callback for unknown provider '{provider}' from IP {requestIp}", providerId, GetRequestIPAddress());
                return NotFound();
            }

            if (!config.Enabled) 
            {
                _logger.LogWarning("Attempt to perform OAuth callback for disabled provider '{provider}' from IP {requestIp}", config.Name, GetRequestIPAddress());
                return NotFound();
            }

            // The session dictionary is keyed by the configured provider id rather than the route
            // text, so the nonce is still found when the route casing differs; a missing
            // dictionary, a missing key or a mismatched state all give NotFound.
            var nonces = HttpContext.Session.Get<Dictionary<string, string>>("oauth.nonce");
            if(nonces == null || !nonces.TryGetValue(config.Id, out string nonce) || nonce != state)
            {
                return NotFound();
            }
            
            JwtSecurityToken? token = null;

            // Any exception from the exchange, including the audience and lifetime checks, is
            // logged by its message only and becomes NotFound.
            try 
            {
                token = await GetJwtTokenAsync(config, code);
            }
            catch(Exception err) 
            {
                _logger.LogWarning("Failed to retrieve JWT token from '{provider}' from IP {requestIp}: {message}", config.Name, GetRequestIPAddress(), err.Message);     

                return NotFound();
            }

            // Claim types come from the provider config, and both the identifier and the email
            // must be present and non-empty.
            string? sub = token.Claims.FirstOrDefault(e => e.Type == config.IdentifierClaim)?.Value;
            string? email = token.Claims.FirstOrDefault(e => e.Type == config.EmailClaim)?.Value;

            if(string.IsNullOrEmpty(sub) || string.IsNullOrEmpty(email)) return NotFound();

            // The first lookup matches an already linked account by subject and provider id, so
            // the same subject under another provider does not match.
            Administrator? administrator = await dbContext.Administrators
            .Include(e => e.Customer)
            .Include(e => e.Credentials)
            .FilterSoftDeleted()
            .Where(e => e.AuthenticationMethod == (int)AuthenticationMethod.OAuth && e.Credentials != null && e.Credentials.Username == sub && e.Credentials.OAuthProvider == config.Id).FirstOrDefaultAsync();

            // The fallback matches an OAuth administrator by email who has no credentials yet,
            // which is the first login through any provider.
            if(administrator == null) administrator = await dbContext.Administrators
            .Include(e => e.Customer)
            .Include(e => e.Credentials)
            .FilterSoftDeleted()
            .Where(e => e.AuthenticationMethod == (int)AuthenticationMethod.OAuth && e.EmailAddress == email && e.Credentials == null).FirstOrDefaultAsync();

            if(administrator != null)
            {
                // The new credential links the administrator to this subject and provider, and it
                // is written by the SaveChangesAsync call below.
                if(administrator.Credentials == null) administrator.Credentials = new Credential(sub) { OAuthProvider = config.Id, LastUpdated = DateTime.UtcNow };
            }
            else
            {
                return NotFound();
            }

            // Name claims overwrite stored names only when they are present and non-empty.
            if(config.LoadMetadata)
            {
                string? firstName = token.Claims.FirstOrDefault(e => e.Type == config.FirstNameClaim)?.Value;
                if(!string.IsNullOrEmpty(firstName)) administrator.FirstName = firstName;

                string? lastName = token.Claims.FirstOrDefault(e => e.Type == config.LastNameClaim)?.Value;
                if(!string.IsNullOrEmpty(lastName)) administrator.LastName = lastName;
            }
            
            // We've been successful so reset the failed login counters
            administrator.LastLoginTime = DateTime.UtcNow;
            administrator.LoginAttempts = 0;
            administrator.LastLoginAttempt = null;

            // The session and the activity record use the same context, so one save persists the
            // login fields, any new credential and the activity together.
            await HttpContext.BuildAdminSession(dbContext, _privilegeCache, tenant.Id, administrator);
            _adminActivityFactory.Create(dbContext, administrator, ActivityType.Login, new string[] { config.Name });
            await dbContext.SaveChangesAsync();

            // Only scheme, host and port are kept; for an https redirect URI with a path and no
            // explicit port, the target becomes scheme, host and ":443".
            var postLoginRedirect = new Uri(config.RedirectURI);

            return Redirect($"{postLoginRedirect.Scheme}://{postLoginRedirect.Host}:{postLoginRedirect.Port}");
        }

        
        /// <summary>
        /// Posts the authorization code as a form to the provider's token URL, parses the returned
        /// ID token and checks its audience and lifetime before returning it.
        /// </summary>
        private async Task<JwtSecurityToken> GetJwtTokenAsync(OAuthConfig config, string code)
        {
            using var httpClient = new HttpClient();
            var tokenReq = new TokenRequest {
                Code = code,
                ClientId = config.ClientId,
                ClientSecret = config.ClientSecret,
                RedirectURI = config.RedirectURI,
                GrantType = "authorization_code"
            };
            // The JSON round trip turns TokenRequest into a dictionary keyed by its DataMember
            // names, such as "client_id", which become the form fields.
            using var requestContent = new FormUrlEncodedContent(JsonConvert.DeserializeObject<Dictionary<string, string>>(JsonConvert.SerializeObject(tokenReq)));
            using var httpResponse = await httpClient.PostAsync(config.TokenURL, requestContent);
            string response = await httpResponse.Content.ReadAsStringAsync();
            OAuthTokenResponse tokenResponse;
            try
            {
                tokenResponse = JsonConvert.DeserializeObject<OAuthTokenResponse>(response);
            }
            catch (Exception)
            {
                // The raw response body is put into the exception message, which the callback then
                // logs.
                throw new Exception("OAuth provider rejected token request: " + response);
            }

            var tokenHandler = new JwtSecurityTokenHandler();
            var token = (JwtSecurityToken)tokenHandler.ReadToken(tokenResponse.IdToken);

            // The token's audience list must include this provider's client id.
            if(!token.Audiences.Contains(config.ClientId)) throw new Exception("Incorrect audience provided in JWT token");

            // Lifetime is checked against the current UTC time, so a token that is not yet valid
            // is rejected as well as one past its expiry.
            if(token.ValidFrom > DateTime.UtcNow || token.ValidTo < DateTime.UtcNow) throw new Exception("JWT token provided has expired");

            return token;
        }

        
    }

    /// <summary>
    /// The DataMember names set the wire names used when the request is serialized for the token
    /// endpoint.
    /// </summary>
    [DataContract]
    public class TokenRequest
    {
        [DataMember(Name = "code")]
        public string? Code { get; set; }

        [DataMember(Name = "client_id")]
        public string? ClientId { get; set; }

        [DataMember(Name = "client_secret")]
        public string? ClientSecret { get; set; }

        [DataMember(Name = "redirect_uri")]
        public string? RedirectURI { get; set; }

        [DataMember(Name = "grant_type")]
        public string? GrantType { get; set; }
    }
}
