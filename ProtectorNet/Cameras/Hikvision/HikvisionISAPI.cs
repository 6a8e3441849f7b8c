/*
 * Talks to a device's ISAPI HTTP interface on behalf of one integrator, using that integrator's
 * address, username and Base64-stored password for every call. Each public operation builds a path
 * and passes it to one of the two ApiCall overloads. These open a new HttpClient with Digest
 * credentials, send the request, and turn the reply into bytes, text, or an XML-mapped type
 * through Deserialize. When the reply doesn't fit the expected type, the overloads read it as a
 * ResponseStatus and throw with its codes. Channel numbers for snapshots and searches are derived
 * from the camera's numeric source id.
 */
using ProtectorNet.Cameras.Abstract;
using ProtectorNet.Cameras.Hikvision.DTOs;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;

namespace ProtectorNet.Cameras.Hikvision
{
    public class HikvisionISAPI
    {


        private readonly IThirdPartyCameraIntegrator _integrator;

        public HikvisionISAPI(IThirdPartyCameraIntegrator integrator)
        {
            _integrator = integrator;
        }


        public async Task<byte[]> RetrieveSnapshot(string cameraId, DateTime time)
        {
            // The channel is the source id times 100, plus 1, so source id 3 gives channel 301; a
            // non-numeric id throws FormatException. The path carries no time, so the device
            // returns its current picture.
            return await ApiCall<byte[]>($"ISAPI/Streaming/channels/{int.Parse(cameraId) * 100 + 1}/picture", HttpMethod.Get);
        }


