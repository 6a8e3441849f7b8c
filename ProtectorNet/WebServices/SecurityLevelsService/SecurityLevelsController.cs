/*
 * Lists crisis levels, stored as SecurityLevels rows, for the session's customer as a paged
 * response. The class-level authorization and service description also cover the update action
 * declared on this same partial class, and the constructor only hands its dependencies to the base
 * class.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using ProtectorNet.ACE.Server;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Licensing.Abstract;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.MultiTenant.Database;
using System.Threading.Tasks;

namespace ProtectorNet.WebServices.SecurityLevelsService
{
    [Authorize(AuthenticationSchemes = "Cookies,apikey")]
    [ServiceDescription("Crisis Levels Service", "Manage crisis levels within your system")]
    public partial class SecurityLevelsController : SydeRo
    {
        public SecurityLevelsController(
            IMultiTenantConfigurationManager multiTenantConfigurationManager,
            ITenantDatabaseLocator dbLocator,
            ILinkingManager linkingManager,
            IAdminActivityFactory adminActivityFactory,
            IPrivilegeCache privilegeCache
        ) : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache) { }

        /// <summary>
        /// Both routes reach this one action, so /api/CrisisLevels and
        /// /api/SecurityLevels/CrisisLevels return identical results.
        /// </summary>
        [HttpGet("/api/CrisisLevels")]
        [HttpGet("/api/SecurityLevels/CrisisLevels")]
        public async Task<ActionResult<GenericPagedResponse<SecurityLevel>>> Get([FromQuery] QueryCrisisLevels request)
        {
            var db = await GetDb();
            var session = await GetAdminSession();
            // The customer binding is applied before the optional request filter, so any filter
            // only narrows that customer's rows.
            var query = db.SecurityLevels.BindCustomer(session.CustomerId).OptionalFilter(request.Filter);
            // Paging is driven by the request, with ascending Level passed as the default order
            // definition.
            var result = await DefaultPagedResponse(query, request, new OrderByDefinition(OrderByDirection.Ascending, "Level"));
            return new OkObjectResult(result);
        }
    }
}
