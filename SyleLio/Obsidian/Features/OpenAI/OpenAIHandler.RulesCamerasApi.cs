/*
 * Runs the assistant's tool calls for notification rules, live camera rules and cameras, and holds
 * the helpers that the other handler files share. Each handler deserializes its arguments and,
 * where it needs to, turns names into ids through the tenant database. It then calls the web API
 * through SendJSONAsync with the caller's token. Its result or error text goes back to the model
 * run through SendResponseToOpenAIRun. Create and update handlers instead push an undo event to
 * the administrator's SignalR clients through EmitUndo, carrying the route and body that would
 * reverse the change. SendJSONAsync turns any non-2xx reply into an HttpRequestException carrying
 * the server's message, which each handler's catch block turns into a text reply to the model.
 */
using Microsoft.AspNetCore.SignalR;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Obsidian.Features.OpenAI.DTO;
using ProtectorNet.RealTime;
using ProtectorNet.WebAPI.Common.DTOs;
using System.Text;

namespace ProtectorNet.Obsidian.Features.OpenAI
{
    public partial class OpenAIHandler : IObsidianFeature
    {
        // ----- Notification rules -----

        private async Task GetNotificationRule(string args, Guid _tenantId, int _administratorId, string authToken, string toolCallId)
        {
            // Every failure in here, including the HttpRequestException from a non-2xx reply, ends
            // as an "Error getting notification rule" text for the model and is never rethrown to
            // the dispatcher.
            try
            {
                var arguments = _openAIArgsMapper.DeSerializeOpenAIArguments<OpenAIArgsMapper.IntIdArg>(args);
                // The route is relative. SendJSONAsync puts WebAddress and "/api" in front of it
                // and capitalizes each reply name, so "Result" also finds a camel-case "result".
                var root = await SendJSONAsync<JObject>($"/NotificationRules/{arguments.Id}", HttpMethod.Get, authToken: authToken);
                var r = root?["Result"];
                // Each nullable cast yields null for a missing property, and a missing Result
                // makes the whole reply the JSON text "null". NotificationTypesCSV is passed on to
                // the model as NotificationTypes.
                var rule = r == null ? null : new { Id = (int?)r["Id"], DestinationSinkId = (string?)r["DestinationSinkId"], NotificationTypes = (string?)r["NotificationTypesCSV"], Accept = (bool?)r["Accept"], Priority = (int?)r["Priority"], Expression = (string?)r["Expression"] };
                await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId, JsonConvert.SerializeObject(rule));
            }
            catch (Exception ex)
            {
                await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId, $"Error getting notification rule: {ex.Message}");
            }
        }

        private async Task AddNotificationRule(string args, Guid _tenantId, int _administratorId, string authToken, string toolCallId)
        {
            try
            {
                var arguments = _openAIArgsMapper.DeSerializeOpenAIArguments<OpenAIArgsMapper.AddNotificationRuleArgs>(args);
                using var db = await _tenantDatabaseLocator.LocateDatabase(_tenantId);

                // A blank partition name and an unmatched one both return null, so both get the
                // "not found" reply before any API call is made.
                int? partitionId = ResolvePartitionId(db, arguments.Partition);
                if (partitionId == null)
                {
                    await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId, $"Partition '{arguments.Partition}' not found.");
                    return;
                }

                // Resolve the sink name against the live sink list; fall back to the raw value if unmatched.
                var sinksRoot = await SendJSONAsync<JObject>("/NotificationRules/AvailableSinks", HttpMethod.Get, authToken: authToken);
                // A missing Results array or null entries leave a shorter or empty list, and with
                // an empty list the raw argument is sent as the sink.
                var sinks = (sinksRoot?["Results"] as JArray)?.Select(x => (string?)x).Where(x => x != null).ToList() ?? new List<string?>();
                // Example: with sinks "Email-Ops" and "SMS", "sms" picks "SMS" by exact match,
                // "ops" picks "Email-Ops" by substring, and "pager" is sent unchanged. A null
                // argument searches for "", which every sink contains, so the first sink is
                // chosen.
                var sink = sinks.FirstOrDefault(s => s!.Equals(arguments.DestinationSink, StringComparison.OrdinalIgnoreCase))
                    ?? sinks.FirstOrDefault(s => s!.IndexOf(arguments.DestinationSink ?? "", StringComparison.OrdinalIgnoreCase) >= 0)
                    ?? arguments.DestinationSink;

                // Accept is true when the assistant leaves it out. Priority and Expression are not
                // sent on creation.
                var body = new { PartitionId = partitionId.Value, DestinationSinkId = sink, NotificationTypesCSV = arguments.NotificationTypes, Accept = arguments.Accept ?? true };
                var response = await SendJSONAsync<GenericAddResponse>("/NotificationRules", HttpMethod.Post, body, authToken);

                // An Id of 0 counts as failure as well as a null response, and any Message from
                // the API is appended to the reply.
                if (response == null || response.Id == 0)
                {
                    await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId, $"Error creating notification rule. {response?.Message}");
                    return;
                }

                // No success text is sent here. The undo event carries the new id and a DELETE
                // route that already includes the "/api" prefix.
                await EmitUndo(_tenantId, _administratorId, toolCallId, response.Id, "itemCreatedUndoMsg", new { Name = arguments.NotificationTypes }, "DELETE", $"/api/NotificationRules/{response.Id}", null);
            }
            catch (Exception ex)
            {
                await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId, $"Error creating notification rule: {ex.Message}");
            }
        }

        private async Task UpdateNotificationRule(string args, Guid _tenantId, int _administratorId, string authToken, string toolCallId)
        {
            try
            {
                var arguments = _openAIArgsMapper.DeSerializeOpenAIArguments<OpenAIArgsMapper.UpdateNotificationRuleArgs>(args);
                // Both pairs are listed whatever their values, and UpdateWithUndo decides what to
                // do with a null value.
                var sets = new List<(string, object?)>
                {
                    ("NotificationTypesCSV", arguments.NotificationTypes),
                    ("Accept", arguments.Accept),
                };
                // The label names the change in messages, for example "notification rule #7".
                await UpdateWithUndo(_tenantId, _administratorId, toolCallId, "/NotificationRules", arguments.Id, $"notification rule #{arguments.Id}", sets, authToken);
            }
            catch (Exception ex)
            {
                await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId, $"Error updating notification rule: {ex.Message}");
            }
        }

        // ----- Live camera rules -----

        private async Task ListLiveCameraRules(string args, Guid _tenantId, int _administratorId, string authToken, string toolCallId)
        {
            try
            {
                var arguments = _openAIArgsMapper.DeSerializeOpenAIArguments<OpenAIArgsMapper.ListArgs>(args);
                // The arguments themselves may deserialize to null, so the page falls back to 1.
                // The page size is fixed at 25.
                int page = arguments?.Page ?? 1;
                var root = await SendJSONAsync<JObject>($"/LiveCameraRules?pageNumber={page}&perPage=25", HttpMethod.Get, authToken: authToken);
                var results = root?["Results"] as JArray ?? new JArray();
                // Rule ids are read as strings here, while cameras and notification rules read
                // them as int.
                var rules = results.Select(r => new { Id = (string?)r["Id"], Type = (string?)r["Type"], NotificationTypes = (string?)r["NotificationTypesCSV"] }).ToList();
                // total is null when the reply has no TotalRecords.
                await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId, JsonConvert.SerializeObject(new { total = (int?)root?["TotalRecords"], rules }));
            }
            catch (Exception ex)
            {
                await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId, $"Error listing live camera rules: {ex.Message}");
            }
        }

        private async Task AddLiveCameraRule(string args, Guid _tenantId, int _administratorId, string authToken, string toolCallId)
        {
            try
            {
                var arguments = _openAIArgsMapper.DeSerializeOpenAIArguments<OpenAIArgsMapper.AddLiveCameraRuleArgs>(args);
                using var db = await _tenantDatabaseLocator.LocateDatabase(_tenantId);

                int? partitionId = ResolvePartitionId(db, arguments.Partition);
                if (partitionId == null)
                {
                    await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId, $"Partition '{arguments.Partition}' not found.");
                    return;
                }

                // A null or empty Type becomes "LiveCamera".
                var body = new { PartitionId = partitionId.Value, NotificationTypesCSV = arguments.NotificationTypes, Type = string.IsNullOrEmpty(arguments.Type) ? "LiveCamera" : arguments.Type };
                var resp = await SendJSONAsync<JObject>("/LiveCameraRules", HttpMethod.Post, body, authToken);
                // The id is accepted either at the top level or inside Result. The string cast
                // also reads a numeric id as text.
                var newId = (string?)(resp?["Id"] ?? resp?["Result"]?["Id"]);
                // Without an id there is nothing to delete, so the model gets a plain success text
                // and no undo event is raised.
                if (string.IsNullOrEmpty(newId))
                {
                    await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId, "Live camera rule created.");
                    return;
                }

                // Undo = remove the created rule.
                await EmitUndo(_tenantId, _administratorId, toolCallId, 0, "itemCreatedUndoMsg", new { Name = arguments.NotificationTypes }, "DELETE", $"/api/LiveCameraRules/{newId}", null);
            }
            catch (Exception ex)
            {
                await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId, $"Error creating live camera rule: {ex.Message}");
            }
        }

        private async Task UpdateLiveCameraRule(string args, Guid _tenantId, int _administratorId, string authToken, string toolCallId)
        {
            try
            {
                var arguments = _openAIArgsMapper.DeSerializeOpenAIArguments<OpenAIArgsMapper.UpdateLiveCameraRuleArgs>(args);

                // Only the arguments actually supplied become changes. This differs from the
                // notification rule update, which lists both fields even when they are null.
                var changed = new List<(string, object?)>();
                if (arguments.NotificationTypes != null) changed.Add(("NotificationTypesCSV", arguments.NotificationTypes));
                if (arguments.Type != null) changed.Add(("Type", arguments.Type));

                if (changed.Count == 0)
                {
                    await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId, "No properties supplied to update.");
                    return;
                }

                // Partial — GET current values purely to build the undo body, then PUT only the changed props.
                var current = await SendJSONAsync<JObject>($"/LiveCameraRules/{arguments.Id}", HttpMethod.Get, authToken: authToken);
                // A failing GET throws before the PUT, so nothing is changed and no undo event is
                // raised.
                var cur = current?["Result"];

                var newProps = changed.Select(c => (object)new { Name = c.Item1, Value = c.Item2 }).ToList();
                // Old values are read under the same property names from the current rule, and a
                // missing one gives a null Value. Example: changing NotificationTypesCSV to
                // "Motion" when it held "Motion,Tamper" gives a new list
                // [NotificationTypesCSV=Motion] and an undo list
                // [NotificationTypesCSV=Motion,Tamper].
                var oldProps = changed.Select(c => (object)new { Name = c.Item1, Value = cur?[c.Item1]?.ToObject<object>() }).ToList();

                // The PUT reply is ignored. A failed PUT throws, so EmitUndo runs only after a
                // successful write.
                await SendJSONAsync<JObject>($"/LiveCameraRules/{arguments.Id}", HttpMethod.Put, new { Properties = newProps }, authToken);
                // A deviceId of 0 is passed because these rule ids are strings.
                await EmitUndo(_tenantId, _administratorId, toolCallId, 0, "itemUpdatedUndoMsg", new { Name = "live camera rule" }, "PUT", $"/api/LiveCameraRules/{arguments.Id}", new { Properties = oldProps });
            }
            catch (Exception ex)
            {
                await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId, $"Error updating live camera rule: {ex.Message}");
            }
        }

        // ----- Cameras -----

        private async Task ListCameras(string args, Guid _tenantId, int _administratorId, string authToken, string toolCallId)
        {
            try
            {
                var arguments = _openAIArgsMapper.DeSerializeOpenAIArguments<OpenAIArgsMapper.ListArgs>(args);
                int page = arguments?.Page ?? 1;
                var route = $"/Cameras?pageNumber={page}&perPage=25";
                // The filter is escaped so spaces or ampersands stay inside the one query value.
                if (!string.IsNullOrWhiteSpace(arguments?.Filter)) route += $"&filter={Uri.EscapeDataString(arguments.Filter!)}";

                var root = await SendJSONAsync<JObject>(route, HttpMethod.Get, authToken: authToken);
                var results = root?["Results"] as JArray ?? new JArray();
                var cameras = results.Select(c => new { Id = (int?)c["Id"], Name = (string?)c["Name"], Description = (string?)c["Description"], PartitionId = (int?)c["PartitionId"] }).ToList();
                await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId, JsonConvert.SerializeObject(new { total = (int?)root?["TotalRecords"], cameras }));
            }
            catch (Exception ex)
            {
                await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId, $"Error listing cameras: {ex.Message}");
            }
        }

        private async Task GetCamera(string args, Guid _tenantId, int _administratorId, string authToken, string toolCallId)
        {
            try
            {
                var arguments = _openAIArgsMapper.DeSerializeOpenAIArguments<OpenAIArgsMapper.GetByIdOrNameArgs>(args);
                using var db = await _tenantDatabaseLocator.LocateDatabase(_tenantId);

                // A supplied Id wins. A name matches cameras by full name only, ignoring case,
                // with no substring fallback, unlike partitions.
                var id = arguments?.Id ?? ResolveCameraIdByName(db, arguments?.Name);
                if (id == null)
                {
                    await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId, "Could not find a camera matching the supplied id or name.");
                    return;
                }

                // The id is not checked against the database when it was supplied directly, so an
                // unknown id reaches the API.
                var root = await SendJSONAsync<JObject>($"/Cameras/{id}", HttpMethod.Get, authToken: authToken);
                var c = root?["Result"];
                var camera = c == null ? null : new { Id = (int?)c["Id"], Name = (string?)c["Name"], Description = (string?)c["Description"], Manufacturer = (string?)c["Manufacturer"], Model = (string?)c["Model"], Enable = (bool?)c["Enable"] };
                await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId, JsonConvert.SerializeObject(camera));
            }
            catch (Exception ex)
            {
                await SendResponseToOpenAIRun(_tenantId, _administratorId, toolCallId, $"Error getting camera: {ex.Message}");
            }
        }

        // ----- shared helpers -----

        // List endpoints return either a bare JSON array or a { "Results": [...] } paged envelope; accept both.
        private static JArray ResultsOf(JToken? root) => root is JArray a ? a : (root?["Results"] as JArray) ?? new JArray();

        /// <summary>
        /// The whole non-deleted partition table is loaded and searched in memory. Example: with
        /// partitions "Main" and "Main Annex", "main" picks "Main" by exact match even though both
        /// contain it, and "annex" picks "Main Annex".
        /// </summary>
        private static int? ResolvePartitionId(ProtectorNet.Db.MainDatabaseContext db, string? name)
        {
            if (string.IsNullOrWhiteSpace(name)) return null;
            var partitions = db.Partitions.FilterSoftDeleted()
                .AsEnumerable()
                .ToList();
            return partitions.FirstOrDefault(e => e.Name.Equals(name, StringComparison.OrdinalIgnoreCase))?.Id
                ?? partitions.FirstOrDefault(e => e.Name.Contains(name, StringComparison.OrdinalIgnoreCase))?.Id;
        }

        private static int? ResolveCameraIdByName(ProtectorNet.Db.MainDatabaseContext db, string? name)
        {
            if (string.IsNullOrWhiteSpace(name)) return null;
            // Only whole names match, ignoring case, and the first row found wins when two cameras
            // share a name.
            return db.AllCameras.FilterSoftDeleted()
                .AsEnumerable()
                .FirstOrDefault(e => e.Name.Equals(name, StringComparison.OrdinalIgnoreCase))?.Id;
        }

        private static int? ResolveHolidayIdByName(ProtectorNet.Db.MainDatabaseContext db, string? name)
        {
            if (string.IsNullOrWhiteSpace(name)) return null;
            return db.Holidays
                .AsEnumerable()
                .FirstOrDefault(e => e.Name.Equals(name, StringComparison.OrdinalIgnoreCase))?.Id;
        }

        private static int? ResolveDoorIdByName(ProtectorNet.Db.MainDatabaseContext db, string? name)
        {
            if (string.IsNullOrWhiteSpace(name)) return null;
            // Deleted doors are filtered out, and the first door whose whole name matches,
            // ignoring case, gives the id.
            return db.Doors.FilterSoftDeleted()
                .AsEnumerable()
                .FirstOrDefault(e => e.Name.Equals(name, StringComparison.OrdinalIgnoreCase))?.Id;
        }

        /// <summary>
        /// Supplied ids are kept without checking them, and names add every door whose full name
        /// matches. Example: ids [3] and names ["Lobby"], where Lobby is door 3, give [3] after
        /// Distinct. Unmatched names are dropped without a message.
        /// </summary>
        private static List<int> ResolveDoorIds(ProtectorNet.Db.MainDatabaseContext db, int[]? ids, string[]? names)
        {
            var result = new List<int>();
            if (ids != null) result.AddRange(ids);
            if (names != null && names.Length > 0)
                result.AddRange(db.Doors.FilterSoftDeleted()
                    .AsEnumerable()
                    .Where(e => names.Any(n => e.Name.Equals(n, StringComparison.OrdinalIgnoreCase)))
                    .Select(e => e.Id));
            return result.Distinct().ToList();
        }

        /// <summary>
        /// The same as ResolveDoorIds, but floors are read without the soft-delete filter.
        /// </summary>
        private static List<int> ResolveFloorIds(ProtectorNet.Db.MainDatabaseContext db, int[]? ids, string[]? names)
        {
            var result = new List<int>();
            if (ids != null) result.AddRange(ids);
            if (names != null && names.Length > 0)
                result.AddRange(db.Floors
                    .AsEnumerable()
                    .Where(e => names.Any(n => e.Name.Equals(n, StringComparison.OrdinalIgnoreCase)))
                    .Select(e => e.Id));
            return result.Distinct().ToList();
        }

        // Derives the override type from the duration string and minutes.
        private static (string type, int minutes) ResolveOverrideType(string? duration, int? minutes)
        {
            // Any positive minutes value outranks the duration word. Examples: ("schedule", 15)
            // gives ("Time", 15); ("timed", null) gives ("Time", 0); (" Next_Schedule ", null)
            // gives ("Schedule", 0); an unknown or missing word gives ("Resume", 0).
            var d = (duration ?? "").Trim().ToLowerInvariant();
            if (d == "timed" || (minutes.HasValue && minutes.Value > 0)) return ("Time", minutes ?? 0);
            if (d == "until_next_schedule" || d == "next_schedule" || d == "schedule") return ("Schedule", 0);
            return ("Resume", 0);
        }

        // Resolves a user by full name "First Last" to their Id.
        private static int? ResolveUserIdByName(ProtectorNet.Db.MainDatabaseContext db, string? name)
        {
            if (string.IsNullOrWhiteSpace(name)) return null;
            // The full name is built with exactly one space, so "Ann Lee" matches but "Ann  Lee"
            // with two spaces, or "Lee Ann", does not.
            return db.Users.FilterSoftDeleted()
                .AsEnumerable()
                .FirstOrDefault(e => $"{e.FirstName} {e.LastName}".Equals(name, StringComparison.OrdinalIgnoreCase))?.Id;
        }

        private static int? ResolveApgIdByName(ProtectorNet.Db.MainDatabaseContext db, string? name)
        {
            if (string.IsNullOrWhiteSpace(name)) return null;
            return db.AccessPrivilegeGroups.FilterSoftDeleted()
                .AsEnumerable()
                .FirstOrDefault(e => e.Name.Equals(name, StringComparison.OrdinalIgnoreCase))?.Id;
        }

        /// <summary>
        /// A string body is sent as it stands, assumed to be JSON already. Any other object is
        /// serialized with Newtonsoft. Both are sent as UTF-8 application/json.
        /// </summary>
        public async Task<T> SendJSONAsync<T>(string route, HttpMethod method, object? body = null, string? authToken = null)
        {
            HttpContent? content = null;
            if (body != null)
                if (body.GetType() != typeof(string))
                    content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
                else
                    content = new StringContent(body.ToString()!, Encoding.UTF8, "application/json");

            // Routes must begin with "/" because they are joined straight onto WebAddress +
            // "/api".
            using var req = new HttpRequestMessage()
            {
                Method = method,
                RequestUri = new Uri(WebAddress + "/api" + route),
                Content = content
            };

            // The token travels in the OpenAI-SignInKey header, and the header is left off when
            // the token is null or empty.
            if (!string.IsNullOrEmpty(authToken))
                req.Headers.Add("OpenAI-SignInKey", authToken);

            var stopwatch = System.Diagnostics.Stopwatch.StartNew();
            using var response = await _httpClient.SendAsync(req);
            Console.WriteLine($"{method} {route} returned {response.StatusCode} after {stopwatch.ElapsedMilliseconds}ms");
            stopwatch.Stop();
            // The body is read before the status check so that an error reply's message can be
            // extracted below.
            var json = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
            {
                // The server returns a structured error body alongside a non-2xx status:
                //   Obsidian routes → { "StatusCode": 403, "Message": "..." }
                //   Odyssey routes  → { "ResponseStatus": { "ErrorCode": "...", "Message": "..." } }
                // Surface the actual message rather than a bare status code.
                string? errorMessage = null;
                // An empty error body skips both parsers and falls through to the generic status
                // text.
                if (!string.IsNullOrEmpty(json))
                {
                    try
                    {
                        // The first error shape is tried first. A body that parses but has no
                        // Message leaves errorMessage empty, so the second shape is tried next.
                        var obsErr = JsonConvert.DeserializeObject<ObsidianErrorResponse>(json);
                        if (obsErr != null && !string.IsNullOrWhiteSpace(obsErr.Message))
                            errorMessage = obsErr.Message;
                    }
                    catch { /* not an Obsidian-shaped error body */ }

                    if (string.IsNullOrWhiteSpace(errorMessage))
                    {
                        try
                        {
                            var odyErr = JsonConvert.DeserializeObject<OdysseyErrorResponse>(json);
                            if (odyErr?.ResponseStatus != null && !string.IsNullOrWhiteSpace(odyErr.ResponseStatus.Message))
                                errorMessage = odyErr.ResponseStatus.Message;
                        }
                        catch { /* not an Odyssey-shaped error body */ }
                    }
                }

                // Example: a 404 with an unrecognized body gives "The request failed (status
                // 404).".
                if (string.IsNullOrWhiteSpace(errorMessage))
                    errorMessage = $"The request failed (status {(int)response.StatusCode}).";

                Console.WriteLine($"OpenAI tool call {method} {route} failed: {errorMessage}");
                // Callers see only the message text, which their catch blocks prefix, for example
                // "Error listing cameras: The request failed (status 404).".
                throw new HttpRequestException(errorMessage);
            }

            // The web API writes its names in camel case while the tools read them as its DTOs declare them
            // ("Results", "TotalRecords", "Id"): a reply read as JSON nodes gets each name's first letter in capitals.
            if (typeof(JToken).IsAssignableFrom(typeof(T)) && !string.IsNullOrWhiteSpace(json))
                return (T)(object)PascalCased(JToken.Parse(json));
            // Typed results such as GenericAddResponse skip the renaming and rely on Newtonsoft's
            // case-insensitive property matching. A blank body can come back as null here, which
            // is why callers check the result for null.
            var obj = JsonConvert.DeserializeObject<T>(json);

            return obj!;
        }

        /// <summary>
        /// Rebuilds objects and arrays into new containers, capitalizing only the first letter of
        /// each property name at every depth. Example: {"totalRecords":2,"results":[{"id":1}]}
        /// becomes {"TotalRecords":2,"Results":[{"Id":1}]}. If two names differ only in that
        /// letter, the later one overwrites the earlier.
        /// </summary>
        private static JToken PascalCased(JToken token)
        {
            switch (token)
            {
                case JObject o:
                    var result = new JObject();
                    foreach (var property in o.Properties())
                        result[property.Name.Length == 0 ? property.Name : char.ToUpperInvariant(property.Name[0]) + property.Name[1..]] = PascalCased(property.Value);
                    return result;
                case JArray a:
                    return new JArray(a.Select(PascalCased));
                default:
                    // Primitive values and other tokens are returned as the same token objects,
                    // not copied.
                    return token;
            }
        }

        // True when the tenant has no allotted tokens or its remaining tokens are within the buffer,
        // meaning the model should not be offered more tool work.
        private async Task<bool> IsTokenBudgetExhausted(Guid tenantId)
        {
            try
            {
                var linkedStore = await _linkCredentialStore.Load();
                // The usage query goes through the linked-server client and its own access token,
                // not the caller's auth token.
                var usage = await _obsidianHTTPClient.SendJSONAsync<JObject>($"openai/server/{linkedStore.LinkedServerId}/tenant/{tenantId}/AIUsageInfo", HttpMethod.Get, authToken: await _obsidianHTTPClient.GetAccessToken());
                var info = usage?["ResponseObject"];
                // A reply without ResponseObject counts as not exhausted.
                if (info == null) return false;

                int allowed = (int?)info["AllowedToken"] ?? 0;
                int used = (int?)info["UsageToken"] ?? 0;
                // Example: AllowedToken 10000 and UsageToken 9000 leave 1000, which is exhausted
                // only if it does not exceed TokenExhaustionBuffer. A missing or zero AllowedToken
                // always counts as exhausted.
                return allowed <= 0 || (allowed - used) <= TokenExhaustionBuffer;
            }
            catch
            {
                // If we can't determine usage, don't block the AI.
                return false;
            }
        }

        // Sends a tool-call result back to the model (or the error message if the call failed).
        private async Task SendResponseToOpenAIRun(Guid tenantId, int administratorId, string toolCallId, string jsonReport)
        {
            var linkedStore = await _linkCredentialStore.Load();
            // PrevResponseId is always sent empty.
            OpenAIAddReport reportResponse = new OpenAIAddReport
            {
                AdministratorId = administratorId,
                ToolCallId = toolCallId,
                JsonReport = jsonReport,
                PrevResponseId = ""
            };

            try
            {
                // The report goes to the linked server for this tenant and administrator, keyed by
                // toolCallId so it answers the right pending call.
                await _obsidianHTTPClient.SendJSONAsync<Task>($"openai/server/{linkedStore.LinkedServerId}/tenant/{tenantId}/administrator/{administratorId}/reports", HttpMethod.Post, reportResponse, await _obsidianHTTPClient.GetAccessToken());
            }
            catch (Exception ex)
            {
                // When the report cannot be posted, the failure is pushed straight to the
                // administrator's SignalR clients as a "Run Failed" event. An exception from this
                // push is not caught.
                await AdministratorClients(tenantId, administratorId).SendAsync("openai",
                    new OpenAIResponseEvent(tenantId, administratorId, ex.Message, "Run Failed", ""));
            }
        }

        // Pushes a FunctionCall-Undoable event so the user can undo the call.
        private async Task EmitUndo(Guid tenantId, int administratorId, string toolCallId, int deviceId, string messageKey, object? messageParams, string undoMethod, string undoRoute, object? undoBody)
        {
            // The event type "FunctionCall-Undoable" marks the event as undoable. deviceId carries
            // whatever id the caller passes, 0 for string-keyed rules.
            var undoable = new OpenAIFunctionCallEvent(tenantId, administratorId, "", null, toolCallId, deviceId, "FunctionCall-Undoable", "")
            {
                MessageKey = messageKey,
                MessageParams = messageParams,
                UndoMethod = undoMethod,
                UndoRoute = undoRoute,
                UndoBody = undoBody
            };
            // The event goes only to this administrator's clients on the "openai" method, not
            // through the model run.
            await AdministratorClients(tenantId, administratorId).SendAsync("openai", undoable);
        }
    }
}
