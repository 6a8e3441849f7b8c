/*
 * Extension methods that read the first claim of a given type from a ClaimsPrincipal and convert
 * its value to a string, a JSON-deserialised object, an int, a Guid or a bool. Each method matches
 * the claim type with ordinal, case-sensitive string equality. When the claim is absent, or for
 * the parsed types unparseable, each falls back to null, default(T), 0, Guid.Empty or false, so
 * callers cannot tell that case from a claim that really holds the default.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Security.Claims;

namespace ProtectorNet.WebAPI.Common
{
    public static class ClaimsPrincipalExtensions
    {
        /// <summary>
        /// Retrieve a claim
        /// </summary>
        /// <param name="claimsPrincipal"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string GetClaimString(this ClaimsPrincipal claimsPrincipal, string key)
        {
            // Only the first claim with a matching type is read; later claims of the same type are
            // ignored.
            var claim = claimsPrincipal.Claims.Where(a => a.Type == key).FirstOrDefault();
            if (claim?.Value != null)
                return claim.Value.ToString();

            return null;
        }

        /// <summary>
        /// Retrieve a claim
        /// </summary>
        /// <param name="claimsPrincipal"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static T? GetClaimJSON<T>(this ClaimsPrincipal claimsPrincipal, string key)
        {
            var claim = claimsPrincipal.Claims.Where(a => a.Type == key).FirstOrDefault();
            if (claim?.Value != null)
            {
                var stringVal = claim.Value.ToString();
                // Malformed JSON makes JsonConvert throw rather than return default(T).
                return JsonConvert.DeserializeObject<T>(stringVal);
            }

            return default(T);
        }

        /// <summary>
        /// Retrieve a claim as an int
        /// </summary>
        /// <param name="claimsPrincipal"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static int GetClaimInt(this ClaimsPrincipal claimsPrincipal, string key)
        {
            var claim = claimsPrincipal.Claims.Where(a => a.Type == key).FirstOrDefault();
            if (claim?.Value != null)
            {
                var intVal = claim.Value.ToString();
                // TryParse uses the current culture and accepts an optional sign, so "-5" gives -5
                // while "5.0" or "abc" gives 0.
                if (int.TryParse(intVal, out int res))
                {
                    return res;
                }
                else return 0;
            }

            return 0;
        }

        /// <summary>
        /// Retrieve a claim as a guid key
        /// </summary>
        /// <param name="claimsPrincipal"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static Guid GetClaimGuid(this ClaimsPrincipal claimsPrincipal, string key)
        {
            var claim = claimsPrincipal.Claims.Where(a => a.Type == key).FirstOrDefault();
            if (claim?.Value != null)
            {
                var intVal = claim.Value.ToString();
                // Guid.TryParse accepts the usual layouts, such as hyphenated, braced or 32 bare
                // hex digits; anything else gives Guid.Empty.
                if (Guid.TryParse(intVal, out Guid res))
                {
                    return res;
                }
                else return Guid.Empty;
            }

            return Guid.Empty;
        }

        /// <summary>
        /// Retrieve a claim as a bool
        /// </summary>
        /// <param name="claimsPrincipal"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static bool GetClaimBool(this ClaimsPrincipal claimsPrincipal, string key)
        {
            var claim = claimsPrincipal.Claims.Where(a => a.Type == key).FirstOrDefault();
            if (claim?.Value != null)
            {
                var intVal = claim.Value.ToString();
                // bool.TryParse accepts only "True" or "False" in any case, with surrounding
                // whitespace allowed, so "1" or "yes" gives false.
                if (bool.TryParse(intVal, out bool res))
                {
                    return res;
                }
                else return false;
            }

            return false;
        }
    }
}
