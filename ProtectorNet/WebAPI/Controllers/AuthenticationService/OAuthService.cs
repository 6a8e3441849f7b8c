/*
 * Handles the OAuth sign-in callback for a tenant. It checks the tenant's provider config and
 * matches the session nonce against the returned state, then swaps the authorization code for an
 * ID token. The token's claims are mapped to an existing OAuth administrator, who is then signed
 * in. GetJwtTokenAsync posts the code to the provider's token URL and checks the token's audience
 * and validity window, and Callback turns any exception from it into a 404. Matching tries the
 * stored subject and provider first, then links an uncredentialed OAuth administrator by email.
 * Everything is saved in one SaveChangesAsync before the redirect.
 */
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using ProtectorNet.ACE.Server;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth.Abstract.Config;
using ProtectorNet.CommonActors;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.WebServices;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net.Http;
using System.Security.Claims;

namespace ProtectorNet.WebAPI.Controllers.AuthenticationService
{
    public class OAuthService : SydeRo
    {
        private readonly ProtectorNet.Auth.Abstract.Config.IAuthConfigManager _authConfigManager;
        private readonly Microsoft.Extensions.Logging.ILogger<OAuthService> _logger;

        public OAuthService(
            IMultiTenantConfigurationManager multiTenantConfigurationManager,
            ITenantDatabaseLocator dbLocator,
            ILinkingManager linkingManager,
            IAdminActivityFactory adminActivityFactory,
            ProtectorNet.Auth.Abstract.IPrivilegeCache privilegeCache,
            ProtectorNet.Auth.Abstract.Config.IAuthConfigManager authConfigManager,
            Microsoft.Extensions.Logging.ILogger<OAuthService> logger)
            : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
        {
            _logger = logger;
            _authConfigManager = authConfigManager;
        }

        /// <summary>
        /// Each failed step throws. Callback catches every exception and answers 404, so these
        /// messages only reach the log.
        /// </summary>
        private async System.Threading.Tasks.Task<JwtSecurityToken> GetJwtTokenAsync(OAuthConfig config, string code)
        {
            using HttpClient httpClient = new HttpClient();
            // The fields use the authorization-code grant names, and the client secret travels in
            // the form body.
            var formContent = new FormUrlEncodedContent(new[]
            {
                new KeyValuePair<string, string>("code", code),
                new KeyValuePair<string, string>("client_id", config.ClientId),
                new KeyValuePair<string, string>("client_secret", config.ClientSecret),
                new KeyValuePair<string, string>("redirect_uri", config.RedirectURI),
                new KeyValuePair<string, string>("grant_type", "authorization_code"),
            });

            using var httpResponse = await httpClient.PostAsync(config.TokenURL, formContent);
            string response = await httpResponse.Content.ReadAsStringAsync();

            OAuthTokenResponse tokenResponse;
            try
            {
                tokenResponse = JsonConvert.DeserializeObject<OAuthTokenResponse>(response);
            }
            catch (Exception ex)
            {
                // A body that cannot be deserialized is put into the message, so the provider's
                // error text appears in the log.
                throw new Exception("OAuth provider rejected token request: " + response);
            }

            JwtSecurityTokenHandler tokenHandler = new JwtSecurityTokenHandler();
            JwtSecurityToken token = tokenHandler.ReadToken(tokenResponse.IdToken) as JwtSecurityToken;

            // Validate that the audience (aud) of the token matches the app’s client ID
            if (!token.Audiences.Contains(config.ClientId)) throw new Exception("Incorrect audience provided in JWT token");

            // Validate the token's validity period
            if (token.ValidFrom > DateTime.UtcNow || token.ValidTo < DateTime.UtcNow) throw new Exception("JWT token provided has expired");

            return token;
        }

