/*
 * Provides three panel endpoints: one lists the free reader ports on an elevator panel, one
 * returns a filtered and paged list of panels, and one replaces the input and relay settings of a
 * door panel. Each endpoint first gets the database context and admin session, then limits the
 * panels it can see by soft deletion and by the session's permissions, and returns NotFound when
 * the requested panel is not visible. The update endpoint works in two stages. It first builds
 * input and relay lists from the request, filling numbers the request leaves out with default
 * settings. It then, inside one transaction scope, aligns the stored input, relay and relay-input
 * rows with those lists by position, removing extra rows, updating overlapping ones and adding new
 * ones, before saving once.
 */
using ProtectorNet.ModelBinder.SourceBinders;
using ProtectorNet.STID.Server;
using ProtectorNet.Validators;
using ProtectorNet.WebServices.Gen1;
using LinqKit;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Auth;
using ProtectorNet.CommonTraits;
using ProtectorNet.WebServices.HardwarePanelService.Entries;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1;
using ProtectorNet.Controllers.Gen1.CommonModels.ODM;
using ProtectorNet.Controllers.Gen1.CommonModels.UNET;
using ProtectorNet.Db;
using ProtectorNet.DateHelpers;
using ProtectorNet.DbCommons;
using ProtectorNet.ModelBinder;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebServices.Gen1.CommonModels.Unet.ODM;
using ProtectorNet.D300.Models.SettingModels;
using ProtectorNet.MultiTenant.Database.Models;
using ProtectorNet.WebServices.HardwarePanelService.Commands.PanelUsers;
using ProtectorNet.CommonDefinitions.Models.SettingModels.Generalnformation;
using ProtectorNet.WebServices.HardwarePanelService.Commands;
using ProtectorNet.WebAPI.Common.Validator;
using ProtectorNet.WebServices.Gen1.HardwarePanelService.Commands;
using Microsoft.FeatureManagement;
using Microsoft.FeatureManagement.AspNetCore;
using Microsoft.AspNetCore.Authorization;
using Newtonsoft.Json;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.Extensions.Options;
using ProtectorNet.WebServices.HardwarePanelService.Entries.SpesificPayload;
using ProtectorNet.WebServices.HardwarePanelService.Dtos.Panels;
using System.Transactions;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors.Extension;
using ProtectorNet.UNet.DTO;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.WebServices.PanelsService.Commands;
using ProtectorNet.D300.Models.ProtectorNetModels;
using ProtectorNet.Lockset.Schlage.Common;
using ProtectorNet.STID.Common.Response.Reader;
using ProtectorNet.WebServices.PanelsService.Services;
using ProtectorNet.WebServices.Gen1.CommonModels.ODM;
using ProtectorNet.PanelChangeTracker.Abstract;

