/*
 * Applies a partial update to one panel that the admin session is allowed to view, identified by
 * id, and returns the number of saved changes. The request's name/value properties are checked
 * first: expander counts against the licence, and a changed MAC address or an Installed flag marks
 * cached panel data for clearing. The properties are then bound onto the panel's concrete type
 * with per-field checks. Changes are saved only after validation passes, though a Schlage gateway
 * is saved even when it fails. Binding failures and validation failures both come back as
 * validation-error responses, not exceptions.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Licensing;
using ProtectorNet.Lang;
using ProtectorNet.ModelBinder;
using ProtectorNet.WebAPI.Common.DTOs;
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;

namespace ProtectorNet.WebServices.PanelsService
{
    public partial class PanelsController
    {
        public async Task<ActionResult<GenericUpdateResponse>> Patch(int id, [FromBody] PatchRequest request)
        {
            var db = await GetDb();
            var session = await GetAdminSession();
            // Both the site and the panel are filtered for soft deletion. The permission filter is
            // applied before the lookup by id, so a panel outside the admin's View_Panels scope
            // gives the same NotFound as a missing one.
            var panel = await db.Sites
                                  .FilterSoftDeleted()
                                  .SelectMany(a => a.Panels)
                                  .FilterActorByPermission(session, Permissions.View_Panels)
                                  .Include(e=>e.Readers)
                                  .FilterSoftDeleted()
                                  .FirstOrDefaultAsync(a => a.Id == id);
            var customer = await db.Customers.FirstAsync(a => a.Id == session.CustomerId);

            if (panel == null || customer == null)
                return new NotFoundObjectResult(id);


            var panelModel = await _panelModelManager.FindPanelModel(panel.PanelModel);


            // The expander check runs only when the request actually sets NumberOfIO8Expanders, so
            // other patches never load the licence.
            if(request.Properties.Any(e => e.Name == nameof(HardwarePanel.NumberOfIO8Expanders)))
            {
                var license = await _licenseDirector.GetLicense(session.TenantId, customer, false);
                // Sums expanders across all of the customer's non-deleted panels that support
                // expanders, and this sum includes this panel's current count.
                var expanders = await db.Panels.BindCustomer(customer.Id).FilterSoftDeleted().Has().SupportForExpanders().SumAsync(e => e.NumberOfIO8Expanders);

                var inputExpanders = Convert.ToInt32(request.Properties.FirstOrDefault(e => e.Name == nameof(HardwarePanel.NumberOfIO8Expanders)).Value);

                // PRS door panels have their own ceiling of 4 expanders, checked before the
                // licence total.
                if(inputExpanders > 4 && panel.Is().PRS() && panel.Is().Door())
                    return await ReturnValidationError(request, new[] { new ValidationResult(Validation.ExpanderLimit4, new[] { nameof(HardwarePanel.NumberOfIO8Expanders) }) });

                // Only the change in count is added, because the panel's existing expanders are
                // already in the sum. For example, with a total of 10, a panel at 2 and a request
                // for 5, the delta is 3 and the new total is 13, which is rejected by a licence of
                // 12.
                var panelExpanders = inputExpanders - panel.NumberOfIO8Expanders;

                if(expanders + panelExpanders > license.NumberOfPanelsSupported)
                    return await ReturnValidationError(request, new[] { new ValidationResult(string.Format(Validation.LicenseMaxPanels, license.NumberOfPanelsSupported))});
            }
            var oldIp = (string)null;
            // oldIp is set only when the MAC value really differs, but the cache entry under the
            // current MAC is cleared whenever the property is present.
            if(request.Properties.Any(e => e.Name == nameof(HardwarePanel.PanelMacAddress)))
            {
                if(request.Properties.First(e => e.Name == nameof(HardwarePanel.PanelMacAddress)).Value.ToString() != panel.PanelMacAddress)
                    oldIp = panel.PanelMacAddress;
                _panelDataManager.ClearCacheEntry(session.TenantId, $"Comm::Panel::{panel.PanelMacAddress}");
            }

            try
            {
                if(panel is DoorPanel doorPanel)
                {
                    // An empty or null passphrase becomes "Not Set" before encryption, so the
                    // stored value is always encrypted text and never blank.
                    if(request.Properties.Where(a => a.Name == "WifiPassphrase").Any())
                    {
                        var prop = request.Properties.Where(a => a.Name == "WifiPassphrase").First();

                        if(prop.Value == null || string.IsNullOrEmpty(prop.Value.ToString()))
                            prop.Value = "Not Set";

                        prop.Value = prop.Value.ToString().AsEncrypted();
                    }
                    // Each branch binds with checks for MAC address, unique name and site. Only
                    // door panels also get the IntegratedMotionEnabled check. A failing check
                    // throws InvalidPropertyValidationException, which skips the activity record
                    // below.
                    await ModelBinder.ModelBinder.Bind<DoorPanel, MainDatabaseContext>(doorPanel, request.Properties, db,
                                                    ModelBinderCustomCheck<DoorPanel, MainDatabaseContext>.Create(a => a.PanelMacAddress, ValidateMacAddress),
                                                    ModelBinderCustomCheck<DoorPanel, MainDatabaseContext>.Create(a => a.Name, ValidateUniqueName),
                                                    ModelBinderCustomCheck<DoorPanel, MainDatabaseContext>.Create(a => a.SiteId, ValidateSiteId),
                                                    ModelBinderCustomCheck<DoorPanel, MainDatabaseContext>.Create(a => a.IntegratedMotionEnabled, ValidateMotion)
                                                    );
                    _adminActivityFactory.Create(db, doorPanel, ProtectorNet.CommonActors.ActivityType.Updated);
                }
                else if (panel is SchlageGateway schlageGateway)
                {
                    await ModelBinder.ModelBinder.Bind<SchlageGateway, MainDatabaseContext>(schlageGateway, request.Properties, db,
                                                    ModelBinderCustomCheck<SchlageGateway, MainDatabaseContext>.Create(a => a.PanelMacAddress, ValidateMacAddress),
                                                    ModelBinderCustomCheck<SchlageGateway, MainDatabaseContext>.Create(a => a.Name, ValidateUniqueName),
                                                    ModelBinderCustomCheck<SchlageGateway, MainDatabaseContext>.Create(a => a.SiteId, ValidateSiteId)
                                                    );
                    _adminActivityFactory.Create(db, schlageGateway, ProtectorNet.CommonActors.ActivityType.Updated);
                }
                else if(panel is ElevatorPanel elevatorPanel)
                {
                    await ModelBinder.ModelBinder.Bind<ElevatorPanel, MainDatabaseContext>(elevatorPanel, request.Properties, db,
                                                    ModelBinderCustomCheck<ElevatorPanel, MainDatabaseContext>.Create(a => a.PanelMacAddress, ValidateMacAddress),
                                                    ModelBinderCustomCheck<ElevatorPanel, MainDatabaseContext>.Create(a => a.Name, ValidateUniqueName),
                                                    ModelBinderCustomCheck<ElevatorPanel, MainDatabaseContext>.Create(a => a.SiteId, ValidateSiteId)
                                                    );
                    _adminActivityFactory.Create(db, elevatorPanel, ProtectorNet.CommonActors.ActivityType.Updated);
                }
                else if(panel is IOPanel ioPanel)
                {
                    await ModelBinder.ModelBinder.Bind<IOPanel, MainDatabaseContext>(ioPanel, request.Properties, db,
                                                    ModelBinderCustomCheck<IOPanel, MainDatabaseContext>.Create(a => a.PanelMacAddress, ValidateMacAddress),
                                                    ModelBinderCustomCheck<IOPanel, MainDatabaseContext>.Create(a => a.Name, ValidateUniqueName),
                                                    ModelBinderCustomCheck<IOPanel, MainDatabaseContext>.Create(a => a.SiteId, ValidateSiteId)
                                                    );
                    _adminActivityFactory.Create(db, ioPanel, ProtectorNet.CommonActors.ActivityType.Updated);
                }
            }
            catch (InvalidPropertyValidationException e)
            {
                // Returns the single result carried by the exception, so only the first failing
                // property is reported.
                return await ReturnValidationError(request, new[] { e.ValidationResult });
            }
            if(request.Properties.Any(e => e.Name == "Installed"))
            {
                // Clears both keys the panel may be cached under, by tenant and id and by MAC, so
                // that an install-state change is picked up.
                _panelDataManager.ClearCacheEntry(session.TenantId, $"{session.TenantId}::Comm::Panel::{panel.Id}");
                _panelDataManager.ClearCacheEntry(session.TenantId, $"Comm::Panel::{panel.PanelMacAddress}");

            }


            // SaveChangesAsync is reached only on this branch or the gateway branch. Otherwise the
            // bound changes stay unsaved on the context.
            if (Validate(panel))
            {
                int changes = default;

                changes = await db.SaveChangesAsync();

                if(!string.IsNullOrEmpty(oldIp))
                {
                    try
                    {
                        // The disconnect happens only after the save succeeds and uses the
                        // previous MAC. Any exception is swallowed so that the update still
                        // returns OK.
                        _webLink.DisconnectPanel(session.TenantId, session, oldIp);
                    }
                    catch { }
                }

                // Clears the message cache by panel id after a successful save so that later
                // messages reflect the new values.
                _messageGenerator.ClearCacheEntry(session.TenantId, $"Panel::{panel.Id}");

                return new OkObjectResult(new GenericUpdateResponse 
                            { 
                                Changes = changes, 
                                Id = id  
                            });
            }
            else if (panel is SchlageGateway)
            {
                // A Schlage gateway that fails Validate is still saved and returns OK. The
                // disconnect and message-cache steps above are skipped for it.
                var changes = await db.SaveChangesAsync();

                return new OkObjectResult(new GenericUpdateResponse 
                                            { 
                                                    Changes = changes,  
                                                    Id = id 
                                            });
            }

            // The response uses LastValidationResults, which is assumed to hold the errors from
            // the Validate call above.
            return await ReturnValidationError(request, LastValidationResults.ToArray());
        }
    }
}