        [HttpGet("/oauth/{providerId}")]
        public async System.Threading.Tasks.Task<Microsoft.AspNetCore.Mvc.IActionResult> Callback(
            [Microsoft.AspNetCore.Mvc.FromRoute] string providerId,
            [Microsoft.AspNetCore.Mvc.FromQuery] string code,
            [Microsoft.AspNetCore.Mvc.FromQuery] string state,
            [Microsoft.AspNetCore.Mvc.FromQuery] string error)
        {   
            TenantConfig tenant = await GetTenant();
            using (var db = await GetDb())
            {
                // Auth settings are held per tenant, so a tenant with none cannot resolve any
                // provider.
                if (!_authConfigManager.TryGetConfig(tenant.Id, out var authConfig))
                {
                    _logger.LogWarning("Attempt to perform OAuth callback but no auth config found for tenant {tenantId} from IP {requestIp}", tenant.Id, GetRequestIPAddress());
                    return NotFound();
                }

                string sub;
                string email;
           
                {
                    // Provider ids are compared case-insensitively, and the first matching entry
                    // wins.
                    var config = authConfig.OAuth.FirstOrDefault(e => e.Id.ToLowerInvariant() == providerId.ToLowerInvariant());
                    if (config == null)
                    {
                        _logger.LogWarning("Attempt to perform OAuth callback for unknown provider '{provider}' from IP {requestIp}", providerId, GetRequestIPAddress());
                        return NotFound();
                    }

                    if (!config.Enabled)
                    {
                        _logger.LogWarning("Attempt to perform OAuth callback for disabled provider '{provider}' from IP {requestIp}", config.Name, GetRequestIPAddress());
                        return NotFound();
                    }

                    // The nonce is looked up by the matched config's Id rather than the route
                    // value, so a differently cased route still finds it.
                    var nonces = HttpContext.Session.Get<Dictionary<string, string>>("oauth.nonce");
                    if (nonces == null || !nonces.TryGetValue(config.Id, out var nonceState) || nonceState != state)
                    {
                        // Nonce doesn't exist, or doesn't equal the submitted state. Either way it means there was probably a CSRF attempt...
                        return NotFound();
                    }

                    JwtSecurityToken token = null;

                    try
                    {
                        token = await GetJwtTokenAsync(config, code);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogWarning("Failed to retrieve JWT token from '{provider}' from IP {requestIp}: {message}", config.Name, GetRequestIPAddress(), ex.Message);
                        return NotFound();
                    }

                    sub = token.Claims.FirstOrDefault(e => e.Type == config.IdentifierClaim)?.Value;
                    email = token.Claims.FirstOrDefault(e => e.Type == config.EmailClaim)?.Value;
                    // This records whether the email came from the configured claim before the
                    // fallback below can fill it.
                    bool emailFromClaim = !string.IsNullOrEmpty(email);

                    // With preferred_username as a fallback, a token with no email claim can still
                    // log in an administrator who is already linked.
                    if (string.IsNullOrEmpty(email)) email = token.Claims.FirstOrDefault(e => e.Type == "preferred_username")?.Value;

                    if (string.IsNullOrEmpty(sub) || string.IsNullOrEmpty(email))
                    {
                        // Either email or sub were not returned
                        return NotFound();
                    }

                    // The subject is compared case-insensitively and the provider id exactly. The
                    // same subject from two providers therefore maps to different administrators.
                    var administrator = await db.Administrators
                        .Include(e => e.Customer)
                        .Include(e => e.Credentials)
                        .FilterSoftDeleted()
                        .Where(e =>
                            e.AuthenticationMethod == AuthenticationMethod.OAuth &&
                            e.Credentials != null &&
                            (
                                (e.Credentials.Username.ToLower() == sub.ToLower()) &&
                                (e.Credentials.OAuthProvider == config.Id)
                            )
                        )
                        .FirstOrDefaultAsync();

                    if (administrator == null)
                    {
                        // The email fallback, compared case-insensitively, considers only OAuth
                        // administrators that have no credential yet.
                        administrator = await db.Administrators
                            .Include(e => e.Customer)
                            .Include(e => e.Credentials)
                            .FilterSoftDeleted()
                            .Where(e =>
                                e.AuthenticationMethod == AuthenticationMethod.OAuth &&
                                (e.EmailAddress.ToLower() == email.ToLower()) &&
                                (e.Credentials == null)
                            )
                            .FirstOrDefaultAsync();

                        // Linking is refused when the email came only from preferred_username. An
                        // unlinked account can therefore be claimed only through the configured
                        // email claim.
                        if (administrator == null || !emailFromClaim)
                        {
                            // There is no existing account we can use with this email, user needs to create their own account
                            return NotFound();
                        }

                        // The new credential stores the subject and provider id, which is exactly
                        // what the first query matches next time. Later logins then no longer
                        // depend on the email.
                        administrator.Credentials = new Db.Credential(sub)
                        {
                            OAuthProvider = config.Id,
                            LastUpdated = DateTime.UtcNow
                        };
                    }

                    if (config.LoadMetadata)
                    {
                        string firstName = token.Claims.FirstOrDefault(e => e.Type == config.FirstNameClaim)?.Value;
                        if (!string.IsNullOrEmpty(firstName)) administrator.FirstName = firstName;

                        string lastName = token.Claims.FirstOrDefault(e => e.Type == config.LastNameClaim)?.Value;
                        if (!string.IsNullOrEmpty(lastName)) administrator.LastName = lastName;

                        // The full name claim is used only when both the first and last name
                        // claims are empty. For example, "Ada King Lovelace" gives FirstName "Ada"
                        // and LastName "King Lovelace". A single word sets only FirstName and
                        // leaves LastName as stored.
                        if (string.IsNullOrEmpty(firstName) && string.IsNullOrEmpty(lastName))
                        {
                            string name = token.Claims.FirstOrDefault(e => e.Type == "name")?.Value;
                            if (!string.IsNullOrEmpty(name))
                            {
                                var split = name.Split(' ');
                                if (split.Length == 1) administrator.FirstName = split[0];
                                else if (split.Length == 2)
                                {
                                    administrator.FirstName = split[0];
                                    administrator.LastName = split[1];
                                }
                                else if (split.Length > 2) 
                                {
                                    administrator.FirstName = split[0];
                                    administrator.LastName = string.Join(" ", split.Skip(1));
                                }
                            }
                        }
                    }

                    // A successful login clears the failed-attempt counters.
                    administrator.LastLoginTime = DateTime.UtcNow;
                    administrator.LoginAttempts = 0;
                    administrator.LastLoginAttempt = null;

                    // The session is built and the activity recorded before SaveChangesAsync. The
                    // credential link, the counter reset and the activity entry are therefore
                    // written in one save.
                    await HttpContext.BuildAdminSession(db, _privilegeCache, tenant.Id, administrator);

                    _adminActivityFactory.Create(db, administrator, ActivityType.LoginWithOAuth, config.Name);

                    await db.SaveChangesAsync();

                    var uri = new Uri(config.RedirectURI);

                    // Only the scheme, host and port are kept, and the port is always written. An
                    // https RedirectURI with a path and no port therefore redirects to its host on
                    // port 443, without the path.
                    return Redirect($"{uri.Scheme}://{uri.Host}:{uri.Port}");
                }
            }
        }
    }
}