namespace ProtectorNet.WebServices.PanelsService
{
    /// <summary>
    /// Panel actions.
    /// </summary>
    public partial class PanelsController : SydeRo
    {
        /// <summary>
        /// Returns readers that are available for a new Elevator.
        /// For special readers such as INGRESS3000b, this response says the maximum number of elevators this reader supports (Num Of ELevators).
        /// This will aid the client to cap the maximum number of elevators
        /// </summary>
        /// <param name="elevatorId">Existing elevator ID</param>
        [HttpGet("GetElevatorConnectionInfo")]
        public async Task<ActionResult<GetElevatorConnectionInfoResponse>> GetElevatorConnectionInfo(int panelId, Permissions? permission, int? elevatorId = null)
        {
            // The result lists the reader ports on the panel that a new elevator can use. When an
            // elevatorId is given, the port that elevator's reader uses stays in the list, so
            // editing an elevator still offers its current port.
            MainDatabaseContext db = await GetDb();
            HCCustomSession session = await GetAdminSession();

            // Starting from Sites lets the soft-deleted filter drop whole sites before their
            // panels are flattened. The panels are then limited to those the session may view,
            // with the optional permission passed through to that filter.
            IQueryable<HardwarePanel> panels = db.Sites
                .Include("Panels.Elevators")
                .Include("Panels.Elevators.Reader")
                .Include("Panels.Readers")
                .FilterSoftDeleted()
                .SelectMany(a => a.Panels)
                .FilterActorByPermission(session, Permissions.canView, permission);

            // Only elevator panels match. An id that belongs to a door or IO panel gives NotFound
            // just like an unknown id.
            var panel = await panels.OfType<ElevatorPanel>()
                .FilterSoftDeleted()
                .FirstOrDefaultAsync(a => a.Id == panelId);

            if (panel == null)
            {
                return NotFound(panelId);
            }

            // The panel model supplies NumOfReadersSupported, which sets the range of ports
            // checked below.
            var panelModel = await _panelModelManager.FindPanelModel(panel.PanelModel);

            // A null elevatorId means the caller is setting up a new elevator, so no port is kept
            // back for an existing one.
            var elevatorBeingModified = elevatorId == null ? null : panel.Elevators.Where(a => a.Id == elevatorId).FirstOrDefault();

            if (elevatorId != null && elevatorBeingModified == null)
            {
                return NotFound(elevatorId);
            }

            // Every reader on the panel that is not soft-deleted counts as taking its port,
            // including the reader of the elevator being edited. The check inside the loop makes
            // an exception for that one port.
            int[] readersOccupiedByOtherElevators = panel.Readers.Cast<Reader>()
                .Where(r => r.DeletedOn == null)
                .Select(r => r.IndexOnPanel)
                .ToArray();

            List<int> connectablePortNumbers = new List<int>();

            // The ports are checked from the highest down, so the list is in descending order. For
            // example, with 4 supported readers, readers on ports 1 and 3, and the edited
            // elevator's reader on port 3, the result is 3, 2, 0.
            for (int port = panelModel.NumOfReadersSupported - 1; port >= 0; port--)
            {
                // When elevator is being modified and is connected to this port
                // Allow showing this port, because it belongs to this elevator
                bool elevatorPortOptionMustBePresented = elevatorBeingModified?.Reader != null && elevatorBeingModified.Reader.IndexOnPanel == port;

                if (readersOccupiedByOtherElevators.Contains(port) == false || elevatorPortOptionMustBePresented)
                {
                    connectablePortNumbers.Add(port);
                }
            }

            // The response carries both the panel model and the free ports, so the client can also
            // read model limits such as the number of elevators a reader supports.
            return Ok(new GetElevatorConnectionInfoResponse(panelModel, connectablePortNumbers));
        }

        /// <summary>
        /// Returns multiple panels, used in the side nav bar inside the site
        /// </summary>
        [HttpGet("Get")]
        public async Task<ActionResult<GenericPagedResponse<HardwarePanel>>> GetAll(
            PanelClassification? panelType,
            PanelClass? panelClass,
            Permissions? permission,
            [FromQuery] QueryPanels request,
            CancellationToken ct)
        {
            // Panels of soft-deleted sites are left out, then the permission filter and the
            // request's optional filter apply before the type, class, partition and model filters
            // narrow the query further.
            var db = await GetDb();
            HCCustomSession session = await GetAdminSession();

            IQueryable<HardwarePanel> panels = db.Panels
                .FilterSoftDeleted()
                .Where(e => e.Site.DeletedOn == null)
                .FilterActorByPermission(session, Permissions.canView, permission)
                .OptionalFilter(request.Filter);

            if (panelType != null)
            {
                // The classification is matched against the panel's runtime subtype. Any other
                // value leaves the query unfiltered.
                switch (panelType)
                {
                    case PanelClassification.DoorPanel:
                        panels = panels.Where(t => t is DoorPanel);
                        break;
                    case PanelClassification.ElevatorPanel:
                        panels = panels.Where(t => t is ElevatorPanel);
                        break;
                    case PanelClassification.IOPanel:
                        panels = panels.Where(t => t is IOPanel);
                        break;
                    default:
                        break;
                }
            }

            if (panelClass != null)
            {
                // ODM and PRS split the panels into two exclusive sets using the Is/IsNot PRS
                // query helpers. Other values leave the query as it is.
                switch (panelClass)
                {
                    case PanelClass.ODM:
                        panels = panels.IsNot().PRS();
                        break;

                    case PanelClass.PRS:
                        panels = panels.Is().PRS();
                        break;
                    default:
                        break;
                }
            }

            // When a permission is given, the query runs here and each panel is copied into a
            // GenericPanel that keeps only the listed fields. From this point on, the partition
            // filter, model filter and paging run in memory on that list, not in the database.
            if (permission != null)
            {
                var panelList = await panels.ToListAsync();

                panels = panelList.Select(b => new GenericPanel()
                {
                    Name = b.Name,
                    Description = b.Description,
                    SiteId = b.SiteId,
                    Id=b.Id,
                    CustomerId=b.CustomerId,
                    PartitionId=b.PartitionId,
                    PanelModel=b.PanelModel,
                    IntegratedMotionEnabled=b.IntegratedMotionEnabled
                }).AsQueryable();
            }

            if (request.PartitionId.HasValue)
            {
                panels = panels.Where(e => e.PartitionId == request.PartitionId);
            }
            // The value "NotEngageGateway" is a special marker rather than a model name: it
            // excludes panels whose model is "Engage-Gateway". Any other PanelModel value has no
            // effect here.
            if (request.PanelModel == "NotEngageGateway")
                panels = panels.Where(e => e.PanelModel != "Engage-Gateway");
            // Sorting is by Name ascending unless the request asks for another order.
            var result = await DefaultPagedResponse(panels, request, ct, new OrderByDefinition(OrderByDirection.ASC, "Name"));

            return Ok(result);
        }

