/*
 * Serves every path under the GET, POST, PUT, DELETE and OPTIONS verbs as an action-plan web
 * trigger, behind the ActionControlEngine feature gate. A request resolves the tenant through the
 * base class, looks up a cached trigger by tenant, route and verb, and reads the body. It then
 * applies the trigger's IP allow list and auth checks. A request that passes is packed into a
 * WebTrigger and handed to the linking manager's TriggerWeb. Each rejection answers 404.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Primitives;
using Microsoft.FeatureManagement.Mvc;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.ACE.ContentWrappers;
using ProtectorNet.ACE.Server;
using ProtectorNet.ACE.Triggers;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.WebServices;
using System.Text;
using IActionResult = Microsoft.AspNetCore.Mvc.IActionResult;

namespace ProtectorNet.WebAPI.Controllers.ActionPlanService
{
    [FeatureGate(VendorFeatureFlags.ActionControlEngine)]
    public class WebTriggerController : SydeRo
    {
        private readonly ILinkingCachedDataManager _linkingCacheClient;

        public WebTriggerController(IMultiTenantConfigurationManager multiTenantConfigurationManager, ITenantDatabaseLocator dbLocator, ILinkingManager linkingManager, ILinkingCachedDataManager linkingCacheClient, IAdminActivityFactory adminActivityFactory, IPrivilegeCache privilegeCache) : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
        {
            _linkingCacheClient = linkingCacheClient;
        }

        [HttpPost("/{**route}"), HttpPut("/{**route}"), HttpGet("/{**route}"), HttpDelete("/{**route}"), HttpOptions("/{**route}")]
        public async Task<IActionResult> WebTrigger(string route)
        {
            TenantConfig? tenant = await GetTenant();
            if (tenant == null)
                return NotFound();

            HttpRequestType method = HttpRequestTypeExtensions.FromString(HttpContext.Request.Method);
            
            // With no trigger for this tenant, route and verb, the request gets 404 before its
            // body is read.
            ActionPlanTrigger? trigger = await _linkingCacheClient.Triggers.WebAction(tenant.Id, route, method);
            if (trigger == null)
                return NotFound();

            string body = "";
            if (method != HttpRequestType.Get && Request.Body != null)
            {
                // Buffering, leaveOpen: true and the reset to position 0 let the body be read
                // again later, as Request.Form does. Without them that read would find the stream
                // consumed. GET bodies are skipped, so body stays "".
                Request.EnableBuffering();
                using (var reader = new StreamReader(Request.Body, Encoding.UTF8, true, 1024, true))
                {
                    body = await reader.ReadToEndAsync();
                }
                Request.Body.Position = 0;
            }

            // IP and auth rejections also answer 404, so the caller gets the same reply as for an
            // unknown route.
            if (!string.IsNullOrEmpty(trigger.WebAllowList) && !CheckIPAllowList(trigger.WebAllowList))
                return NotFound();

            if (!await CheckTriggerAuth(trigger))
                return NotFound();

            // Only the first value of each header, query key and form field is kept. Form is null
            // when the request is not form-encoded.
            WebTrigger triggerParams = new WebTrigger(trigger.PartitionId, route, method)
            {
                Headers = Request.Headers.ToDictionary(e => e.Key, e => (object)e.Value[0]),
                QueryParams = Request.Query.ToDictionary(e => e.Key, e => (object)e.Value[0]),
                Form = (Request.HasFormContentType ? Request.Form.ToDictionary(e => e.Key, e => (object)e.Value[0]) : null)
            };

            // Each file part is read as text and stored in Form under its field name, replacing a
            // plain field with the same name.
            if (Request.HasFormContentType && Request.Form?.Files?.Count > 0)
            {
                foreach (var file in Request.Form.Files)
                {
                    using (var stream = file.OpenReadStream())
                    using (var reader = new StreamReader(stream))
                    {
                        ((Dictionary<string, object>)triggerParams.Form)[file.Name] = await reader.ReadToEndAsync();
                    }
                }
            }

            // The media type is the part before ';', trimmed and lowercased. "Application/JSON;
            // charset=utf-8" becomes "application/json" and gets the JSON wrapper. A missing
            // Content-Type becomes "" and gets the string wrapper.
            switch (Request.ContentType?.Split(';')[0].Trim().ToLower() ?? "")
            {
                case "application/json":
                    triggerParams.Body = new JSONContentWrapper(body);
                    break;
                
                case "text/xml":
                case "application/xml":
                    triggerParams.Body = new XMLContentWrapper(body);
                    break;

                default:
                    triggerParams.Body = new StringContentWrapper(body);
                    break;
            }

            await _linkingManager.TriggerWeb(tenant.Id, route, method, triggerParams);

            return Ok();
        }

        /// <summary>
        /// Checks the caller against the trigger's WebAuthType. WebAuthKey and WebAuthValue hold
        /// the expected name and secret for the Basic and API-key modes.
        /// </summary>
        private async Task<bool> CheckTriggerAuth(ActionPlanTrigger trigger)
        {
            switch (trigger.WebAuthType)
            {
                case WebAuthType.None:
                    return true;

                case WebAuthType.Basic:
                    if (!Request.Headers.TryGetValue("Authorization", out StringValues authHeader) || authHeader.Count == 0)
                        return false;

                    // The "Basic " prefix is matched case-sensitively, and its six characters are
                    // cut off before base64 decoding. Bad base64 returns false.
                    if (!authHeader[0].StartsWith("Basic "))
                        return false;

                    string basicData;
                    try
                    {
                        basicData = Encoding.UTF8.GetString(Convert.FromBase64String(authHeader[0].Substring(6)));
                    }
                    catch (FormatException)
                    {
                        return false;
                    }
                    // Splitting at the first colon keeps any later colons in the password:
                    // "Bob:a:b" gives user "Bob" and password "a:b". The user name is compared
                    // ignoring case, the password exactly.
                    string[] pieces = basicData.Split(":", 2);
                    if (pieces.Length != 2)
                        return false;

                    return trigger.WebAuthKey!.ToLower() == pieces[0].ToLower() && trigger.WebAuthValue == pieces[1];

                case WebAuthType.QueryAPIKey:
                    // The query parameter named by WebAuthKey must exist, and its first value must
                    // equal WebAuthValue exactly.
                    if (!Request.Query.TryGetValue(trigger.WebAuthKey!, out var queryAPIKey) || queryAPIKey.Count == 0)
                        return false;
                    return queryAPIKey[0] == trigger.WebAuthValue;

                case WebAuthType.HeaderAPIKey:
                    if (!Request.Headers.TryGetValue(trigger.WebAuthKey!, out var headerAPIKey) || headerAPIKey.Count == 0)
                        return false;
                    return headerAPIKey[0] == trigger.WebAuthValue;

                case WebAuthType.Session:
                    HCCustomSession session = await GetAdminSession();
                    return session.IsAuthenticated;

                // Any WebAuthType not listed above is let through.
                default: return true;
            }
        }

        private bool CheckIPAllowList(string allowList)
        {
            if (string.IsNullOrEmpty(allowList))
                return true;

            string[] entries = allowList.Split(',', StringSplitOptions.TrimEntries);
            string clientIP = HttpContext.Connection.RemoteIpAddress!.MapToIPv4().ToString();

            foreach (string entry in entries)
            {
                if (entry.EndsWith("*", StringComparison.CurrentCultureIgnoreCase) && clientIP.StartsWith(entry.Substring(0, entry.Length - 1), StringComparison.CurrentCultureIgnoreCase))
                    return true;

                if (clientIP == entry)
                    return true;
            }

            return false;
        }
    }
}
