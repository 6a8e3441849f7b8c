/*
 * Talks to the video server over HTTP, carrying a session token in a custom header and sharing
 * tokens across instances. Instances with the same address and credentials share one cache entry,
 * keyed by a SHA-256 hash, and one login gate, so only one of them logs in at a time. Every
 * request goes through Send, which on a 401 drops the shared token, logs in again and retries
 * once. ApiCall turns responses into bytes, raw text or JSON objects, and KeepAlive pushes the
 * cached expiry forward.
 */
using Newtonsoft.Json;
using ProtectorNet.Cameras.Abstract;
using ProtectorNet.Cameras.Valerus.DTOs;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace ProtectorNet.Cameras.Valerus
{
    public class ValerusAPI
    {
        public const string AuthorizationHeader = "VII-Authorization";

        private static readonly HttpClient _http = new(new HttpClientHandler());

        /// <summary>
        /// Expiry is tracked locally; each login or successful keep-alive restarts it from the
        /// current time.
        /// </summary>
        private static readonly TimeSpan TokenLifetime = TimeSpan.FromMinutes(10);
        private record CachedToken(string Token, DateTime ExpiresUtc);
        /// <summary>
        /// Maps a hashed connection identity to the last token and its local expiry, shared by all
        /// instances.
        /// </summary>
        private static readonly ConcurrentDictionary<string, CachedToken> _tokens = new();
        /// <summary>
        /// One single-slot semaphore per connection identity, created on first login and never
        /// removed here, so concurrent logins to the same server wait for one another.
        /// </summary>
        private static readonly ConcurrentDictionary<string, SemaphoreSlim> _logins = new();

        private readonly IThirdPartyCameraIntegrator _integrator;
        private readonly string? _cacheKey;
        /// <summary>
        /// This instance's copy of the token, which can differ from the shared one until
        /// UseCachedToken or CacheToken syncs them.
        /// </summary>
        private string? _authToken;
        public string? AuthToken => _authToken;

        /// <summary>
        /// Seconds the cached Valerus session for this connection still has 
        /// before re-login is needed. 0 if the hosting process holds nothing.
        /// </summary>
        public int AuthTokenExpiresInS
        {
            get
            {
                // Time is reported only while this instance holds the same token as the cache; a
                // token replaced or invalidated by another instance gives 0.
                if (_cacheKey != null
                    && _tokens.TryGetValue(_cacheKey, out var c)
                    && c.Token == _authToken)
                {
                    // Truncates toward zero and clamps an expired entry to 0, e.g. 150.9 seconds
                    // left reports 150.
                    return Math.Max(0, (int)(c.ExpiresUtc - DateTime.UtcNow).TotalSeconds);
                }
                return 0;
            }
        }

        public ValerusAPI(IThirdPartyCameraIntegrator integrator)
        {
            _integrator = integrator;
            // With no integrator there is no key, and Login returns false before anything uses the
            // key.
            _cacheKey = integrator == null ? null : CacheKey(integrator);
        }

        private static string CacheKey(IThirdPartyCameraIntegrator integrator)
        {
            // Address and credentials are hashed together, so changing any one of them gives a
            // separate cache entry and login gate.
            using var sha = SHA256.Create();
            var identity = $"{integrator.Address}|{integrator.Username}:{integrator.Password}";
            return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(identity)));
        }

        public async Task<byte[]> RetrieveSnapshot(string sourceId)
        {
            return await ApiCall<byte[]>("nvr/api/v1/videos/" + sourceId + "/snapshot", HttpMethod.Get);
        }

        public async Task<string?> CreatePreset(string sourceId, string presetName)
        {
            var res = await ApiCall<PTZCreatePresetResponse>("AppServer/api/v1/videos/" + sourceId + "/ptz/presets", HttpMethod.Post, new PTZCreatePresetRequest { PresetName = presetName });

            return res?.PresetToken;
        }

        public async Task SetPreset(string sourceId, string presetToken, string presetName)
        {
            await ApiCall<string>("AppServer/api/v1/videos/" + sourceId + "/ptz/presets", HttpMethod.Put, new PTZSetPresetRequest { PresetName = presetName, PresetToken = presetToken });
        }

        public async Task RemovePreset(string sourceId, string presetToken)
        {
            await ApiCall<string>("AppServer/api/v1/videos/" + sourceId + "/ptz/presets?presetToken=" + presetToken, HttpMethod.Delete);
        }

        public async Task GoToPreset(string sourceId, string presetToken)
        {
            await ApiCall<string>("AppServer/api/v1/videos/" + sourceId + "/ptz/presets/goto", HttpMethod.Post, new PTZGoToPreset { PresetToken = presetToken });
        }

        public async Task<List<GetSourceRecordingResponse>> GetSourceRecordings(string sourceId)
        {
            return await ApiCall<List<GetSourceRecordingResponse>>("AppServer/api/v1/videos/" + sourceId + "/playbacks", HttpMethod.Get);
        }

        public async Task<bool> Login()
        {
            if (_integrator == null)
            {
                return false;
            }

            // A live shared token is adopted without waiting on the gate.
            if (UseCachedToken())
            {
                return true;
            }

            var gate = _logins.GetOrAdd(_cacheKey!, _ => new SemaphoreSlim(1, 1));
            await gate.WaitAsync();
            try
            {
                // Checked again after the wait, because another instance may have logged in while
                // this one was blocked.
                if (UseCachedToken())
                {
                    return true;
                }

                // Cleared so the login request carries no header and Send's 401 branch cannot call
                // Login again while this gate is held; SemaphoreSlim is not reentrant, so that
                // would wait forever.
                _authToken = null;
                var loginRes = await ApiCall<ValerusLoginResponse>("AppServer/api/v1/login", HttpMethod.Post, new ValerusLoginRequest { Username = _integrator.Username, Password = EncodeCredentials(_integrator) });

                // A failed login leaves _authToken null, so later calls go out without a token.
                if (loginRes == null || string.IsNullOrEmpty(loginRes.Token))
                {
                    return false;
                }

                CacheToken(loginRes.Token);
                return true;
            }
            finally
            {
                // Released on every path, including exceptions from the HTTP call.
                gate.Release();
            }
        }

        /// <summary>
        /// Called when the server rejects a token we believe is still good
        /// so other instances stop reusing it.
        /// </summary>
        public static void Invalidate(IThirdPartyCameraIntegrator? integrator, string? token)
        {
            if (integrator == null || string.IsNullOrEmpty(token))
            {
                return;
            }
            var key = CacheKey(integrator);
            // Removes only the exact pair that was read, so a newer token cached by another
            // instance in between stays in place.
            if (_tokens.TryGetValue(key, out var cached) && cached.Token == token)
            {
                _tokens.TryRemove(new KeyValuePair<string, CachedToken>(key, cached));
            }
        }

        /// <summary>
        /// Heartbeat that keeps the server-side Valerus session alive between
        /// requests. Logs in first when no valid token is cached; a token the
        /// server rejects triggers a re-login.
        /// </summary>
        public async Task<bool> KeepAlive()
        {
            // Login reuses a live cached token, so this usually sends no login request.
            if (!await Login())
            {
                return false;
            }

            using var response = await Send(
                "AppServer/api/v1/sessions/keep-alive", HttpMethod.Post);
            if (!response.IsSuccessStatusCode)
            {
                return false;
            }

            // Adopt the token the keep-alive hands back, falling back to the
            // current one if it sends none.
            var keepAlive = JsonConvert.DeserializeObject<ValerusLoginResponse>(
                await response.Content.ReadAsStringAsync());
            // Either way the shared expiry restarts at ten minutes from now.
            CacheToken(string.IsNullOrEmpty(keepAlive?.Token)
                ? _authToken
                : keepAlive.Token);

            return true;
        }

        public async Task<T?> ApiCall<T>(string url, HttpMethod method, object? body = null)
        {
            var response = await Send(url, method, body);
            try
            {
                // byte[] returns the body unparsed, string returns the raw text, and any other
                // type is parsed as JSON.
                if (typeof(T) == typeof(byte[]))
                {
                    return (T)(object)await response.Content.ReadAsByteArrayAsync();
                }
                var json = await response.Content.ReadAsStringAsync();
                if (typeof(T) == typeof(string))
                {
                    return (T)(object)json;
                }
                return JsonConvert.DeserializeObject<T>(json);
            }
            finally
            {
                response?.Dispose();
            }
        }

        /// <summary>
        /// The stored password is Base64 text; it is decoded to UTF-8, joined to the username with
        /// a colon, and Base64-encoded again behind the Basic prefix.
        /// </summary>
        public static string EncodeCredentials(IThirdPartyCameraIntegrator integrator) => "Basic " + Convert.ToBase64String(
            Encoding.UTF8.GetBytes(integrator.Username + ":" + Encoding.UTF8.GetString(Convert.FromBase64String(integrator.Password))));

        private async Task<HttpResponseMessage> Send(
            string url, HttpMethod method, object? body = null, bool allowRetry = true)
        {
            // Callers may omit the leading slash; it is added before the path is joined to the
            // address.
            if (url.First() != '/') url = "/" + url;
            var req = new HttpRequestMessage { Method = method, RequestUri = new Uri(_integrator.Address + url) };

            if (method != HttpMethod.Get)
            {
                // Non-GET requests always get a JSON body: empty when none is given, a string sent
                // as is, anything else serialized.
                req.Content = new StringContent(body == null ? "" : body as string ?? JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            }

            if (!string.IsNullOrEmpty(_authToken))
                req.Headers.TryAddWithoutValidation(AuthorizationHeader, "Bearer " + _authToken);
            req.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            var response = await _http.SendAsync(req);

            // Retries only when a token was sent, so a rejected login request never loops.
            if (response.StatusCode == HttpStatusCode.Unauthorized
                && allowRetry
                && !string.IsNullOrEmpty(_authToken))
            {
                // Dropping the shared entry first stops Login from adopting the same rejected
                // token from the cache.
                Invalidate(_integrator, _authToken);
                if (!await Login())
                {
                    // When re-login fails, the original 401 response is handed back undisposed for
                    // the caller to read.
                    return response;
                }

                response.Dispose();
                // The retry carries the new token, and allowRetry false makes a second 401 come
                // back as is.
                return await Send(url, method, body, allowRetry: false);
            }

            return response;
        }

        private bool UseCachedToken()
        {
            // Expired entries are ignored but stay in the cache until overwritten.
            if (!_tokens.TryGetValue(_cacheKey!, out var cached) || cached.ExpiresUtc <= DateTime.UtcNow)
            {
                return false;
            }
            _authToken = cached.Token;
            return true;
        }

        private void CacheToken(string token)
        {
            _authToken = token;
            // Overwrites any entry for this identity, so the last instance to log in or keep alive
            // sets the shared token.
            _tokens[_cacheKey!] = new CachedToken(token, DateTime.UtcNow.Add(TokenLifetime));
        }
    }
}