        /// <summary>
        /// Updates ODM panel input/relay configurations
        /// </summary>
        [HttpPost("UpdateDoorIO")]
        public async Task<ActionResult<GenericUpdateResponse>> UpdateDoorIO(int panelId, UpdateDoorIO request)
        {
            using MainDatabaseContext db = await GetDb();
            using HCCustomSession session = await GetAdminSession();

            // Updating needs canUpdate on the panel. The panel's input and relay collections are
            // read later straight from this entity.
            HardwarePanel? panel = await db.Panels.FilterSoftDeleted()
                                                    .FilterActorByPermission(session, Permissions.canUpdate)
                                                    .FirstOrDefaultAsync(a => a.Id == panelId);

            if (panel == null)
            {
                return NotFound(panelId);
            }

            var panelModel = await _panelModelManager.FindPanelModel(panel.PanelModel);

            // The table is indexed by the model's input count. It gives one group size per
            // InputNumberCandidates value, and the position of each group becomes the candidate
            // stored on its inputs.
            var computedNumberList = ODMHelper.NumOfInputsRelayType1[panelModel.NumOfInputs];

            var inputConfigList = new List<ODMInputConfiguration>();
            // Running 1-based input number. It continues across groups and is used to match
            // entries in the request.
            int inputs = 1;

            #region INPUTS

            // For example, if the table gave {2, 0, 1}, inputs 1 and 2 would get candidate 0,
            // group 1 would be skipped, and input 3 would get candidate 2. So the list length is
            // the sum of the group sizes, whatever the request holds.
            for (int ct = 0; ct < computedNumberList.Length; ct++)
            {
                var inputsNum = computedNumberList[ct];

                if (inputsNum == 0)
                {
                   continue;
                }

                for (int i = 0; i < inputsNum; i++)
                {
                    try
                    {
                        // Request entries are matched by their Input number, not by their order in
                        // the request. If a number appears twice, the first entry wins, and
                        // request entries whose numbers fall outside the computed range are
                        // ignored.
                        var inputConfig = request.InputConfigurations.FirstOrDefault(x => x.Input == inputs);

                        if (inputConfig != null)
                        {
                            inputConfigList.Add(new ODMInputConfiguration()
                            {
                                Active = inputConfig.Active,
                                ActiveShunt = inputConfig.ActiveShunt,
                                DayAndTime = inputConfig.DayAndTime,
                                InputShuntOption = inputConfig.InputShuntOption,
                                InputShuntOption2 = inputConfig.InputShuntOption2,
                                InputShunt = inputConfig.InputShunt,
                                InputType = inputConfig.InputType,
                                InputNumberCandidates = (InputNumberCandidates)ct
                            });
                        }

                        else
                        {
                            // An input number the request leaves out gets this fixed default
                            // setting, so every input number up to the total still has a row.
                            var inputInfo = new PanelInputConfiguration()
                            {
                                Active = $"0000-00-00 00:00",
                                ActiveShunt = $"0000-00-00 00:00",
                                DayAndTime = "11111110000000000000000111111",
                                InputShuntOption = 0,
                                InputShuntOption2 = 0,
                                InputShunt = "",
                                InputType = "00"
                            };
                            inputConfigList.Add(new ODMInputConfiguration()
                            {
                                Active = inputInfo.Active,
                                ActiveShunt = inputInfo.ActiveShunt,
                                DayAndTime = inputInfo.DayAndTime,
                                InputShuntOption = inputInfo.InputShuntOption,
                                InputShuntOption2 = inputInfo.InputShuntOption2,
                                InputShunt = inputInfo.InputShunt,
                                InputType = inputInfo.InputType,
                                InputNumberCandidates = (InputNumberCandidates)ct
                            });
                        }

                        inputs += 1;
                    }
                    catch (Exception ex)
                    {
                        // Any exception while building the input list, for example a missing
                        // InputConfigurations collection, ends the request with a 400 before
                        // anything is written.
                        ModelState.AddModelError("Input Validation", ex.Message);
                        return BadRequest(ModelState);
                    }
                }
            }

            #endregion

            var relayConfigList = new List<ODMRelayConfiguration>();
            int relays = 1;

            #region RELAYS

            List<string> relayTypes = new List<string>();
            // One relay entry is produced for each element of the request. The element itself only
            // supplies the relay type echoed back in the response.
            foreach (ODMRelayConfiguration relay in request.RelayConfigurations)
            {
                // A null relay type is reported as "1" in the response. The saved RelayType still
                // comes from the matched entry below.
                relayTypes.Add(relay.RelayType == null ? "1" : relay.RelayType);

                try
                {
                    // Because the lookup uses the running counter, the nth pass takes the request
                    // relay numbered n, not the current element. If the request numbers its relays
                    // 1, 2 and 5, the third pass finds no relay 3 and writes a default.
                    var relayConfig = request.RelayConfigurations.FirstOrDefault(x => x.Relay == relays);

                    if (relayConfig != null)
                    {
                        relayConfigList.Add(new ODMRelayConfiguration()
                        {
                            DayAndTime = relayConfig.DayAndTime,
                            DayAndTimeEvac = relayConfig.DayAndTimeEvac,
                            RelayType = relayConfig.RelayType,
                            InputConfigurations = relayConfig.InputConfigurations,
                            Relay = relayConfig.Relay,
                            AlarmTypes = relayConfig.AlarmTypes,
                        });
                    }
                    else
                    {
                        // Default relays set only the two schedule strings. RelayType, Relay and
                        // InputConfigurations are left at their defaults.
                        var relayInfo = new PanelRelayConfiguration()
                        {
                            DayAndTime = "11111110000000000000001111111",
                            DayAndTimeEvac = $"11111110000000000000001111111",
                        };

                        relayConfigList.Add(new ODMRelayConfiguration()
                        {
                            DayAndTime = relayInfo.DayAndTime,
                            DayAndTimeEvac = relayInfo.DayAndTimeEvac,
                            RelayType = relayInfo.RelayType,
                        });
                    }

                    relays += 1;
                }
                catch (Exception ex)
                {
                    ModelState.AddModelError("Relay Validation", ex.Message);
                    return BadRequest(ModelState);
                }
            }

            #endregion

            using TransactionScope transaction = new TransactionScope(TransactionScopeOption.Required, TimeSpan.FromMinutes(3), TransactionScopeAsyncFlowOption.Enabled);

            // The scope allows async flow so the awaited save runs inside it. Leaving the block
            // without Complete rolls the transaction back, which is what happens when the catch
            // below returns.
            try
            {
                // Input

                #region NEW INPUT SAVING

                var configList = inputConfigList.Select(request => new PanelInputConfiguration
                {
                    Active = request.Active,
                    ActiveShunt = request.ActiveShunt,
                    DayAndTime = request.DayAndTime,
                    InputShuntOption = request.InputShuntOption,
                    InputShuntOption2 = request.InputShuntOption2,
                    InputShunt = request.InputShunt,
                    InputType = request.InputType,
                    InputNumberCandidates = (ProtectorNet.Db.InputNumberCandidates)((int)request.InputNumberCandidates)
                }).ToArray();

                // Stored rows and new settings are paired by position in the collection, not by
                // input number, so the order of PanelInputConfigurations decides which row
                // receives which setting.
                var inputArray     = panel.PanelInputConfigurations.ToArray();
                var configListCount = configList.Length;

                CommonHelper commonHelper = new CommonHelper();
                bool isAllSame = true;
                string changeNames="";
                var inputSettingsLength = inputArray.Length;
                // This comparison only feeds the shared StatusUpdateManager change list and writes
                // nothing to the database.
                if (inputArray.Length > 0)
                {
                    for (int i2 = 0; i2 < Math.Min(inputSettingsLength, configListCount); i2++)
                    {
                        var oldConfig = inputArray[i2];
                        var newConfig = configList[i2];

                        if (isAllSame)
                        {
                            isAllSame = commonHelper.AreObjectsEqual(oldConfig, newConfig);
                        }
                            // The shared list is emptied once it holds more than five entries,
                            // which keeps it short across requests.
                            if (StatusUpdateManager.inputChangeList.Count>5)
                                StatusUpdateManager.inputChangeList.Clear();
                            // Only the first position whose settings differ is recorded, as
                            // "candidate_changedPropertyNames", because changeNames stays set
                            // after that.
                            if (changeNames == "" && !commonHelper.AreObjectsEqual(oldConfig, newConfig))
                            {
                                changeNames = commonHelper.IdentifyPropertyNamesThatAreNotEqual(oldConfig, newConfig);
                                if (changeNames != "")
                                {
                                    StatusUpdateManager.inputChangeList.Add($"{oldConfig.InputNumberCandidates}_{changeNames}");
                                }
                            }
                        }

                }

                // Remove excess entries
                if (inputArray.Length > configListCount)
                {
                    // Rows past the new count are deleted, starting from the end. For example, 10
                    // stored and 8 new deletes rows 9 and 8.
                    for (int i2 = inputSettingsLength - 1; i2 >= configListCount; i2--)
                    {
                        var entry = inputArray[i2];
                        db.Remove(entry);
                    }
                }
                {
                    // Overlapping rows are updated only when their values differ. SetValues copies
                    // the matching property values from the new object onto the tracked row.
                    for (int i = 0; i < Math.Min(inputSettingsLength, configListCount); i++)
                    {
                        var entry = inputArray[i];
                        var targetEntry = configList[i];

                        if (!commonHelper.AreObjectsEqual(entry, targetEntry))
                        {
                            db.Update(entry);
                            db.Entry(entry).CurrentValues.SetValues(targetEntry);
                        }
                    }
                }

                // Add remaining entries
                if (configListCount > inputSettingsLength)
                {
                    // New settings past the stored count are added both to the context and to the
                    // panel's collection, so they are linked to this panel.
                    for (int i = inputSettingsLength; i < configListCount; i++)
                    {
                        var entry = configList[i];
                        db.Add(entry);
                        panel.PanelInputConfigurations.Add(entry);
                    }
                }

                #endregion

                // Relay

                #region RELAY SAVING

                var relayConfigs = relayConfigList.Select(request => new PanelRelayConfiguration
                {
                    DayAndTime = request.DayAndTime,
                    DayAndTimeEvac = request.DayAndTimeEvac,
                    RelayType = request.RelayType,
                }).ToArray();

                // Relay rows are aligned by position in the same way as the inputs.
                var relayArray     = panel?.PanelRelayConfigurations.ToArray();
                var relayConfigCount = relayConfigs.Length;

                // Remove excess entries
                if (relayArray.Length > relayConfigCount)
                {
                    for (int i2 = relayArray.Length - 1; i2 >= relayConfigCount; i2--)
                    {
                        var entry = relayArray[i2];
                        db.Remove(entry);
                    }
                }
                {
                    // Unlike inputs, every overlapping relay row is updated without a comparison.
                    for (int i = 0; i < Math.Min(relayArray.Length, relayConfigCount); i++)
                    {
                        var entry = relayArray[i];
                        var targetEntry = relayConfigs[i];
                        db.Update(entry);
                        db.Entry(entry).CurrentValues.SetValues(targetEntry);
                    }
                }

                // Add remaining entries
                if (relayConfigCount > relayArray.Length)
                {
                    // Relays added here are entities that are also in relayConfigs, so the
                    // relay-input step below can attach inputs to them by the same index.
                    for (int i = relayArray.Length; i < relayConfigCount; i++)
                    {
                        var entry = relayConfigs[i];
                        db.Add(entry);
                        panel?.PanelRelayConfigurations.Add(entry);
                    }
                }

                #endregion

                // The index advances once per relay. It selects the stored relay at that position,
                // or the newly added relay when fewer were stored, and also gives the Order value.
                var index = 0;

                // Each relay's input links are aligned with that relay's InputConfigurations. The
                // links for relay n all carry Order n.
                foreach (ODMRelayConfiguration relay in relayConfigList)
                {
                    foreach (ODMInputConfiguration input in relay.InputConfigurations)
                    {
                        var panelRelayInput = new PanelRelayConfigurationInput()
                        {
                            InputIndex = input.Input,
                            Order = index,
                        };

                        #region NEW INPUT SAVING

                        // For positions past the stored relays, the entity just added from
                        // relayConfigs is used, so its input links are saved with it.
                        var relayEntry = index < relayArray.Length ? relayArray[index] : relayConfigs[index];
                        var relayInputArray = relayEntry.PanelRelayConfigurationInputs.ToArray();
                        // The whole list of inputs for this relay is rebuilt on each pass of the
                        // inner loop. Every link gets the relay's position as Order, not the
                        // input's position within the relay.
                        var inputConfigs = relay.InputConfigurations.Select(request => new PanelRelayConfigurationInput
                        {
                            InputIndex = request.Input,
                            Order = panelRelayInput.Order
                        }).ToArray();

                        var inputConfigCount = inputConfigs.Length;

                        // Remove excess entries
                        if (relayInputArray?.Length > inputConfigCount)
                        {
                            // Extra links beyond the relay's current input count are removed,
                            // starting from the end.
                            for (int i = relayInputArray.Length - 1; i >= inputConfigCount; i--)
                            {
                                var entry = relayInputArray[i];
                                db.Remove(entry);
                            }
                        }
                        {
                            for (int i = 0; i < Math.Min(relayInputArray.Length, inputConfigCount); i++)
                            {
                                var entry = relayInputArray[i];

                                // Each entry receives the value in inputConfigs at the same position.
                                db.Update(entry);
                                db.Entry(entry).CurrentValues.SetValues(inputConfigs[i]);
                            }
                        }

                        // Add remaining entries
                        if (inputConfigCount > relayInputArray?.Length)
                        {
                            // New links are added to the context and to the relay's collection.
                            // This also works for a newly added relay, whose collection starts out
                            // empty.
                            for (int i = relayInputArray.Length; i < inputConfigCount; i++)
                            {
                                var entry = inputConfigs[i];
                                db.Add(entry);
                                relayEntry.PanelRelayConfigurationInputs.Add(entry);
                            }
                        }
                        #endregion
                    }

                    index = index + 1;
                }
                    
                // Local server time is recorded as the last configuration change for the panel.
                panel.PanelConfigurationsUpdatedOn = DateTime.Now;

                // The AutoSetDate request header decides whether the automatic update date is
                // saved.
                var autoSetDateHeader = Convert.ToBoolean(@Request.Headers["AutoSetDate"]);

                AuthenticateUsageProvider authenticationType = HttpContext.Items[StringConstants.AUTHENTICATION_USAGE_PROVIDER] as AuthenticateUsageProvider;
                // Requests authenticated by API key always get the automatic date, whatever the
                // header says.
                if (authenticationType == AuthenticateUsageProvider.ApiKey)
                    autoSetDateHeader = true;

                // This runs before SaveChangesAsync, so any changes it makes on the context are
                // saved in the same transaction. When it is skipped, the response carries null.
                DateTime? autoUpdateResult = autoSetDateHeader ? await SaveAutoUpdateDate(panel, db) : null;

                // Saving comes before Complete, so a failed save is caught below and the whole
                // transaction rolls back.
                await db.SaveChangesAsync();
                transaction.Complete();

                // The response echoes one relay type per request relay, in request order, plus the
                // automatic update date, if one was saved.
                return Ok(new GenericUpdateResponse(relayTypes,"",autoUpdateResult));
            }
            catch (Exception ex)
            {
                // Errors from the save step, including conversion of the AutoSetDate header, are
                // returned as a 400 under "Panel DB", and the scope is disposed without being
                // completed.
                ModelState.AddModelError("Panel DB", ex.Message);
                return BadRequest(ModelState);
            }
        }
    }
}
