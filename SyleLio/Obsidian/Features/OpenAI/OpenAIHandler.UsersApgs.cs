/*
 * Handlers here turn an assistant's tool call into Web API requests, using the caller's auth
 * token, and report back through SendResponseToOpenAIRun with the same tenant, administrator and
 * tool call id. Each one deserializes its own argument type through _openAIArgsMapper, and several
 * open the tenant database only to turn names into ids before calling the API. The read handlers
 * reshape API JSON into smaller anonymous objects before serializing them. The user and group
 * updates go through UpdateWithUndo as lists of field/value pairs. Group creation hands EmitUndo a
 * DELETE route that can remove the new group.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using ProtectorNet.Obsidian.Features.OpenAI.DTO;
using ProtectorNet.WebAPI.Common.DTOs;
using System.Data;
using System.IdentityModel.Tokens.Jwt;
using System.Net.Http.Json;
using System.Security.Cryptography;


namespace ProtectorNet.Obsidian.Features.OpenAI
{
    public partial class OpenAIHandler : IObsidianFeature
    {
        /// <summary>
        /// Unlike the other handlers it has no catch block, so a parse or API exception reaches the
        /// caller after the finally block has disposed the database.
        /// </summary>
        private async Task AddDoorOTRSchedule(string args, Guid _tenantId, int _administratorId, string authToken, string toolCallId)
        {
            var db = await _tenantDatabaseLocator.LocateDatabase(_tenantId);
            try
            {
                // Each item pairs a door-name fragment with a time zone id. One fragment can match
                // several doors, and every match gets that item's time zone.
                var otrArgs = _openAIArgsMapper.DeSerializeOpenAIArguments<OpenAIArgsMapper.AddDoorOTRArgs>(args);
                // Soft-deleted doors are left out, so they can never be scheduled.
                var dbDoors = db.Doors.FilterSoftDeleted().ToList();


                var doorList = new List<DoorSelections>();
                // Example: items "Lobby"/3 and "Main"/5 against doors "Lobby East", "Lobby West"
                // and "Main Gate" give three selections, (East,3), (West,3) and (Gate,5). If two
                // fragments hit the same door, that door appears twice.
                if (otrArgs.Items != null && otrArgs.Items.Count > 0)
                    doorList = (otrArgs.Items
                               .SelectMany(da => dbDoors.Where(d => d.Name.Contains(da.Door, StringComparison.OrdinalIgnoreCase))
                                                        .Select(d => new DoorSelections
                                                        {
                                                            Id = d.Id,
                                                            Mode = da.TimeZoneId
                                                        }))
                               .ToList());
                // A null or empty item list, or fragments that match no door, both end here before
                // any API call is made.
                if (doorList.Count == 0)
                {
                    string _msg = $"Please provide name of doors for schedule. Error occured while adding One Time Run Schedule. Please try again.";
                    await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId, _msg);
                    return;
                }

                // The name falls back to "Door OTR" only when it is null; an empty string is kept.
                // Each date pair is parsed with DateTime.Parse under the current culture, so an
                // unparseable value throws.
                var addOTR = new OpenAIAddDoorOTR
                {
                    Name = otrArgs.Name != null ? otrArgs.Name : "Door OTR",
                    Dates = otrArgs.Dates.Select(e => new DatePair
                    {
                        StartTime = DateTime.Parse(e.StartTime),
                        StopTime = DateTime.Parse(e.EndTime)
                    }).ToList(),
                    Doors = doorList
                };


                var response = await SendJSONAsync<GenericAddResponse>($"/OneTimeRunTimeZones/Doors", HttpMethod.Post, addOTR, authToken);
                string message = "";
                // Any non-null Message counts as failure, even when the response also carries an
                // id. The API's own message is passed on in preference to the generic one.
                if (response == null || response.Message != null)
                {
                    message = "Error occured while adding One Time Run Schedule. Please try again.";
                    await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId, response?.Message ?? message);
                    return;
                }
                message = "OTR added";
                await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId, message);

            }
            finally
            {
                // This runs on every path, including the early returns and exceptions, because the
                // database here is not held by a using declaration.
                if (db is not null)
                    db.Dispose();
            }


        }

        private async Task GetSystemOverview(string args, Guid _tenantId, int _administratorId, string authToken, string toolCallId)
        {
            try
            {
                var o = _openAIArgsMapper.DeSerializeOpenAIArguments<OpenAIArgsMapper.SystemOverviewArgs>(args);
                // A missing or empty mode, or "None" in any casing, gives the base route. Any
                // other mode is appended as a path segment, so "Doors" requests
                // "/system/overview/Doors".
                var route = string.IsNullOrEmpty(o?.Mode) || o.Mode.Equals("None", StringComparison.OrdinalIgnoreCase)
                    ? "/system/overview"
                    : $"/system/overview/{o.Mode}";

                var root = await SendJSONAsync<Newtonsoft.Json.Linq.JObject>(route, HttpMethod.Get, null, authToken);

                var flat = new List<object>();

                // Arrays are walked element by element and non-object tokens are ignored. An
                // object is emitted when it has a Name, Nodes or DeviceList property and no more
                // than one entry in Ids.
                void Walk(Newtonsoft.Json.Linq.JToken? token)
                {
                    if (token is Newtonsoft.Json.Linq.JArray arr)
                    {
                        foreach (var child in arr)
                            Walk(child);
                        return;
                    }

                    if (token is not Newtonsoft.Json.Linq.JObject obj)
                        return;

                    // Example: Ids [7] or no Ids qualifies, while Ids [7, 9] does not.
                    bool singleOrNoIds = obj["Ids"] is not Newtonsoft.Json.Linq.JArray ids || ids.Count <= 1;

                    if ((obj["Name"] != null || obj["Nodes"] != null || obj["DeviceList"] != null) && singleOrNoIds)
                    {
                        // BuildNodeEntry removes Nodes from this object in place, so the Nodes
                        // check below finds nothing for an object that was just emitted.
                        // Descendants of an emitted node therefore appear only nested under its
                        // Children. A node skipped for having several Ids still has its Nodes
                        // walked, so qualifying descendants of that node surface as top-level
                        // entries.
                        flat.Add(BuildNodeEntry(obj));
                    }

                    if (obj["Nodes"] is Newtonsoft.Json.Linq.JToken nodes)
                        Walk(nodes);
                }

                // Rebuilds the subtree bottom-up, renaming Nodes to Children at every level. It
                // mutates the tokens of the fetched document instead of copying them. Child
                // entries are not filtered by Ids, and non-object children are dropped.
                Newtonsoft.Json.Linq.JObject BuildNodeEntry(Newtonsoft.Json.Linq.JObject node)
                {
                    var children = new List<Newtonsoft.Json.Linq.JObject>();
                    if (node["Nodes"] is Newtonsoft.Json.Linq.JArray nodeArr)
                    {
                        foreach (var c in nodeArr)
                            if (c is Newtonsoft.Json.Linq.JObject cObj)
                                children.Add(BuildNodeEntry(cObj));
                    }

                    node.Remove("Nodes");

                    // Every entry ends up with a Children array, which is empty for a leaf.
                    node["Children"] = new Newtonsoft.Json.Linq.JArray(children);
                    return node;
                }

                // When the response, its Status or Status.Nodes is missing, Walk receives null and
                // the assistant gets "[]".
                Walk(root?["Status"]?["Nodes"]);

                await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId, Newtonsoft.Json.JsonConvert.SerializeObject(flat));
            }
            catch (Exception ex)
            {
                await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId, "Error getting system overview: " + ex.Message);
            }
        }

        private async Task ListUsers(string args, Guid _tenantId, int _administratorId, string authToken, string toolCallId)
        {
            try
            {
                var o = _openAIArgsMapper.DeSerializeOpenAIArguments<OpenAIArgsMapper.ListArgs>(args);
                // Pages are fixed at 25 users and start at 1 when no page is given.
                var page = o?.Page ?? 1;
                var route = $"/Users?pageNumber={page}&perPage=25&includeCustomFields=true";
                // The filter is URI-escaped so that spaces, ampersands and similar characters stay
                // inside the one query value.
                if (!string.IsNullOrWhiteSpace(o?.Filter))
                    route += "&filter=" + Uri.EscapeDataString(o.Filter);

                var root = await SendJSONAsync<Newtonsoft.Json.Linq.JObject>(route, HttpMethod.Get, null, authToken);

                // A missing or non-array Results is treated as an empty page, not an error.
                var results = root?["Results"] as Newtonsoft.Json.Linq.JArray ?? new Newtonsoft.Json.Linq.JArray();

                var users = results
                .Select(u => new
                {
                    Id = (int?)u["Id"],
                    Name = ((string?)u["FirstName"] + " " + (string?)u["LastName"]).Trim(),
                    Email = (string?)u["Email"],
                    IsMaster = (bool?)u["IsMaster"],
                    IsSupervisor = (bool?)u["IsSupervisor"],
                    Disabled = (bool?)u["Disabled"],
                    StartedOn = (string?)u["StartedOn"],
                    ExpiresOn = (string?)u["ExpiresOn"],
                    SecurityLevelId = (int?)u["SecurityLevelId"],
                    CustomFields = (u["CustomFields"] as Newtonsoft.Json.Linq.JArray)
                        ?.Select(c => new { Name = (string?)c["Name"], Value = (string?)c["Value"] })
                        .ToList()
                })
                  .ToList();

                await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId,
                    JsonConvert.SerializeObject(new { total = (int?)root?["TotalRecords"], users }));
            }
            catch (Exception ex)
            {
                await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId, "Error listing users: " + ex.Message);
            }
        }

        private async Task UpdateUser(string args, Guid _tenantId, int _administratorId, string authToken, string toolCallId)
        {
            try
            {
                var o = _openAIArgsMapper.DeSerializeOpenAIArguments<OpenAIArgsMapper.UpdateUserArgs>(args);
                using var db = await _tenantDatabaseLocator.LocateDatabase(_tenantId);

                // An explicit id wins. The name is only used for lookup when no id is supplied.
                var id = o?.Id ?? ResolveUserIdByName(db, o?.Name);
                if (id is null)
                {
                    await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId,
                        "Could not find a user matching the supplied id or name.");
                    return;
                }

                // Every field is listed even when the assistant left it null. The label and the
                // pairs go to UpdateWithUndo, which performs the update.
                var sets = new List<(string, object?)>
                {
                    ("FirstName", o!.FirstName),
                    ("LastName", o.LastName),
                    ("Email", o.Email),
                    ("IsMaster", o.IsMaster),
                    ("IsSupervisor", o.IsSupervisor),
                    ("StartedOn", o.StartedOn),
                    ("ExpiresOn", o.ExpiresOn),
                };
                // The label only names the user in messages, for example "user #42" when no name
                // was given.
                var name = !string.IsNullOrWhiteSpace(o.Name) ? o.Name! : $"user #{id}";
                await UpdateWithUndo(_tenantId, _administratorId, toolCallId, "/Users", id.Value, name, sets, authToken);
            }
            catch (Exception ex)
            {
                await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId, "Error updating user: " + ex.Message);
            }
        }

        private async Task UpdateUserApgs(string args, Guid _tenantId, int _administratorId, string authToken, string toolCallId)
        {
            try
            {
                var o = _openAIArgsMapper.DeSerializeOpenAIArguments<OpenAIArgsMapper.UpdateUserApgsArgs>(args);
                using var db = await _tenantDatabaseLocator.LocateDatabase(_tenantId);

                // The user is resolved once, and every group change below applies to that one id.
                var userId = o?.UserId ?? ResolveUserIdByName(db, o?.UserName);
                if (userId is null)
                {
                    await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId,
                        "Could not find a user matching the supplied id or name.");
                    return;
                }

                var messages = new List<string>();

                // All additions run before any removal. A group named in both lists is therefore
                // added and then removed.
                foreach (var name in o!.AddAccessGroups ?? Array.Empty<string>())
                {
                    // Each group name is resolved separately. A name that does not resolve is
                    // reported and skipped without stopping the rest.
                    var apgId = ResolveApgIdByName(db, name);
                    if (apgId is null)
                    {
                        messages.Add($"Access group '{name}' not found.");
                        continue;
                    }
                    // Per-group API failures are caught here, so one bad group does not abort the
                    // others, and the error text goes into that group's message.
                    try
                    {
                        await SendJSONAsync<Newtonsoft.Json.Linq.JObject>(
                            $"/AccessPrivilegeGroups/{apgId}/Users/{userId}", HttpMethod.Put, null, authToken);
                        messages.Add($"Added to '{name}'.");
                    }
                    catch (Exception ex) { messages.Add($"Failed to add to '{name}': {ex.Message}"); }
                }

                foreach (var name in o.RemoveAccessGroups ?? Array.Empty<string>())
                {
                    var apgId = ResolveApgIdByName(db, name);
                    if (apgId is null)
                    {
                        messages.Add($"Access group '{name}' not found.");
                        continue;
                    }
                    try
                    {
                        await SendJSONAsync<Newtonsoft.Json.Linq.JObject>(
                            $"/AccessPrivilegeGroups/{apgId}/Users/{userId}", HttpMethod.Delete, null, authToken);
                        messages.Add($"Removed from '{name}'.");
                    }
                    catch (Exception ex) { messages.Add($"Failed to remove from '{name}': {ex.Message}"); }
                }

                // Both lists being null or empty yields this message, so the assistant always gets
                // a non-empty reply.
                if (messages.Count == 0)
                    messages.Add("No access groups supplied to add or remove.");

                // Example reply: "Added to 'Staff'. Access group 'Night' not found. Removed from
                // 'Visitors'."
                await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId, string.Join(" ", messages));
            }
            catch (Exception ex)
            {
                await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId, "Error updating user access groups: " + ex.Message);
            }
        }

        private async Task ListApgs(string args, Guid _tenantId, int _administratorId, string authToken, string toolCallId)
        {
            try
            {
                var o = _openAIArgsMapper.DeSerializeOpenAIArguments<OpenAIArgsMapper.ListArgs>(args);
                var page = o?.Page ?? 1;
                // Same paging as the user list: 25 per page, page 1 by default, with an optional
                // escaped filter.
                var route = $"/AccessPrivilegeGroups?pageNumber={page}&perPage=25";
                if (!string.IsNullOrWhiteSpace(o?.Filter))
                    route += "&filter=" + Uri.EscapeDataString(o.Filter);

                var root = await SendJSONAsync<Newtonsoft.Json.Linq.JObject>(route, HttpMethod.Get, null, authToken);
                var results = root?["Results"] as Newtonsoft.Json.Linq.JArray ?? new Newtonsoft.Json.Linq.JArray();
                var groups = results
                    .Select(g => new { Id = (int?)g["Id"], Name = (string?)g["Name"], Description = (string?)g["Description"], PartitionId = (int?)g["PartitionId"] }).ToList();

                await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId,
                    JsonConvert.SerializeObject(new { total = (int?)root?["TotalRecords"], accessGroups = groups }));
            }
            catch (Exception ex)
            {
                await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId, "Error listing access groups: " + ex.Message);
            }
        }

        private async Task GetApg(string args, Guid _tenantId, int _administratorId, string authToken, string toolCallId)
        {
            try
            {
                var o = _openAIArgsMapper.DeSerializeOpenAIArguments<OpenAIArgsMapper.GetByIdOrNameArgs>(args);
                using var db = await _tenantDatabaseLocator.LocateDatabase(_tenantId);

                // An id in the arguments skips the name lookup entirely.
                var id = o?.Id ?? ResolveApgIdByName(db, o?.Name);
                if (id is null)
                {
                    await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId,
                        "Could not find an access group matching the supplied id or name.");
                    return;
                }

                var root = await SendJSONAsync<Newtonsoft.Json.Linq.JObject>(
                    $"/AccessPrivilegeGroups/{id}", HttpMethod.Get, null, authToken);
                // When the response has no Result, apg stays null and the assistant receives the
                // JSON text "null" instead of an error message.
                var g = root?["Result"];
                var apg = g == null ? null : new
                {
                    Id = (int?)g["Id"],
                    Name = (string?)g["Name"],
                    Description = (string?)g["Description"],
                    PartitionId = (int?)g["PartitionId"],
                    Disabled = (bool?)g["Disabled"]
                };
                await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId, JsonConvert.SerializeObject(apg));
            }
            catch (Exception ex)
            {
                await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId, "Error getting access group: " + ex.Message);
            }
        }

        private async Task AddApg(string args, Guid _tenantId, int _administratorId, string authToken, string toolCallId)
        {
            try
            {
                var o = _openAIArgsMapper.DeSerializeOpenAIArguments<OpenAIArgsMapper.AddApgArgs>(args);
                using var db = await _tenantDatabaseLocator.LocateDatabase(_tenantId);

                // AsEnumerable moves the filtering into memory, where the case-insensitive
                // Contains overload runs. An exact name wins; otherwise the first partition whose
                // name contains the fragment is chosen.
                var partitions = db.Partitions.FilterSoftDeleted().AsEnumerable().ToList();
                var partition = partitions.FirstOrDefault(e => e.Name.Equals(o!.Partition, StringComparison.OrdinalIgnoreCase))
                                ?? partitions.FirstOrDefault(e => e.Name.Contains(o!.Partition, StringComparison.OrdinalIgnoreCase));
                if (partition == null)
                {
                    await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId, $"Partition '{o.Partition}' not found.");
                    return;
                }

                // Only the first 200 existing groups are fetched. They are used solely to borrow a
                // holiday time zone group id.
                var apgList = await SendJSONAsync<Newtonsoft.Json.Linq.JObject>("/AccessPrivilegeGroups?perPage=200", HttpMethod.Get, null, authToken);
                var existing = apgList?["Results"] as Newtonsoft.Json.Linq.JArray ?? new Newtonsoft.Json.Linq.JArray();
                // A group from the same partition is preferred as the template, with any first
                // group as the fallback.
                var template = existing.FirstOrDefault(x => (int?)x["PartitionId"] == partition.Id) ?? existing.FirstOrDefault();
                var holidayGroupId = (int?)template?["HolidayTimeZoneGroupId"] ?? 0;
                // A missing HolidayTimeZoneGroupId, or no groups at all, maps to 0 and stops
                // creation before the POST.
                if (holidayGroupId == 0)
                {
                    await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId,
                        "Cannot create the access group automatically because no holiday time zone group is available to assign. Please create the first access group for this partition in the UI.");
                    return;
                }

                var userIds = new List<int>();
                // Users are matched on the exact "First Last" text, ignoring case. Names that
                // match no one are dropped without being reported, and duplicate full names add
                // every match.
                if (o.Users != null)
                    userIds = db.Users.FilterSoftDeleted().AsEnumerable()
                                .Where(e => o.Users.Any(y => (e.FirstName + " " + e.LastName).Equals(y, StringComparison.OrdinalIgnoreCase)))
                                .Select(e => e.Id).ToList();

                var body = new
                {
                    GroupType = "Local",
                    Name = o.Name,
                    Description = o.Description,
                    HolidayTimeZoneGroupId = holidayGroupId,
                    PartitionId = partition.Id,
                    Users = userIds
                };

                var response = await SendJSONAsync<GenericAddResponse>("/AccessPrivilegeGroups", HttpMethod.Post, body, authToken);
                // An id of 0 counts as failure as well as a null response, and any API message is
                // appended to the reply.
                if (response == null || response.Id == 0)
                {
                    await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId, "Error creating access group '" + o.Name + "'. " + response?.Message);
                    return;
                }

                // No separate success reply is sent here. EmitUndo receives the new id, the
                // "itemCreatedUndoMsg" key with the group name, and the DELETE route that would
                // remove the created group.
                await EmitUndo(_tenantId, _administratorId, toolCallId, response.Id, "itemCreatedUndoMsg",
                    new { name = o.Name }, "DELETE", $"/api/AccessPrivilegeGroups/{response.Id}", null);
            }
            catch (Exception ex)
            {
                await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId, "Error creating access group: " + ex.Message);
            }
        }

        private async Task UpdateApg(string args, Guid _tenantId, int _administratorId, string authToken, string toolCallId)
        {
            try
            {
                var o = _openAIArgsMapper.DeSerializeOpenAIArguments<OpenAIArgsMapper.UpdateApgArgs>(args);
                using var db = await _tenantDatabaseLocator.LocateDatabase(_tenantId);

                // Name serves two purposes: it finds the group when there is no id, and it labels
                // the change. The new value comes from NewName.
                var id = o?.Id ?? ResolveApgIdByName(db, o?.Name);
                if (id is null)
                {
                    await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId,
                        "Could not find an access group matching the supplied id or name.");
                    return;
                }

                // Example: Name "Night Staff" with NewName "Late Shift" locates "Night Staff" and
                // sets Name to "Late Shift". Description is passed even when it is null.
                var sets = new List<(string, object?)>
                {
                    ("Name", o!.NewName),
                    ("Description", o.Description),
                };
                // Without a name, the label falls back to the id, for example "group #12".
                var name = !string.IsNullOrWhiteSpace(o.Name) ? o.Name! : $"group #{id}";
                await UpdateWithUndo(_tenantId, _administratorId, toolCallId, "/AccessPrivilegeGroups", id.Value, name, sets, authToken);
            }
            catch (Exception ex)
            {
                await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId, "Error updating access group: " + ex.Message);
            }
        }
    }
}
