/*
 * Sends authenticated JSON requests to the biometric device server's web API and maps the replies
 * to typed models. Every call first asks the session refresher for a valid session for the tenant
 * and integrator. It then sends the session token in a header on a fresh HTTP client, and turns a
 * failed status into an exception, preferring the server's structured error when the body carries
 * a message. The nested classes are the wire shapes, and their DataMember names give the JSON keys
 * the server uses.
 */
using ProtectorNet.Biometrics.Abstract;
using ProtectorNet.Biometrics.Abstract.Interfaces;
using ProtectorNet.Biometrics.Suprema.Exceptions;
using ProtectorNet.Biometrics.Suprema.Models;
using ProtectorNet.Biometrics.Suprema.Server;
using ProtectorNet.CommonActors;
using ProtectorNet.DateHelpers;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System.Net.Http.Headers;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace ProtectorNet.Biometrics.Suprema.Server
{
    public class SupremaApiClient : IBiometricApiClient
    {

        private readonly ISessionStore<SupremaSessionInfo> _sessionStore;
        private readonly ISessionRefresher<SupremaSessionInfo> _sessionRefresher;
        private readonly ILogger<SupremaApiClient> _logger;
        private readonly ITimeProvider _timeProvider;
        public SupremaApiClient(ISessionStore<SupremaSessionInfo> sessionStore, ISessionRefresher<SupremaSessionInfo> sessionRefresher, ILogger<SupremaApiClient> logger, ITimeProvider timeProvider)
        {
            _sessionStore = sessionStore;
            _sessionRefresher = sessionRefresher;
            _logger = logger;
            _timeProvider = timeProvider;
        }

        /// <summary>
        /// T decides how the reply is read: byte[] returns the raw bytes, string returns the
        /// unparsed text, and any other type is built from the JSON by Newtonsoft. The method
        /// throws when no session can be obtained, when the status is not a success, and when the
        /// body does not fit T.
        /// </summary>
        public async Task<T> ApiCall<T>(string url, HttpMethod method, Guid tenantId, IBiometricIntegrator integrator, object? body = null)
        {
            _logger.LogInformation(
                $"Starting API call to {integrator.Address}{url} for Tenant: {tenantId}, Integrator: {integrator.Id}");

            // The session comes from the refresher rather than the store, so a missing or expired
            // session is renewed before the request. A null result means no session could be had
            // for this integrator, and the call stops before any network traffic.
            var sessionInfo = await _sessionRefresher.GetOrRefreshSession(tenantId, integrator)!;
            if (sessionInfo == null)
            {
                _logger.LogError(
                    $"Failed to refresh session for Tenant: {tenantId}, Integrator: {integrator.Id}");
                throw new SessionRefreshException(tenantId.ToString(), integrator.Id.ToString());
            }

            // The url must not be empty, because First() throws on an empty string. With an
            // address ending in "/ " and a url of "devices", the trims below join them as the
            // address plus "/devices", so exactly one slash separates the two parts whether or not
            // either side had one.
            if (url.First() != '/')
                url = "/" + url;

            var baseUrl = integrator.Address?.Trim().TrimEnd('/');
            var handler = new HttpClientHandler();

            // A new client is built for each call and disposed in the finally block, so the
            // session header set below applies to this request alone.
            var http = new HttpClient(handler);
            try
            {
                http.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                // The session token goes in the bs-session-id header on every request, and no
                // other credential is sent.
                http.DefaultRequestHeaders.Add("bs-session-id", sessionInfo.ApiToken);

                // Every request carries a JSON content object, which is empty when no body is
                // given. A string body is sent as is, so a caller can pass JSON that is already
                // serialized; any other body goes through JsonConvert.
                HttpContent content = new StringContent("", Encoding.UTF8, "application/json");
                if (body != null)
                {
                    string serialized = body switch
                    {
                        string strBody => strBody,
                        _ => JsonConvert.SerializeObject(body)
                    };

                    content = new StringContent(serialized, Encoding.UTF8, "application/json");
                }

                var response = await http.SendAsync(new HttpRequestMessage
                {
                    Method = method,
                    RequestUri = new Uri(baseUrl + url),
                    Content = content
                });

                if (!response.IsSuccessStatusCode)
                {
                    string errorText = await response.Content.ReadAsStringAsync();
                    _logger.LogError(
                        $"API call to {baseUrl}{url} failed. Status: {response.StatusCode}, Content: {errorText}");

                    // The API exception thrown inside this try is not a JsonException, so it
                    // passes the catch and reaches the caller. Only a body that is not valid JSON
                    // is swallowed here.
                    try
                    {
                        var errorResponse = JsonConvert.DeserializeObject<GenericReponse<object>>(errorText);
                        // A body such as {} parses but has no message, so it falls through to the
                        // generic exception below.
                        if (!string.IsNullOrEmpty(errorResponse?.Response?.Message))
                        {
                            throw new SupremaApiException(
                                response.StatusCode,
                                errorResponse.Response.Code,
                                errorResponse.Response.Message,
                                errorResponse.Response.Link
                            );
                        }
                    }
                    catch (JsonException)
                    {
                        // the error body is not a structured response; fall through to the generic error
                    }

                    // This is reached when the body is not JSON or has no message. The status and
                    // the raw body text go into the exception message.
                    throw new Exception($"HTTP Error: {response.StatusCode}, Content: {errorText}");
                }

                // Binary replies are returned before any text decoding, so file or image bytes
                // reach the caller as received.
                if (typeof(T) == typeof(byte[]))
                {
                    return (T)(object)await response.Content.ReadAsByteArrayAsync();
                }

                string json = await response.Content.ReadAsStringAsync();
                // Callers asking for a string get the raw body, so they can parse it themselves or
                // log it.
                if (typeof(T) == typeof(string))
                {
                    return (T)(object)json;
                }

                try
                {
                    // An empty body, or the literal null, deserializes to default(T), and that
                    // value is returned as is.
                    return JsonConvert.DeserializeObject<T>(json)!;
                }
                catch (Exception ex)
                {
                    _logger.LogError("Deserialization failed for Suprema API call to " + url + ". Error: " + ex.Message);
                    // The new exception keeps the original one as its inner exception and adds the
                    // full body, so a mismatch between T and the reply shows in the log.
                    throw new Exception(
                        "Deserialization failed: " + ex.Message +
                        "\nContent:\n" + json, ex);
                }
            }
            finally
            {
                http.Dispose();
            }
        }

        private string HashPassword(string password)
        {
            using (SHA256 sha256Hash = SHA256.Create())
            {
                byte[] bytes = sha256Hash.ComputeHash(Encoding.UTF8.GetBytes(password));
                StringBuilder builder = new StringBuilder();
                foreach (byte b in bytes)
                {
                    builder.Append(b.ToString("x2"));
                }
                return builder.ToString();
            }
        }


        #region Api Request-Response

        /// <summary>
        /// This serializes as a User object holding login_id and password; the DataMember names fix
        /// how the keys are spelled.
        /// </summary>
        [DataContract]
        public class LoginRequest
        {
            [DataMember(Name = "User")]
            public BioUser User { get; set; }
        }

        [DataContract]
        public class BioUser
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

        /// <summary>
        /// This is the reply envelope: Result holds the payload and Response holds the server's
        /// code, link and message. The class has no DataContract, so Newtonsoft matches keys by
        /// property name without regard to case. That is how ApiCall reads the Response block from
        /// an error body.
        /// </summary>
        public class GenericReponse<T>
        {
            public T Result { get; set; }
            public Response Response { get; set; }
        }

        [DataContract]
        public class Response
        {
            [DataMember(Name = "code")]
            public string? Code { get; set; }
            [DataMember(Name = "link")]
            public string? Link { get; set; }
            [DataMember(Name = "message")]
            public string? Message { get; set; }
        }

        #region Device

        [DataContract]
        public class DeviceResponse
        {
            [DataMember(Name = "DeviceCollection")]
            public DeviceCollection? DeviceCollection { get; set; }
        }

        /// <summary>
        /// total is the count the server reports, and rows holds the devices carried in this reply.
        /// </summary>
        [DataContract]
        public class DeviceCollection
        {
            [DataMember(Name = "total")]
            public int Total { get; set; }
            [DataMember(Name = "rows")]
            public List<Device> Devices { get; set; }
        }

        [DataContract]
        public class Device
        {
            [DataMember(Name = "id")]
            public string Id { get; set; }
            [DataMember(Name = "name")]
            public string Name { get; set; }
            [DataMember(Name = "status")]
            public string Status { get; set; }
            [DataMember(Name = "version")]
            public DeviceVersion DeviceVersion { get; set; }
            [DataMember(Name = "device_type_id")]
            public DeviceTypeId DeviceType { get; set; }
        }

        [DataContract]
        public class DeviceTypeId
        {
            [DataMember(Name = "id")]
            public int Id { get; set; }
            [DataMember(Name = "name")]
            public string Name { get; set; }
        }

        [DataContract]
        public class DeviceVersion
        {
            [DataMember(Name = "product_name")]
            public string ProductName { get; set; }
            [DataMember(Name = "hardware")]
            public string Hardware { get; set; }
            [DataMember(Name = "firmware")]
            public string Firmware { get; set; }
            [DataMember(Name = "kernel")]
            public string Kernel { get; set; }
            [DataMember(Name = "firmware_rev")]
            public string FirmwareRev { get; set; }
            [DataMember(Name = "kernel_rev")]
            public string KernelRev { get; set; }
        }

        #endregion

        [DataContract]
        public class EnrollFaceCredential
        {
            [DataMember(Name = "faces")]
            public Face[] Faces { get; set; }
        }
        [DataContract]
        public class Face
        {
            [DataMember(Name = "template_ex_normalized_image")]
            public string NormalizedPhoto { get; set; }
            [DataMember(Name = "templates")]
            public Template[] Templates { get; set; }
            [DataMember(Name = "flag")]
            public string?  Flag { get; set; }
        }

        [DataContract]
        public class Template
        {
            [DataMember(Name = "template_ex")]
            public string TemplateEx { get; set; }
            [DataMember(Name = "credential_bin_type")]
            public int CredentialBinType { get; set; }
        }


        [DataContract]
        public class EnrollFaceCredentialResponse
        {
            [DataMember(Name = "credentials")]
            public EnrollFaceCredential? Credentials { get; set; }
            [DataMember(Name = "Response")]
            public Response Response { get; set; }
        }

        [DataContract]
        public class ScanFingerPrintCredentialResponse
        {
            [DataMember(Name="FingerprintTemplate")]
            public FingerPrintTempplate? Credentials { get; set; }
            [DataMember(Name = "Response")]
            public Response Response { get; set; }
        }
        [DataContract]
        public class FingerPrintTempplate
        {
            [DataMember(Name = "enroll_quality")]
            public string? Quality { get; set; }
            [DataMember(Name = "template0")]
            public string? Template { get; set; }
            [DataMember(Name = "template_image0")]
            public string? Image { get; set; }
        }


        /// <summary>
        /// Credentials starts as a new option object, so a fresh request always serializes the
        /// option block with its defaults: quality "80" and no raw image.
        /// </summary>
        [DataContract]
        public class ScanFingerPrintCredentialRequest
        {
            [DataMember(Name = "ScanFingerprintOption")]
            public ScanFingerprintOption Credentials { get; set; } = new ();
        }
        [DataContract]
        public class ScanFingerprintOption
        {
            [DataMember(Name="enroll_quality")]
            public string Quality { get; set; } = "80";
            [DataMember(Name = "raw_image")]
            public bool Image { get; set; }=false;
        }


        [DataContract]
        public class CheckUploadPhotoResponse
        {
            [DataMember(Name ="image")]
            public string? Image { get; set; }
            [DataMember(Name ="image_template")]
            public string? ImageTemplate { get; set; }
            [DataMember(Name ="image_template_2")]
            public string? ImageTemplate2 { get; set; }
            [DataMember(Name = "response")]
            public Response? Response{ get; set; }
        }

        /// <summary>
        /// Photo starts as null! and has to be set before the request is sent.
        /// </summary>
        [DataContract]
        public class CheckUploadPhotoRequest
        {
            [DataMember(Name="template_ex_picture")] public string Photo { get; set; } = null!;
        }

        #region ScanFace and Authenticate

        [DataContract]
        public class BiometricUserResponse
        {
     
            public BiometricUserResponse(int userId, int cardId)
            {
               
                CardId = cardId;
                UserId = userId;
            }

        public int UserId { get; set; }
            public int CardId { get; set; }
        }

        public class SupremaUserRequest
        {
            public int UserId { get; set; }
            public int CardId { get; set; }
            public SupremaFaceTemplate FaceTemplate { get; set; }

        }

        public class SupremaFaceTemplate 
        {
            public string Image { get; set; }
            public string Tepmplate { get; set; }
            public int Template2 { get; set; }
        }

        #endregion

        #endregion
    }
}
