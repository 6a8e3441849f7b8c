/*
 * Handles the HTTP endpoints that add, move, edit and delete card-number mapping rows that belong
 * to one panel. Each endpoint opens its own database context and admin session, and loads its
 * target through the panel permission and soft-delete filters before changing anything. Mappings
 * are ordered by SortOrder separately for each MappingFlag value. Adding appends a row after the
 * highest SortOrder for its flag, and sorting moves one row while shifting the rows between its
 * old and new positions by one step. Each method commits all of its changes with one
 * SaveChangesAsync at the end.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Controllers.Gen1;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.Lockset.Schlage.Common;
using ProtectorNet.Licensing.Abstract;
using ProtectorNet.MultiTenant.Abstract;
using ProtectorNet.NCE;
using ProtectorNet.Notifications.Abstract;
using ProtectorNet.RealTime;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebServices.SitesService;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Net.Mime;
using System.Threading.Tasks;
using ValidationContext = System.ComponentModel.DataAnnotations.ValidationContext;
using ProtectorNet.Health.Abstract;

namespace ProtectorNet.WebServices.PanelsService
{
    public partial class PanelsController
    {
        /// <summary>
        /// Creates a mapping on the panel and answers with its new database Id. It returns 404 when
        /// the panel is missing, is soft-deleted or is filtered out by the session's View and Edit
        /// permission flags, and it returns a validation error when the request fails its own
        /// checks.
        /// </summary>
        [HttpPost("/api/Panels/{panelId}/CardMapping")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        public async Task<ActionResult<GenericAddResponse>> AddPanelCardMapping([FromRoute] int panelId, [FromBody] SiteCardMapping request)
        {
            // The context is disposed when the method returns, so tracked changes left unsaved by
            // an early return are discarded.
            await using var db = await GetDb();

            var session = await GetAdminSession();

            // Get panel
            var result = await db.Panels.FilterActorByPermission(session, Permissions.Edit_Panels).FilterSoftDeleted()
                .Include(e => e.CardMapping)
                .Where(e => e.Id == panelId)
                .FirstOrDefaultAsync();

            if (result == null)
            {
                return ReturnNotFoundError(nameof(panelId), panelId);
            }

            // Validation of request
            var validation = request.Validate();
            // Validate returns null when the request passes; any other value becomes the error
            // response, and nothing is written.
            if (validation != null)
            {
                return await ReturnValidationError(request, validation);
            }

            // Add new card mapping
            var nextSort = await db.Panels.Where(e => e.Id == panelId).SelectMany(e => e.CardMapping).Where(e => e.MappingFlag == request.MappingFlag)
                                          .OrderByDescending(e => e.SortOrder)
                                          .FirstOrDefaultAsync();

            // SortOrder continues the sequence for the same MappingFlag only: if the highest
            // existing SortOrder for that flag is 4, the new row gets 5, and the first row for a
            // flag gets 1. Missing nullable request values are stored as 0, while SiteCodeOut is
            // copied as given.
            var mapping = new CardMapping
            {
                MappingFlag = request.MappingFlag,
                NumOfBits = request.NumOfBits.GetValueOrDefault(),
                SiteCodeIn = request.SiteCodeIn.GetValueOrDefault(),
                SiteCodeOut = request.SiteCodeOut,
                CardNumberIn = request.CardNumberIn.GetValueOrDefault(),
                CardNumberOut = request.CardNumberOut.GetValueOrDefault(),
                PanelId = result.Id,
                SortOrder = nextSort == null ? 1 : nextSort.SortOrder + 1
            };

            // Adding through the tracked panel's collection makes SaveChangesAsync insert the row,
            // and the database-generated Id is set on mapping only after that save.
            result.CardMapping.Add(mapping);
            await db.SaveChangesAsync();


            return new GenericAddResponse
            {
                Id = mapping.Id
            };
        }

        /// <summary>
        /// Moves one mapping to position request.Index among the rows that share its MappingFlag.
        /// The rows between its old and new positions each shift one step toward the slot it left.
        /// </summary>
        [HttpPost($"/api/Panels/{{panelId}}/CardMapping/Sort")]
        public async Task<IActionResult> SortCardMapping([FromRoute] int panelId, [FromBody] CardMappingSortRequest request)
        {
            await using var db = await GetDb();
            
            var session = await GetAdminSession();

            // Retrieve card map with associated panel object to update
            var result = await db.Panels.FilterActorByPermission(session, Permissions.Edit_Panels).FilterSoftDeleted().Where(e => e.Id == panelId).Include(e => e.CardMapping)
                                        .SelectMany(e => e.CardMapping).Where(e => e.Id == request.Id).FirstOrDefaultAsync();

            // Exit early if there isn't a result, so the bulk of the function doesn't need nesting.
            if (result == null)
            {
                // This is also reached when the Id exists but belongs to another panel, or to a
                // panel the session's permission filter hides.
                return ReturnNotFoundError(nameof(request.Id), request.Id);
            }

            // Preserve the original index in a variable as we need to modify the result object index to update in the DB.
            var originalIndex = result.SortOrder;

            // The new value is held only in memory until SaveChangesAsync runs, so the range query
            // below still matches this row by its stored, original SortOrder.
            result.SortOrder = request.Index;

            // Override the default update method because we don't want to set the last modified field.
            db.Entry(result).State = EntityState.Modified;

            // Update tracked objects in the DB context within the sort range to be moved either down (false) or up (true)
            var upDirection = originalIndex > request.Index;

            // The range includes both endpoints. When request.Index equals the original position,
            // the range holds only the moved row and nothing else changes.
            var minSort = Math.Min(originalIndex, request.Index);
            var maxSort = Math.Max(originalIndex, request.Index);

            // Only query for the same card mapping flag.
            var affectedMappings = await db.Panels
                                           .Include(e => e.CardMapping)
                                           .Where(e => e.Id == panelId)
                                           .FilterSoftDeleted()
                                           .SelectMany(e => e.CardMapping)
                                           .OrderBy(e => e.SortOrder)
                                           .Where(e => e.SortOrder >= minSort && e.SortOrder <= maxSort && e.MappingFlag == result.MappingFlag)
                                           .ToListAsync();

            // Iterate through the modified items and update their index to ensure consistency.
            foreach (var mapping in affectedMappings)
            {
                // A tracking query returns the instance the context already tracks for the moved
                // row, so reference equality finds it and it keeps request.Index.
                if (mapping == result)
                    continue;

                // Trace moving from 5 to 2 (upDirection true): the rows at 2, 3 and 4 become 3, 4
                // and 5. Moving from 2 to 5: the row at 5 equals request.Index and becomes 4, and
                // the rows at 3 and 4 are below the index and become 2 and 3.
                if (request.Index == mapping.SortOrder)
                    mapping.SortOrder = upDirection ? (mapping.SortOrder + 1) : (mapping.SortOrder - 1);
                else if (request.Index < mapping.SortOrder)
                    mapping.SortOrder++;
                else
                    mapping.SortOrder--;

                // Override the default update method because we don't want to set the last modified field.
                db.Entry(mapping).State = EntityState.Modified;
            }

            // Save the modified items
            await db.SaveChangesAsync();

            return new OkObjectResult(new GenericUpdateResponse { Id = result.Id });
        }

        /// <summary>
        /// Overwrites every editable field of one of the panel's mappings with the request values,
        /// including MappingFlag; SortOrder is not changed.
        /// </summary>
        [HttpPut($"/api/Panels/{{panelId}}/CardMapping/{{id}}")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        [ProducesResponseType(typeof(BaseResponse), 400)]
        public async Task<ActionResult<GenericUpdateResponse>> UpdatePanelCardMapping([FromRoute] int panelId, [FromRoute] int id, [FromBody] SiteCardMapping request)
        {
            await using var db = await GetDb();
            
            var session = await GetAdminSession();

            // Retrieve card map with associated panel object to update
            var result = await db.Panels.FilterActorByPermission(session, Permissions.Edit_Panels).FilterSoftDeleted().Where(e => e.Id == panelId).Include(e => e.CardMapping)
                                        .SelectMany(e => e.CardMapping)
                                        .Where(e => e.Id == id)
                                        .FirstOrDefaultAsync();

            if (result == null)
            {
                // This is reached for an unknown id, for an id under another panel, or for a panel
                // hidden by the permission and soft-delete filters.
                return ReturnNotFoundError(nameof(id), id);
            }
            
            // Validation of request
            var validation = request.Validate();
            if (validation != null)
            {
                return await ReturnValidationError(request, validation);
            }

            // Update values
            result.MappingFlag = request.MappingFlag;
            // Missing nullable values become 0 here, the same as in AddPanelCardMapping.
            result.NumOfBits = request.NumOfBits.GetValueOrDefault();
            result.SiteCodeIn = request.SiteCodeIn.GetValueOrDefault();
            result.SiteCodeOut = request.SiteCodeOut;
            result.CardNumberIn = request.CardNumberIn.GetValueOrDefault();
            result.CardNumberOut = request.CardNumberOut.GetValueOrDefault();

            // Validate entity
            if (!this.Validate(result))
            {
                // Returning here leaves the field changes above unsaved, and they are dropped when
                // the context is disposed.
                return await ReturnValidationError(request, LastValidationResults.ToArray());
            }

            // Update the card mapping on the database
            var changeCount = await db.SaveChangesAsync();

            // Return OK status code with a object containing the amount of changes made to the database and id of the affected entity .
            return new OkObjectResult(new GenericUpdateResponse { Changes = changeCount, Id = id });
        }

        /// <summary>
        /// Removes one mapping from the panel. The remaining rows with the same MappingFlag keep
        /// their SortOrder values, so the position it held stays empty in the sequence.
        /// </summary>
        [HttpDelete($"/api/Panels/{{panelId}}/CardMapping/{{id}}")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        public async Task<ActionResult<GenericDeleteResponse>> DeletePanelCardMapping([FromRoute] int panelId, [FromRoute]int id)
        {
            await using var db = await GetDb();
            
            var session = await GetAdminSession();

            var cardMapping = await db.Panels.FilterActorByPermission(session, Permissions.Edit_Panels).FilterSoftDeleted().Where(e => e.Id == panelId).Include(e => e.CardMapping)
                                      .SelectMany(e => e.CardMapping)
                                      .Where(e => e.Id == id) 
                                      .FirstOrDefaultAsync();

            // If card mapping isn't found return Not Found with the request parameters
            if (cardMapping == null)
            {
                return ReturnNotFoundError(nameof(id), id);
            }

            // Delete card mapping
            db.Entry(cardMapping).State = EntityState.Deleted;

            await db.SaveChangesAsync();

            // Returns Ok with the id of the deleted card mapping on the database.
            return new GenericDeleteResponse(id);
        }
    }
}
