/*
 * The lock vendor's cloud account over HTTP: sites, their devices and operators, and firmware
 * information. Each call sends the caller's token (Base64 of "email:password") as Basic
 * authorization to the address in Engage:CloudAddress, and reads the JSON answer.
 */
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using ProtectorNet.Lockset.Schlage.Common;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using static ProtectorNet.Lockset.Schlage.Common.DTO.EngageCloudDataStructures;

namespace ProtectorNet.Locksets.Schlage.WebServer
{
    /// <summary>
    /// Every public method is a one-line wrapper. It picks an HTTP verb, a path relative to the
    /// base address and an optional request object, then hands them to Send, which does all the
    /// HTTP work and parsing.
    /// </summary>
    public class EngageCloudService : IEngageCloudService
    {
        /// <summary>
        /// One client is shared by every call on this instance. The token goes on each request
        /// rather than on the client's default headers, so calls with different tokens do not
        /// affect each other.
        /// </summary>
        private readonly HttpClient _client;

        public EngageCloudService(IConfiguration configuration)
        {
            _client = new HttpClient { BaseAddress = new Uri(configuration["Engage:CloudAddress"] ?? "http://127.0.0.1:11020/") };
        }

        public async Task<string> RegisterSite(string name, string authToken, string b64SiteKey) =>
            await Send<string>(HttpMethod.Post, "sites", authToken, new EngageSiteRegisterRequest { SiteName = name, Base64Key = b64SiteKey });

        /// <summary>
        /// Escaping keeps a reference as one path segment. For example, "a/b" is sent as "a%2Fb".
        /// </summary>
        public async Task<List<DeviceListResponse>> GetEngageDevices(string siteReference, string authToken) =>
            await Send<List<DeviceListResponse>>(HttpMethod.Get, $"sites/{Uri.EscapeDataString(siteReference)}/devices", authToken);

        /// <summary>
        /// The sites answer comes wrapped in an object, and only its Results list is returned. A
        /// body that parses to null makes the Results access throw.
        /// </summary>
        public async Task<List<SitesResponse>> GetEngageSites(string authToken) =>
            (await Send<GetSitesResponse>(HttpMethod.Get, "sites", authToken)).Results;

        /// <summary>
        /// The site reference appears twice, once escaped in the path and once unescaped in the
        /// body.
        /// </summary>
        public async Task<string> InviteToSite(string authToken, string operatorEmail, string role, string siteReference) =>
            await Send<string>(HttpMethod.Post, $"sites/{Uri.EscapeDataString(siteReference)}/operators", authToken,
                new EngageInviteSiteRequest { Email = operatorEmail, Role = role, SiteReference = siteReference });

        public async Task<List<GetOperatorsResponse>> GetSiteOperators(string authToken, string siteReference) =>
            await Send<List<GetOperatorsResponse>>(HttpMethod.Get, $"sites/{Uri.EscapeDataString(siteReference)}/operators", authToken);

        public async Task<string> EditEngageSiteName(string authToken, string siteReference, string newName) =>
            await Send<string>(HttpMethod.Put, $"sites/{Uri.EscapeDataString(siteReference)}", authToken, new EditEngageSiteNameRequest { Name = newName });

        /// <summary>
        /// The timestamp is passed through as given. This is the only edit whose answer is parsed
        /// into an object rather than returned as raw text.
        /// </summary>
        public async Task<EngageDeviceEditNameResponse> EditEngageDeviceName(string authToken, string siteReference, string newName, string deviceReference, string timestamp) =>
            await Send<EngageDeviceEditNameResponse>(HttpMethod.Put, $"sites/{Uri.EscapeDataString(siteReference)}/devices/{Uri.EscapeDataString(deviceReference)}", authToken,
                new EditEngageDeviceNameRequest { FriendlyName = newName, Timestamp = timestamp });

        public async Task<string> DeleteEngageSite(string authToken, string siteReference) =>
            await Send<string>(HttpMethod.Delete, $"sites/{Uri.EscapeDataString(siteReference)}", authToken);

        public async Task<string> DeleteEngageDevice(string authToken, string siteReference, string deviceReference) =>
            await Send<string>(HttpMethod.Delete, $"sites/{Uri.EscapeDataString(siteReference)}/devices/{Uri.EscapeDataString(deviceReference)}", authToken);

        public async Task<List<EngageFirmwareInfoResponse>> GetEngageFirmwareInfo(string authToken, string deviceType) =>
            await Send<List<EngageFirmwareInfoResponse>>(HttpMethod.Get, $"firmware/{Uri.EscapeDataString(deviceType)}", authToken);

        /// <summary>
        /// A refused call throws with the cloud's answer; a string answer is the body as sent.
        /// </summary>
        private async Task<T> Send<T>(HttpMethod method, string path, string authToken, object body = null)
        {
            // Disposing the request also disposes any content attached to it.
            using var request = new HttpRequestMessage(method, path);
            request.Headers.Authorization = new AuthenticationHeaderValue("Basic", authToken);
            // GET and DELETE calls pass no body, so those requests carry no content or content
            // type.
            if (body != null)
                request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            using var response = await _client.SendAsync(request);
            // The body is read before the status check so that the exception message can include
            // the cloud's answer.
            var content = await response.Content.ReadAsStringAsync();
            if (!response.IsSuccessStatusCode)
                throw new HttpRequestException($"Engage cloud {method} {path}: {(int)response.StatusCode} {content}");
            // The double cast through object is needed because a generic T cannot be cast from
            // string directly. Any other type is parsed as JSON by Newtonsoft.
            return typeof(T) == typeof(string) ? (T)(object)content : JsonConvert.DeserializeObject<T>(content);
        }
    }
}
