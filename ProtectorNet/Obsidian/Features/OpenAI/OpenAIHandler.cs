/*
 * Turns an assistant's tool-call arguments into calls on the access control REST routes and sends
 * one text reply per call, keyed by toolCallId. Each handler deserializes the JSON argument string
 * with _openAIArgsMapper. Where the caller gave a name instead of an id, it opens the tenant
 * database from _tenantDatabaseLocator to look the id up. It then calls SendJSONAsync with the
 * caller's authToken and reports through SendResponseToOpenAIRun. Create handlers finish through
 * EmitUndo, passing a DELETE route for the new item, and update handlers pass column/value pairs
 * to UpdateWithUndo. Exceptions thrown inside a handler are caught and sent back as an error
 * sentence.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Health.Abstract;
using ProtectorNet.Licensing.Abstract;
using ProtectorNet.MultiTenant.Abstract;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.RealTime;
using ProtectorNet.Reports;
using ProtectorNet.WebAPI.Common.DTOs;
using static ProtectorNet.Obsidian.Features.OpenAI.OpenAIArgsMapper;

namespace ProtectorNet.Obsidian.Features.OpenAI
{
    public partial class OpenAIHandler : IObsidianFeature
    {
        /// <summary>
        /// Adds and removes readers and floors on one access group, resolving every name to an id
        /// in the tenant database first, and answers with one combined sentence list rather than
        /// failing as a whole.
        /// </summary>
        private async Task UpdateApgDevices(string args, Guid _tenantId, int _administratorId, string authToken, string toolCallId)
        {
            try
            {
                var input = _openAIArgsMapper.DeSerializeOpenAIArguments<UpdateApgDevicesArgs>(args);

                using var db = await _tenantDatabaseLocator.LocateDatabase(_tenantId);
                // An explicit ApgId wins and the name is then never checked; for example
                // {"ApgId":5,"ApgName":"Lobby"} acts on group 5 whatever its name is.
                var apgId = input?.ApgId ?? ResolveApgIdByName(db, input?.ApgName);
                if (!apgId.HasValue)
                {
                    await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId, "Could not find an access group matching the supplied id or name.");
                    return;
                }

                // Collects one sentence per requested item, in the order: reader adds, reader
                // removes, floor adds, floor removes. Work done by earlier items is not undone
                // when a later item fails, so the reply can report partial success.
                var messages = new List<string>();

                foreach (var add in input.AddReaders ?? new())
                {
                    // AsEnumerable loads the readers into memory so the case-insensitive Equals
                    // overload runs in C# rather than being translated by EF Core. When two
                    // readers share a name, the first one returned is used.
                    var readerId = db.Readers.AsEnumerable().FirstOrDefault(e => e.Name.Equals(add.Reader, StringComparison.OrdinalIgnoreCase))?.Id;
                    // Door schedules are matched only among rows that FilterSoftDeleted keeps,
                    // while readers are matched without that filter.
                    var tzId = db.DoorTimeZones.FilterSoftDeleted().AsEnumerable().FirstOrDefault(e => e.Name.Equals(add.Schedule, StringComparison.OrdinalIgnoreCase))?.Id;
                    // Both lookups have already run, so a missing reader is reported ahead of a
                    // missing schedule, and each entry produces at most one message.
                    if (!readerId.HasValue) { messages.Add($"Reader '{add.Reader}' not found."); continue; }
                    if (!tzId.HasValue) { messages.Add($"Schedule '{add.Schedule}' not found."); continue; }
                    // The route nests group, reader and schedule ids; for example group 5, reader
                    // 12 and schedule 3 give /AccessPrivilegeGroups/5/Readers/12/3. Each call has
                    // its own catch, so one rejected item does not stop the remaining ones.
                    try { await SendJSONAsync<JObject>($"/AccessPrivilegeGroups/{apgId}/Readers/{readerId}/{tzId}", HttpMethod.Put, null, authToken); messages.Add($"Reader '{add.Reader}' added."); }
                    catch (Exception ex) { messages.Add($"Failed to add reader '{add.Reader}': {ex.Message}"); }
                }

                // Removal needs only the reader name, and its DELETE route carries no schedule id.
                foreach (var name in input.RemoveReaders ?? Array.Empty<string>())
                {
                    var readerId = db.Readers.AsEnumerable().FirstOrDefault(e => e.Name.Equals(name, StringComparison.OrdinalIgnoreCase))?.Id;
                    if (!readerId.HasValue) { messages.Add($"Reader '{name}' not found."); continue; }
                    try { await SendJSONAsync<JObject>($"/AccessPrivilegeGroups/{apgId}/Readers/{readerId}", HttpMethod.Delete, null, authToken); messages.Add($"Reader '{name}' removed."); }
                    catch (Exception ex) { messages.Add($"Failed to remove reader '{name}': {ex.Message}"); }
                }

                foreach (var add in input.AddFloors ?? new())
                {
                    var floorId = db.Floors.AsEnumerable().FirstOrDefault(e => e.Name.Equals(add.Floor, StringComparison.OrdinalIgnoreCase))?.Id;
                    // Floor schedules come from FloorTimeZones, which is a separate table from the
                    // door schedules used for readers, and no soft-delete filter is applied here.
                    var tzId = db.FloorTimeZones.AsEnumerable().FirstOrDefault(e => e.Name.Equals(add.Schedule, StringComparison.OrdinalIgnoreCase))?.Id;
                    if (!floorId.HasValue) { messages.Add($"Floor '{add.Floor}' not found."); continue; }
                    // This wording is kept apart from the reader case so the reply shows which
                    // kind of schedule was missing.
                    if (!tzId.HasValue) { messages.Add($"Floor schedule '{add.Schedule}' not found."); continue; }
                    try { await SendJSONAsync<JObject>($"/AccessPrivilegeGroups/{apgId}/Floors/{floorId}/{tzId}", HttpMethod.Put, null, authToken); messages.Add($"Floor '{add.Floor}' added."); }
                    catch (Exception ex) { messages.Add($"Failed to add floor '{add.Floor}': {ex.Message}"); }
                }

                foreach (var name in input.RemoveFloors ?? Array.Empty<string>())
                {
                    var floorId = db.Floors.AsEnumerable().FirstOrDefault(e => e.Name.Equals(name, StringComparison.OrdinalIgnoreCase))?.Id;
                    if (!floorId.HasValue) { messages.Add($"Floor '{name}' not found."); continue; }
                    try { await SendJSONAsync<JObject>($"/AccessPrivilegeGroups/{apgId}/Floors/{floorId}", HttpMethod.Delete, null, authToken); messages.Add($"Floor '{name}' removed."); }
                    catch (Exception ex) { messages.Add($"Failed to remove floor '{name}': {ex.Message}"); }
                }

                // Reached when all four lists are null or empty, so the tool call never gets an
                // empty reply.
                if (messages.Count == 0) messages.Add("No readers or floors supplied to add or remove.");

                // All sentences are joined with single spaces into one reply, for example "Reader
                // 'A' added. Floor 'B' not found."
                await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId, string.Join(" ", messages));
            }
            catch (Exception ex)
            {
                // This outer catch covers failures outside the per-item catches, such as
                // deserialization, opening the database or resolving the group.
                await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId, "Error updating access group devices: " + ex.Message);
            }
        }

        /// <summary>
        /// Returns one page of door schedules, reduced to a few fields, as a JSON reply.
        /// </summary>
        private async Task ListSchedules(string args, Guid _tenantId, int _administratorId, string authToken, string toolCallId)
        {
            try
            {
                var input = _openAIArgsMapper.DeSerializeOpenAIArguments<ListArgs>(args);
                // The page defaults to 1, while the page size is fixed at 25.
                int page = input?.Page ?? 1;
                var route = $"/DoorTimeZones?pageNumber={page}&perPage=25";
                // The filter is percent-escaped, so page 2 with filter "Night shift" gives
                // /DoorTimeZones?pageNumber=2&perPage=25&filter=Night%20shift.
                if (!string.IsNullOrWhiteSpace(input?.Filter)) route += "&filter=" + Uri.EscapeDataString(input.Filter);

                var root = await SendJSONAsync<JObject>(route, HttpMethod.Get, null, authToken);
                // A missing or non-array Results value becomes an empty array, so the reply still
                // holds an empty schedules list.
                var results = root?["Results"] as JArray ?? new JArray();
                // The nullable casts yield null for fields a record lacks instead of throwing.
                var schedules = results.Select(s => new { Id = (int?)s["Id"], Name = (string?)s["Name"], Description = (string?)s["Description"], PartitionId = (int?)s["PartitionId"] }).ToList();

                // The reply has the shape {"total":..,"schedules":[..]}. Total is read from
                // TotalRecords and is null when that field is absent.
                await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId, JsonConvert.SerializeObject(new { total = (int?)root?["TotalRecords"], schedules }));
            }
            catch (Exception ex)
            {
                await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId, "Error listing schedules: " + ex.Message);
            }
        }

        /// <summary>
        /// Fetches one door schedule by id, or by exact case-insensitive name, and replies with its
        /// fields and time spans.
        /// </summary>
        private async Task GetSchedule(string args, Guid _tenantId, int _administratorId, string authToken, string toolCallId)
        {
            try
            {
                var input = _openAIArgsMapper.DeSerializeOpenAIArguments<GetByIdOrNameArgs>(args);

                using (var db = await _tenantDatabaseLocator.LocateDatabase(_tenantId))
                {
                    // An explicit Id skips the name lookup. Name matching is whole-string and
                    // ignores soft-deleted schedules.
                    var id = input?.Id ?? db.DoorTimeZones.FilterSoftDeleted().AsEnumerable().FirstOrDefault(e => e.Name.Equals(input?.Name, StringComparison.OrdinalIgnoreCase))?.Id;
                    if (!id.HasValue)
                    {
                        await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId, "Could not find a schedule matching the supplied id or name.");
                        return;
                    }

                    var root = await SendJSONAsync<JObject>("/DoorTimeZones/" + id, HttpMethod.Get, null, authToken);
                    var s = root?["Result"];
                    // When the response has no Result, schedule is null and the reply becomes the
                    // JSON text "null".
                    var schedule = s is null ? null : new
                    {
                        Id = (int?)s["Id"],
                        Name = (string?)s["Name"],
                        Description = (string?)s["Description"],
                        PartitionId = (int?)s["PartitionId"],
                        TimeSpans = (s["TimeSpans"] as JArray)?.Select(ts => new { Day = (string?)ts["DayOfWeek"], Mode = (string?)ts["TimeSpanState"], StartMinute = (int?)ts["StartMinFromMidnight"], StopMinute = (int?)ts["StopMinFromMidnight"] }).ToList()
                    };

                    await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId, JsonConvert.SerializeObject(schedule));
                }
            }
            catch (Exception ex)
            {
                await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId, "Error getting schedule: " + ex.Message);
            }
        }

        /// <summary>
        /// Creates a door schedule in the partitions the caller named, then answers through
        /// EmitUndo so the new item can be deleted again.
        /// </summary>
        private async Task AddSchedule(string args, Guid _tenantId, int _administratorId, string authToken, string toolCallId)
        {
            try
            {
                var input = _openAIArgsMapper.DeSerializeOpenAIArguments<AddScheduleArgs>(args);

                using (var db = await _tenantDatabaseLocator.LocateDatabase(_tenantId))
                {
                    // Partition names match by case-insensitive substring, not equality, so
                    // "North" selects both "North Wing" and "Northgate". A null Partitions list
                    // matches nothing.
                    var partitionIds = db.Partitions.FilterSoftDeleted().AsEnumerable()
                        .Where(e => (input.Partitions ?? Array.Empty<string>()).Any(partitionName => e.Name.Contains(partitionName, StringComparison.OrdinalIgnoreCase)))
                        .Select(e => e.Id).ToList();

                    // Partitions are checked before time spans, so a request missing both reports
                    // only the partition problem.
                    if (partitionIds.Count == 0)
                    {
                        await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId, "None of the supplied partitions could be found.");
                        return;
                    }

                    if (input.TimeSpans == null || input.TimeSpans.Count == 0)
                    {
                        await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId, "At least one time span is required to create a schedule.");
                        return;
                    }

                    // Argument fields are renamed to the names the route expects: StartMinute to
                    // StartTime and StopMinute to StopTime, while Mode and DayOfWeek keep their
                    // names.
                    var body = new
                    {
                        PartitionIds = partitionIds,
                        input.Name,
                        input.Description,
                        TimeSpans = input.TimeSpans.Select(ts => new { StartTime = ts.StartMinute, StopTime = ts.StopMinute, Mode = ts.Mode, DayOfWeek = ts.DayOfWeek }).ToList()
                    };

                    var response = await SendJSONAsync<GenericAddResponse>("/DoorTimeZones", HttpMethod.Post, body, authToken);
                    // An Id of 0 counts as a failed create, as does a null response. Any Message
                    // the response carries is appended after the generic sentence.
                    if (response == null || response.Id == 0)
                    {
                        await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId, $"Error creating schedule '{input.Name}'. " + response?.Message);
                        return;
                    }

                    // The undo action is a DELETE on /api/DoorTimeZones/{id}; its route has the
                    // /api prefix, which the SendJSONAsync routes in this class leave out.
                    await EmitUndo(_tenantId, _administratorId, toolCallId, response.Id, "itemCreatedUndoMsg", new { name = input.Name }, "DELETE", $"/api/DoorTimeZones/{response.Id}", null);
                }
            }
            catch (Exception ex)
            {
                await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId, "Error creating schedule: " + ex.Message);
            }
        }

        /// <summary>
        /// Renames a door schedule or changes its description through UpdateWithUndo. Name
        /// identifies the schedule, and NewName carries the new value.
        /// </summary>
        private async Task UpdateSchedule(string args, Guid _tenantId, int _administratorId, string authToken, string toolCallId)
        {
            try
            {
                var input = _openAIArgsMapper.DeSerializeOpenAIArguments<UpdateScheduleArgs>(args);

                using (var db = await _tenantDatabaseLocator.LocateDatabase(_tenantId))
                {
                    // As in GetSchedule, an explicit Id wins, and otherwise a non-deleted schedule
                    // whose whole name matches is used.
                    var id = input?.Id ?? db.DoorTimeZones.FilterSoftDeleted().AsEnumerable().FirstOrDefault(e => e.Name.Equals(input?.Name, StringComparison.OrdinalIgnoreCase))?.Id;
                    if (!id.HasValue)
                    {
                        await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId, "Could not find a schedule matching the supplied id or name.");
                        return;
                    }

                    // Both pairs are passed on even when their value is null; how a null value is
                    // handled is left to UpdateWithUndo.
                    var sets = new List<(string column, object? value)>
                    {
                        ("Name", input.NewName),
                        ("Description", input.Description)
                    };

                    // This is the label used in the reply, so a lookup by id alone with id 7 gives
                    // "schedule #7".
                    var name = string.IsNullOrWhiteSpace(input?.Name) ? "schedule #" + id : input.Name;
                    await UpdateWithUndo(_tenantId, _administratorId, toolCallId, "/DoorTimeZones", id.Value, name, sets, authToken);
                }
            }
            catch (Exception ex)
            {
                await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId, "Error updating schedule: " + ex.Message);
            }
        }

        /// <summary>
        /// Returns one 25-item page of holidays in the same way as ListSchedules, with the list
        /// under the key "holidays".
        /// </summary>
        private async Task ListHolidays(string args, Guid _tenantId, int _administratorId, string authToken, string toolCallId)
        {
            try
            {
                var input = _openAIArgsMapper.DeSerializeOpenAIArguments<ListArgs>(args);
                int page = input?.Page ?? 1;
                var route = $"/Holidays?pageNumber={page}&perPage=25";
                if (!string.IsNullOrWhiteSpace(input?.Filter)) route += "&filter=" + Uri.EscapeDataString(input.Filter);

                var root = await SendJSONAsync<JObject>(route, HttpMethod.Get, null, authToken);
                var results = root?["Results"] as JArray ?? new JArray();
                // InitialDate is passed on as the string found in the response, without being
                // parsed.
                var holidays = results.Select(h => new { Id = (int?)h["Id"], Name = (string?)h["Name"], InitialDate = (string?)h["InitialDate"], WillReoccur = (bool?)h["WillReoccur"] }).ToList();

                await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId, JsonConvert.SerializeObject(new { total = (int?)root?["TotalRecords"], holidays }));
            }
            catch (Exception ex)
            {
                await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId, "Error listing holidays: " + ex.Message);
            }
        }

        /// <summary>
        /// Creates a holiday straight from the arguments, with no database lookup, and offers undo
        /// through EmitUndo.
        /// </summary>
        private async Task AddHoliday(string args, Guid _tenantId, int _administratorId, string authToken, string toolCallId)
        {
            try
            {
                var input = _openAIArgsMapper.DeSerializeOpenAIArguments<AddHolidayArgs>(args);
                // The four group lists are always sent empty.
                var body = new
                {
                    InitialDate = input.InitialDate,
                    Name = input.Name,
                    Description = input.Description,
                    WillReoccur = input.WillReoccur,
                    DoorGroups = new List<object>(),
                    FloorGroups = new List<object>(),
                    UserGroups = new List<object>(),
                    IOGroups = new List<object>()
                };

                var response = await SendJSONAsync<GenericAddResponse>("/Holidays", HttpMethod.Post, body, authToken);
                // The same rule as AddSchedule applies: a null response or an Id of 0 means the
                // holiday was not created.
                if (response == null || response.Id == 0)
                {
                    await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId, $"Error creating holiday '{input.Name}'. " + response?.Message);
                    return;
                }

                // The undo action deletes the new holiday through /api/Holidays/{id}.
                await EmitUndo(_tenantId, _administratorId, toolCallId, response.Id, "itemCreatedUndoMsg", new { name = input.Name }, "DELETE", $"/api/Holidays/{response.Id}", null);
            }
            catch (Exception ex)
            {
                await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId, "Error creating holiday: " + ex.Message);
            }
        }

        /// <summary>
        /// Updates a holiday's name, description, initial date or recurrence flag. Name only
        /// locates the holiday, and NewName renames it.
        /// </summary>
        private async Task UpdateHoliday(string args, Guid _tenantId, int _administratorId, string authToken, string toolCallId)
        {
            try
            {
                var input = _openAIArgsMapper.DeSerializeOpenAIArguments<UpdateHolidayArgs>(args);

                using (var db = await _tenantDatabaseLocator.LocateDatabase(_tenantId))
                {
                    // Name resolution goes through ResolveHolidayIdByName and is used only when no
                    // Id was given.
                    var id = input?.Id ?? ResolveHolidayIdByName(db, input?.Name);
                    if (!id.HasValue)
                    {
                        await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId, "Could not find a holiday matching the supplied id or name.");
                        return;
                    }

                    // All four pairs go to UpdateWithUndo even when their value is null.
                    var sets = new List<(string column, object? value)>
                    {
                        ("Name", input.NewName),
                        ("Description", input.Description),
                        ("InitialDate", input.InitialDate),
                        ("WillReoccur", input.WillReoccur)
                    };

                    // The label falls back to "holiday #" and the id when no name was supplied.
                    var name = string.IsNullOrWhiteSpace(input?.Name) ? "holiday #" + id : input.Name;
                    await UpdateWithUndo(_tenantId, _administratorId, toolCallId, "/Holidays", id.Value, name, sets, authToken);
                }
            }
            catch (Exception ex)
            {
                await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId, "Error updating holiday: " + ex.Message);
            }
        }

        /// <summary>
        /// Returns one 25-item page of doors with id, name, description and partition, under the
        /// key "doors".
        /// </summary>
        private async Task ListDoors(string args, Guid _tenantId, int _administratorId, string authToken, string toolCallId)
        {
            try
            {
                var input = _openAIArgsMapper.DeSerializeOpenAIArguments<OpenAIArgsMapper.ListArgs>(args);
                int page = input?.Page ?? 1;
                var route = $"/Doors?pageNumber={page}&perPage=25";
                // The filter is escaped with Uri.EscapeDataString, so spaces and ampersands in it
                // cannot break the query string.
                if (!string.IsNullOrWhiteSpace(input?.Filter)) route += "&filter=" + Uri.EscapeDataString(input.Filter);

                var root = await SendJSONAsync<JObject>(route, HttpMethod.Get, null, authToken);
                var results = root?["Results"] as JArray ?? new JArray();
                var doors = results.Select(dr => new { Id = (int?)dr["Id"], Name = (string?)dr["Name"], Description = (string?)dr["Description"], PartitionId = (int?)dr["PartitionId"] }).ToList();

                await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId, JsonConvert.SerializeObject(new { total = (int?)root?["TotalRecords"], doors }));
            }
            catch (Exception ex)
            {
                await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId, "Error listing doors: " + ex.Message);
            }
        }

        /// <summary>
        /// Looks up one door by id, or by name through ResolveDoorIdByName, and replies with a
        /// small JSON object.
        /// </summary>
        private async Task GetDoor(string args, Guid _tenantId, int _administratorId, string authToken, string toolCallId)
        {
            try
            {
                var input = _openAIArgsMapper.DeSerializeOpenAIArguments<OpenAIArgsMapper.GetByIdOrNameArgs>(args);

                using (var db = await _tenantDatabaseLocator.LocateDatabase(_tenantId))
                {
                    var id = input?.Id ?? ResolveDoorIdByName(db, input?.Name);
                    if (!id.HasValue)
                    {
                        await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId, "Could not find a door matching the supplied id or name.");
                        return;
                    }

                    var root = await SendJSONAsync<JObject>("/Doors/" + id, HttpMethod.Get, null, authToken);
                    var dr = root?["Result"];
                    // The door reply carries DoorType instead of a partition id. A missing Result
                    // again produces the reply "null".
                    var door = dr is null ? null : new
                    {
                        Id = (int?)dr["Id"],
                        Name = (string?)dr["Name"],
                        Description = (string?)dr["Description"],
                        DoorType = (string?)dr["DoorType"]
                    };

                    await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId, JsonConvert.SerializeObject(door));
                }
            }
            catch (Exception ex)
            {
                await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId, "Error getting door: " + ex.Message);
            }
        }
    }
}
