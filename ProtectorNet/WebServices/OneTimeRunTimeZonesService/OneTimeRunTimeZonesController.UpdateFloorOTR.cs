/*
 * Handles a PUT that edits one floor one-time schedule. It loads the record the admin may see,
 * binds the requested property changes onto it with a unique-name check, logs an admin activity,
 * and saves only if validation passes. Missing, soft-deleted or unpermitted records give 404.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.ModelBinder;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;


namespace ProtectorNet.WebServices.OneTimeRunTimeZonesService;

public partial class OneTimeRunTimeZonesController : SydeRo
{
    // ******************* Update Floor One Time RunTime Zone ***********************
    /// <summary>
    /// Update Floor One Time RunTime Zone
    /// </summary>
    [RequiresAccessToAnyPartition( Permissions.Edit_Floor_OneTimeRuns )]
    [HttpPut( "/api/OneTimeRunTimeZones/Floors/{id}" )]
    public async Task<ActionResult<GenericUpdateResponse>> Put( [FromRoute] int id, [FromBody] GenericUpdateRequest request )
    {
        using var dbContext = await GetDb();
        var adminSession = await GetAdminSession();

        // The filter repeats the attribute's permission flags, so a record outside the admin's
        // partitions is reported as not found rather than forbidden.
        var floorOneTimeRunTimeZone = await dbContext.FloorOneTimeRunTimeZones.Where( a => a.Id == id )
            .FilterSoftDeleted().FilterActorByPermission( adminSession, Permissions.Edit_Floor_OneTimeRuns ).FirstOrDefaultAsync();
        if( floorOneTimeRunTimeZone == null )
            return new NotFoundObjectResult( id );

        await ModelBinder.ModelBinder.Bind( floorOneTimeRunTimeZone, request.Properties, dbContext,
            ModelBinderCustomCheck<FloorOneTimeRunTimeZone, MainDatabaseContext>.Create( a => a.Name, ValidateUniqueName ) );
        // The activity is created on the same context before validation, so if validation fails,
        // SaveChangesAsync is never called on it.
        _adminActivityFactory.Create( dbContext, floorOneTimeRunTimeZone, ActivityType.Updated );
        if( Validate( floorOneTimeRunTimeZone ) )
        {
            // changes counts every state entry EF Core writes for this context, not only the
            // schedule row.
            int changes = await dbContext.SaveChangesAsync();
            return new OkObjectResult( new GenericUpdateResponse() { Changes = changes, Id = id } );
        }
        else
            return await ReturnValidationError( request, LastValidationResults.ToArray() );
    }   
}
