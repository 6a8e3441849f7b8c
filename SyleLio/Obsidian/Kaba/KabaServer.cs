/*
 * Wraps the lock vendor's cloud API behind the platform's own HTTP client. Each public method
 * builds a site-scoped route from the tenant ID and delegates to SendRequest. SendRequest prefixes
 * the route, fetches an access token for every call and folds any exception into a failed
 * KabaAPIResponse, so callers check IsSuccess instead of catching. GetSite keeps the last fetched
 * site in memory for five minutes. The two bulk permission calls receive raw JSON tokens and pass
 * them through ToPermissionResults, which turns either of two response shapes into one result per
 * device and credential pair.
 */
using System.Net.Http;
using System.Threading.Tasks;
using ProtectorNet.Kaba;
using ProtectorNet.Kaba.DTO.Credentials;
using ProtectorNet.Kaba.DTO.Sites;
using ProtectorNet.Kaba.DTO.Permissions;
using System;
using ProtectorNet.Kaba.Enums;
using ProtectorNet.Kaba.DTO.Devices;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using System.Linq;

namespace ProtectorNet.Obsidian.Kaba
{
    public class KabaServer : IKabaServer
    {
        /// <summary>
        /// Holds the last successfully fetched site and the UTC time it was stored; a null site
        /// means nothing is cached yet.
        /// </summary>
        private Tuple<KabaSite, DateTime> _siteInfoCache;
        private Guid _siteInfoTenantId;
        private readonly object _siteInfoLock = new object();
        private readonly ObsidianHTTPClient _httpClient;
        public KabaServer(ObsidianHTTPClient httpClient)
        {
            _httpClient = httpClient;
            // Seeding the cache with a null site makes the first GetSite call always go to the
            // server.
            _siteInfoCache = new Tuple<KabaSite, DateTime>(null, DateTime.UtcNow);
        }

        public async Task<KabaAPIResponse<AddOdysseyDeviceResponseEnum>> AddOdysseyDevice(Guid tenantId, string deviceId)
        {
            return await SendRequest<AddOdysseyDeviceResponseEnum>($"Site/{tenantId}/AccessDevices/{deviceId}", HttpMethod.Post);
        }

        public async Task<KabaAPIResponse<List<KabaPermissionResult>>> BulkDeleteCredentialPermissions(Guid tenantId, KabaBulkDeleteCredentials kabaBulkCredential)
        {
            // Kaba returns a flat JSON array of single errors (or an empty array on success)
            // instead of the type KabaPermissionResult requires.
            var response = await SendRequest<List<JToken>>($"Site/{tenantId}/Credential/Permission?detailed=true", HttpMethod.Delete, kabaBulkCredential);
            // Every credential in a bulk delete is paired with the request's single DeviceId.
            return ToPermissionResults(response, kabaBulkCredential.CredentialIds.Select(c => (kabaBulkCredential.DeviceId, c)));
        }

        public async Task<KabaAPIResponse<List<KabaPermissionResult>>> BulkAddCredentialPermission(Guid tenantId, KabaBulkCredential kabaBulkCredential)
        {
            // Kaba returns a flat JSON array of single errors (or an empty array on success)
            // instead of the type KabaPermissionResult requires.
            var response = await SendRequest<List<JToken>>($"Site/{tenantId}/Credential/Permission?detailed=true", HttpMethod.Post, kabaBulkCredential);
            // In a bulk add, each credential carries its own DeviceId.
            return ToPermissionResults(response, kabaBulkCredential.Credentials.Select(c => (c.DeviceId, c.CredentialId)));
        }

        public async Task<KabaAPIResponse<bool>> BulkPulseDoors(Guid tenantId, List<string> Doors)
        {
            return await SendRequest<bool>($"Site/{tenantId}/AccessDevices/PulseDoor", HttpMethod.Post, Doors);
        }

        public async Task<KabaAPIResponse<string>> CreateCredential(KabaFunctions credentialType, Guid tenantId, KabaCredentialRequest credentialRequest)
        {
            // This switch runs before SendRequest's try block, so an unsupported type throws
            // NotImplementedException to the caller instead of returning a failed response.
            var type = credentialType switch
            {
                KabaFunctions.RFID => "Rfid",
                KabaFunctions.MOBILE => "Mobile",
                KabaFunctions.CODE => "Code",
                _ => throw new NotImplementedException($"CreateCredential does not support {credentialType}"),
            };
            return await SendRequest<string>($"Site/{tenantId}/Credential/{type}", HttpMethod.Post, credentialRequest);
        }

        public async Task<KabaAPIResponse<string>> RefreshMobileToken(Guid tenantId, string customId)
        {
            return await SendRequest<string>($"Site/{tenantId}/Credential/Mobile/{customId}", HttpMethod.Post);
        }

