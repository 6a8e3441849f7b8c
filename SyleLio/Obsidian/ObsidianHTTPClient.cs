/*
 * Talks JSON over HTTP to the portal server on behalf of this server: linking the server, adding
 * tenants to the link, switching it to multitenant mode and listing linked tenants. SendJSONAsync
 * sends every request, building the URL from PortalAddress, attaching an optional bearer token and
 * turning failures into HttpRequestException. Credentials are layered: LinkServer stores a refresh
 * token through LinkCredentialStore, GetRefreshToken reuses or renews it, and GetAccessToken
 * trades it for an access token cached in _accessToken and _accessTokenExpiry. Authenticated calls
 * therefore depend on a successful LinkServer and an existing key file.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Licensing;
using ProtectorNet.Lang;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Obsidian.API.HTTP;
using ProtectorNet.Security;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Threading.Tasks;

namespace ProtectorNet.Obsidian
{
    public class ObsidianHTTPClient
    {
        private readonly ILogger<ObsidianHTTPClient> _logger;
        private readonly ProtectorNet.CommonActors.IVendorFeatures _vendorFeatures;
        private readonly ProtectorNet.CommonActors.IMultiTenantConfigurationManager _multiTenantConfigManager;
        private readonly ProtectorNet.Licensing.IServerIdentifier _serverIdentifier;
        private readonly ProtectorNet.Licensing.ILicenseManager _licenseManager;
        private readonly ProtectorNet.Licensing.ILicenseDirector _licenseDirector;
        private readonly ProtectorNet.MultiTenant.Database.ITenantDatabaseLocator _dbLocator;
        private readonly LinkCredentialStore _linkKeystore;
        private readonly ObsidianConfig _config;
        private readonly HttpClient _httpClient;
        /// <summary>
        /// Shared by GetAccessToken and LinkServer; a null expiry makes the next GetAccessToken
        /// request a new token.
        /// </summary>
        private string _accessToken;
        private DateTime? _accessTokenExpiry;

        /// <summary>
        /// A null or empty OverridePortalAddress falls back to the vendor's portal server; the
        /// value is read on each request rather than fixed at construction.
        /// </summary>
        public string PortalAddress => string.IsNullOrEmpty(_config.OverridePortalAddress) ? _vendorFeatures.ObsidianPortalServer : _config.OverridePortalAddress;

        public ObsidianHTTPClient(ILogger<ObsidianHTTPClient> logger,
                                 ObsidianConfig config,
                                 ProtectorNet.CommonActors.IVendorFeatures vendorFeatures,
                                 IMultiTenantConfigurationManager multiTenantConfigurationManager,
                                 IServerIdentifier serverIdentifier,
                                 ProtectorNet.Licensing.ILicenseDirector licenseDirector,
                                 ITenantDatabaseLocator dbLocator,
                                 LinkCredentialStore linkKeystore)
        {
            _logger = logger;
            _config = config;
            _vendorFeatures = vendorFeatures;
            _multiTenantConfigManager = multiTenantConfigurationManager;
            _serverIdentifier = serverIdentifier;
            _licenseDirector = licenseDirector;
            _dbLocator = dbLocator;
            _linkKeystore = linkKeystore;

            HttpClientHandler handler;
            // Both handlers turn off the proxy; the branches differ only in whether a certificate
            // callback is installed, which happens when either override address is set.
            if (string.IsNullOrEmpty(_config.OverrideAuthAddress) && string.IsNullOrEmpty(_config.OverridePortalAddress))
            {
                handler = new HttpClientHandler();
                handler.UseProxy = false;
            }
            else // If debug override address, accept its certificate only when it passes validation
            {
                handler = new HttpClientHandler();

                // Accepts a certificate only when sslPolicyErrors is None, so a self-signed or
                // name-mismatched certificate on the override host makes the request fail.
                handler.ServerCertificateCustomValidationCallback = (sender, cert, chain, sslPolicyErrors) =>
                {
                    return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
                };

                handler.UseProxy = false;
            }
            // One HttpClient is created per instance and reused for every request, with JSON as
            // the accepted response type.
            _httpClient = new HttpClient(handler);

            _httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        }

        /// <summary>
        /// Gets an access token for the Portal. This will be used for all subsequent requests.
        /// </summary>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        /// <exception cref="HttpRequestException"></exception>
        public async Task<string> GetAccessToken()
        {
            // The refresh token is fetched before the cache check, so every call may renew and
            // save it even while the cached access token is still good; when the server is
            // unlinked the null token means Auth/Access is sent with no Authorization header.
            var refreshToken = await GetRefreshToken();
            // The cached token is reused only while it has more than 10 seconds left: a token
            // valid until 12:00:30 is returned at 12:00:15 but renewed at 12:00:25.
            if (_accessTokenExpiry != null && DateTime.UtcNow.AddSeconds(10) < _accessTokenExpiry)
            {
                return _accessToken;
            }
            var response = await SendJSONAsync<AuthenticateResponse>("Auth/Access", HttpMethod.Post, null, refreshToken);
            if (response == null)
                throw new Exception("No response to authentication request");

            _accessToken = response.Token;
            // ValidTo reads the JWT's exp claim as UTC, matching the UtcNow comparison above.
            _accessTokenExpiry = new System.IdentityModel.Tokens.Jwt.JwtSecurityToken(response.Token).ValidTo;

            return _accessToken;
        }

        /// <summary>
        /// Gets the refresh token, requests a new one if it's expired or about to expire.
        /// </summary>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        /// <exception cref="HttpRequestException"></exception>
        public async Task<string> GetRefreshToken()
        {
            // Check disk for existing refresh token that isn't expired
            var linkCreds = await _linkKeystore.Load();
            // Returns null rather than throwing when the server is not linked.
            if (linkCreds == null)
                return null;
            var refreshExpiry = new System.IdentityModel.Tokens.Jwt.JwtSecurityToken(linkCreds.RefreshToken).ValidTo;
            // A refresh token is reused while it stays valid for more than one month; one expiring
            // sooner, or already expired, is sent to Auth/Refresh and replaced.
            if (DateTime.UtcNow.AddMonths(1) < refreshExpiry)
                return linkCreds.RefreshToken; // Use existing refresh token

            // Otherwise get a new one
            var response = await SendJSONAsync<AuthenticateResponse>("Auth/Refresh", HttpMethod.Post, null, linkCreds.RefreshToken);
            if (response == null)
                throw new Exception("No response to authentication request");

            // Save creds to disk for next time
            await _linkKeystore.Save(new LinkCredentials
            {
                LinkedServerId = linkCreds.LinkedServerId,
                RefreshToken = response.Token
            });

            // Saving the new token also updated the store's cache and raised its CredentialUpdate
            // event.
            return response.Token;
        }

        public async Task<bool> IsLinked()
        {
            // True when the key file exists with non-empty content; the first call may decrypt the
            // file.
            return null != await _linkKeystore.Load();
        }

        /// <summary>
        /// Links server against a Link Key
        /// Only works if we haven't already linked against this server.
        /// </summary>
        /// <param name="linkKey">Generated from link UI</param>
        /// <returns></returns>
        /// <exception cref="HttpRequestException">If already linked</exception>
        public async Task<ServerLinkResponse> LinkServer(string linkKey)
        {
            if (await IsLinked())
                throw new HttpRequestException("Server already linked");

            // The request carries the link key plus facts about this install: tenancy mode, OEM
            // partner, product name, entry assembly version and an encrypted server identity.
            var req = new ServerLinkRequest
            {
                LinkKey = linkKey,
                MultiTenant = _multiTenantConfigManager.MultiTenantMode,
                OEMPartner = _vendorFeatures.OEMPartner,
                SoftwareType = Vendor.ProductName,
                SoftwareVersion = new AssemblyName(Assembly.GetEntryAssembly().FullName).Version.ToString(),
                EncryptedIdentifier = _serverIdentifier.GetEncryptedIdentity("SERVER_IDENTITY_KEY_PLACEHOLDER", "SERVER_IDENTITY_SALT_PLACEHOLDER"),
                Tenants = new List<TenantRequest>()
            };

            var tenants = _multiTenantConfigManager.GetEnabledTenants();
            // Tenants whose database cannot be located or that have no customer row are skipped
            // rather than failing the whole link; only the first customer of each database is
            // sent.
            foreach (var tenant in tenants)
            {
                var db = await _dbLocator.LocateDatabase(tenant.Id);
                if (db == null)
                    continue;
                Customer customer = await db.Customers.FirstOrDefaultAsync();
                if(customer == null)
                {
                    continue;
                }
                var license = await _licenseDirector.GetLicense(tenant.Id, customer, true);

                // SKey and RKey bytes are turned into text as ASCII and ADKey is decrypted before
                // sending; absent keys stay null.
                req.Tenants.Add(new TenantRequest
                {
                    TenantId = tenant.Id,
                    AccountNumber = license.AccountNumber,
                    Name = customer.Name,
                    SKey = customer.SKey != null ? Encoding.ASCII.GetString(customer.SKey) : null,
                    RKey = customer.RKey != null ? Encoding.ASCII.GetString(customer.RKey) : null,
                    ADKey = customer.ADKey != null ? RijndaelEncrypter.Decrypt(customer.ADKey) : null
                });
            }


            // No auth token is sent, since linking is how the first refresh token is obtained; a
            // failed response throws here before anything is saved.
            var linkResponse = await SendJSONAsync<ServerLinkResponse>("Link", HttpMethod.Post, req, null);
            _accessTokenExpiry = null; // an access token kept from an earlier link names that link's server
            // Storing these credentials makes IsLinked true, so a second LinkServer call throws.
            await _linkKeystore.Save(new LinkCredentials
            {
                LinkedServerId = linkResponse.Id,
                RefreshToken = linkResponse.RefreshToken
            });
            return linkResponse;
        }

        /// <summary>
        /// Update the Server from non-multitenant to mutitenant mode.
        /// tenantId will be the first tenant.
        /// </summary>
        /// <param name="tenantId"></param>
        /// <returns></returns>
        public async Task<ServerLinkResponse> UpdateToMultitenant(Guid tenantId)
        {
            // Returns null without calling the portal when the tenant is not enabled; otherwise
            // the tenant id itself is sent as the JSON body.
            var tenants = this._multiTenantConfigManager.GetEnabledTenants();
            var tenant = tenants.Where(t => t.Id == tenantId).FirstOrDefault();
            if (tenant == null)
                return null;

            return await SendJSONAsync<ServerLinkResponse>("Link/Multitenant", HttpMethod.Put, tenantId, await GetAccessToken());
        }

        /// <summary>
        /// Adds an authenricated tenant to the linked server.
        /// </summary>
        /// <param name="tenantId"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public async Task<ServerLinkResponse> AddTenant(Guid tenantId)
        {
            var tenants = _multiTenantConfigManager.GetEnabledTenants();
            var tenant = tenants.Where(t => t.Id == tenantId).FirstOrDefault();

            // A missing tenant, database or first customer returns null instead of throwing,
            // unlike a failed portal call.
            if (tenant == null)
                return null;

            var db = await _dbLocator.LocateDatabase(tenant.Id);
            if (db == null)
                return null;

            Customer customer = await db.Customers.FirstOrDefaultAsync();
            if (customer == null)
                return null;

            var license = await _licenseDirector.GetLicense(tenant.Id, customer, true);
            var request = new TenantRequest
            {
                TenantId = tenant.Id,
                AccountNumber = license.AccountNumber,
                Name = customer.Name,
                SKey = customer.SKey != null ? Encoding.ASCII.GetString(customer.SKey) : null,
                RKey = customer.RKey != null ? Encoding.ASCII.GetString(customer.RKey) : null,
                ADKey = customer.ADKey != null ? RijndaelEncrypter.Decrypt(customer.ADKey) : null
            };

            var response = await SendJSONAsync<ServerLinkResponse>("Link/Tenant", HttpMethod.Post, request, await GetAccessToken());
            // A response with Id 0 counts as a failure, the same as a null one.
            if (response == null || response.Id == 0)
                throw new Exception("Linked tenant could not be created.");
            return response;
        }

        public async Task<List<Guid>> LinkedTenants()
        {
            // GetAccessToken runs first, so an unlinked server or a failed token request surfaces
            // here.
            return await SendJSONAsync<List<Guid>>("Link/Tenants", HttpMethod.Get, null, await GetAccessToken());
        }

        /// <summary>
        /// Send JSON to an endpoint and parse the response.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="route"></param>
        /// <param name="method"></param>
        /// <param name="body"></param>
        /// <param name="authToken"></param>
        /// <returns></returns>
        /// <exception cref="HttpRequestException"></exception>
        public async Task<T> SendJSONAsync<T>(string route, HttpMethod method, object body = null, string authToken = null)
        {
            HttpContent content = null;
            // A string body is sent as-is, taken to be JSON already, while any other object is
            // serialized; a null body sends no content.
            if(body != null)
                if (body.GetType() != typeof(string))
                    content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
                else
                    content = new StringContent(body.ToString(), Encoding.UTF8, "application/json");

            // Add default base url
            if (route.First() != '/')
                route = $"/swApi/v1/{route}";

            // Routes not starting with a slash were prefixed above, so "Link/Tenant" becomes
            // PortalAddress followed by /swApi/v1/Link/Tenant; a route starting with '/' is
            // appended unchanged, and an empty route makes First() throw.
            var req = new HttpRequestMessage
            {
                Method = method,
                RequestUri = new Uri($"{PortalAddress}{route}"),
                Content = content
            };

            if(!string.IsNullOrEmpty(authToken))
                req.Headers.Authorization = new AuthenticationHeaderValue("Bearer", authToken);

            var sw = Stopwatch.StartNew();
            var response = await _httpClient.SendAsync(req);
            // The logged time is read before Stop and covers only the SendAsync call.
            _logger.LogDebug($"{method} {route} returned {response.StatusCode} after {sw.ElapsedMilliseconds}ms");
            sw.Stop();
            // The body is read before the status check so it can be logged and parsed for an error
            // message.
            string json = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
            {
                _logger.LogError("Obsidian HTTP request returned {StatusCode} with {json}", response.StatusCode, json);
                if (!string.IsNullOrEmpty(json))
                {
                    ObsidianErrorResponse errorRes = null;
                    // Malformed JSON is ignored here so the generic exception below is thrown
                    // instead.
                    try
                    {
                        errorRes = JsonConvert.DeserializeObject<ObsidianErrorResponse>(json); // Try to read error response
                    }
                    catch (JsonException)
                    {
                    }
                    // Any body that parses to an object throws with its Message, which is null
                    // when the body has no such field.
                    if (errorRes != null)
                        throw new HttpRequestException(errorRes.Message); // If succeeded, throw an exception contianing the error message
                }
                // This overload carries the status code for callers to inspect; the error-message
                // path above does not set it.
                throw new HttpRequestException($"Obsidian Server returned a {response.StatusCode} to {method} {route}", null, response.StatusCode); // Otherwise throw a default exception
            }
            // An empty or literal null body yields null for reference types, which is why callers
            // such as GetAccessToken check for null.
            return JsonConvert.DeserializeObject<T>(json);
        }

    }

    /// <summary>
    /// Shape of the portal's error body, of which SendJSONAsync reads only Message; Newtonsoft.Json
    /// honours the DataMember names, mapping the lowercase errors field onto Errors.
    /// </summary>
    [DataContract]
    public class ObsidianErrorResponse
    {
        [DataMember(Name = "ErrorCode")]
        public string ErrorCode { get; set; }
        [DataMember(Name = "Message")]
        public string Message { get; set; }
        [DataMember(Name = "errors")]
        public Dictionary<string, string> Errors { get; set; }
    }
}
