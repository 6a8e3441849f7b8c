/*
 * Exposes the assistant's building tools as handlers that all share one pattern: parse the
 * tool-call JSON with _openAIArgsMapper, resolve the target ids, call the access-control web API
 * through SendJSONAsync with the caller's authToken, then answer the same toolCallId. Door,
 * elevator and floor names are turned into ids by querying the tenant database opened through
 * _tenantDatabaseLocator, which is disposed when each handler returns. Handlers that change state
 * report success through UpdateWithUndo or EmitUndo, handing over a request that reverses the
 * change. Read-only and irreversible handlers answer with SendResponseToOpenAIRun directly. Every
 * handler catches all exceptions and sends the message text back, so each tool call gets an
 * answer.
 */
using System.Security;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ProtectorNet.RealTime;
using ProtectorNet.Utilities;
using ProtectorNet.Security;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Db;
using ProtectorNet.CommonActors;
using ProtectorNet.Config.Abstract;

namespace ProtectorNet.Obsidian.Features.OpenAI;

public partial class OpenAIHandler : IObsidianFeature
{
    /// <summary>
    /// Renames or re-describes one door, found by id or, failing that, by name.
    /// </summary>
    private async Task UpdateDoor(string args, Guid _tenantId, int _administratorId, string authToken, string toolCallId)
    {
        try
        {
            var arguments = _openAIArgsMapper.DeSerializeOpenAIArguments<OpenAIArgsMapper.UpdateNamedEntityArgs>(args);

            using var mainDatabaseContext = await _tenantDatabaseLocator.LocateDatabase(_tenantId);
            // A supplied Id wins; the name is looked up only when Id is null, so a wrong Id is
            // never corrected by a correct name.
            int? id = arguments?.Id ?? ResolveDoorIdByName(mainDatabaseContext, arguments?.Name);
            if (id == null)
            {
                await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId,
                    "Could not find a door matching the supplied id or name.");
                return;
            }

            // Both pairs are always passed, null values included, unlike UpdateFloor, which drops
            // null values before building its request.
            var sets = new List<(string Key, object Value)>
            {
                ("Name", arguments!.NewName),
                ("Description", arguments.Description)
            };
            // The label shown in the undo message is the caller's name when given, else the id,
            // e.g. Id 12 with no name gives "door #12".
            string doorName = !string.IsNullOrWhiteSpace(arguments?.Name) ? arguments!.Name! : $"door #{id}";
            // This method sends no success reply itself; any reply on success comes from
            // UpdateWithUndo.
            await UpdateWithUndo(_tenantId, _administratorId, toolCallId, "/Doors", id.Value,
                doorName, sets, authToken);
        }
        catch (Exception ex)
        {
            // The exception text becomes the tool result, so the run still receives an answer for
            // this toolCallId.
            await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId,
                "Error updating door: " + ex.Message);
        }
    }

    /// <summary>
    /// Sends a pulse command to every matched door; no undo is offered because a pulse has nothing
    /// to reverse.
    /// </summary>
    private async Task PulseDoor(string args, Guid _tenantId, int _administratorId, string authToken, string toolCallId)
    {
        try
        {
            var arguments = _openAIArgsMapper.DeSerializeOpenAIArguments<OpenAIArgsMapper.DeviceCommandArgs>(args);

            using var mainDatabaseContext = await _tenantDatabaseLocator.LocateDatabase(_tenantId);
            // Ids and names are merged by ResolveDoorIds; an empty result stops the call before
            // any panel command is sent.
            var ids = ResolveDoorIds(mainDatabaseContext, arguments?.DoorIds, arguments?.DoorNames);
            if (ids.Count == 0)
            {
                await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId,
                    "No matching doors were found to pulse.");
                return;
            }

            // One POST carries all ids, and the reply counts the resolved ids, not doors confirmed
            // by the panel.
            await this.SendJSONAsync<JObject>("/PanelCommands/PulseDoor", HttpMethod.Post, new { doorIds = ids }, authToken);
            await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId, $"Pulsed {ids.Count} door(s).");
        }
        catch (Exception ex)
        {
            await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId,
                "Error pulsing door: " + ex.Message);
        }
    }

    /// <summary>
    /// Places the matched doors in an override mode and offers a resume of those same doors as the
    /// undo.
    /// </summary>
    private async Task OverrideDoor(string args, Guid _tenantId, int _administratorId, string authToken, string toolCallId)
    {
        try
        {
            var arguments = _openAIArgsMapper.DeSerializeOpenAIArguments<OpenAIArgsMapper.OverrideCommandArgs>(args);

            using var mainDatabaseContext = await _tenantDatabaseLocator.LocateDatabase(_tenantId);
            var ids = ResolveDoorIds(mainDatabaseContext, arguments?.DoorIds, arguments?.DoorNames);
            if (ids.Count == 0)
            {
                await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId,
                    "No matching doors were found to override.");
                return;
            }

            // ResolveOverrideType turns the caller's Duration and Minutes into the OverrideType
            // and Minutes fields of the request body.
            var (overrideType, overrideMinutes) = ResolveOverrideType(arguments!.Duration, arguments.Minutes);
            var body = new
            {
                TimeZoneMode = arguments.Mode,
                OverrideType = overrideType,
                Minutes = overrideMinutes,
                DoorIds = ids
            };
            await this.SendJSONAsync<JObject>("/PanelCommands/OverrideDoor", HttpMethod.Post, body, authToken);
            // The undo has no single entity, so id 0 is passed and the label is a count, e.g. "3
            // door(s)". The undo route carries the /api prefix that the SendJSONAsync routes in
            // this class omit.
            await EmitUndo(_tenantId, _administratorId, toolCallId, 0,
                "overrideAppliedUndoMsg", LocalizableString.Value($"{ids.Count} door(s)"),
                HttpMethod.Post.Method, "/api/PanelCommands/ResumeDoor",
                new { doorIds = ids });
        }
        catch (Exception ex)
        {
            await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId,
                "Error overriding door: " + ex.Message);
        }
    }

    /// <summary>
    /// Returns the matched doors to normal operation. Unlike OverrideDoor, it emits no undo.
    /// </summary>
    private async Task ResumeDoor(string args, Guid _tenantId, int _administratorId, string authToken, string toolCallId)
    {
        try
        {
            var arguments = _openAIArgsMapper.DeSerializeOpenAIArguments<OpenAIArgsMapper.DeviceCommandArgs>(args);

            using var mainDatabaseContext = await _tenantDatabaseLocator.LocateDatabase(_tenantId);
            var ids = ResolveDoorIds(mainDatabaseContext, arguments?.DoorIds, arguments?.DoorNames);
            if (ids.Count == 0)
            {
                await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId,
                    "No matching doors were found to resume.");
                return;
            }

            // Uses the same ResumeDoor endpoint and doorIds body that OverrideDoor registers as
            // its undo request.
            await this.SendJSONAsync<JObject>("/PanelCommands/ResumeDoor", HttpMethod.Post, new { doorIds = ids }, authToken);
            await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId, $"Resumed {ids.Count} door(s).");
        }
        catch (Exception ex)
        {
            await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId,
                "Error resuming door: " + ex.Message);
        }
    }

    /// <summary>
    /// Returns one page of elevators, 25 per page, reduced to id, name and description.
    /// </summary>
    private async Task ListElevators(string args, Guid _tenantId, int _administratorId, string authToken, string toolCallId)
    {
        try
        {
            var arguments = _openAIArgsMapper.DeSerializeOpenAIArguments<OpenAIArgsMapper.ListArgs>(args);
            int page = arguments?.Page ?? 1;
            // An omitted page defaults to 1, and the filter is escaped, e.g. page 2 with filter
            // "Lobby A" gives "/Elevators?pageNumber=2&perPage=25&filter=Lobby%20A".
            string route = $"/Elevators?pageNumber={page}&perPage=25";
            if (!string.IsNullOrWhiteSpace(arguments?.Filter)) route += "&filter=" + Uri.EscapeDataString(arguments!.Filter!);

            var root = await this.SendJSONAsync<JObject>(route, HttpMethod.Get, null, authToken);
            // A missing or non-array Results value yields an empty list rather than an exception.
            var results = root?["Results"] as JArray ?? new JArray();
            var elevators = results.Select(e => new
            {
                Id = (int?)e["Id"],
                Name = (string?)e["Name"],
                Description = (string?)e["Description"],
            }).ToList();

            // total is null when the reply has no TotalRecords, so the assistant can tell
            // "unknown" from zero.
            await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId,
                JsonConvert.SerializeObject(new { total = (int?)root?["TotalRecords"], elevators = elevators }));
        }
        catch (Exception ex)
        {
            await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId,
                "Error listing elevators: " + ex.Message);
        }
    }

    /// <summary>
    /// Same paging and filtering as ListElevators, applied to floors and keeping FloorNumber as
    /// well.
    /// </summary>
    private async Task ListFloors(string args, Guid _tenantId, int _administratorId, string authToken, string toolCallId)
    {
        try
        {
            var arguments = _openAIArgsMapper.DeSerializeOpenAIArguments<OpenAIArgsMapper.ListArgs>(args);
            int page = arguments?.Page ?? 1;
            string route = $"/Floors?pageNumber={page}&perPage=25";
            if (!string.IsNullOrWhiteSpace(arguments?.Filter)) route += "&filter=" + Uri.EscapeDataString(arguments!.Filter!);

            var root = await this.SendJSONAsync<JObject>(route, HttpMethod.Get, null, authToken);
            var results = root?["Results"] as JArray ?? new JArray();
            // Absent fields come out as null through the nullable casts, so partial records still
            // serialise.
            var floors = results.Select(f => new
            {
                Id = (int?)f["Id"],
                Name = (string?)f["Name"],
                FloorNumber = (int?)f["FloorNumber"],
                Description = (string?)f["Description"],
            }).ToList();

            await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId,
                JsonConvert.SerializeObject(new { total = (int?)root?["TotalRecords"], floors = floors }));
        }
        catch (Exception ex)
        {
            await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId,
                "Error listing floors: " + ex.Message);
        }
    }

    /// <summary>
    /// Same flow as UpdateDoor for elevators, except that the name lookup is done inline.
    /// </summary>
    private async Task UpdateElevator(string args, Guid _tenantId, int _administratorId, string authToken, string toolCallId)
    {
        try
        {
            var arguments = _openAIArgsMapper.DeSerializeOpenAIArguments<OpenAIArgsMapper.UpdateNamedEntityArgs>(args);

            using var mainDatabaseContext = await _tenantDatabaseLocator.LocateDatabase(_tenantId);
            // AsEnumerable loads the elevators and compares names in memory, because Equals with a
            // StringComparison argument cannot be translated to SQL by Entity Framework Core. The
            // first case-insensitive match wins.
            int? id = arguments?.Id ?? mainDatabaseContext.Elevators.AsEnumerable()
                .FirstOrDefault(e => e.Name.Equals(arguments?.Name, StringComparison.OrdinalIgnoreCase))?.Id;
            if (id == null)
            {
                await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId,
                    "Could not find an elevator matching the supplied id or name.");
                return;
            }

            var sets = new List<(string Key, object Value)>
            {
                ("Name", arguments!.NewName),
                ("Description", arguments.Description)
            };
            // Example: Id 4 with no name labels the undo "elevator #4".
            string elevatorName = !string.IsNullOrWhiteSpace(arguments?.Name) ? arguments!.Name! : $"elevator #{id}";
            await UpdateWithUndo(_tenantId, _administratorId, toolCallId, "/Elevators", id.Value,
                elevatorName, sets, authToken);
        }
        catch (Exception ex)
        {
            await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId,
                "Error updating elevator: " + ex.Message);
        }
    }

    /// <summary>
    /// Edits a floor's name, description or floor number, sending only the supplied fields and
    /// offering the old values as the undo.
    /// </summary>
    private async Task UpdateFloor(string args, Guid _tenantId, int _administratorId, string authToken, string toolCallId)
    {
        try
        {
            var arguments = _openAIArgsMapper.DeSerializeOpenAIArguments<OpenAIArgsMapper.UpdateFloorArgs>(args);

            using var mainDatabaseContext = await _tenantDatabaseLocator.LocateDatabase(_tenantId);
            // A floor matches on either its id or its case-insensitive name. The first row
            // satisfying either test is used, and it is read from the whole floor table in memory.
            Floor? floor = mainDatabaseContext.Floors.AsEnumerable()
                .FirstOrDefault(f =>
                    (arguments!.Id.HasValue && f.Id == arguments.Id.Value) ||
                    (!string.IsNullOrWhiteSpace(arguments.Name) && f.Name.Equals(arguments.Name, StringComparison.OrdinalIgnoreCase)));
            if (floor == null)
            {
                await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId,
                    "Could not find a floor matching the supplied id or name.");
                return;
            }

            // Each entry pairs the new value with the current one, so the undo body can be built
            // from the same list.
            var sets = new List<(string Key, object? NewValue, object OldValue)>
            {
                ("Name", arguments!.NewName, floor.Name),
                ("Description", arguments.Description, floor.Description),
                ("FloorNumber", arguments.FloorNumber, floor.FloorNumber)
            };
            // The floor route is nested under its elevator.
            var changed = sets.Where(s => s.NewValue != null).ToList();
            // Nothing is sent when every new value is null.
            if (changed.Count == 0)
            {
                await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId, "No properties supplied to update.");
                return;
            }

            string route = $"/Elevators/{floor.ParentlId}/Floors/{floor.Id}";
            // Example: only NewName "Lobby" supplied gives newProps [{Name:"Name",Value:"Lobby"}]
            // and oldProps holding the floor's previous name under the same key.
            var newProps = changed.Select(c => (object)new { Name = c.Key, Value = c.NewValue }).ToList();
            var oldProps = changed.Select(c => (object)new { Name = c.Key, Value = c.OldValue }).ToList();

            // The PUT body wraps the changed pairs in a payload property.
            await this.SendJSONAsync<JObject>(route, HttpMethod.Put, new { payload = newProps }, authToken);

            // The undo repeats the same PUT on the /api form of the route with the old values, so
            // only the changed fields revert. The label is the name read before the edit.
            await EmitUndo(_tenantId, _administratorId, toolCallId, floor.Id, "itemUpdatedUndoMsg",
                LocalizableString.Value(floor.Name), HttpMethod.Put.Method, "/api" + route, new { payload = oldProps });
        }
        catch (Exception ex)
        {
            await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId,
                "Error updating floor: " + ex.Message);
        }
    }

    /// <summary>
    /// Mirrors OverrideDoor for floors: same override body with FloorIds, and a ResumeFloor request
    /// as the undo.
    /// </summary>
    private async Task OverrideFloor(string args, Guid _tenantId, int _administratorId, string authToken, string toolCallId)
    {
        try
        {
            var arguments = _openAIArgsMapper.DeSerializeOpenAIArguments<OpenAIArgsMapper.OverrideCommandArgs>(args);

            using var mainDatabaseContext = await _tenantDatabaseLocator.LocateDatabase(_tenantId);
            var ids = ResolveFloorIds(mainDatabaseContext, arguments?.FloorIds, arguments?.FloorNames);
            if (ids.Count == 0)
            {
                await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId,
                    "No matching floors were found to override.");
                return;
            }

            // arguments is known to be non-null here only because ResolveFloorIds returned ids.
            var (overrideType, overrideMinutes) = ResolveOverrideType(arguments!.Duration, arguments.Minutes);
            var body = new
            {
                TimeZoneMode = arguments.Mode,
                OverrideType = overrideType,
                Minutes = overrideMinutes,
                FloorIds = ids
            };
            await this.SendJSONAsync<JObject>("/PanelCommands/OverrideFloor", HttpMethod.Post, body, authToken);
            // Id 0 and a count label, e.g. "2 floor(s)", as in OverrideDoor.
            await EmitUndo(_tenantId, _administratorId, toolCallId, 0,
                "overrideAppliedUndoMsg", LocalizableString.Value($"{ids.Count} floor(s)"),
                HttpMethod.Post.Method, "/api/PanelCommands/ResumeFloor",
                new { floorIds = ids });
        }
        catch (Exception ex)
        {
            await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId,
                "Error overriding floor: " + ex.Message);
        }
    }

    /// <summary>
    /// Floors have no pulse command here; momentary access is a one-minute timed Unlock override
    /// sent to the OverrideFloor endpoint.
    /// </summary>
    private async Task PulseFloor(string args, Guid _tenantId, int _administratorId, string authToken, string toolCallId)
    {
        try
        {
            var arguments = _openAIArgsMapper.DeSerializeOpenAIArguments<OpenAIArgsMapper.DeviceCommandArgs>(args);

            using var mainDatabaseContext = await _tenantDatabaseLocator.LocateDatabase(_tenantId);
            var ids = ResolveFloorIds(mainDatabaseContext, arguments?.FloorIds, arguments?.FloorNames);
            if (ids.Count == 0)
            {
                await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId,
                    "No matching floors were found to pulse.");
                return;
            }

            // Fixed values: mode Unlock, type Time, 1 minute, with no caller input. No undo is
            // emitted.
            var body = new { TimeZoneMode = "Unlock", OverrideType = "Time", Minutes = 1, FloorIds = ids };
            await this.SendJSONAsync<JObject>("/PanelCommands/OverrideFloor", HttpMethod.Post, body, authToken);
            await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId,
                $"Granted momentary access to {ids.Count} floor(s).");
        }
        catch (Exception ex)
        {
            await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId,
                "Error pulsing floor: " + ex.Message);
        }
    }

    /// <summary>
    /// Runs a report for a time range and returns at most 40 rows, flagging when more exist.
    /// </summary>
    private async Task RunReport(string args, Guid _tenantId, int _administratorId, string authToken, string toolCallId)
    {
        try
        {
            var arguments = _openAIArgsMapper.DeSerializeOpenAIArguments<OpenAIArgsMapper.RunReportArgs>(args);
            // An absent start or stop time becomes an empty string, so the query carries
            // startDate= or stopDate= with no value.
            string start = arguments?.StartTime ?? "";
            string stop = arguments?.StopTime ?? "";
            // The time zone sent is the host's local standard name. Only the first page of 40 is
            // requested.
            string url = $"/Reports/{arguments!.ReportType}" +
                         $"?startDate={Uri.EscapeDataString(start)}" +
                         $"&stopDate={Uri.EscapeDataString(stop)}" +
                         $"&TimeZone={Uri.EscapeDataString(TimeZoneInfo.Local.StandardName)}" +
                         $"&IncludeDeleted=false&CurrentPage=1&PageSize={40}";

            var root = await this.SendJSONAsync<JObject>(url, HttpMethod.Get, null, authToken);
            // A missing TotalRecords counts as 0, which makes truncated false.
            int total = (int?)root?["TotalRecords"] ?? 0;
            var results = root?["Results"] as JArray ?? new JArray();
            // Take(40) caps the rows even if the API returns more. Example: TotalRecords 120 with
            // 40 rows gives truncated true and a note saying "first 40 of 120".
            var rows = results.Take(40).ToList();
            bool truncated = total > rows.Count;

            await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId,
                JsonConvert.SerializeObject(new
                {
                    type = arguments.ReportType,
                    totalRecords = total,
                    showing = rows.Count,
                    truncated = truncated,
                    note = truncated ? $"Only the first {rows.Count} of {total} records are shown. Summarise these for the user and tell them to open the Reports section for the full export." : null,
                    rows = rows
                }));
        }
        catch (Exception ex)
        {
            await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId,
                "Error running report: " + ex.Message);
        }
    }

    /// <summary>
    /// Lists every scheduled report with its id, name, type and frequency. No paging or arguments
    /// are applied.
    /// </summary>
    private async Task ListReportSchedules(string args, Guid _tenantId, int _administratorId, string authToken, string toolCallId)
    {
        try
        {
            // The reply is read as a JToken rather than a JObject and handed to ResultsOf for its
            // row list.
            var root = await this.SendJSONAsync<JToken>("/Reports/ReportSettings", HttpMethod.Get, null, authToken);
            var results = ResultsOf(root);
            var schedules = results.Select(s => new
            {
                Id = (int?)s["Id"],
                Name = (string?)s["Name"],
                Type = (string?)s["Type"],
                Frequency = (string?)s["Frequency"]
            }).ToList();

            await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId,
                JsonConvert.SerializeObject(new { Schedules = schedules }));
        }
        catch (Exception ex)
        {
            await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId,
                "Error listing report schedules: " + ex.Message);
        }
    }

    /// <summary>
    /// Creates a scheduled report, enabled and excluding deleted records, and offers deleting it as
    /// the undo.
    /// </summary>
    private async Task AddReportSchedule(string args, Guid _tenantId, int _administratorId, string authToken, string toolCallId)
    {
        try
        {
            var arguments = _openAIArgsMapper.DeSerializeOpenAIArguments<OpenAIArgsMapper.AddReportScheduleArgs>(args);
            // AttachementType, spelled as the API field, defaults to "Pdf" when null or empty. The
            // time zone is the host's local standard name.
            var body = new
            {
                Name = arguments!.Name,
                Type = arguments.ReportType,
                Frequency = arguments.Frequency,
                ReportLength = arguments.ReportLength,
                AttachementType = string.IsNullOrEmpty(arguments.AttachmentType) ? "Pdf" : arguments.AttachmentType,
                Disable = false,
                IncludeDeleted = false,
                Timezone = TimeZoneInfo.Local.StandardName
            };
            var response = await this.SendJSONAsync<ProtectorNet.WebAPI.Common.DTOs.GenericAddResponse>("/Reports/AddReportSettings", HttpMethod.Post, body, authToken);
            // A null reply or Id 0 is treated as failure, and the API's Message, if any, is
            // appended to the reply.
            if (response == null || response.Id == 0)
            {
                await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId,
                    "Error creating scheduled report '" + arguments!.Name + "'. " + response?.Message);
                return;
            }

            // The undo is a DELETE of the new record's id on the /api ReportSettings route.
            await EmitUndo(_tenantId, _administratorId, toolCallId, response.Id, "itemCreatedUndoMsg",
                LocalizableString.Value(arguments.Name!), HttpMethod.Delete.Method,
                $"/api/Reports/ReportSettings/{response.Id}", null);
        }
        catch (Exception ex)
        {
            await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId,
                "Error creating scheduled report: " + ex.Message);
        }
    }

    /// <summary>
    /// Fetches a schedule's full settings, changes only the supplied fields, PUTs the whole object
    /// back, and offers the untouched copy as the undo.
    /// </summary>
    private async Task UpdateReportSchedule(string args, Guid _tenantId, int _administratorId, string authToken, string toolCallId)
    {
        try
        {
            var arguments = _openAIArgsMapper.DeSerializeOpenAIArguments<OpenAIArgsMapper.UpdateReportScheduleArgs>(args);

            var getResp = await this.SendJSONAsync<JObject>("/Reports/GetReportSettings/" + arguments!.Id, HttpMethod.Get, null, authToken);
            // API responses are sometimes wrapped in a "Result" envelope — fall back to the root object if not.
            var settings = getResp?["Result"] as JObject ?? getResp;
            if (settings == null)
            {
                await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId,
                    "Could not find a scheduled report with that id.");
                return;
            }

            // DeepClone is taken before any edit. Without it, original would be the same object as
            // settings and the undo would resend the new values.
            var original = (JObject)settings.DeepClone();
            bool any = false;
            // A field is changed only when its argument is non-null, and any marks whether at
            // least one was supplied.
            if (arguments.Name != null) { settings["Name"] = arguments.Name; any = true; }
            if (arguments.Frequency != null) { settings["Frequency"] = arguments.Frequency; any = true; }
            if (arguments.ReportLength != null) { settings["ReportLength"] = arguments.ReportLength; any = true; }
            if (arguments.Disable != null) { settings["Disable"] = arguments.Disable.Value; any = true; }
            // When nothing was supplied, no PUT and no undo are sent.
            if (!any)
            {
                await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId, "No properties supplied to update.");
                return;
            }

            // The whole settings object, including fields not edited, is sent back, so unchanged
            // values round-trip as fetched.
            await this.SendJSONAsync<JObject>("/Reports/EditReportSettings/" + arguments.Id, HttpMethod.Put, settings, authToken);
            // The label is read after editing, so a rename shows the new name, while the undo body
            // restores the pre-edit copy.
            await EmitUndo(_tenantId, _administratorId, toolCallId, arguments.Id, "itemUpdatedUndoMsg",
                LocalizableString.Value((string?)settings["Name"]), HttpMethod.Put.Method,
                $"/api/Reports/EditReportSettings/{arguments.Id}", original);
        }
        catch (Exception ex)
        {
            await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId,
                "Error updating scheduled report: " + ex.Message);
        }
    }

    /// <summary>
    /// Deletes a scheduled report by id and reports it. No undo is emitted, so the deletion cannot
    /// be reversed from here.
    /// </summary>
    private async Task DeleteReportSchedule(string args, Guid _tenantId, int _administratorId, string authToken, string toolCallId)
    {
        try
        {
            var arguments = _openAIArgsMapper.DeSerializeOpenAIArguments<OpenAIArgsMapper.IntIdArg>(args);
            // The reply echoes the requested id and is sent only if the DELETE raised no
            // exception.
            await this.SendJSONAsync<JObject>("/Reports/ReportSettings/" + arguments.Id, HttpMethod.Delete, null, authToken);
            await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId, $"Scheduled report {arguments.Id} deleted.");
        }
        catch (Exception ex)
        {
            await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId,
                "Error deleting scheduled report: " + ex.Message);
        }
    }

    /// <summary>
    /// Returns one page of notification rules, 25 per page, with their sink, types, accept flag and
    /// partition.
    /// </summary>
    private async Task ListNotificationRules(string args, Guid _tenantId, int _administratorId, string authToken, string toolCallId)
    {
        try
        {
            var arguments = _openAIArgsMapper.DeSerializeOpenAIArguments<OpenAIArgsMapper.ListArgs>(args);
            int page = arguments?.Page ?? 1;
            // Only the page argument is used, and it defaults to 1.
            var root = await this.SendJSONAsync<JObject>($"/NotificationRules?pageNumber={page}&perPage=25", HttpMethod.Get, null, authToken);
            var results = root?["Results"] as JArray ?? new JArray();
            // NotificationTypesCSV is passed through as a single string under the shorter key
            // NotificationTypes.
            var rules = results.Select(r => new
            {
                Id = (int?)r["Id"],
                DestinationSinkId = (string?)r["DestinationSinkId"],
                NotificationTypes = (string?)r["NotificationTypesCSV"],
                Accept = (bool?)r["Accept"],
                PartitionId = (int?)r["PartitionId"]
            }).ToList();

            await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId,
                JsonConvert.SerializeObject(new { total = (int?)root?["TotalRecords"], rules = rules }));
        }
        catch (Exception ex)
        {
            await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId,
                "Error listing notification rules: " + ex.Message);
        }
    }
}
