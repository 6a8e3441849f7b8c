/*
 * Holds authentication and session settings: token issuer, allowed cross-origin URLs, cookie and
 * iframe policy, password lockout limits, PIN rules and session expiry.
 */
using System.Collections.Generic;

namespace ProtectorNet.Config.Abstract
{
    public class AuthOptions
    {
        public string ? Issuer { get; set; }
        /// <summary>
        /// Starts as an empty list rather than null.
        /// </summary>
        public List<string> CrossOriginURLs { get; set; } = new List<string>();
        public string? CookieSameSitePolicy { get; set; }
        public bool AllowIFrames { get; set; } = false;
        public int MaxPasswordAttemptLockoutTime { get; set; } = 15;
        public int MaxPasswordAttempts { get; set; } = 3;
        public bool UniquePINByPartition { get; set; } = false;
        public int MobileCredentialSiteCode { get; set; } = 61000;
        public int PINGenerationLength { get; set; } = 5;
        public int SlidingSessionExpiryInMinutes { get; set; } = 15;
    }
}
