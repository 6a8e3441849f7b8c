/*
 * These are typed readers over a ClaimsPrincipal. Each finds the first claim whose type matches
 * the key exactly and converts its string value. When the claim is missing or will not parse, they
 * return null, default, 0, Guid.Empty or false.
 */
using System.Linq;
using ProtectorNet.Auth.Abstract;
using Newtonsoft.Json;
using System;
using System.Security.Claims;

namespace ProtectorNet.Auth
{
    public static class ClaimsPrincipalExtensions
    {
        public static string GetClaimString(this ClaimsPrincipal claimsPrincipal, string key)
        {
            var stringValue = claimsPrincipal.Claims.Where(a => a.Type == key).FirstOrDefault();
            // Claim values are strings, so this is a null check on the first match, and later
            // claims with the same type are ignored.
            if (stringValue?.Value is object)
                return stringValue.Value.ToString();

            return null;
        }

        public static T GetClaimJSON<T>(this ClaimsPrincipal claimsPrincipal, string key)
        {
            var stringValue = claimsPrincipal.Claims.Where(a => a.Type == key).FirstOrDefault();
            if (stringValue?.Value is object)
            {
                var stringVal = stringValue.Value.ToString();
                // Unlike the other readers, malformed JSON is not caught, so Newtonsoft throws.
                return JsonConvert.DeserializeObject<T>(stringVal);
            }

            return default(T);
        }

        public static int GetClaimInt(this ClaimsPrincipal claimsPrincipal, string key)
        {
            var stringValue = claimsPrincipal.Claims.Where(a => a.Type == key).FirstOrDefault();
            if (stringValue?.Value is object)
            {
                if (int.TryParse(stringValue.Value.ToString(), out int val))
                    return val;
            }

            // A missing claim and a value such as "abc" both give 0, so the result cannot be told
            // apart from a stored zero.
            return 0;
        }

        public static Guid GetClaimGuid(this ClaimsPrincipal claimsPrincipal, string key)
        {
            var stringValue = claimsPrincipal.Claims.Where(a => a.Type == key).FirstOrDefault();
            if (stringValue?.Value is object)
            {
                if (Guid.TryParse(stringValue.Value.ToString(), out Guid val))
                    return val;
            }

            return Guid.Empty;
        }

        public static bool GetClaimBool(this ClaimsPrincipal claimsPrincipal, string key)
        {
            var stringValue = claimsPrincipal.Claims.Where(a => a.Type == key).FirstOrDefault();
            if (stringValue?.Value is object)
            {
                // bool.TryParse accepts "true" or "false" in any letter case, while values such as
                // "1" or "yes" give false.
                if (bool.TryParse(stringValue.Value.ToString(), out bool val))
                    return val;
            }

            return false;
        }
    }
}
