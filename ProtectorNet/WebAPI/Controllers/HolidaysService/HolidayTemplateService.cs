/*
 * Serves HTTP endpoints that list, add, replace and soft-delete holiday templates. Each template
 * is one row whose Template column holds the whole request body as JSON. Every action opens its
 * own database context through GetDb and reads the admin session, whose AdministratorId and
 * IsSysAdmin decide which rows it may see or change. Adding and replacing also require that every
 * partition id used as a dictionary key is one the session may use with Add_Holidays.
 */
using ProtectorNet.ACE.Server;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebServices;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using ProtectorNet.Lang;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;

namespace ProtectorNet.WebAPI.Controllers.HolidaysService;

[Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
public class HolidayTemplateService : SydeRo
{
    public HolidayTemplateService(
        IMultiTenantConfigurationManager multiTenantConfigurationManager,
        ITenantDatabaseLocator dbLocator,
        ILinkingManager linkingManager,
        IAdminActivityFactory adminActivityFactory,
        IPrivilegeCache privilege) : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilege)
    {
    }

    [RequiresAccessToAnyPartition(Permissions.Add_Holidays)]
    [HttpGet("/api/Holidays/Templates")]
    public async Task<ActionResult<GenericPagedResponse<HolidayTemplate>>> QueryHolidayTemplates([FromQuery] GenericPagedRequest<HolidayTemplate> request)
    {
        using var db = await GetDb();

        var session = await GetAdminSession();

        // Lists global templates plus the caller's own, so a non-sysadmin also sees global ones
        // that update and delete will not match.
        var query = db.HolidayTemplates
            .FilterSoftDeleted()
            .Where(e => e.Global || e.AdministratorId == session.AdministratorId);
        // Id ascending is passed as the default ordering for the paged result.
        var response = await DefaultPagedResponse(query, request, new OrderByDefinition(OrderByDirection.Ascending, "Id"));
        return new OkObjectResult(response);
    }

    [RequiresAccessToAnyPartition(Permissions.Add_Holidays)]
    [HttpPost("/api/Holidays/Templates")]
    public async Task<ActionResult<GenericAddResponse>> AddHolidayTemplate([FromBody] AddHolidayTemplate request)
    {
        using var db = await GetDb();

        var session = await GetAdminSession();

        // The keys of all four dictionaries are partition ids, and Union already drops duplicates:
        // Door keys {1,2} and User keys {2,5} give [1,2,5].
        var partitions = request.Door.Keys
            .Union(request.Floor.Keys)
            .Union(request.Device.Keys)
            .Union(request.User.Keys)
            .Distinct()
            .ToList();
        // Loads only the requested partitions that pass the permission filter; any id missing from
        // this list fails the loop below.
        var partitionsSelected = await db.Partitions
            .FilterPartitionByPermission(session, Permissions.Add_Holidays)
            .FilterSoftDeleted()
            .Where(a => partitions.Contains(a.Id))
            .ToListAsync();

        // The whole request, including Name and Global, becomes the stored JSON.
        var template = JsonConvert.SerializeObject(request);

        // A body whose dictionaries are all empty is rejected before anything is saved.
        if (partitions.Count == 0)
        {
            return await ReturnValidationError(request, new ValidationResult(Validation.UserRequiresPartitions));
        }
        // Every requested id must have been loaded above: if [1,3] is requested and only 1 is
        // permitted, the error names 3 and nothing is added.
        foreach (var partitionId in partitions)
        {
            var partition = partitionsSelected.Where(a => a.Id == partitionId).FirstOrDefault();
            if (partition == null)
            {
                return await ReturnValidationError(request, new ValidationResult(string.Format(Validation.PartitionRequiredId, partitionId)));
            }
        }

        var userTemplate = new HolidayTemplate
        {
            Name = request.Name,
            Template = template,
            Global = (session.IsSysAdmin ? request.Global : false),
            AdministratorId = session.AdministratorId
        };
        db.HolidayTemplates.Add(userTemplate);
        // Saving assigns the new row's Id, which the response returns.
        await db.SaveChangesAsync();

        return new OkObjectResult(new GenericAddResponse
        {
            Id = userTemplate.Id,
        });
    }

    [RequiresAccessToAnyPartition(Permissions.Add_Holidays)]
    [HttpPut("/api/Holidays/Templates/{id}")]
    public async Task<ActionResult<GenericUpdateResponse>> UpdateHolidayTemplate([FromRoute] int id, [FromBody] AddHolidayTemplate request)
    {
        using var db = await GetDb();

        var session = await GetAdminSession();

        // Matches the caller's own template, or a global one only when the caller is a sysadmin.
        var template = await db.HolidayTemplates.FilterSoftDeleted()
            .FirstOrDefaultAsync((e) => e.Id == id && ((e.Global && session.IsSysAdmin) || e.AdministratorId == session.AdministratorId));
        if (template == null)
        {
            // A missing or non-matching id is reported as a validation error, whereas delete
            // answers NotFound.
            return await ReturnValidationError(request, new ValidationResult(string.Format(Validation.UserTemplateRequiredId, id)));
        }
        // Every partition id used as a key must pass the same permission filter as add.
        var partitions = request.Door.Keys
            .Union(request.Floor.Keys)
            .Union(request.Device.Keys)
            .Union(request.User.Keys)
            .ToList();
        var partitionsSelected = await db.Partitions
            .FilterPartitionByPermission(session, Permissions.Add_Holidays)
            .FilterSoftDeleted()
            .Where(a => partitions.Contains(a.Id))
            .ToListAsync();
        foreach (var partitionId in partitions)
        {
            if (!partitionsSelected.Any(a => a.Id == partitionId))
            {
                return await ReturnValidationError(request, new ValidationResult(string.Format(Validation.PartitionRequiredId, partitionId)));
            }
        }
        template.Name = request.Name;
        template.Template = JsonConvert.SerializeObject(request);
        template.Global = session.IsSysAdmin ? request.Global : false;
        // Marking the entry Modified makes the save write every column of the row.
        db.Entry(template).State = EntityState.Modified;
        await db.SaveChangesAsync();

        return new OkObjectResult(new GenericUpdateResponse
        {
            Id = template.Id,
        });
    }

    [RequiresAccessToAnyPartition(Permissions.Add_Holidays)]
    [HttpDelete("/api/Holidays/Templates/{id}")]
    public async Task<ActionResult<GenericDeleteResponse>> DeleteHolidayTemplate([FromRoute] int id)
    {
        using var db = await GetDb();

        var session = await GetAdminSession();

        var template = await db.HolidayTemplates.FilterSoftDeleted()
            .FirstOrDefaultAsync((e) => e.Id == id && ((e.Global && session.IsSysAdmin) || e.AdministratorId == session.AdministratorId));
        // An id that does not exist, is already soft-deleted or belongs to another caller returns
        // 404 with the id as the body.
        if (template == null)
            return new NotFoundObjectResult(id);

        // The row is flagged and kept rather than removed.
        template.DoSoftDelete();
        db.Entry(template).State = EntityState.Modified;
        await db.SaveChangesAsync();

        return new OkObjectResult(new GenericDeleteResponse
        {
            Id = template.Id,
        });
    }
}

public class AddHolidayTemplate
{
    public string Name { get; set; }
    public bool Global { get; set; }
    /// <summary>
    /// Outer keys are partition ids. AddHolidayTemplate reads Keys on all four dictionaries, so a
    /// body must supply each one, empty if unused.
    /// </summary>
    public Dictionary<int, Dictionary<int, int>> Door { get; set; }
    public Dictionary<int, Dictionary<int, int>> Floor { get; set; }
    public Dictionary<int, Dictionary<int, int>> User { get; set; }
    public Dictionary<int, Dictionary<int, List<int?>>> Device { get; set; }
}
