/*
 * Exposes crisis (security) levels for reading and editing, scoped to the signed-in
 * administrator's customer. Get builds a customer-bound query, narrows it with the optional
 * filter, and hands it to the shared paging helper with Level ascending as the default order. Put
 * loads one level by id within the same customer and binds the request's property values onto it.
 * It then records an update activity and validates, and it saves only if validation passes.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.ACE.Server;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.ModelBinder;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
namespace ProtectorNet.WebServices.SecurityLevelsService
{
    [Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
    public class SecurityLevelsController : SydeRo
    {

        public SecurityLevelsController(
            IMultiTenantConfigurationManager multiTenantConfigurationManager,
            ITenantDatabaseLocator dbLocator,
            ILinkingManager linkingManager,
            IAdminActivityFactory adminActivityFactory,
            IPrivilegeCache privilegeCache)
            : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
        {

        }

        /// <summary>
        /// Two routes reach the same handler, so the list is served both at the top-level path and
        /// under SecurityLevels.
        /// </summary>
        [HttpGet("/api/CrisisLevels")]
        [HttpGet("/api/SecurityLevels/CrisisLevels")]
        public async Task<ActionResult<GenericPagedResponse<SecurityLevel>>> Get([FromQuery] QueryCrisisLevels request)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();

            // BindCustomer is applied first, and the optional filter then narrows that
            // customer-bound query further.
            var query = db.SecurityLevels
            .BindCustomer(session.CustomerId)
            .OptionalFilter(request.Filter);
            var response = await DefaultPagedResponse(
                query,
                request,
                new OrderByDefinition(OrderByDirection.asc, nameof(SecurityLevel.Level)) //Default Order By
            );
            return Ok(response);
        }


        [RequiresAccessToAnyPartitionAttribute(Permissions.Manage_CrisisLevels)]
        [HttpPut("/api/SecurityLevels/CrisisLevels/{id}")]
        public async Task<ActionResult<GenericUpdateResponse>> Put([FromRoute] int id, [FromBody] GenericUpdateRequest request)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();

            var result = await db.SecurityLevels
                .BindCustomer(session.CustomerId)
                .Where(a => a.Id == id).FirstOrDefaultAsync();
            // When the customer-bound lookup finds no match, the caller gets a validation error
            // rather than a 404.
            if (result == null)
                return await ReturnValidationError(request, new[] { new ValidationResult(Validation.CrisisLevelNotFound) });

            await ProtectorNet.ModelBinder.ModelBinder.Bind<SecurityLevel, MainDatabaseContext>(result, request.Properties, null);
            _adminActivityFactory.Create(db, result, ActivityType.Updated);

            // Validation runs after binding, so it checks the merged entity; on failure
            // SaveChangesAsync is skipped and none of the bound changes are written.
            if (!Validate(result))
                return await ReturnValidationError(request, this.LastValidationResults.ToArray());

            var changeCount = await db.SaveChangesAsync();

            return Ok(new GenericUpdateResponse { Changes = changeCount, Id = id });
        }
    }

    /// <summary>
    /// Adds nothing to the generic paged request; it gives the Get action a request typed to
    /// SecurityLevel.
    /// </summary>
    public class QueryCrisisLevels : GenericPagedRequest<SecurityLevel>
    {
    }

}
