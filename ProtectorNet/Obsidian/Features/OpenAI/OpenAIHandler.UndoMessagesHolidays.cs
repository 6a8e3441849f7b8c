/*
 * Turns AI tool calls and queued AI messages into backend REST calls and replies to the AI run. A
 * record update reads the current record, PUTs only the supplied non-null properties, then emits
 * an undo that PUTs the prior values back to the same route. Stream and method messages from the
 * queue are handed to the response processor and the method dispatcher. Static helpers flatten
 * nested node trees and match requested categories. Holiday assignment resolves the holiday, group
 * and schedule from the tenant database before calling the matching Holidays route, and reports
 * every outcome, exceptions included, back to the run.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ProtectorNet.Cameras.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Health.Abstract;
using ProtectorNet.Kaba;
using ProtectorNet.Notifications.Helpers;
using ProtectorNet.Obsidian.Features.OpenAI.DTO;

namespace ProtectorNet.Obsidian.Features.OpenAI
{
    public partial class OpenAIHandler : IObsidianFeature
    {
        // MARK: - Update item with undo

        /// <summary>
        /// GETs the current record, PUTs the new values, and emits an undo continuation
        /// carrying the old property values. Typed variant for AI-initiated updates.
        /// </summary>
        private async Task UpdateWithUndo(
            Guid tenantId,
            int administratorId,
            string toolCallId,
            string apiBase,
            int id,
            string displayName,
            List<(string prop, object newValue)> sets,
            string authToken)
        {
            // A null value means "leave unchanged", so it is dropped; for example
            // [("Name","Lobby"),("Enabled",null)] yields one change. A property therefore cannot
            // be set to null through this method.
            var changed = sets.Where(s => s.newValue != null).ToList();
            if (changed.Count == 0)
            {
                await SendResponseToOpenAIRun(tenantId, administratorId, toolCallId,
                    "No properties supplied to update.");
                return;
            }

            // Get the existing record first so we can record old values for undo.
            JObject current = await SendJSONAsync<JObject>(
                $"{apiBase}/{id}", HttpMethod.Get, null, authToken);
            // If the GET returns null or has no Result, record is null and every old value in the
            // undo payload becomes null.
            JToken record = current?["Result"];

            // Build new and old DynamicList rows.
            var newProps = changed.Select(c => (object)new { Name = c.prop, Value = c.newValue }).ToList();
            // Each old value is read from the fetched record under the same property name and
            // converted from a JToken to a plain .NET value. A property absent from the record
            // gives null.
            var oldProps = changed.Select(c => (object)new
            {
                Name = c.prop,
                Value = record?[c.prop]?.ToObject<object>()
            }).ToList();

            // The old values are captured before this PUT, so the undo holds the pre-update state.
            // The PUT's response is not examined before the undo is emitted.
            await SendJSONAsync<JObject>(
                $"{apiBase}/{id}", HttpMethod.Put, new { Properties = newProps }, authToken);

            // The undo is a PUT to the same record under an /api prefix, with a body in the same
            // Properties shape as the update. Replaying it writes the captured values back.
            // DisplayName fills the message template.
            await EmitUndo(tenantId, administratorId, toolCallId, id,
                "itemUpdatedUndoMsg", new { DisplayName = displayName },
                "PUT", $"/api{apiBase}/{id}", new { Properties = oldProps });
        }

        // MARK: - OpenAIMessageQueue events

        /// <summary>
        /// Processes an incoming OpenAI stream response message.
        /// </summary>
        private async Task OnStreamResponseReceived(Guid tenantId, int administratorId, OpenAIStreamResponse streamResponse)
        {
            // Only Message, MessageType and ResponseId are copied into the new instance, so no
            // other field of the incoming response reaches the processor.
            await this.ProcessOpenAIResponse(tenantId, administratorId, new OpenAIStreamResponse()
            {
                Message = streamResponse.Message,
                MessageType = streamResponse.MessageType,
                ResponseId = streamResponse.ResponseId
            });
        }

        /// <summary>
        /// Invokes the method specified in the OpenAIMethodResponse.
        /// </summary>
        private async Task OnMethodResponseReceived(Guid tenantId, int administratorId, OpenAIMethodResponse methodResponse)
        {
            await MethodHandler(tenantId, administratorId, methodResponse);
        }

        /// <summary>
        /// Flattens a recursive node tree from /Nodes/LoadAsync into a flat list.
        /// </summary>
        private static void FlattenNodes(JToken nodes, List<object> flat)
        {
            // A null, missing or non-array token ends the recursion, which is how leaf nodes
            // without child Nodes stop.
            if (nodes is not JArray nodeArray) return;
            foreach (var node in nodeArray)
            {
                flat.Add(new
                {
                    Name = (string)node["Name"],
                    Type = (string)node["Type"],
                    Online = (bool?)node["Online"],
                    FirmwareOutOfDate = (bool?)node["FirmwareOutOfDate"]
                });
                // Traversal is depth-first with the parent added before its children. For example,
                // Site → [Panel → [Reader]] yields Site, Panel, Reader. An absent Online or
                // FirmwareOutOfDate casts to null.
                FlattenNodes(node["Nodes"], flat);
            }
        }

        /// <summary>
        /// Returns whether the category is requested; no requested categories matches all.
        /// </summary>
        private static bool IsCategoryRequested(string c, string[] categories)
        {
            // A null or empty list matches every category. Otherwise the match is exact but
            // case-insensitive, so "cameras" matches "Cameras".
            return categories == null || categories.Length == 0 ||
                   categories.Any(x => x.Equals(c, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Lists the names the other tools take (partitions, door, floor and user schedules, the holiday groups
        /// of each kind and the access groups), each kind only when requested (all when none is).
        /// </summary>
        private async Task ListReferenceData(string args, Guid _tenantId, int _administratorId, string authToken, string toolCallId)
        {
            try
            {
                var categories = _openAIArgsMapper.DeSerializeOpenAIArguments<OpenAIArgsMapper.ReferenceDataArgs>(args)?.Categories;
                using var db = await _tenantDatabaseLocator.LocateDatabase(_tenantId);
                var data = new Dictionary<string, List<string>>();
                void Add(string category, Func<IEnumerable<string>> names)
                {
                    if (IsCategoryRequested(category, categories))
                        data[category] = names().ToList();
                }
                Add("Partitions", () => db.Partitions.FilterSoftDeleted().Select(e => e.Name));
                Add("DoorSchedules", () => db.DoorTimeZones.FilterSoftDeleted().Select(e => e.Name));
                Add("FloorSchedules", () => db.FloorTimeZones.Select(e => e.Name));
                Add("UserSchedules", () => db.UserTimeZones.Select(e => e.Name));
                Add("DoorHolidayGroups", () => db.HolidayDoorGroups.Select(e => e.Name));
                Add("FloorHolidayGroups", () => db.HolidayFloorGroups.Select(e => e.Name));
                Add("UserHolidayGroups", () => db.HolidayUserGroups.Select(e => e.Name));
                Add("AccessGroups", () => db.AccessPrivilegeGroups.FilterSoftDeleted().Select(e => e.Name));

                await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId, JsonConvert.SerializeObject(data));
            }
            catch (Exception ex)
            {
                await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId, "Error listing reference data: " + ex.Message);
            }
        }

        // MARK: - Holiday endpoints

        /// <summary>
        /// Assigns a holiday to a holiday group of the specified type (door, floor, or user).
        /// PUTs to /Holidays/{holidayId}/{UpdateDoorAssignment|UpdateFloorAssignment|UpdateUserAssignment}/{groupId}/{scheduleId}.
        /// </summary>
        private async Task AssignHolidayToGroup(string args, Guid _tenantId, int _administratorId, string authToken, string toolCallId)
        {
            try
            {
                var o = _openAIArgsMapper.DeSerializeOpenAIArguments<OpenAIArgsMapper.AssignHolidayArgs>(args);
                using var db = await _tenantDatabaseLocator.LocateDatabase(_tenantId);

                // An explicit HolidayId takes precedence, and the name lookup runs only when no id
                // is supplied.
                int? holidayId = o?.HolidayId ?? OpenAIHandler.ResolveHolidayIdByName(db, o?.HolidayName);
                if (holidayId == null)
                {
                    await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId,
                        "Could not find a holiday matching the supplied id or name.");
                    return;
                }

                // The group type is lower-cased so "Door" and "door" both match, and a missing
                // value becomes empty and falls to the default error.
                var groupType = (o.GroupType ?? "").ToLowerInvariant();
                int? groupId;
                int? scheduleId;
                string groupTypeRoute;

                switch (groupType)
                {
                    case "door":
                        // AsEnumerable loads the table so the case-insensitive name comparison
                        // runs in memory. With duplicate names, the first match wins. Door
                        // schedules exclude soft-deleted rows, while the floor and user lookups do
                        // not apply that filter.
                        groupId = db.HolidayDoorGroups.AsEnumerable().FirstOrDefault(e => e.Name.Equals(o.GroupName, StringComparison.OrdinalIgnoreCase))?.Id;
                        scheduleId = db.DoorTimeZones.FilterSoftDeleted().AsEnumerable().FirstOrDefault(e => e.Name.Equals(o.Schedule, StringComparison.OrdinalIgnoreCase))?.Id;
                        groupTypeRoute = "UpdateDoorAssignment";
                        break;
                    case "floor":
                        groupId = db.HolidayFloorGroups.AsEnumerable().FirstOrDefault(e => e.Name.Equals(o.GroupName, StringComparison.OrdinalIgnoreCase))?.Id;
                        scheduleId = db.FloorTimeZones.AsEnumerable().FirstOrDefault(e => e.Name.Equals(o.Schedule, StringComparison.OrdinalIgnoreCase))?.Id;
                        groupTypeRoute = "UpdateFloorAssignment";
                        break;
                    case "user":
                        groupId = db.HolidayUserGroups.AsEnumerable().FirstOrDefault(e => e.Name.Equals(o.GroupName, StringComparison.OrdinalIgnoreCase))?.Id;
                        scheduleId = db.UserTimeZones.AsEnumerable().FirstOrDefault(e => e.Name.Equals(o.Schedule, StringComparison.OrdinalIgnoreCase))?.Id;
                        groupTypeRoute = "UpdateUserAssignment";
                        break;
                    default:
                        await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId,
                            "group_type must be one of: door, floor, user.");
                        return;
                }

                // The group is checked before the schedule, so when both are missing only the
                // group error is reported.
                if (groupId == null)
                    await this.SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId, $"Holiday {groupType} group '{o.GroupName}' not found.");
                else if (scheduleId == null)
                    await this.SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId, $"Schedule '{o.Schedule}' not found.");
                else
                {
                    // For example, holiday 4, door group 2 and schedule 7 give PUT
                    // /Holidays/4/UpdateDoorAssignment/2/7 with no body.
                    await this.SendJSONAsync<JObject>(
                        $"/Holidays/{holidayId}/{groupTypeRoute}/{groupId}/{scheduleId}",
                        HttpMethod.Put, null, authToken);

                    await this.SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId, $"Holiday assigned to {groupType} group '{o.GroupName}' successfully.");
                }
            }
            catch (Exception ex)
            {
                // Any exception, including from deserialization or the database lookup, is
                // returned to the run as a message instead of propagating.
                await this.SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId, $"Error assigning holiday to group: {ex.Message}");
            }
        }
    }
}
