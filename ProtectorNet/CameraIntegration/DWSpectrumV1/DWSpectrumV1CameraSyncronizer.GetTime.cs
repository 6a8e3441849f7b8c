/*
 * The server-time login of a DW Spectrum server's older interface (GET /api/gettime and the digest token made from
 * it), which the automation's DW login (008 DWAuthAction) calls on this class: joined from the older copy of the
 * syncronizer (008 SyleLio/CameraIntegration/DWSpectrumV1, out of the build), whose lines these are.
 */
using System;
using System.Runtime.Serialization;
using ProtectorNet.ByteTools;

namespace ProtectorNet.CameraIntegration.DWSpectrumV1
{
    public partial class DWSpectrumV1CameraSyncronizer
    {
        /// <summary>
        /// Builds the digest token: the server time in milliseconds as lowercase hex, MD5 of
        /// "user:realm:password", then MD5 of that hash, the time and MD5("GET:"), all
        /// Base64-encoded.
        /// </summary>
        public static string GenerateToken(string username, string password, GetTimeResponse response)
        {
            // Seconds times 1000 as hex, e.g. 1 becomes "3e8"; this throws if UtcTime is not a
            // number.
            string time = $"{(Convert.ToUInt64(response.Reply.UtcTime) * 1000):x}";
            string nonceStr = MD5Helpers.GetMD5Hash(username.ToLower() + ":" + response.Reply.Realm + ":" + password);
            string tokenDigest = MD5Helpers.GetMD5Hash(nonceStr + ":" + time + ":" + MD5Helpers.GetMD5Hash("GET:"));
            string token = username.ToLower() + ":" + time + ":" + tokenDigest;
            return ToBase64(token);
        }

        public static string ToBase64(string input)
        {
            return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(input));
        }

        [DataContract]
        public class GetTimeResponse
        {
            [DataMember(Name = "error")]
            public string Error { get; set; }
            [DataMember(Name = "errorString")]
            public string ErrorString { get; set; }
            [DataMember(Name = "reply")]
            public ReplyVal Reply { get; set; }

            [DataContract]
            public class ReplyVal
            {
                [DataMember(Name = "realm")]
                public string Realm { get; set; }
                [DataMember(Name = "timeZoneOffset")]
                public string TimeZoneOffset { get; set; }
                [DataMember(Name = "timezoneId")]
                public string TimeZoneId { get; set; }
                [DataMember(Name = "utcTime")]
                public string UtcTime { get; set; }
            }
        }
    }
}
