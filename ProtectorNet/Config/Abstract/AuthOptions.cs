/*
 * Holds authentication, session and credential settings as settable properties so a settings
 * binder can fill them; any property left unset keeps its initializer default.
 */
using System.Collections.Generic;

namespace ProtectorNet.Config.Abstract
{
    public class AuthOptions
    {
        public string Issuer { get; set; }
        public int MaxPasswordAttemptLockoutTime { get; set; } = 15;
        public int MaxPasswordAttempts { get; set; } = 3;
        public bool UniquePINByPartition { get; set; } = false;
        public string CookieSameSitePolicy { get; set; }
        public int MobileCredentialSiteCode { get; set; } = 61000;
        public int PINGenerationLength { get; set; } = 5;
        public int SlidingSessionExpiryInMinutes { get; set; } = 15;
        /// <summary>
        /// Starts as an empty list, not null, so callers can enumerate it or add URLs without a
        /// null check.
        /// </summary>
        public List<string> CrossOriginURLs { get; set; } = new List<string>();
        public int MaxAPIKeyExpiry { get; set; } = -1;
        public bool AllowIFrames { get; set; } = false;
    }
}