        public async Task<bool> SupportsPTZ(string cameraId)
        {
            // Any failure is caught and treated as no PTZ support, whether the reply doesn't parse
            // as PTZ capabilities or the request itself fails.
            try
            {
                await ApiCall<PTZChannelCap>($"ISAPI/ContentMgmt/PTZCtrlProxy/channels/{cameraId}/capabilities",
                HttpMethod.Get);

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public async Task<List<PTZPreset>> GetPresets(string cameraId)
        {
            return ((await ApiCall<PTZPresetList>($"ISAPI/ContentMgmt/PTZCtrlProxy/channels/{cameraId}/presets",
                HttpMethod.Get))).Presets;

        }

        public async Task GoToPreset(string cameraId, string presetToken)
        {
            // With TRes as string, ApiCall returns the reply text without parsing it, and this
            // method discards that text.
            await ApiCall<string>($"ISAPI/ContentMgmt/PTZCtrlProxy/channels/{cameraId}/presets/{presetToken}/goto",
                HttpMethod.Put);
        }

        public async Task SetPreset(string cameraId, string presetToken, string presetName)
        {
            // The PTZPreset is serialized as the XML body. Because TRes is ResponseStatus, a
            // status reply deserializes normally and is returned rather than thrown.
            var res = await ApiCall<ResponseStatus, PTZPreset>("/ISAPI/ContentMgmt/PTZCtrlProxy/channels/" + cameraId + "/presets/" + presetToken,
                HttpMethod.Put,
                new PTZPreset()
                {
                    Id = presetToken,
                    Name = presetName
                });

        }
        public async Task DeletePreset(string cameraId, string presetToken)
        {
            // The path already starts with a slash, so ApiCall leaves it unchanged.
            var res = await ApiCall<ResponseStatus>("/ISAPI/ContentMgmt/PTZCtrlProxy/channels/" + cameraId + "/presets/" + presetToken,
                HttpMethod.Delete);

        }

        public async Task<CMSearchResult> GetRecordingRanges(string cameraId)
        {

            // Each call uses a fresh search ID and leaves SearchResultPosition at zero, so one
            // request returns only the first page of at most 100 matches.
            var res = await ApiCall<CMSearchResult, CMSearchDescription>("ISAPI/ContentMgmt/Search",
                HttpMethod.Post, new CMSearchDescription()
                {
                    MaxResults = 100,
                    SearchId = Guid.NewGuid().ToString(),
                    TrackList = new List<CMSearchDescription.TrackInfo>()
                    {
                        new CMSearchDescription.TrackInfo()
                        {
                                // Uses the same channel mapping as RetrieveSnapshot, so source id
                                // 2 searches track 201.
                                TrackId = int.Parse(cameraId) * 100 + 1
                        }
                    },
                    TimeSpans = new CMSearchDescription.TimeSpanList()
                    {
                        TimeSpans = new List<CMSearchDescription.TimeSpan>()
                        {
                            new CMSearchDescription.TimeSpan()
                            {
                                // The window is the last day in local time. It is written as clock
                                // text with a literal Z, the way CMSearchDescription.TimeSpan
                                // formats it.
                                StartTime = DateTime.Now.Subtract(TimeSpan.FromDays(1)),
                                EndTime = DateTime.Now
                            }
                        }
                    },
                    MetadataDescriptors = new List<CMSearchDescription.MetadataDescriptor>()
                    {
                        new CMSearchDescription.MetadataDescriptor()
                        {
                            Desciptor = "//recordType.meta.std-cgi.com"
                        }
                    }
                });

            return res;

        }

        public async Task<TRes> ApiCall<TRes>(string url, HttpMethod method)
        {
            // A path without a leading slash gets one, so "ISAPI/x" becomes "/ISAPI/x" before it
            // is appended to the address; First throws on an empty string.
            if (url.First() != '/')
                url = '/' + url;

            // A new client and handler are created per call and disposed by the using below. The
            // certificate callback passes only when there are no SSL policy errors. The Digest
            // credential applies to the integrator's address, with the stored password decoded
            // from Base64 as UTF-8.
            var http = new HttpClient(
                           new HttpClientHandler()
                           {
                               ServerCertificateCustomValidationCallback = (HttpRequestMessage sender, X509Certificate2 cert, X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors) => sslPolicyErrors == System.Net.Security.SslPolicyErrors.None,
                               Credentials = new CredentialCache
                               {
                                     { new Uri(_integrator.Address),"Digest",new NetworkCredential(_integrator.Username, Encoding.UTF8.GetString(Convert.FromBase64String(_integrator.Password))) }
                               }
                           });

            http.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/xml"));


            // An empty XML body is attached even to GET requests.
            var content = new StringContent("", Encoding.UTF8, "application/xml");

            using (http)
            {

                    var response = await http.SendAsync(new HttpRequestMessage()
                    {
                        Method = method,
                        RequestUri = new Uri(_integrator.Address + url),
                        Content = content
                    });


                    // Byte results are returned exactly as read, before any parsing, so an error
                    // reply comes back as its raw bytes.
                    if (typeof(TRes) == typeof(byte[]))
                        return (TRes)(object)await response.Content.ReadAsByteArrayAsync(); ;

                    var res = await response.Content.ReadAsByteArrayAsync();

                    if (typeof(TRes) == typeof(string))
                    {
                        return (TRes)(object)Encoding.UTF8.GetString(res);
                    }
                    // If the reply doesn't match TRes, it is read again as a ResponseStatus and
                    // turned into an exception carrying its codes. If that second read also fails,
                    // its own exception escapes instead.
                    try
                    {
                        return Deserialize<TRes>(res);
                    }
                    catch (Exception ex)
                    {
                        var err = Deserialize<ResponseStatus>(res);
                        throw new Exception($"API returned Status Code: {err.StatusCode} Sub Status Code: {err.SubStatusCode} Status String: {err.StatusString}");

                    }

            }
        }
        /// <summary>
        /// Works the same way as the overload above, except that a request body is built from body
        /// first.
        /// </summary>
        public async Task<TRes> ApiCall<TRes, TReq>(string url, HttpMethod method, TReq body)
        {
            if (url.First() != '/')
                url = '/' + url;

            var http = new HttpClient(
                           new HttpClientHandler()
                           {
                               ServerCertificateCustomValidationCallback = (HttpRequestMessage sender, X509Certificate2 cert, X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors) => sslPolicyErrors == System.Net.Security.SslPolicyErrors.None,
                               Credentials = new CredentialCache
                               {
                                     { new Uri(_integrator.Address),"Digest",new NetworkCredential(_integrator.Username, Encoding.UTF8.GetString(Convert.FromBase64String(_integrator.Password))) }
                               }
                           });

            http.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/xml"));


            var content = new StringContent("", Encoding.UTF8, "application/xml");

            // A non-string body is XML-serialized by its declared type TReq, and a string body is
            // sent as its own text. A null body leaves the empty XML content in place.
            if (body is not null && body.GetType() != typeof(string))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(TReq));

                using (MemoryStream stream = new MemoryStream())
                {
                    serializer.Serialize(stream, body);
                    // The serialized bytes are decoded back to text so StringContent can carry
                    // them, sent with the form-urlencoded content type.
                    var req = Encoding.UTF8.GetString(stream.ToArray());
                    content = new StringContent(req, Encoding.UTF8, "application/x-www-form-urlencoded");
                }
            }else if (body is not null)
                content = new StringContent(body.ToString(), Encoding.UTF8, "application/x-www-form-urlencoded");


            using (http)
            {

                    var response = await http.SendAsync(new HttpRequestMessage()
                    {
                        Method = method,
                        RequestUri = new Uri(_integrator.Address + url),
                        Content = content
                    });


                    if (typeof(TRes) == typeof(byte[]))
                        return (TRes)(object)await response.Content.ReadAsByteArrayAsync(); ;

                    var res = await response.Content.ReadAsByteArrayAsync();

                    if (typeof(TRes) == typeof(string))
                    {
                        return (TRes)(object)Encoding.UTF8.GetString(res);
                    }
                    try
                    {
                        return Deserialize<TRes>(res);
                    }
                    catch (Exception ex)
                    {
                        var err = Deserialize<ResponseStatus>(res);
                        throw new Exception($"API returned Status Code: {err.StatusCodeEnum} Sub Status Code: {err.SubStatusCode} Status String: {err.StatusString}");

                    }

            }
        }

        /// <summary>
        /// Reads XML into T with XmlSerializer. Turning off namespace handling makes every element
        /// look unqualified, which matches the empty Namespace set on the DTO roots even when the
        /// reply declares a namespace. A null XmlResolver stops the reader from fetching external
        /// resources.
        /// </summary>
        public static T Deserialize<T>(byte[] buffer)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            using (XmlTextReader reader = new XmlTextReader(new MemoryStream(buffer)))
            {
                reader.Namespaces = false;
                reader.XmlResolver = null;
                return (T)(serializer.Deserialize(reader));
            }


        }
    }


}
