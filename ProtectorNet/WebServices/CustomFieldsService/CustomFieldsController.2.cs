/*
 * Serves HTTP endpoints that list, fetch, create, reorder, update and delete custom user fields,
 * and add or remove the selectable options of a field. Each action first gets the tenant database
 * and the admin session from the base class. It then limits its queries to the session's
 * CustomerId, and most actions also drop soft-deleted rows and apply a permission filter. Writes
 * go through the admin activity factory, either with SaveLinked or with Create followed by
 * SaveChangesAsync. A new field gets a SortOrder one above the current highest, and the sort
 * endpoint shifts the fields lying between a field's old and new position.
 */
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Db;
using ProtectorNet.Lang.WebErrorMessages;
using ProtectorNet.WebAPI.Common.DTOs;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.ModelBinder;
using ProtectorNet.CommonActors;
using ProtectorNet.WebAPI.Server.CustomFields;
using ProtectorNet.NCE;
using System;

namespace ProtectorNet.WebServices.CustomFieldsService
{
    /// <summary>
    /// Both schemes are listed in one comma-separated string, so a request signed in with either
    /// cookies or an apikey passes.
    /// </summary>
    [Authorize (AuthenticationSchemes = "Cookies,apikey")]
    public class CustomFieldsController : SydeRo
    {     
        /// <summary>
        /// The constructor only forwards its services to the base class; the actions below reach
        /// them through inherited members such as _adminActivityFactory and _privilegeCache.
        /// </summary>
        public CustomFieldsController(
                ProtectorNet.CommonActors.IMultiTenantConfigurationManager multiTenantConfigurationManager,
                ProtectorNet.MultiTenant.Database.ITenantDatabaseLocator dbLocator,
                ProtectorNet.ACE.Server.ILinkingManager linkingManager,
                AdminActivity.IAdminActivityFactory adminActivityFactory,
                Auth.Abstract.IPrivilegeCache privilegeCache
            ) : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
        { }

        /// <summary>
        /// Both routes reach this action; only the ByPrivilege route supplies permission, and
        /// otherwise it falls back to UserQuery.
        /// </summary>
        [HttpGet("/api/CustomFields")]
        [HttpGet("/api/CustomFields/ByPrivilege/{Permission}")]
        public async Task<ActionResult<IPagedResultSet<UserDescriptionField>>> QueryCustomFields(
            [FromQuery] GenericPagedRequest<UserDescriptionField> request, Permissions? permission = Permissions.UserQuery )
        {
            var db = await GetDb();
            var session = await GetAdminSession();
            // FilterGlobalByPermission receives UserCustomFieldQuery together with the route
            // permission; the other clauses keep only this customer's non-deleted fields and then
            // apply the optional filter from the request.
            var query = db.UserDescriptionFields
                .Include(a => a.FieldOptions)
                .FilterGlobalByPermission(session, Permissions.UserCustomFieldQuery, permission)
                .Where(a=> a.CustomerId == session.CustomerId)
                .FilterSoftDeleted()
                .OptionalFilter(request.Filter);
            // Paging is done by DefaultPagedResponse, which receives ascending SortOrder as its
            // ordering definition.
            var fetched = await DefaultPagedResponse(query, request, new OrderByDefinition(OrderByDirection.Ascending, "SortOrder"));
            return Ok(fetched);
        }

        [HttpGet("/api/CustomFields/{Id}")]
        public async Task<ActionResult<GenericFindResponse<UserDescriptionField>>> FindCustomField([FromRoute] int id)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            // Matching on both CustomerId and Id means an id that belongs to another customer
            // gives the same 404 as an id that does not exist.
            var customField = await db.UserDescriptionFields
                .Include(e=>e.FieldOptions)
                .Where(e => e.CustomerId == session.CustomerId && e.Id == id)
                .FilterSoftDeleted().FirstOrDefaultAsync();

            if (customField == null)
                return NotFound(id);

            return Ok(new GenericFindResponse<UserDescriptionField>(customField));
        }

