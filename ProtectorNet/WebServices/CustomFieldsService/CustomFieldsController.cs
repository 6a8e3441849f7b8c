/*
 * Exposes tenant-scoped HTTP endpoints to list, look up, add, reorder, update and soft-delete user
 * custom fields, and to add or remove their dropdown options. Each action opens a database context
 * through GetDb, reads the admin session, and narrows its field queries to the session's
 * CustomerId, with most also applying FilterSoftDeleted and a partition or permission filter.
 * Writes either go through the activity factory's SaveLinked or record an activity with Create
 * before one SaveChangesAsync. SortOrder is a run starting at 1 that AddCustomField extends by one
 * and SortCustomField rearranges by shifting neighbours. The per-user query also attaches Entra ID
 * attribute mappings for users whose source is Entra ID.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.EntraID.DTO;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.ModelBinder;
using Microsoft.Extensions.Logging;
using ProtectorNet.ACE.Server;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth;
using ProtectorNet.Db.EntraID;
using ProtectorNet.StatusManager.Abstract;
using Newtonsoft.Json;

namespace ProtectorNet.WebServices.CustomFieldsService;

/// <summary>
/// A request may authenticate through any one of the three listed schemes.
/// </summary>
[Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
public class CustomFieldsController : SydeRo
{
    public CustomFieldsController(IMultiTenantConfigurationManager multiTenantConfigurationManager, ITenantDatabaseLocator dbLocator, ILinkingManager linkingManager, IAdminActivityFactory adminActivityFactory, IPrivilegeCache privilegeCache) : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
    {
    }

    /// <summary>
    /// The ByPrivilege route supplies the permission handed to FilterCustomFieldsByPartition, and
    /// the plain route falls back to View_CustomFields.
    /// </summary>
    [HttpGet("/api/CustomFields")]
    [HttpGet("/api/CustomFields/ByPrivilege/{permission}")]
    public async Task<ActionResult<IPagedResultSet<UserDescriptionField>>> QueryCustomFields([FromQuery] GenericPagedRequest<UserDescriptionField> request, Permissions? permission = Permissions.View_CustomFields, [FromQuery] int? PartitionId = null)
    {
        // await using disposes the context when the action ends, including on early returns such
        // as NotFound.
        await using (var db = await GetDb())
        {
            var session = (await GetAdminSession());
            var query = db.UserDescriptionFields
                .Include(e => e.FieldOptions)
                .FilterCustomFieldsByPartition(session, Permissions.View_CustomFields, permission)
                .Where(a => a.CustomerId == session.CustomerId)
                .FilterSoftDeleted()
                .OptionalFilter(request.Filter)
                ;
            
            // PartitionId only narrows the result: fields with no partition are kept alongside
            // those in the given one. For example, PartitionId=3 keeps fields with PartitionId
            // null or 3 and drops those with 5.
            if (PartitionId.HasValue)
                query = query.Where(e => e.PartitionId == null || e.PartitionId == PartitionId);
            // SortOrder ascending is the default ordering, used when the request sets no order of
            // its own.
            var result = await DefaultPagedResponse(query, request, new OrderByDefinition(OrderByDirection.Ascending, nameof(UserDescriptionField.SortOrder)));
            return Ok(result);
        }
    }

    [HttpGet("/api/CustomFields/{id}")]
    public async Task<ActionResult<GenericFindResponse<UserDescriptionField>>> FindCustomField([FromRoute] int id)
    {
        await using (var db = await GetDb())
        {
            var session = (await GetAdminSession());
            // Only the customer and soft-delete filters apply here, with no partition filter,
            // unlike the listing above.
            var customField = await db.UserDescriptionFields.Include(e => e.FieldOptions).Where(e => e.CustomerId == session.CustomerId).Where(e => e.Id == id).FilterSoftDeleted().FirstOrDefaultAsync();
            if (customField == null)
                return NotFound(id);
            return Ok(new GenericFindResponse<UserDescriptionField>(customField));
        }
    }

    /// <summary>
    /// Without a user id only field definitions are returned, each with a null Value. With one,
    /// each field carries that user's stored value.
    /// </summary>
    [RequiresAccessToAnyPartition(Permissions.View_CustomFields)]
    [HttpGet("/api/Users/{userId}/CustomFields")]
    [HttpGet("/api/Users/CustomFields")]
    public async Task<ActionResult<QueryCustomFieldsForUserResponse>> QueryCustomFieldsForUser([FromRoute] int? userId, [FromQuery] QueryCustomFieldsForUser request)
    {
        await using (var db = await GetDb())
        {
            var session = (await GetAdminSession());

            // Find CustomFields by partitions
            IEnumerable<int> partitionIds = new List<int>();
            // A missing PartitionId in the request leaves the list empty, and then only fields
            // with no partition match.
            if (request.PartitionId != null)
                partitionIds = request.PartitionId;

            // A found user's own partitions replace any sent in the request. An unknown user id
            // keeps the request's list, and values are still looked up for that id.
            if (userId.HasValue)
            {
                var user = db.Users.Where(u => u.Id == userId).FirstOrDefault();
                if (user != null)
                    partitionIds = user.GetPartitionIds(db);
            }

            // Fields with a null PartitionId always pass. Others need their partition id in the
            // list. Value is the first stored value for the user, or null when there is none or no
            // user id was given.
            var query = db.UserDescriptionFields.Include(e => e.FieldOptions).Where(a => a.CustomerId == session.CustomerId).Where(a => a.PartitionId == null || partitionIds.Contains(a.PartitionId.GetValueOrDefault()))
                .FilterCustomFieldsByPartition(session, Permissions.View_CustomFields, Permissions.View_CustomFields)
                .FilterSoftDeleted()
                .OptionalFilter(request.Filter)
                .OrderBy(nameof(UserDescriptionField.SortOrder))
                .Select(a => new UserCustomField()
                {
                    Id = a.Id,
                    Name = a.Name,
                    Value = userId == null ? null : a.FieldValues.Where(c => c.UserId == userId).Select(c => c.Value).FirstOrDefault(),
                    Mandatory = a.Mandatory,
                    FieldOptions = a.FieldOptions.ToList(),
                    FormatString = a.FormatString,
                    Type = a.Type,
                    MappedToLDAPField = a.MappedToLDAPField,
                    AppearsInMonitoring = a.AppearsInMonitoring
                });

            // The list is loaded first so the Entra ID mapping below can be applied to the results
            // in memory.
            var fields = await query.ToListAsync();

            // The user's source is only looked up when there are fields to annotate and a user id
            // was given.
            if (fields.Count > 0 && userId != null)
            {
                var userSource = await db.Users.Where(a => a.Id == userId).Select(a => a.UserSource).FirstOrDefaultAsync();
                if (userSource == ObjectSource.EntraId)
                {
                    var entraConfig = await db.EntraIDConfigs.FirstOrDefaultAsync();
                    // An absent or empty UserMapping, or JSON that deserializes to null, gives an
                    // empty list, so every MappedToEntraIDField is left null.
                    var entraMappings = entraConfig != null && entraConfig.UserMapping != null && entraConfig.UserMapping != "" ? JsonConvert.DeserializeObject<List<EntraMapping>>(entraConfig.UserMapping) ?? new List<EntraMapping>() : new List<EntraMapping>();

                    fields.ForEach(a =>
                    {
                        // Each field takes the EntraAttribute of the first mapping whose CustomId
                        // equals its Id. For example, a mapping with CustomId 12 fills only the
                        // field with Id 12.
                        a.MappedToEntraIDField = entraMappings?.Where(c => c.CustomId == a.Id).Select(c => c.EntraAttribute).FirstOrDefault();
                    });
                }
            }
            
            // UserId echoes the route value and is null on the plain route.
            return Ok(new QueryCustomFieldsForUserResponse()
            {
                UserId = userId,
                Results = fields
            });
        }
    }

    [HttpPost("/api/CustomFields/{id}/Option")]
    [RequiresAccessToAnyPartition(Permissions.Edit_CustomFields)]
    public async Task<ActionResult<GenericAddResponse>> AddCustomFieldOption([FromRoute] int id, [FromBody] AddCustomFieldOption request)
    {
        await using (var db = await GetDb())
        {
            
            var adminSession = await GetAdminSession();

            // Options can only be added under a non-deleted field of this customer that passes the
            // partition filter for Edit_CustomFields. Otherwise the response is NotFound with the
            // field id.
            var fieldExists = await db.UserDescriptionFields
                .Where(e => e.Id == id)
                .Where(e => e.CustomerId == adminSession.CustomerId)
                .FilterSoftDeleted()
                .FilterCustomFieldsByPartition(adminSession, Permissions.Edit_CustomFields)
                .AnyAsync();
            if (!fieldExists)
                return NotFound(id);

            // A match here rejects the request with NameInUse on Name, before anything is added.
            var existingWithSameName = await db.UserDescriptionFieldOptions.Where(e => e.DescriptionFieldId == id)
                .Where(e => e.Name.ToLower() == request.Name).FilterGlobalByPermission(adminSession, Permissions.Edit_CustomFields).FirstOrDefaultAsync();
            if (existingWithSameName != null)
            {
                return await ReturnValidationError(request, new ValidationResult(Lang.Validation.NameInUse, new string[] { nameof(request.Name) }));
            }

            var option = new UserDescriptionFieldOption()
            {
                DescriptionFieldId = id,
                Name = request.Name
            };
            
            // The option joins the option set through DescriptionFieldId, not the field's
            // FieldOptions list. Its Id is read after SaveLinked has run.
            db.UserDescriptionFieldOptions.Add(option);
            await _adminActivityFactory.SaveLinked(db, option, ActivityType.Added);
            
            return Ok(new GenericAddResponse()
            {
                Id = option.Id
            });
        }
    }

    [HttpPost("/api/CustomFields/Sort")]
    [RequiresAccessToAnyPartition(Permissions.Edit_CustomFields)]
    public async Task<ActionResult<GenericUpdateResponse>> SortCustomField([FromBody] SortCustomField request)
    {
        await using (var db = await GetDb())
        {
            var adminSession = await GetAdminSession();
            // Only the moved field goes through the partition filter. The neighbours loaded below
            // do not.
            var specifiedField = await db.UserDescriptionFields
                .BindCustomer(adminSession.CustomerId)
                .FilterSoftDeleted()
                .FilterCustomFieldsByPartition(adminSession, Permissions.Edit_CustomFields)
                    .Where(e => e.Id == request.Id)
                    .FirstOrDefaultAsync();

            // If userdescription does not exist, no action is possible.
            if (specifiedField == null)
                return await ReturnValidationError(request, new ValidationResult(Lang.Validation.CustomFieldNotFound));

            // Moving a field shifts each field between its old and new position by one. For
            // example, with fields at 1..5, moving 2 to 4 turns 3→2 and 4→3, and moving 4 to 2
            // turns 2→3 and 3→4.
            int originalIndex = specifiedField.SortOrder;
            specifiedField.SortOrder = request.Index;
            db.Entry(specifiedField).State = EntityState.Modified;

            // True when the field moves to a lower SortOrder, which decides which way the field on
            // the target index gives way.
            bool upDirection = originalIndex > request.Index;

            int minSort = Math.Min(originalIndex, request.Index);
            int maxSort = Math.Max(originalIndex, request.Index);
            // The range is checked against stored SortOrder values, so the moved field is still
            // found at its old position. The tracked query returns that same instance, which the
            // reference check skips. If Index equals the old position, min and max match and no
            // other field changes.
            var customFields = await db.UserDescriptionFields
                .BindCustomer(adminSession.CustomerId)
                .FilterSoftDeleted()
                .Where(e => e.SortOrder >= minSort && e.SortOrder <= maxSort)
                .OrderBy(e => e.SortOrder)
                .ToListAsync();

            foreach (var customField in customFields)
            {
                if (customField == specifiedField)
                    continue;

                // The field on the target index moves opposite to the moved field. Fields strictly
                // between the two positions step toward the old one.
                if (request.Index == customField.SortOrder)
                    customField.SortOrder += upDirection ? 1 : -1;
                else if (request.Index < customField.SortOrder)
                    customField.SortOrder += 1;
                else
                    customField.SortOrder -= 1;

                db.Entry(customField).State = EntityState.Modified;
            }

            // A single save writes the moved field and every shifted neighbour together.
            await db.SaveChangesAsync();

            return Ok(new GenericUpdateResponse() { Id = specifiedField.Id });
        }
    }

    [HttpPost("/api/CustomFields")]
    [RequiresAccessToAnyPartition(Permissions.Add_CustomFields)]
    public async Task<ActionResult<GenericAddResponse>> AddCustomField([FromBody] AddCustomField request)
    {
        ActionResult modelStateValidationResult = null;
        // Model state is checked before any database work. A failure returns the validation result
        // at once.
        if (!ValidateModelState(out modelStateValidationResult))
            return modelStateValidationResult;

        await using (var db = await GetDb())
        {
            // Check Name uniqueness
            var session = (await GetAdminSession());
            // The name check ignores case and skips soft-deleted fields, so a deleted field's name
            // can be reused. Only fields that pass FilterCustomFieldsByPartition for
            // View_CustomFields are compared.
            var existingWithSameName = await db.UserDescriptionFields
                .Where(a => a.CustomerId == session.CustomerId)
                .Where(a => a.Name.ToLower() == request.Name.ToLower()).FilterSoftDeleted().FilterCustomFieldsByPartition(session, Permissions.View_CustomFields).FirstOrDefaultAsync();
            if (existingWithSameName != null)
            {
                return await ReturnValidationError(request, new ValidationResult(Lang.Validation.NameInUse, new string[] { nameof(request.Name) }));
            }

            // Get Biggest SortOrder
            var customField = await db.UserDescriptionFields.BindCustomer(session.CustomerId).FilterSoftDeleted()
                .OrderByDescending(e => e.SortOrder).FirstOrDefaultAsync();

            var userDescription = new UserDescriptionField(session.CustomerId, request.Name);
            userDescription.Mandatory = request.Mandatory;
            userDescription.AppearsInMonitoring = request.AppearsInMonitoring;
            userDescription.Type = request.Type;
            userDescription.FormatString = request.FormatString;
            userDescription.SortOrder = customField == null ? 1 : (customField.SortOrder + 1);
            userDescription.AppearsInUsersPage = request.AppearsInUsersPage;
            // A null PartitionId gives a field that the partition lists in the queries above never
            // exclude.
            userDescription.PartitionId = request.PartitionId;

            // Options are only stored for Dropdown fields. Options sent with any other type are
            // ignored.
            if (userDescription.Type == UserDescriptionType.Dropdown)
            {
                // Empty?
                if (request.Options.Count == 0)
                {
                    return await ReturnValidationError(request, new ValidationResult(Lang.Validation.CustomFieldRequiresOption, new string[] { nameof(request.Options) }));
                }

                // The first option over 256 characters rejects the whole request before the field
                // is added to the context, so no partly built field stays tracked.
                foreach (var name in request.Options)
                {
                    if (name.Length > 256)
                    {
                        return await ReturnValidationError(request, new ValidationResult(Lang.Validation.CustomFieldOptionMaxLength, new string[] { nameof(request.Options) }));
                    }

                    userDescription.FieldOptions.Add(new UserDescriptionFieldOption() { Name = name });
                }
            }
            
            db.UserDescriptionFields.Add(userDescription);

            // SaveLinked runs before InclusiveAdd, and the returned Id is read only after both
            // have finished.
            await _adminActivityFactory.SaveLinked(db, userDescription, ActivityType.Added);
            await InclusivePrivilegesExtension.InclusiveAdd(db, session, _privilegeCache, Permissions.Add_CustomFields, userDescription);
            return Ok(new GenericAddResponse()
            {
                Id = userDescription.Id
            });
        }
    }

    [HttpPut("/api/CustomFields/{id}")]
    [RequiresAccessToAnyPartition(Permissions.Edit_CustomFields)]
    public async Task<ActionResult<GenericUpdateResponse>> UpdateCustomField([FromRoute] int id, [FromBody] GenericUpdateRequest request)
    {
        await using (var db = await GetDb())
        {
            var session = (await GetAdminSession());
            var result = await db.UserDescriptionFields
                .Where(a => a.Id == id)
                .Where(a => a.CustomerId == session.CustomerId)
                .FilterSoftDeleted()
                .FilterCustomFieldsByPartition(session, Permissions.Edit_CustomFields).FirstOrDefaultAsync();


            if (result == null)
            {
                return await ReturnValidationError(request, new ValidationResult(Lang.Validation.CustomFieldNotFound));
            }

            // Request properties are written onto the tracked entity first and validated
            // afterwards. Nothing is saved when validation fails.
            await ModelBinder.ModelBinder.Bind<UserDescriptionField, MainDatabaseContext>(result, request.Properties, null);

            // The Modified activity is created before validation. It is only written, together
            // with the field, when Validate passes.
            _adminActivityFactory.Create(db, result, ActivityType.Modified);

            if (Validate(result))
            {
                var changeCount = await db.SaveChangesAsync();
                return Ok(new GenericUpdateResponse()
                {
                    Changes = changeCount,
                    Id = id
                });
            }

            // LastValidationResults holds the failures found by the Validate call above.
            return await ReturnValidationError(request, LastValidationResults.ToArray());
        }
    }

    [RequiresAccessToAnyPartition(Permissions.Delete_CustomFields)]
    [HttpDelete("/api/CustomFields/{id}")]
    public async Task<ActionResult<GenericDeleteResponse>> Delete([FromRoute] int id)
    {
        await using (var db = await GetDb())
        {
            var session = await GetAdminSession();
            // Soft-deleted fields are excluded, so deleting the same id a second time returns not
            // found.
            var result = await db.UserDescriptionFields
                .Where(a => a.Id == id && a.CustomerId == session.CustomerId)
                .FilterSoftDeleted()
                .FilterCustomFieldsByPartition(session, Permissions.Delete_CustomFields).FirstOrDefaultAsync();
            if (result == null)
                return ReturnNotFoundError(nameof(id), id);

            // The row is kept and only marked deleted. Every query in this controller filters it
            // out through FilterSoftDeleted.
            result.DoSoftDelete();

            _adminActivityFactory.Create(db, result, ActivityType.Deleted);

            await db.SaveChangesAsync();

            return Ok(new GenericDeleteResponse(id));
        }
    }

    [RequiresAccessToAnyPartition(Permissions.Edit_CustomFields)]
    [HttpDelete("/api/CustomFields/{id}/Option")]
    public async Task<ActionResult<GenericDeleteResponse>> DeleteCustomFieldOption([FromRoute] int id, [FromBody] DeleteCustomFieldOption request)
    {
        await using (var db = await GetDb())
        {
            var adminSession = await GetAdminSession();
            // Options of soft-deleted fields, or of fields outside the session's partitions for
            // Edit_CustomFields, cannot be removed here.
            var fieldExists = await db.UserDescriptionFields
                .Where(e => e.Id == id)
                .Where(e => e.CustomerId == adminSession.CustomerId)
                .FilterSoftDeleted()
                .FilterCustomFieldsByPartition(adminSession, Permissions.Edit_CustomFields)
                .AnyAsync();
            if (!fieldExists)
                return NotFound(id);

            var fieldOption = await db.UserDescriptionFieldOptions
                .Where(e => e.DescriptionFieldId == id)
                .Where(e => e.Id == request.Id)
                .FilterGlobalByPermission(adminSession, Permissions.Edit_CustomFields)
                .FirstOrDefaultAsync();

            // A missing field and a missing option both return NotFound with the field id. Only a
            // success returns the option's id.
            if (fieldOption == null)
                return NotFound(id);

            // Options are removed outright, unlike fields, which are soft-deleted.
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
