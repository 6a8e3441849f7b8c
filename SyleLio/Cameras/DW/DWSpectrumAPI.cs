/*
 * Talks to a DW Spectrum media server's REST interface for the DW Spectrum actions: a bearer token from
 * POST /rest/v1/login/sessions, shared by every instance for the same address and user until the server rejects it,
 * stream tickets, the camera's snapshot, its recorded periods and its PTZ presets. The request paths are the public
 * constants the actions append to the camera's ServiceUrl; {0} in them is the camera's id on the server (the
 * ThirdPartyCamera's SourceAddr, as the syncronizer stores it) and {1} a preset id. A request the server answers 401
 * drops the shared token and logs in again; each call is tried maxRetries more times before it gives up.
 */
using Newtonsoft.Json;
using ProtectorNet.Cameras.Abstract;
using ProtectorNet.Cameras.DW.DTOs;
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace ProtectorNet.Cameras.DW
{
    public class DWSpectrumAPI
    {
        public const string GetCloudCameraRecordingDatesAPiPath = "/ec2/recordedTimePeriods?cameraId={0}";
        public const string GetCameraRecordingDatesAPiPath = "/ec2/recordedTimePeriods?cameraId={0}";
        public const string GetCameraSnapshotApiPath = "/rest/v1/devices/{0}/image";
        public const string GoToPresetPath = "/rest/v1/devices/{0}/ptz/presets/{1}/activate";
        public const string AddPresetPath = "/rest/v1/devices/{0}/ptz/presets";
        public const string SetPresetPath = "/rest/v1/devices/{0}/ptz/presets";
        public const string RemovePresetPath = "/rest/v1/devices/{0}/ptz/presets/{1}";

        private static readonly HttpClient _http = new(new HttpClientHandler
        {
            ServerCertificateCustomValidationCallback = (message, certificate, chain, errors) => errors == System.Net.Security.SslPolicyErrors.None
        });

        /// <summary>The last token per server address and user, shared by every instance.</summary>
        private static readonly ConcurrentDictionary<string, string> _tokens = new();

        private readonly IThirdPartyCameraIntegrator _integrator;
        private readonly string _deviceId;

        public string AuthToken { get; private set; }

        public DWSpectrumAPI(IThirdPartyCameraIntegrator integrator)
        {
            _integrator = integrator;
        }

        public DWSpectrumAPI(IntegratedCamera camera) : this(camera.Integrator)
        {
            _deviceId = camera.Camera.SourceAddr;
        }

        /// <summary>The integrator's address, http:// when it names no scheme.</summary>
        public static string RootUri(IThirdPartyCameraIntegrator integrator)
            => (integrator.Address != null &&
                !integrator.Address.StartsWith("https://", StringComparison.OrdinalIgnoreCase) &&
                !integrator.Address.StartsWith("http://", StringComparison.OrdinalIgnoreCase) ? "http://" : "") + integrator.Address?.TrimEnd('/');

        private static string CacheKey(IThirdPartyCameraIntegrator integrator) => $"{RootUri(integrator)}|{integrator.Username}";

        /// <summary>
        /// Drops the shared token of this integrator, but only when it is the one that was rejected, so a token another
        /// instance has just renewed stays.
        /// </summary>
        public static void Invalidate(IThirdPartyCameraIntegrator integrator, string rejectedToken)
        {
            if (rejectedToken != null)
                _tokens.TryRemove(new System.Collections.Generic.KeyValuePair<string, string>(CacheKey(integrator), rejectedToken));
        }

        /// <summary>Takes the shared token, or logs in for a new one; false when the server refuses the credentials.</summary>
        public async Task<bool> Login()
        {
            if (_tokens.TryGetValue(CacheKey(_integrator), out var cached))
            {
                AuthToken = cached;
                return true;
            }

            var password = string.IsNullOrEmpty(_integrator.Password) ? "" : Encoding.UTF8.GetString(Convert.FromBase64String(_integrator.Password));
            var response = await _http.PostAsync(RootUri(_integrator) + "/rest/v1/login/sessions", Json(new CreateLoginSessionRequest
            {
                Username = _integrator.Username,
                Password = password,
                SetCookie = false
            }));
            if (!response.IsSuccessStatusCode)
                return false;

            var session = JsonConvert.DeserializeObject<CreateLoginSessionResponse>(await response.Content.ReadAsStringAsync());
            if (string.IsNullOrEmpty(session?.Token))
                return false;
            AuthToken = _tokens[CacheKey(_integrator)] = session.Token;
            return true;
        }

        /// <summary>A stream ticket for a browser; null when the server gives none.</summary>
        public async Task<CreateTicketResponse> CreateTicket()
        {
            try
            {
                var response = await Send(HttpMethod.Post, RootUri(_integrator) + "/rest/v1/login/tickets", null, 0);
                return JsonConvert.DeserializeObject<CreateTicketResponse>(await response.Content.ReadAsStringAsync());
            }
            catch (HttpRequestException)
            {
                return null;
            }
        }

        /// <summary>
        /// The camera's recorded periods from path, between startTime and endTime (Unix epoch milliseconds, 0 for no
        /// bound), optionally only those with motion in filter; null when no attempt is answered.
        /// </summary>
        public async Task<RecordedTimePeriodsResponse> RecordedTimePeriods(int profileId, int cameraId, long startTime, long endTime, string path,
            string filter, bool flat = false, int maxRetries = 3)
        {
            var url = string.Format(path, Uri.EscapeDataString(_deviceId ?? "")) +
                      (startTime > 0 ? $"&startTime={startTime}" : "") + (endTime > 0 ? $"&endTime={endTime}" : "") +
                      (filter != null ? $"&filter={Uri.EscapeDataString(filter)}" : "") + (flat ? "&flat=true" : "");
            try
            {
                var response = await Send(HttpMethod.Get, url, null, maxRetries);
                return JsonConvert.DeserializeObject<RecordedTimePeriodsResponse>(await response.Content.ReadAsStringAsync());
            }
            catch (HttpRequestException)
            {
                return null;
            }
        }

        /// <summary>
        /// The camera's picture from path, at time (its latest picture when null), the secondary stream's when
        /// secondaryStream is set, scaled to size ("WxH") when given; null when no attempt is answered with an image.
        /// </summary>
        public async Task<byte[]> GetSnapshotAsync(int? profileId, int cameraId, DateTime? time, bool secondaryStream, string size, string path,
            bool forAnalytics, int maxRetries = 3)
        {
            var query = "?format=jpg" + (time.HasValue ? $"&timestampMs={new DateTimeOffset(DateTime.SpecifyKind(time.Value, DateTimeKind.Utc)).ToUnixTimeMilliseconds()}" : "") +
                        (secondaryStream ? "&stream=secondary" : "") + (size != null ? $"&size={Uri.EscapeDataString(size)}" : "");
            try
            {
                var response = await Send(HttpMethod.Get, string.Format(path, Uri.EscapeDataString(_deviceId ?? "")) + query, null, maxRetries);
                var image = await response.Content.ReadAsByteArrayAsync();
                return image.Length > 0 ? image : null;
            }
            catch (HttpRequestException)
            {
                return null;
            }
        }

        /// <summary>Turns the camera to the preset; throws when the server refuses.</summary>
        public async Task GoToPreset(int? profileId, string presetToken, string path, int maxRetries = 3)
            => await Send(HttpMethod.Post, string.Format(path, Uri.EscapeDataString(_deviceId ?? ""), Uri.EscapeDataString(presetToken ?? "")), null, maxRetries);

        /// <summary>Stores the camera's position as a preset of that name; the preset's id. Throws when the server refuses.</summary>
        public async Task<string> AddPreset(int? profileId, string presetName, string path, int maxRetries = 3)
        {
            var response = await Send(HttpMethod.Post, string.Format(path, Uri.EscapeDataString(_deviceId ?? "")), new { name = presetName }, maxRetries);
            return JsonConvert.DeserializeObject<PresetResponse>(await response.Content.ReadAsStringAsync())?.Id;
        }

        /// <summary>Deletes the preset; throws when the server refuses.</summary>
        public async Task RemovePreset(int? profileId, string presetToken, string path, int maxRetries = 3)
            => await Send(HttpMethod.Delete, string.Format(path, Uri.EscapeDataString(_deviceId ?? ""), Uri.EscapeDataString(presetToken ?? "")), null, maxRetries);

        /// <summary>
        /// Sends the request with the bearer token (path relative to the integrator's address, or a whole URL), logging
        /// in first and again after a 401; tried 1 + maxRetries times. Throws HttpRequestException with the last status.
        /// </summary>
        private async Task<HttpResponseMessage> Send(HttpMethod method, string url, object body, int maxRetries)
        {
            if (!url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) && !url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                url = RootUri(_integrator) + url;

            HttpStatusCode? status = null;
            for (var attempt = 0; attempt <= maxRetries; attempt++)
            {
                if (!await Login())
                    throw new HttpRequestException("DW Spectrum refused the integrator's credentials", null, HttpStatusCode.Unauthorized);

                var request = new HttpRequestMessage(method, url) { Content = body != null ? Json(body) : null };
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", AuthToken);
                var response = await _http.SendAsync(request);
                if (response.IsSuccessStatusCode)
                    return response;

                status = response.StatusCode;
                if (status == HttpStatusCode.Unauthorized)
                    Invalidate(_integrator, AuthToken);
            }
            throw new HttpRequestException($"DW Spectrum answered {status} to {method} {url}", null, status);
        }

        private static StringContent Json(object body) => new(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
    }
}
