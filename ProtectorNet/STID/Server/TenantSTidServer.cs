/*
 * Wraps the card vendor's REST API for many tenants, each with its own credentials read from that
 * tenant's database. Every public operation goes through ApiCall, which first gets the tenant's
 * TenantStidToken from GetSTidAuthToken. That token decides how the request authenticates: a plain
 * API key is appended to the query string, while a key containing "::" is exchanged through
 * Authenticate for a bearer JWT that is reused until shortly before it expires. Credits, sites and
 * reader configurations are cached per tenant, and operations that change cards flush the cached
 * credit count.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using ProtectorNet.STID.Server.DTO;
using ProtectorNet.Db;
using ProtectorNet.CacheTools;
using ProtectorNet.MultiTenant.Database;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace ProtectorNet.STID.Server;

public class TenantSTidServer {
    private readonly ILogger<TenantSTidServer> _logger;
    private readonly ITenantDatabaseLocator _dbLocator;
    private readonly ITenantCacheClient _cacheManager;
    private readonly STidOptions _options;

    /// <summary>
    /// Builds one cache key per site, so each site's reader list is cached separately; site 42
    /// gives "StidReaderConfig::42".
    /// </summary>
    private Func<long,string> READER_CFG_KEY => e => $"StidReaderConfig::{e}";
    private readonly string AVAILABLE_CREDITS_KEY = "StidCredits";
    private readonly string SITES_KEY = "StidSites";

    /// <summary>
    /// Holds one token record per tenant for the lifetime of this instance, shared by all
    /// concurrent calls for that tenant.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, TenantStidToken> _tokens = new();

    public TenantSTidServer(ILogger<TenantSTidServer> logger, ITenantDatabaseLocator dbLocator, ITenantCacheClient cacheClient, STidOptions options) {
        _logger        = logger;
        _dbLocator     = dbLocator;
        _cacheManager  = cacheClient;
        _options       = options;
    }

    public async Task<List<VirtualCardResponse>> GetVirtualCards(Guid tenantId, long siteId) {
        return await ApiCall<List<VirtualCardResponse>>(tenantId, $"GetVirtualCardListV2/?siteId={siteId}");
    }

    public async Task<VirtualCardResponse> GetVirtualCard(Guid tenantId, long siteId, long cardId) {
        return await ApiCall<VirtualCardResponse>(tenantId, $"GetVirtualCardDetailV2/?siteId={siteId}&vcardId={cardId}");
    }

    public async Task<STIDResponseMessage> AddVirtualCard(Guid tenantId, VirtualCardDetail card) {
        var res = await ApiCall<STIDResponseMessage>(tenantId, "AddVirtualCardV2", HttpMethod.Post, card);
        // Clears the cached credit count so the next GetAvailableCredits call asks the API again
        // instead of returning the count from before the add.
        _cacheManager.Flush(tenantId, AVAILABLE_CREDITS_KEY);
        return res;
    }

    public async Task<STIDResponseMessage> EditVirtualCard(Guid tenantId, VirtualCardDetail card) {
        return  await ApiCall<STIDResponseMessage>(tenantId, "EditVirtualCardV2", HttpMethod.Put, card);
    }

    /// <summary>
    /// The params array lets callers revoke one card or many in a single request body together with
    /// the site id.
    /// </summary>
    public async Task<STIDResponse> RevokeVirtualCard(Guid tenantId, long siteId, params long[] cardIds) {
        var res = await ApiCall<STIDResponse>(tenantId, "RevokeVirtualCardV1", HttpMethod.Post, new VirtualCardAccess { SiteId = siteId, Ids = cardIds });
        _cacheManager.Flush(tenantId, AVAILABLE_CREDITS_KEY);
        return res;
    }

    public async Task<STIDResponse> DeleteVirtualCard(Guid tenantId, long siteId, params long[] cardIds) {
        var res = await ApiCall<STIDResponse>(tenantId, "DeleteVirtualCardV1", HttpMethod.Delete, new VirtualCardAccess { SiteId = siteId, Ids = cardIds });
        _cacheManager.Flush(tenantId, AVAILABLE_CREDITS_KEY);
        return res;
    }

    public async Task<STIDResponse> SendVirtualCard(Guid tenantId, long siteId, params long[] cardIds) {
        return await ApiCall<STIDResponse>(tenantId, "SendVirtualCardV1", HttpMethod.Post, new VirtualCardAccess { SiteId = siteId, Ids = cardIds });
    }

    /// <summary>
    /// Only changes a tenant whose token is already loaded; otherwise the next call reads the key
    /// from the database anyway. Clearing Expiry makes an OAuth key re-authenticate on its next use
    /// instead of reusing the old JWT.
    /// </summary>
    public void UpdateCredentials(Guid tenantId, string newVal) {
        if (!_tokens.TryGetValue(tenantId, out TenantStidToken? token)) return;
        token.Semaphore.Wait();
        try {
            token.APIKey = newVal;
            token.IsOAuth = !string.IsNullOrEmpty(newVal) && newVal.Contains("::");
            token.Expiry = null;
        } finally {
            token.Semaphore.Release();
        }
    }

    /// <summary>
    /// Sends one request and returns the deserialized JSON body. Without a method it sends a GET,
    /// and a body is sent only when one is given.
    /// </summary>
    private async Task<TResponse> ApiCall<TResponse>(Guid tenantId, string route, HttpMethod? method = null, object? body = null) {
        var token   = await GetSTidAuthToken(tenantId);
        using HttpClient http = new HttpClient();
        http.Timeout = TimeSpan.FromSeconds(30);
        http.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        var url = route;
        // Guarantees a single slash between the base address and the route: "GetSiteListV1"
        // becomes "/GetSiteListV1".
        if (url.First() != '/') url = "/" + url;
        if(token.IsOAuth)
            http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token.Token);
        else {
            // Key-based tenants carry the key as a query parameter, joined with '&' when the route
            // already has one: "/GetVirtualCardListV2/?siteId=5" becomes
            // "...?siteId=5&accessToken=KEY".
            if (url.Contains("?")) url += "&accessToken="+token.APIKey;
            else url += "?accessToken=" + token.APIKey;
        }

        HttpContent? content = null;
        // A string body is taken to be JSON already and is sent unchanged; any other object is
        // serialized with Newtonsoft.
        if (body != null) 
            if (body.GetType() != typeof(string))
                content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            else 
                content = new StringContent(body.ToString()!, Encoding.UTF8, "application/json");

        // The base address depends on the auth mode, so OAuth and key-based tenants reach
        // different hosts.
        var response = await http.SendAsync(new HttpRequestMessage {
            Method = method ?? HttpMethod.Get,
            RequestUri = new Uri(token.IsOAuth ? _options.OAuthAPIAddress + url : _options.APIAddress + url),
            Content = content
        });

        // A non-200 status whose number parses as a StidErrorCode is logged and turned into an
        // STidException carrying that code.
        if (response.StatusCode != HttpStatusCode.OK && Enum.TryParse(((int)response.StatusCode).ToString(), out StidErrorCode errCode)) {
            _logger.LogWarning("Tenant {tenantId} Executed STid API Call {route} - {StatusCode}", tenantId, route, errCode);
            throw new STidException(route, tenantId, errCode);
        }

        _logger.LogDebug("Tenant {tenantId} Executed STid API Call {route} - {StatusCode}", tenantId, route, response.StatusCode);
        return JsonConvert.DeserializeObject<TResponse>(await response.Content.ReadAsStringAsync())!;
    }

    /// <summary>
    /// Returns the tenant's token, ready to use. The per-token semaphore lets only one caller at a
    /// time load credentials or re-authenticate, so concurrent requests share one JWT rather than
    /// each fetching its own.
    /// </summary>
    private async Task<TenantStidToken> GetSTidAuthToken(Guid tenantId) {
        // Get or Create Token object
        TenantStidToken token = _tokens.GetOrAdd(tenantId, e => new TenantStidToken { TenantId = e });

        // Wait to be the only process executing on this token
        await token.Semaphore.WaitAsync();

        try {
            // Fetch DB Credentials if not loaded already
            if (string.IsNullOrEmpty(token.APIKey)) {
                token.APIKey = await GetCredentials(tenantId);
                // Credentials containing "::" are OAuth client credentials; anything else is
                // treated as a plain API key.
                token.IsOAuth = token.APIKey.Contains("::");
            }

            // If not OAuth, no token is used, only API Key on each call
            if (!token.IsOAuth) return token;

            // Return stored token as it hasn't expired yet
            if (token.Expiry != null && token.Expiry > DateTime.UtcNow)
                return token;

            // Create new JWT and cache it
            var newToken = await Authenticate(token);
            token.Token = newToken.AccessToken;
            // Expires the JWT 60 seconds early so a request never starts with a token about to
            // lapse: an ExpiresIn of 3600 is reused for 3540 seconds.
            token.Expiry = DateTime.UtcNow.AddSeconds(newToken.ExpiresIn - 60);
            return token;
        } finally {
            // Free the token for next waiting process
            token.Semaphore.Release();
        }
    }

    /// <summary>
    /// Reads the key from the first customer row of the tenant's database, and throws if there is
    /// no row or the key is empty.
    /// </summary>
    private async Task<string> GetCredentials(Guid tenantId) {
        using var db = await _dbLocator.LocateDatabase(tenantId);
        var customer = await db.Customers.FirstOrDefaultAsync();
        if(customer == null) throw new Exception("No customer record found for tenant "+tenantId);
        if(string.IsNullOrEmpty(customer.StidAccessToken)) throw new Exception("No STid Access Token configured for tenant "+tenantId);
        return customer.StidAccessToken;
    }

    /// <summary>
    /// Exchanges the OAuth credentials for a JWT with a client_credentials grant. The "id::secret"
    /// key becomes "id:secret", which is Base64-encoded into the Basic header.
    /// </summary>
    private async Task<OAuthTokenResponse> Authenticate(TenantStidToken token) {
        using var http = new HttpClient();

        // Set BasicAuth credentials with nonce as user:password
        string basicAuth = Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(token.APIKey!.Replace("::", ":")));
        http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", basicAuth);

        // Make API Call
        var res = await http.PostAsync(_options.OAuthTokenAddress, new FormUrlEncodedContent(new Dictionary<string,string>
        {
            {"grant_type", "client_credentials"},
            {"scope", "global"}
        }));
        var responseData = await res.Content.ReadAsStringAsync();
        if (!res.IsSuccessStatusCode) {
            // A 400 is logged with the server's error description and replaced by a message
            // telling the user to check the configured token.
            if (res.StatusCode == HttpStatusCode.BadRequest) {
                var errRes = JsonConvert.DeserializeObject<OAuthTokenErrorResponse>(responseData);
                _logger.LogError($"Failed to retrieve STid Access Token for Tenant {token.TenantId}: {errRes.ErrorDescription ?? errRes.Error}");
                throw new Exception("Failed to authenticate to STid Portal. Please verify that Access Token in System Settings is correct.");
            }

            // Any other failure status throws an HttpRequestException from here.
            res.EnsureSuccessStatusCode();
        }

        var tokenRes = JsonConvert.DeserializeObject<OAuthTokenResponse>(responseData);
        if (tokenRes == null || string.IsNullOrEmpty(tokenRes.AccessToken))
            throw new Exception($"Failed to retrieve STid Access Token for Tenant {token.TenantId}: Failed to deserialize or no token returned");

        // The logged expiry is in local time and ignores the 60-second margin, so it differs from
        // the UTC Expiry that is stored.
        _logger.LogDebug("Tenant {tenant} Authenticated to the STid Portal. JWT Token Expiry: {expiry}", token.TenantId, DateTime.Now.AddSeconds(tokenRes.ExpiresIn));
        return tokenRes;
    }

    /// <summary>
    /// Per-tenant authentication state. APIKey and IsOAuth come from the database, while Token and
    /// Expiry are filled only for OAuth tenants; the semaphore starts with one slot, so it acts as
    /// a lock.
    /// </summary>
    internal class TenantStidToken {
        public Guid TenantId { get; set; }
        public string? APIKey { get; set; }
        public bool IsOAuth { get; set; }
        public string? Token { get; set; }
        public DateTime? Expiry { get; set; }
        public SemaphoreSlim Semaphore { get; set; } = new SemaphoreSlim(1);
    }

    /// <summary>
    /// Returns the cached count unless forceRefresh is set; a fresh value is cached for the
    /// configured CacheExpiry.
    /// </summary>
    public async Task<long> GetAvailableCredits(Guid tenantId, bool forceRefresh = false) {
        if (!forceRefresh && _cacheManager.TryGet(tenantId, AVAILABLE_CREDITS_KEY, out long value)) return value;
        var res = await ApiCall<StidCreditsResponse>(tenantId, "GetReservedCreditsV2");
        _cacheManager.Set(tenantId,AVAILABLE_CREDITS_KEY, res.Credits, _options.CacheExpiry);
        return res.Credits;
    }

    public async Task<List<ReaderConfigurationResponse>> GetReaderConfigs(Guid tenantId, long siteId, bool forceRefresh = false) {
        // Caches per site through READER_CFG_KEY, so refreshing one site leaves the cached lists
        // of other sites untouched.
        if (!forceRefresh && _cacheManager.TryGet(tenantId, READER_CFG_KEY(siteId), out List<ReaderConfigurationResponse> listV)) return listV;
        var res = await ApiCall<List<ReaderConfigurationResponse>>(tenantId, $"GetReaderConfigurationListV1?siteId={siteId}");
        _cacheManager.Set(tenantId,READER_CFG_KEY(siteId), res, _options.CacheExpiry);
        return res;
    }

    public async Task<List<STIDSiteResponse>> GetSites(Guid tenantId, bool forceRefresh = false) {
        if (!forceRefresh && _cacheManager.TryGet(tenantId, SITES_KEY, out List<STIDSiteResponse> listV)) return listV;
        var res = await ApiCall<List<STIDSiteResponse>>(tenantId, "GetSiteListV1");
        _cacheManager.Set(tenantId, SITES_KEY, res, _options.CacheExpiry);
        return res;
    }
}
