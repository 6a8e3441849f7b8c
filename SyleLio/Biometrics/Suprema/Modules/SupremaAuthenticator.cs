/*
 * Logs in to the device server over HTTP and returns the session id the server issues.
 * Authenticate decodes the integrator's stored password from Base64 and posts the username and
 * password as JSON to the login endpoint under the integrator's address. It then reads the
 * bs-session-id response header. Failures inside the request are logged and turned into a null
 * result, while a null integrator or a password that is not valid Base64 throws to the caller. The
 * nested DataContract types supply the JSON field names.
 */
using ProtectorNet.Biometrics.Abstract;
using ProtectorNet.Biometrics.Abstract.Interfaces;
using ProtectorNet.Biometrics.Abstract.Models;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Runtime.Serialization;
using System.Security.Cryptography.X509Certificates;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Security;
using System.Net.Security;
using System.Text;

namespace ProtectorNet.Biometrics.Suprema.Modules
{
    public class SupremaAuthenticator<TSession> : IAuthenticator<TSession>
        where TSession : SessionInfo
    {
        private readonly ILogger<SupremaAuthenticator<TSession>> _logger;
        /// <summary>
        /// One HttpClient per authenticator instance, reused for every login that instance
        /// performs.
        /// </summary>
        private readonly HttpClient _httpClient = new(new HttpClientHandler());

        public SupremaAuthenticator(ILogger<SupremaAuthenticator<TSession>> logger)
        {
            _logger = logger;
        }

        public async Task<string> Authenticate(IBiometricIntegrator integrator)
        {
            // گام 0: بررسی وجود integrator
            if (integrator == null)
            {
                _logger.LogWarning("Authenticator called with null integrator");
                throw new ArgumentNullException(nameof(integrator), "Integrator cannot be null");
            }
            // Decoding happens before the try block, so a malformed Base64 password throws
            // FormatException out of Authenticate instead of producing null.
            var decodedBytes = Convert.FromBase64String(integrator.Password);
            var decryptedPassword = Encoding.UTF8.GetString(decodedBytes);
            try
            {
                // گام 1: ساخت بدنه JSON
                var loginRequest = new LoginRequest
                {
                    User = new User
                    {
                        LoginId = integrator.Username,
                        Password = decryptedPassword
                    }
                };

                // Newtonsoft honours the DataContract names, so the body is
                // {"User":{"login_id":...,"password":...}}.
                var content = new StringContent(
                    Newtonsoft.Json.JsonConvert.SerializeObject(loginRequest),
                    Encoding.UTF8,
                    "application/json"
                );

                // گام 2: آماده‌سازی آدرس
                var baseUrl = integrator.Address?.Trim().TrimEnd('/');
                var loginUrl = $"{baseUrl}/api/login";

                // گام 3: ساخت درخواست HTTP
                var request = new HttpRequestMessage
                {
                    Method = HttpMethod.Post,
                    RequestUri = new Uri(loginUrl),
                    Content = content
                };
                // گام 4: ارسال درخواست
                var response = await _httpClient.SendAsync(request);
                
                // A non-2xx status is thrown here and caught below, so the caller receives null
                // rather than the status.
                if (!response.IsSuccessStatusCode)
                    throw new Exception($"HTTP Error: {response.StatusCode}");

                // گام 5: استخراج session-id از هدر bs-session-id
                if (response.Headers.Contains("bs-session-id"))
                {
                    // When the header holds several values only the first is returned. A success
                    // response without the header also yields null.
                    return response.Headers.GetValues("bs-session-id").FirstOrDefault();
                }

                return null;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "[SupremaAuthenticator] Authentication failed. Address: {Address}, Username: {Username}",
                    integrator.Address, integrator.Username);
              
                return null;
            }
        }
        private string HashPassword(string password)
        {
            using var sha256 = SHA256.Create();
            var bytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(password));
            var sb = new StringBuilder();
            foreach (var b in bytes)
                sb.Append(b.ToString("x2"));
            return sb.ToString();
        }

        /// <summary>
        /// Serialized shape of the login body, with the credentials wrapped in a "User" object.
        /// </summary>
        [DataContract]
        public class LoginRequest
        {
            [DataMember(Name = "User")]
            public User User { get; set; }
        }

        [DataContract]
        public class User
        {
            [DataMember(Name = "login_id")]
            public string LoginId { get; set; }

            [DataMember(Name = "password")]
            public string Password { get; set; }
        }

        public class LoginResponse
        {
            public string SessionId { get; set; }
        }
    }
}
