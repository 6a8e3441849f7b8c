/*
 * Serves panel relay lists and live panel status over HTTP, and checks proposed panel property
 * values. Both endpoints first narrow panels to those not soft-deleted and visible to the admin
 * session before reading anything else. The relay query chooses a relay table from the panel's
 * type, ordering results by position on the panel. The four validators share one signature
 * (database context, panel record, property, proposed value) and return either a failure tied to
 * the AddPanel member named in it or success.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Controllers.Gen1.Status;
using ProtectorNet.Controllers.Gen1.WebService;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebServices.PanelsService
{
    public partial class PanelsController : SydeRo
    {
        [HttpGet("/api/Panels/{Id}/Relays"), HttpGet("/api/Panels/{Id}/Relays/ByPrivilege/{Permission}")]
        public async Task<ActionResult<QueryPanelRelaysResponse<PanelRelayConfiguration>>> QueryPanelRelays([FromRoute] int id, [FromRoute] Permissions? permission, [FromQuery] QueryPanelRelays request)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            // Relays whose usage value is in these lists are left out. The list used depends on
            // which relay table is queried.
            var excludeOld = new List<byte> { 15 };
            var excludeNew = new List<byte> { 254, 255 };

            // The lookup goes through non-deleted sites, so a panel on a deleted site is not
            // found. The optional route permission further narrows the View check.
            var panel = await db.Sites.FilterSoftDeleted().SelectMany(a => a.Panels).FilterSoftDeleted().FilterActorByPermission(session, Permissions.View, permission).FirstOrDefaultAsync(a => a.Id == id);

            if (panel == null)
            {
                // A missing or invisible panel is reported as a validation error, not a 404.
                return await ReturnValidationError(request,
                      new ValidationResult(Validation.PanelNotFound));
            }

            var panelModel = await _panelModelManager.FindPanelModel(panel.PanelModel);

            if (panel is DoorPanel || panel is ElevatorPanel)
            {
                // Door and elevator panels split by the PRS check: PRS panels read the IO relay
                // table, while the rest read the ODM table, each with its own exclusion list.
                if (panel.Is().PRS())
                {
                    var relays = await db.IORelayConfigurationItems.Where(a => a.ParentPanelId == panel.Id && !excludeNew.Contains(a.RelayUsageVal)).OptionalFilter(request.Filter).OrderBy(a => a.IndexOnPanel).ToListAsync();

                    return new OkObjectResult(new QueryPanelRelaysResponse<IORelayConfiguration>
                    {
                        Results = relays
                    });
                }
                else
                {
                    var relays = await db.ODMRelayConfigurationItems.Where(a => a.ParentPanelId == panel.Id && !excludeOld.Contains(a.RelayUsageVal)).OptionalFilter(request.Filter).OrderBy(a => a.IndexOnPanel).ToListAsync();

                    return new OkObjectResult(new QueryPanelRelaysResponse<ODMRelayConfiguration>
                    {
                        Results = relays
                    });
                }
            }
            else if (panel is IOPanel)
            {
                // IO panels return every relay, with no usage exclusion.
                var relays = await db.IORelayConfigurationItems.Where(a => a.ParentPanelId == panel.Id).OptionalFilter(request.Filter).OrderBy(a => a.IndexOnPanel).ToListAsync();

                return new OkObjectResult(new QueryPanelRelaysResponse<IORelayConfiguration>
                {
                    Results = relays
                });
            }
            else
            {
                // Any other panel type gets an empty response rather than an error.
                return new OkObjectResult(new QueryPanelRelaysResponse<ODMRelayConfiguration>());
            }
        }

        [HttpGet("/api/Panels/{Id}/Status")]
        public async Task<IActionResult> QueryPanelStatus([FromRoute] int id, CancellationToken ct = default)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            // Unlike the relay query, this reads Panels directly, so the site's deletion state is
            // not checked.
            var panel = await db.Panels.FilterSoftDeleted().FilterActorByPermission(session).FirstOrDefaultAsync(e => e.Id == id, ct);

            if (panel == null) return ReturnNotFoundError("id", id);

            // Status is keyed by tenant, category and panel id. The 'as' cast turns any entry that
            // is not a PanelStatusEntity into null, which is then reported as not found.
            var status = _statusTracker.Get(session.TenantId, StatusEntityCategory.Panel, panel.Id) as PanelStatusEntity;

            if (status == null) return ReturnNotFoundError("id", id);

            return Ok(status);
        }

        private async Task<ValidationResult> ValidateMotion(MainDatabaseContext context, HardwarePanel record, PropertyInfo property, object value)
        {
            bool boolVal = false;

            // A null or non-boolean value passes. Only "true" fails, and only when the panel has
            // more than one non-deleted reader and is not TDM. For example, true with two live
            // readers is rejected.
            if (value != null && bool.TryParse(value.ToString(), out boolVal))
                if (boolVal)
                    if (record.Readers.Where(a => !a.DeletedOn.HasValue).Count() > 1 &&
                        record.IsNot().TDM())
                        return new ValidationResult(Validation.SingleReaderWithMotion, new[] {
                            nameof(AddPanel.IntegratedMotionEnabled)
                        });

            return ValidationResult.Success;
        }

        private async Task<ValidationResult> ValidateSiteId(MainDatabaseContext context, HardwarePanel record, PropertyInfo property, object value)
        {
            // Convert.ToInt32 turns null into 0 and throws on a non-numeric string.
            var newId = Convert.ToInt32(value);
            // The site must be in the panel's own partition and not deleted.
            var site = await context.Sites.Where(a => a.PartitionId == record.PartitionId && a.DeletedOn == null && a.Id == newId).FirstOrDefaultAsync();

            if (site == null)
                return new ValidationResult(Validation.SiteNotFound, new[] { nameof(AddPanel.SiteId) });

            return ValidationResult.Success;
        }

        private async Task<ValidationResult> ValidateMacAddress(MainDatabaseContext db, HardwarePanel record, PropertyInfo property, object value)
        {
            var newMac = value as string;

            // A null value skips the check and passes.
            if (newMac != null)
            {
                // The MAC comparison ignores case and covers every site of the customer. Excluding
                // the record itself lets a panel keep its own MAC.
                var macString = newMac.ToLower();

                bool conflicts = await db.Panels.Where(a => a.DeletedOn == null &&
                a.Id != record.Id &&
                a.CustomerId == record.CustomerId &&
                a.PanelMacAddress.ToLower() == macString)
                    .AnyAsync();

                if (conflicts)
                    return new ValidationResult(Validation.MACInUse, new[] { nameof(AddPanel.PanelMacAddress) });
            }

            return ValidationResult.Success;
        }

        private async Task<ValidationResult> ValidateUniqueName(MainDatabaseContext db, HardwarePanel record, PropertyInfo property, object value)
        {
            var newName = value as string;

            if (newName != null)
            {
                newName = newName.ToLower();

                // Names must be unique, ignoring case, only within the record's current site and
                // customer. The panel itself is excluded. A null name passes.
                bool conflicts = await db.Panels.Where(a => a.SiteId == record.SiteId && a.DeletedOn == null &&
                a.Id != record.Id &&
                a.CustomerId == record.CustomerId &&
                a.Name.ToLower() == newName)
                    .AnyAsync();

                if (conflicts)
                    return new ValidationResult(Validation.NameInUse, new[] { nameof(AddPanel.Name) });
            }

            return ValidationResult.Success;
        }
    }
}
