/*
 * Stores named report-setting templates for each administrator and report type, with list, add,
 * update and delete actions over HTTP. Each action opens the tenant database and admin session
 * through the base class, then scopes every query to the session's AdministratorId, so these
 * actions only ever read or change the caller's own templates. Settings arrive as objects and are
 * stored as a Newtonsoft JSON string. Adding checks for a case-insensitive duplicate name and a
 * per-type cap before anything is saved.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using ProtectorNet.ACE.Server;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Licensing.Abstract;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.WebAPI;
using ProtectorNet.WebAPI.Common.DTOs;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;

namespace ProtectorNet.WebServices.ReportTemplatesService
{
    [Authorize(AuthenticationSchemes = "Cookies,apikey")]
    [ServiceDescription("Report Templates Service", "View and manage report setting templates")]
    public class ReportTemplatesController : SydeRo
    {
        public ReportTemplatesController(
            IMultiTenantConfigurationManager multiTenantConfigurationManager,
            ITenantDatabaseLocator dbLocator,
            ILinkingManager linkingManager,
            IAdminActivityFactory adminActivityFactory,
            IPrivilegeCache privilegeCache
        ) : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache) { }

        /// <summary>
        /// Cap on the templates one administrator can keep for one report type; Post rejects an add
        /// once this many already exist.
        /// </summary>
        const int Max_Per_Type_Per_User = 10;

        [SwaggerNotDocumented]
        [HttpGet("/api/ReportsSettingsTemplates")]
        [HttpGet("/api/ReportsSettingsTemplates/{ReportType}")]
        public async Task<ActionResult<GetReportTemplatesReponse>> Get([FromRoute]string reportType)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            // The administrator filter is applied first, so the optional type filter below only
            // narrows that administrator's own templates.
            var query = db.ReportTemplateSettings.Where(a=>a.AdministratorId == session.AdministratorId);
            // reportType is null when the route without a type segment is used, and then every
            // template of the administrator is returned.
            if (reportType != null) query = query.Where(a=>a.ReportType == reportType);

            var templates = await query.ToListAsync();

            return new OkObjectResult(new GetReportTemplatesReponse(templates));
        }

        [SwaggerNotDocumented]
        [HttpPost("/api/ReportsSettingsTemplates")]
        [LiceningBlockedGetRequestFilter]
        public async Task<ActionResult<GenericAddResponse>> Post([FromBody]AddReportSettingsTemplate request)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            //Make sure it doesn't collide with existing names of other reports
            var sameNameEntires = await db.ReportTemplateSettings.Where(a => a.AdministratorId == session.AdministratorId && a.ReportType == request.ReportName && a.Name.ToLower() == request.Name.ToLower()).ToListAsync();
            // Both names are lowercased, so "Daily" and "daily" collide within the same
            // administrator and report type; request.ReportName is the value stored as ReportType.
            if(sameNameEntires.Count > 0)
            {
                return await ReturnValidationError(request, new ValidationResult(ProtectorNet.Lang.Validation.NameInUse, new string[] {nameof(request.Name) }));
            }

            //Make sure it's not over the limit
            var existingCount = await db.ReportTemplateSettings.Where(a => a.AdministratorId == session.AdministratorId && a.ReportType == request.ReportName).CountAsync();
            // This equals existingCount >= 10: with 9 stored the add goes ahead and makes the
            // tenth, with 10 stored it is rejected.
            if(existingCount > Max_Per_Type_Per_User -1)
            {
                return await ReturnValidationError(request, new ValidationResult(string.Format(ProtectorNet.Lang.Validation.UserMaxReportTemplates, Max_Per_Type_Per_User)));
            }

            //Save new record
            var json = Newtonsoft.Json.JsonConvert.SerializeObject(request.Settings);
            // Add only tracks the entity; newRecord is kept so its Id can be read for the response
            // after SaveChangesAsync.
            var newRecord = db.ReportTemplateSettings.Add(new ReportTemplateSettings
            {
                AdministratorId = session.AdministratorId,
                ReportType = request.ReportName,
                Name = request.Name,
                Settings = json
            });

            await db.SaveChangesAsync();

            return new OkObjectResult(new GenericAddResponse
            {
                 Id = newRecord.Entity.Id
            });
        }

        [SwaggerNotDocumented]
        [HttpPut("/api/ReportsSettingsTemplates/{Id}")]
        public async Task<ActionResult<GenericUpdateResponse>> Put([FromRoute]int id, [FromBody]UpdateReportSettingsTemplate request)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            //Make sure it matches an existing entry
            var record = await db.ReportTemplateSettings.Where(a => a.AdministratorId == session.AdministratorId && a.Id == id).FirstOrDefaultAsync();

            // Matching on both Id and AdministratorId gives a template owned by someone else the
            // same not-found reply as a missing one.
            if (record == null)
                return new NotFoundObjectResult(id);

            //Update
            if (!string.IsNullOrEmpty(request.Name))
                record.Name = request.Name;

            // A null or empty Name and null or empty Settings leave the stored values unchanged, so a
            // request can update either field on its own.
            if (request.Settings != null && request.Settings.Count > 0)
            {
                // The whole settings object is serialized again and replaces the stored JSON
                // rather than merging with it.
                var json = Newtonsoft.Json.JsonConvert.SerializeObject(request.Settings);
                record.Settings = json;
            }

            // record is tracked from the query above, so saving persists the changed fields
            // without an explicit Update call.
            await db.SaveChangesAsync();

            return new OkObjectResult(new GenericUpdateResponse
            {
                Id = record.Id
            });
        }

        [SwaggerNotDocumented]
        [HttpDelete("/api/ReportsSettingsTemplates/{Id}")]
        public async Task<ActionResult<GenericDeleteResponse>> Delete([FromRoute] int id)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            //Make sure it matches an existing entry
            var record = await db.ReportTemplateSettings.Where(a => a.AdministratorId == session.AdministratorId && a.Id == id).FirstOrDefaultAsync();

            // Same ownership-scoped lookup as Put, so no administrator can delete another's
            // template by guessing its Id.
            if (record == null)
                return new NotFoundObjectResult(id);

            //Delete
            db.ReportTemplateSettings.Remove(record);

            await db.SaveChangesAsync();

            // The Id echoed back is the route value, which equals the deleted record's Id because
            // the lookup matched on it.
            return new OkObjectResult(new GenericDeleteResponse
            {
                Id = id
            });
        }
    }
}