        public async Task<KabaAPIResponse<bool>> DeleteCredential(Guid tenantId, string id)
        {
            return await SendRequest<bool>($"Site/{tenantId}/Credential/{id}", HttpMethod.Delete);
        }
        public async Task<KabaAPIResponse<bool>> DeleteDevice(Guid tenantId, string deviceId)
        {
            return await SendRequest<bool>($"Site/{tenantId}/AccessDevices/{deviceId}", HttpMethod.Delete);
        }
        public async Task<KabaAPIResponse<KabaDeviceList>> GetAccessDevicesPerSite(Guid tenantId)
        {
            return await SendRequest<KabaDeviceList>($"Site/{tenantId}/AccessDevices", HttpMethod.Get);
        }

        public async Task<KabaAPIResponse<KabaSite>> GetSite(Guid tenantId)
        {
            // A cached site younger than five minutes is returned without a request. For example,
            // if the site was cached at 10:00, a call at 10:04 is served from memory and a call at
            // 10:05 fetches again.
            Tuple<KabaSite, DateTime> cache;
            Guid cacheTenantId;
            lock (_siteInfoLock)
            {
                cache = _siteInfoCache;
                cacheTenantId = _siteInfoTenantId;
            }
            if (cache.Item1 is not null && cacheTenantId == tenantId)
            {
                var lastSentTIme = cache.Item2;
                var currentTime = DateTime.UtcNow;
                var span = currentTime.Subtract(lastSentTIme);
                if (span.TotalMinutes < 5d)
                {
                    return new KabaAPIResponse<KabaSite>() { IsSuccess = true, ResponseObject = cache.Item1 };
                }
            }
            var site = await SendRequest<KabaSite>($"Site/{tenantId}", HttpMethod.Get);
            // Only a successful fetch replaces the cache, so a failed request leaves the previous
            // site and timestamp in place.
            if (site.IsSuccess)
                lock (_siteInfoLock)
                {
                    _siteInfoCache = new Tuple<KabaSite, DateTime>(site.ResponseObject, DateTime.UtcNow);
                    _siteInfoTenantId = tenantId;
                }
            return site;
        }

        public async Task<KabaAPIResponse<bool>> UpdateDevice(Guid tenantId, KabaDeviceConfigurationUpdate config, string deviceId)
        {
            return await SendRequest<bool>($"Site/{tenantId}/AccessDevices/{deviceId}", HttpMethod.Put, config);
        }
        ///<summary>
        ///Retrives Device By Device PDI
        ///</summary>
        public async Task<KabaAPIResponse<KabaDevice>> GetAccessDevice(Guid tenantId, string deviceId)
        {
            return await SendRequest<KabaDevice>($"Site/{tenantId}/AccessDevice/{deviceId}", HttpMethod.Get);
        }


        private async Task<KabaAPIResponse<T>> SendRequest<T>(string route, HttpMethod method, object body = null)
        {
            try
            {
                // The token is awaited inside the try, so a failure to get it is caught here and
                // reported like any other error.
                var res = await _httpClient.SendJSONAsync<T>("Kaba/" + route, method, body, await _httpClient.GetAccessToken());
                return new KabaAPIResponse<T>() { IsSuccess = true, ResponseObject = res };
            }
            catch (Exception ex)
            {
                // Only the exception message is kept; the exception type and stack trace are
                // dropped.
                return new KabaAPIResponse<T>() { IsSuccess = false, ErrorMessage = ex.Message };
            }
        }

        internal static KabaAPIResponse<List<KabaPermissionResult>> ToPermissionResults(KabaAPIResponse<List<JToken>> response, IEnumerable<(string DeviceId, string CredentialId)> requested)
        {
            // A failed call is passed through with its error and a null ResponseObject.
            var r = new KabaAPIResponse<List<KabaPermissionResult>> { IsSuccess = response.IsSuccess, ErrorMessage = response.ErrorMessage };
            if (!response.IsSuccess)
                return r;
            // A null body is treated like an empty array.
            var items = response.ResponseObject ?? new List<JToken>();
            // All returns true for an empty array, so an empty success body lands in this branch
            // and marks every requested pair as successful.
            if (items.All(i => i.Type == JTokenType.String))
            {
                // Flat array of error strings; map each back to the device and credential it refers to.
                var errors = items.Select(i => i.Value<string>() ?? string.Empty).ToList();
                r.ResponseObject = requested.Select(reg =>
                {
                    // A pair fails when an error string contains both its credential ID and its
                    // device ID as substrings, and the first such string becomes its message. For
                    // example, a request for (D1, C1) and (D1, C2) with the errors ["C2 not on
                    // D1"] gives C1 succeeded and C2 failed.
                    var error = errors.FirstOrDefault(e => e.Contains(reg.CredentialId) && e.Contains(reg.DeviceId));
                    return new KabaPermissionResult { DeviceId = reg.DeviceId, CredentialId = reg.CredentialId, IsSuccess = error == null, ErrorMessage = error };
                }).ToList();
            }
            else
            {
                // Any non-string token switches to reading each item as a full
                // KabaPermissionResult. Items that deserialize to null are dropped, so this list
                // can be shorter than the request.
                r.ResponseObject = items.Select(i => i.ToObject<KabaPermissionResult>()).Where(r => r is not null).ToList();
            }
            return r;
        }
    }
}