        /// <summary>
        /// Used to query custom fields on user page, with their respective user specific value
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.UserQuery)]
        [HttpGet("/api/Users/{UserId}/CustomFields")]
        [HttpGet("/api/Users/CustomFields")]
        public async Task<ActionResult<QueryCustomFieldsForUserResponse>> QueryCustomFieldsForUser(
            [FromRoute] int? userId, 
            [FromQuery] QueryCustomFieldsForUser request)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            // The projection runs inside the database query, so each field's options and the
            // user's value are read in the same round trip.
            var query = db.UserDescriptionFields.Include(a=>a.FieldOptions)
                .Where(a=>a.CustomerId == session.CustomerId)
                .FilterSoftDeleted()
                .OptionalFilter(request.Filter)
                .OrderBy("SortOrder")
                .Select(a=> new UserCustomField
                {
                    Name = a.Name,
                    
                    Value = userId == null ? null : a.FieldValues.Where(c => c.UserId == userId)
                                .Select(c => c.Value).FirstOrDefault(),
                    
                    Mandatory = a.Mandatory,
                    FieldOptions = a.FieldOptions.ToList(),
                    FormatString = a.FormatString,
                    Type = a.Type,
                    MappedToLDAPField = a.MappedToLDAPField,
                    AppearsInMonitoring = a.AppearsInMonitoring,
                });

            // UserId is echoed back as received, so it is null for the route without a user id.
            var response = new QueryCustomFieldsForUserResponse()
            {
                UserId = userId,
                Results = await query.ToListAsync()
            };
            return Ok(response);
        }
        [HttpPost("/api/CustomFields")]
        [RequiresAccessToAnyPartition(Permissions.UserCustomFieldAdd)]
        public async Task<ActionResult<GenericAddResponse>> AddCustomField([FromBody] AddCustomField request)
        {
            // Model-state validation runs before any database access; on failure the result it
            // prepares is returned as is.
            if (!ValidateModelState(out var toReturnVal))
                return toReturnVal;

            var db = await GetDb();
            var session = await GetAdminSession();

            // The name check ignores case and skips soft-deleted fields, so "Badge" is rejected
            // while "badge" is live, but a deleted field's name can be reused.
            var existingWithSameName = await db.UserDescriptionFields
                .Where(e => e.CustomerId == session.CustomerId && e.Name.ToLower() == request.Name.ToLower())
                .FilterSoftDeleted()
                .FirstOrDefaultAsync();

            if (existingWithSameName != null)
                return await ReturnValidationError(request, new ValidationResult(ProtectorNet.Lang.Validation.NameInUse, new[] { nameof(request.Name) }));

            // lastChild is this customer's non-deleted field with the highest SortOrder; if that
            // is 4 the new field gets 5, and with no fields it gets 1.
            var lastChild = await db.UserDescriptionFields
                .BindCustomer(session.CustomerId)
                .FilterSoftDeleted().OrderByDescending(nameof(UserDescriptionField.SortOrder)).FirstOrDefaultAsync();

            var customField = new UserDescriptionField(session.CustomerId, request.Name)
            {
                Mandatory = request.Mandatory,
                AppearsInMonitoring = request.AppearsInMonitoring,
                Type = request.Type,
                FormatString = request.FormatString,
                SortOrder = (lastChild == null) ? 1 : lastChild.SortOrder + 1,
                AppearsInUsersPage = request.AppearsInUsersPage
            };
            
            

            // Options are read only for Selectable fields; for any other type request.Options is
            // ignored.
            if (customField.Type == UserDescriptionType.Selectable)
            {
                // A Selectable field with no options is rejected before anything is added to the
                // context.
                if (request.Options.Count == 0)
                {
                    return await ReturnValidationError(request, new ValidationResult(
                        ProtectorNet.Lang.Validation.CustomFieldRequiresOption,
                        new[] { nameof(request.Options) }));
                }

                // Every option is checked as it is added; the first one longer than 256 characters
                // ends the request, and because the field has not yet been added to db, nothing
                // from the request is kept.
                foreach (var option in request.Options)
                {
                    if (option.Length > 256)
                    {
                        return await ReturnValidationError(request, new ValidationResult(ProtectorNet.Lang.Validation.CustomFieldOptionMaxLength,
                            new[] { nameof(request.Options) }));
                    }
                    customField.FieldOptions.Add(new UserDescriptionFieldOption() { Name = option });
                }
                
            }
            db.UserDescriptionFields.Add(customField);

            // The response Id is read only after SaveLinked and InclusiveAdd have run on the
            // tracked field.
            await _adminActivityFactory.SaveLinked(db,customField, ActivityType.Added);
            await Auth.InclusivePrivilegesExtension.InclusiveAdd(db, session, _privilegeCache, Permissions.UserCustomFieldAdd, customField);
            return Ok(new GenericAddResponse()
            {
                Id = customField.Id
            });
        }
        
        /// <summary>
        /// The existence check matches only Id and CustomerId; it does not look at soft deletion or
        /// the field's Type.
        /// </summary>
        [HttpPost("/api/CustomFields/{Id}/Option")]
        [RequiresAccessToAnyPartition(Permissions.UserCustomFieldUpdate)]
        public async Task<ActionResult<GenericAddResponse>> AddCustomFieldOption([FromRoute] int id, [FromBody] AddCustomFieldOption request)
        {        
            var db = await GetDb();

            var adminSession = await GetAdminSession();

            var fieldExists = await db.UserDescriptionFields
                .AnyAsync(e => e.Id == id && e.CustomerId == adminSession.CustomerId);

            if (!fieldExists)
                return await ReturnValidationError(request, new ValidationResult(ProtectorNet.Lang.Validation.CustomFieldNotFound));

            // The null-conditional call gives null when Name is null; the duplicate check compares
            // lowercase names among this field's options only.
            var lowerName = request.Name?.ToLower();
            var existingWithSameName = await db.UserDescriptionFieldOptions
                .Where(e => e.DescriptionFieldId == id && e.Name.ToLower() == lowerName)
                .FilterGlobalByPermission(adminSession,Permissions.UserCustomFieldUpdate)
                .FirstOrDefaultAsync();

            if (existingWithSameName != null)
                return await ReturnValidationError(request, new ValidationResult(ProtectorNet.Lang.Validation.NameInUse, new[] { nameof(request.Name) }));

            var option = new UserDescriptionFieldOption()
            {
                DescriptionFieldId = id,
                Name=request.Name,
            };
         
            db.UserDescriptionFieldOptions.Add(option);
            await _adminActivityFactory.SaveLinked(db,option, ActivityType.Added);

            return Ok(new GenericAddResponse()
            {
                Id = option.Id
            });

        }
        /// <summary>
        /// Moves one field to request.Index and shifts the fields between the old and new positions
        /// by one. Example: with fields at 1 to 5, moving the field at 4 to 2 makes upDirection
        /// true and the range 2 to 4. The field at 2 equals Index and becomes 3, the field at 3 is
        /// above Index and becomes 4, and the moved field takes 2.
        /// </summary>
        [HttpPost("/api/CustomFields/Sort")]
        [RequiresAccessToAnyPartition(Permissions.UserCustomFieldUpdate)]
        public async Task<ActionResult<GenericUpdateResponse>> SortCustomField([FromBody] SortCustomField request)
        {
            var db = await GetDb();

            var adminSession = await GetAdminSession();

            var specifiedField = await db.UserDescriptionFields
                .BindCustomer(adminSession.CustomerId)
                .FilterSoftDeleted()
                .FilterGlobalByPermission(adminSession, Permissions.UserCustomFieldUpdate)
                .FirstOrDefaultAsync(e => e.Id == request.Id);

            if (specifiedField == null)
                return await ReturnValidationError(request, new ValidationResult(ProtectorNet.Lang.Validation.CustomFieldNotFound));

            // The old position must be saved before SortOrder is overwritten, because it bounds
            // the range of fields that shift.
            int originalIndex = specifiedField.SortOrder;
            specifiedField.SortOrder = request.Index;

            db.Entry(specifiedField).State = EntityState.Modified;

            // A move to a smaller index counts as up; this decides whether the field sitting at
            // the target index is pushed down (+1) or up (-1).
            bool upDirection = originalIndex > request.Index;

            var minSort = Math.Min(originalIndex, request.Index);
            var maxSort = Math.Max(originalIndex, request.Index);

            // The range filter uses the stored SortOrder values, so the moved field comes back
            // too, as the same tracked instance; this is why the reference comparison below can
            // skip it.
            var customFields = await db.UserDescriptionFields
                .BindCustomer(adminSession.CustomerId)
                .FilterSoftDeleted()
                .OrderBy(e=>e.SortOrder)
                .Where(e => e.SortOrder >= minSort && e.SortOrder <= maxSort).ToListAsync();
            foreach (var customField in customFields)
            {
                if (customField == specifiedField)
                    continue;

                // Moving 2 to 4 shows the down case: the field at 3 is below Index and becomes 2,
                // and the field at 4 equals Index with upDirection false and becomes 3.
                if(request.Index == customField.SortOrder)
                    customField.SortOrder += upDirection ? 1 : -1;
                else if(request.Index < customField.SortOrder)
                    customField.SortOrder += 1;
                else
                    customField.SortOrder -= 1;

                db.Entry(customField).State = EntityState.Modified;
            }
            // One SaveChangesAsync writes the moved field and every shifted field together.
            await db.SaveChangesAsync();

            return Ok(new GenericUpdateResponse()
            {
                Id = specifiedField.Id
            });
        }
        /// <summary>
        /// The request carries a generic property bag, which ModelBinder.Bind applies onto the
        /// loaded entity; the field must belong to the customer, not be soft-deleted and pass the
        /// update permission filter.
        /// </summary>
        [HttpPut("/api/CustomFields/{Id}")]
        [RequiresAccessToAnyPartition(Permissions.UserCustomFieldUpdate)]
        public async Task<ActionResult<GenericUpdateResponse>> UpdateCustomField([FromRoute] int id, [FromBody] GenericUpdateRequest request)
        {
            var db = await GetDb();

            var session = await GetAdminSession();
            var result = await db.UserDescriptionFields
                .Where(a=>a.Id == id)
                .Where(a=>a.CustomerId == session.CustomerId)
                .FilterSoftDeleted()
                .FilterGlobalByPermission(session, Permissions.UserCustomFieldUpdate)
                .FirstOrDefaultAsync();

            if(result == null)
                return await ReturnValidationError(request,new ValidationResult(ProtectorNet.Lang.Validation.CustomFieldNotFound));

            await ModelBinder.ModelBinder.Bind(result, request.Properties);
            // The activity entry is created before validation, but SaveChangesAsync runs only when
            // Validate succeeds, so nothing from this context is saved on failure.
            _adminActivityFactory.Create(db, result, ActivityType.Updated);	
            
            if (Validate(result))
            {
                // Changes reports the count that SaveChangesAsync returns.
                var changeCount = await db.SaveChangesAsync();
                return Ok(new GenericUpdateResponse()
                {
                    Changes = changeCount,
                    Id = id
                });
            }
            else
                return await ReturnValidationError(request, LastValidationResults.ToArray());
        }

        [RequiresAccessToAnyPartition(Permissions.UserCustomFieldDelete)]
        [HttpDelete("/api/CustomFields/{Id}")]
        public async Task<ActionResult<GenericDeleteResponse>> Delete([FromRoute] int id)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            var result = await db.UserDescriptionFields
                .FilterSoftDeleted()
                .Where(a=>a.Id == id && a.CustomerId == session.CustomerId).FilterGlobalByPermission(session, Permissions.UserCustomFieldDelete).FirstOrDefaultAsync();
            if (result == null)
                return ReturnNotFoundError(nameof(id), id);

            // The field is soft-deleted, so its row stays; the FilterSoftDeleted calls in this
            // controller then hide it. The SortOrder values of the other fields are left as they
            // are.
            result.DoSoftDelete();

            _adminActivityFactory.Create(db, result, ActivityType.Deleted);	
            await db.SaveChangesAsync();

            return Ok(new GenericDeleteResponse(id));
        }

        [RequiresAccessToAnyPartition(Permissions.UserCustomFieldUpdate)]
        [HttpDelete("/api/CustomFields/{id}/Option")]
        public async Task<ActionResult<GenericDeleteResponse>> DeleteCustomFieldOption([FromRoute] int id, [FromBody] DeleteCustomFieldOption request)
        {
            var db = await GetDb();
            var adminSession = await GetAdminSession();

            // The field check matches only Id and CustomerId, as in AddCustomFieldOption.
            var fieldExists = await db.UserDescriptionFields
                .AnyAsync(e => e.Id == id && e.CustomerId == adminSession.CustomerId);

            if (!fieldExists)
                return NotFound(id);

            // The option must belong to the field in the route; a missing field and a missing
            // option both return NotFound with the field id.
            var fieldOption = await db.UserDescriptionFieldOptions
                .Where(e => e.DescriptionFieldId == id && e.Id == request.Id)
                .FilterGlobalByPermission(adminSession,Permissions.UserCustomFieldUpdate).FirstOrDefaultAsync();

            if (fieldOption == null)
                return NotFound(id);

            // Options are removed outright by setting the entry state to Deleted, unlike fields,
            // which are soft-deleted.
            db.Entry(fieldOption).State = EntityState.Deleted;

            _adminActivityFactory.Create(db, fieldOption, ActivityType.Deleted);	
            await db.SaveChangesAsync();

            return Ok(new GenericDeleteResponse()
            {
                Id = fieldOption.Id
            });
        }
    }
}
