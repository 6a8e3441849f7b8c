/*
 * Extension methods that read one claim from a principal as text, as JSON or as a typed value.
 * Each takes the first claim whose type equals the key exactly and falls back to the type's
 * default when no such claim exists.
 */
using System;
using System.Linq;
using System.Security.Claims;
using Newtonsoft.Json;

namespace ProtectorNet.WebAPI.Common;


public static class ClaimsPrincipalExtensions
{

    public static string GetClaimString(this ClaimsPrincipal claimsPrincipal, string key)
    {
        var claimVal = claimsPrincipal.Claims.Where(a => a.Type == key).FirstOrDefault();
        if (claimVal?.Value != null)
            return claimVal.Value.ToString();
        return null;
    }




    /// <summary>
    /// The claim value is deserialized as JSON text into T. Malformed JSON throws from JsonConvert
    /// instead of returning the default.
    /// </summary>
    public static T GetClaimJSON<T>(this ClaimsPrincipal claimsPrincipal, string key)
    {
        var claimVal = claimsPrincipal.Claims.Where(a => a.Type == key).FirstOrDefault();
        if (claimVal?.Value != null)
        {
            var base64 = claimVal.Value.ToString();
            return JsonConvert.DeserializeObject<T>(base64);
        }
        return default(T);
    }




    /// <summary>
    /// A missing claim and a non-integer value both give 0, so a result of 0 does not tell them
    /// apart from a real zero.
    /// </summary>
    public static int GetClaimInt(this ClaimsPrincipal claimsPrincipal, string key)
    {
        var claimVal = claimsPrincipal.Claims.Where(a => a.Type == key).FirstOrDefault();
        if (claimVal?.Value != null)
        {
            if (Int32.TryParse(claimVal.Value.ToString(), out var num))
            {
                return num;
            }
            else
            {
                return 0;
            }
        }
        return 0;
    }

    /// <summary>
    /// A missing claim or a value that does not parse gives Guid.Empty.
    /// </summary>
    public static Guid GetClaimGuid(this ClaimsPrincipal claimsPrincipal, string key)
    {
        var claimVal = claimsPrincipal.Claims.Where(a => a.Type == key).FirstOrDefault();
        if (claimVal?.Value != null)
        {
            if (Guid.TryParse(claimVal.Value.ToString(), out var num))
            {
                return num;
            }
            else
            {
                return default(Guid);
            }
        }
        return default(Guid);
    }

    /// <summary>
    /// Boolean.TryParse accepts "true" or "false" in any case, but not "1" or "yes"; those give
    /// false, just like a missing claim.
    /// </summary>
    public static bool GetClaimBool(this ClaimsPrincipal claimsPrincipal, string key)
    {
        var claimVal = claimsPrincipal.Claims.Where(a => a.Type == key).FirstOrDefault();
        if (claimVal?.Value != null)
        {
            if (Boolean.TryParse(claimVal.Value.ToString(), out var num))
            {
                return num;
            }
            else
            {
                return false;
            }
        }
        return false;
    }


}
