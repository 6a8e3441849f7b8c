/*
 * Stores named report settings templates per administrator, each holding a report type, a name and
 * the settings dictionary serialized to JSON text. Every action first opens the database and reads
 * the admin session. Listing, renaming and deleting only touch rows whose AdministratorId matches
 * the session. Adding rejects a name already used for the report type and caps each administrator
 * at ten templates per type.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using ProtectorNet.ACE.Server;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.ModelBinder;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.WebAPI;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection.Emit;

namespace ProtectorNet.WebServices.ReportTemplatesService
{
    [Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
    public class ReportTemplatesController : SydeRo
    {
        /// <summary>
        /// The most templates one administrator may hold for a single report type; Post checks
        /// against it before inserting.
        /// </summary>
        const int Max_Per_Type_Per_User = 10;

        public ReportTemplatesController(
            IMultiTenantConfigurationManager multiTenantConfigurationManager,
            ITenantDatabaseLocator dbLocator,
            ILinkingManager linkingManager,
            IAdminActivityFactory adminActivityFactory,
            IPrivilegeCache privilegeCache)
            : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
        {

        }

        [SwaggerNotDocumented]
        [HttpGet("/api/ReportsSettingsTemplates")]
        [HttpGet("/api/ReportsSettingsTemplates/{reportType}")]
        public async Task<ActionResult<GetReportTemplatesReponse>> Get([FromRoute] string? reportType)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();
            var query = db.ReportTemplateSettings.Where(a => a.AdministratorId == session.AdministratorId);
            if (reportType != null)
                query = query.Where(a => a.ReportType == reportType);

            var list = await query.ToListAsync();

            return Ok(new GetReportTemplatesReponse(list));
        }

        [SwaggerNotDocumented]
        [HttpPost("/api/ReportsSettingsTemplates")]
        [LiceningBlockedGetRequestFilter]
        public async Task<ActionResult<GenericAddResponse>> Post([FromBody] AddReportSettingsTemplate request)
        {
            using var db = await GetDb();

            var session = await GetAdminSession();

            // Names are compared after lowercasing both sides, so "Weekly" and "weekly" collide;
            // the request's ReportName is matched against the stored ReportType.
            var sameNameEntires = await db.ReportTemplateSettings.Where(a => a.AdministratorId == session.AdministratorId && a.ReportType == request.ReportName && a.Name.ToLower() == request.Name.ToLower()).ToListAsync();
            if (sameNameEntires.Count > 0)
                return await ReturnValidationError(request, new[] { new ValidationResult(Validation.NameInUse,new[] {nameof(request.Name) }) });

            var existingCount = await db.ReportTemplateSettings.Where(a => a.AdministratorId == session.AdministratorId && a.ReportType==request.ReportName).CountAsync();
            // Rejects once the count reaches the cap: with 9 templates of a type already stored
            // the tenth is added, with 10 the request fails and the message shows the limit of 10.
            if (existingCount > Max_Per_Type_Per_User-1) 
                return await ReturnValidationError(request, new[] { new ValidationResult(string.Format(Validation.UserMaxReportTemplates,Max_Per_Type_Per_User)) });

            // Settings is stored as a JSON string; a null dictionary serializes to the text null
            // rather than being rejected.
            var json = JsonConvert.SerializeObject(request.Settings);

            var newRecord = db.ReportTemplateSettings.Add(new ReportTemplateSettings() { AdministratorId = session.AdministratorId, ReportType = request.ReportName, Name = request.Name, Settings = json });
            await db.SaveChangesAsync();

            // The generated Id is read from the tracked entry after SaveChangesAsync, once the
            // database has assigned it.
            return Ok(new GenericAddResponse() { Id = newRecord.Entity.Id});
        }

        [SwaggerNotDocumented]
        [HttpPut("/api/ReportsSettingsTemplates/{id}")]
        public async Task<ActionResult<GenericUpdateResponse>> Put([FromRoute]int id, [FromBody] UpdateReportSettingsTemplate request)
        {
            using var db = await GetDb();

            var session = await GetAdminSession();

            // Because the lookup matches both owner and id, another administrator's template id
            // gets a 404 just as a missing one does.
            var record = await db.ReportTemplateSettings.Where(a => a.AdministratorId == session.AdministratorId && a.Id == id).FirstOrDefaultAsync();
            if (record == null) return new NotFoundObjectResult(id);

            // Fields are patched selectively: an empty or missing Name keeps the stored name, and
            // the settings JSON is rewritten from the request's dictionary when Settings is
            // non-empty.
            if (!string.IsNullOrEmpty(request.Name))
                record.Name = request.Name;

            if(request.Settings!=null && request.Settings.Count > 0)
            {
                var json = JsonConvert.SerializeObject(request.Settings);
                record.Settings = json;
            }
          
            await db.SaveChangesAsync();

            return Ok(new GenericUpdateResponse() {Id=record.Id});
        }


        [SwaggerNotDocumented]
        [HttpDelete("/api/ReportsSettingsTemplates/{id}")]
        public async Task<ActionResult<GenericDeleteResponse>> Delete([FromRoute] int id)
        {
            using var db = await GetDb();

            var session = await GetAdminSession();

            var record = await db.ReportTemplateSettings.Where(a => a.AdministratorId == session.AdministratorId && a.Id == id).FirstOrDefaultAsync();
            // Only the owner's record can be removed; the response echoes the route id.
            if (record == null) return new NotFoundObjectResult(id);

            db.ReportTemplateSettings.Remove(record);
 
            await db.SaveChangesAsync();

            return Ok(new GenericDeleteResponse() {Id=id});
        }

    }


    /// <summary>
    /// Response wrapper; the parameterless constructor starts with an empty list so Results is not
    /// null when no list is given.
    /// </summary>
    public class GetReportTemplatesReponse
    {
        public GetReportTemplatesReponse() 
        {
            this.Results = new List<ReportTemplateSettings>();
        }

        public GetReportTemplatesReponse(IEnumerable<ReportTemplateSettings> results)
        {
            this.Results=results;
        }

        public IEnumerable<ReportTemplateSettings> Results { get; private set; }
        public ResponseStatus ResponseStatus { get; set; }
    }

    public class AddReportSettingsTemplate
    {
        [System.ComponentModel.DataAnnotations.Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(ProtectorNet.Lang.Validation))]
        public string Name { get; set; }
        public Dictionary<string,object>? Settings { get; set; }
        [System.ComponentModel.DataAnnotations.Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(ProtectorNet.Lang.Validation))]
        public string ReportName{ get; set; }
    }

    public class UpdateReportSettingsTemplate
    {
        public UpdateReportSettingsTemplate()
        {
            this.Settings =new Dictionary<string, object>();
        }
        public string Name { get; set; }
        /// <summary>
        /// Settings is get-only and created empty in the constructor, so it is always a dictionary
        /// and values are added into it rather than assigned.
        /// </summary>
        public Dictionary<string, object> Settings { get; }
    }


}
