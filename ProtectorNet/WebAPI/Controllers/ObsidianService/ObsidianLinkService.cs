/*
 * Exposes POST and DELETE on api/ServerLink so a system administrator can link this server or drop
 * its link. Linking hands the caller's key to ObsidianHTTPClient, while unlinking only writes to
 * LinkCredentialStore, so the two actions go through different dependencies. Both refuse to run in
 * multi-tenant mode and return a validation error instead.
 */
using Microsoft.AspNetCore.Mvc;
using System.Threading.Tasks;
using ProtectorNet.WebAPI.Controllers;
using ProtectorNet.Controllers.Gen1;
using ProtectorNet.Controllers;
using ProtectorNet.ACE.Server;
using ProtectorNet.CommonActors;
using ProtectorNet.Config.Abstract;
using Microsoft.AspNetCore.Authorization;
using ProtectorNet.ACE;
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.WebServices;
using ProtectorNet.Db;
using ProtectorNet.NCE;
using ProtectorNet.CacheTools;
using ProtectorNet.NCE.Common;
using ProtectorNet.DateHelpers;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Lang;
using ProtectorNet.Licensing.Abstract;
using ProtectorNet.Obsidian;
using ProtectorNet.Obsidian.Features.OpenAI;
using ProtectorNet.AdminActivity;
using ProtectorNet.WebAPI.Common;

namespace ProtectorNet.WebAPI.Controllers.ObsidianService
{
    /// <summary>
    /// Request body for LinkServer; this controller passes its single LinkKey on without checking
    /// it.
    /// </summary>
    public class LinkServerRequest
    {
        public string LinkKey { get; set; }
    }

    public class ObsidianLinkService : SydeRo
    {
        private readonly ObsidianHTTPClient _httpService;
        private readonly LinkCredentialStore _linkCredentialStore;

        public ObsidianLinkService(IMultiTenantConfigurationManager multiTenantConfigurationManager, ITenantDatabaseLocator dbLocator,
            ProtectorNet.ACE.Server.ILinkingManager linkingManager, IAdminActivityFactory adminActivityFactory, IPrivilegeCache privilegeCache,
            ObsidianHTTPClient httpService, LinkCredentialStore linkCredentialStore)
            : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
        {
            _httpService = httpService;
            _linkCredentialStore = linkCredentialStore;
        }

        [HttpPost("api/ServerLink")]
        [RequiresSysAdmin()]
        public async Task<IActionResult> LinkServer([FromBody] LinkServerRequest request)
        {
            // This check runs first, so in multi-tenant mode no call reaches the HTTP client.
            if (_multiTenantConfigurationManager.MultiTenantMode)
                return await this.ReturnValidationError("Server link must occur through System Manager when multi-tenant is enabled.");

            // Any exception thrown by the link call propagates, and Ok is returned only after the
            // call completes.
            await _httpService.LinkServer(request.LinkKey);
            return Ok();
        }

        [HttpDelete("api/ServerLink")]
        [RequiresSysAdmin()]
        public async Task<IActionResult> UnlinkServer()
        {
            if (_multiTenantConfigurationManager.MultiTenantMode)
                return await this.ReturnValidationError("Server link must occur through System Manager when multi-tenant is enabled.");

            // Saving null is the whole unlink step here; no remote call is made through the HTTP
            // client.
            await _linkCredentialStore.Save(null);
            return Ok();
        }
    }
}
