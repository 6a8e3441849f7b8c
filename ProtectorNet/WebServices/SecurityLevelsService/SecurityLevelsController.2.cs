/*
 * Updates one crisis level, stored as a SecurityLevels row scoped to the session's customer, by
 * binding the request's property set onto the loaded entity. The change is recorded as admin
 * activity and validated before saving, and the reply carries the saved change count.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using ProtectorNet.Db;
using ProtectorNet.WebAPI.Common.DTOs;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;

namespace ProtectorNet.WebServices.SecurityLevelsService
{
    public partial class SecurityLevelsController
    {
        [RequiresAccessToAnyPartition(Permissions.Manage_CrisisLevels)]
        [HttpPut("/api/SecurityLevels/CrisisLevels/{Id}")]
        public async Task<ActionResult<GenericUpdateResponse>> Put([FromRoute]int id, [FromBody]ProtectorNet.WebAPI.Common.DTOs.GenericUpdateRequest request)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            // BindCustomer limits the lookup to the session's customer, so an Id belonging to
            // another customer is reported as not found.
            var result = await db.SecurityLevels.BindCustomer(session.CustomerId).Where(a => a.Id == id).FirstOrDefaultAsync();
            if (result == null)
                return await ReturnValidationError(request,
                    new ValidationResult(ProtectorNet.Lang.Validation.CrisisLevelNotFound));

            // Binding changes the tracked entity in place; nothing reaches the database until
            // SaveChangesAsync below.
            await ModelBinder.ModelBinder.Bind(result,
                request.Properties
            );

            // Activity is recorded against the entity after binding, so it sees the new values,
            // and before validation runs.
            _adminActivityFactory.Create(db, result, CommonActors.ActivityType.Modified);

            // Validation checks the bound entity, so its errors reflect the merged values; a
            // failure returns before SaveChangesAsync is called.
            if (!Validate(result))
                return await ReturnValidationError(request, LastValidationResults.ToArray());

            var changeCount = await db.SaveChangesAsync();
            return new OkObjectResult(new GenericUpdateResponse()
            {
                Changes = changeCount,
                Id = id
            });
        }
    }
}
