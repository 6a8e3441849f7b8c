/*
 * The portal stand-in's AI assistant (the web server's /api/openai, 036 OpenAIServer and OpenAIHandler), at the routes
 * under /swApi/v1/openai/server/{server}/tenant/{tenant} that the linked server calls with its access token:
 *   POST administrator/{admin}/responses (a question: {"Message","PrevResponseId","AddNewThread"}): the stand-in plays the
 *   model's choice of one tool from the question's words (doors, users, schedules, ...), answers {"IsSuccess",
 *   "ResponseObject":{"ResponseId"}} and sends the tool call (OpenAIMethodHandler: tenant, administrator, {"MessageType",
 *   "FunctionName","FunctionArguments","CallId"}) over the hub; a server not connected to the hub is refused (409)
 *   POST administrator/{admin}/reports (a tool's answer: {"ToolCallId","JsonReport"}): the reply is made from that answer
 *   (the names it lists, or its error) and sent back over the hub (ReceiveAssistantStream: tenant, administrator,
 *   {"MessageType","Message","ResponseId"})
 *   GET AIUsageInfo: the tenant's allotted and used tokens ({"AllowedToken","UsageToken"}; a word counts as a token)
 * and GET /standin/openai/responses for whoever stands at the portal: each question with its tool call, the tool's answer
 * and the reply.
 */
using System.Collections.Concurrent;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.DependencyInjection;

namespace ProtectorNet.Stubs.ObsidianPortalStandIn
{
    public sealed partial class StandInPortal
    {
        private const int AllowedTokens = 100000;
        private readonly ConcurrentDictionary<string, JsonObject> _responses = new();
        private readonly ConcurrentDictionary<Guid, int> _usedTokens = new();

        /// <summary>The tool the model picks for a question: the first whose words the question holds.</summary>
        private static readonly (string[] Words, string Tool)[] Tools =
        [
            (["door"], "list_doors"),
            (["user", "cardholder", "people"], "list_users"),
            (["access group", "group"], "list_apgs"),
            (["schedule", "time zone"], "list_schedules"),
            (["holiday"], "list_holidays"),
            (["elevator"], "list_elevators"),
            (["floor"], "list_floors"),
            (["camera"], "list_cameras"),
        ];

        private void MapAssistant()
        {
            const string server = "/swApi/v1/openai/server/{server:int}/tenant/{tenant:guid}";
            _app.MapPost(server + "/administrator/{admin:int}/responses", async (HttpContext context, int server, Guid tenant, int admin) =>
            {
                if (!SameServer(context, server) || !_connections.TryGetValue(server, out var connectionId))
                {
                    await Error(context, 409, "ServerNotConnected", $"Server {server} is not connected to the portal.");
                    return;
                }
                var question = (await ReadJson(context))?["Message"]?.GetValue<string>() ?? "";
                CountTokens(tenant, question);
                var responseId = "resp_" + Guid.NewGuid().ToString("N");
                var tool = Tools.FirstOrDefault(t => t.Words.Any(w => question.Contains(w, StringComparison.OrdinalIgnoreCase))).Tool;
                var record = new JsonObject { ["ResponseId"] = responseId, ["Server"] = server, ["Tenant"] = tenant, ["Administrator"] = admin, ["Question"] = question };
                _responses[responseId] = record;
                await context.Response.WriteAsJsonAsync(new { IsSuccess = true, ResponseObject = new { ResponseId = responseId } });

                var hub = _app.Services.GetRequiredService<IHubContext<DealerPortalHub>>().Clients.Client(connectionId);
                if (tool == null)
                {
                    await Reply(hub, record, "I can tell you about doors, users, access groups, schedules, holidays, elevators, floors and cameras.");
                    return;
                }
                var callId = "call_" + Guid.NewGuid().ToString("N");
                record["Tool"] = tool;
                record["CallId"] = callId;
                record["Arguments"] = "{\"Page\":1}";
                _log.WriteLine($"assistant: \"{question}\" -> {tool}");
                await hub.SendAsync("OpenAIMethodHandler", tenant, admin,
                    new { MessageType = "function_call", FunctionName = tool, FunctionArguments = "{\"Page\":1}", CallId = callId });
            });
            _app.MapPost(server + "/administrator/{admin:int}/reports", async (HttpContext context, int server, Guid tenant, int admin) =>
            {
                var report = await ReadJson(context);
                var callId = report?["ToolCallId"]?.GetValue<string>();
                var record = _responses.Values.FirstOrDefault(r => r["CallId"]?.GetValue<string>() == callId && r["Tenant"]!.GetValue<Guid>() == tenant);
                if (!SameServer(context, server) || record == null || !_connections.TryGetValue(server, out var connectionId))
                {
                    await Error(context, 404, "ToolCallNotFound", $"No tool call {callId} is waiting for this server.");
                    return;
                }
                var answer = report["JsonReport"]?.GetValue<string>() ?? "";
                CountTokens(tenant, answer);
                record["ToolResult"] = answer;
                await Reply(_app.Services.GetRequiredService<IHubContext<DealerPortalHub>>().Clients.Client(connectionId), record, ReplyFrom(answer));
            });
            _app.MapGet(server + "/AIUsageInfo", (HttpContext context, int server, Guid tenant) => SameServer(context, server)
                ? Results.Json(new { IsSuccess = true, ResponseObject = new { AllowedToken = AllowedTokens, UsageToken = _usedTokens.GetValueOrDefault(tenant) } })
                : Results.Json(new { ErrorCode = "Forbidden", Message = "Not this server's tenant." }, statusCode: 403));
            _app.MapGet("/standin/openai/responses", () => _responses.Values.Select(r => r.DeepClone()).ToList());
        }

        private static bool SameServer(HttpContext context, int server) => (int)context.Items["ServerId"]! == server;

        private void CountTokens(Guid tenant, string text) =>
            _usedTokens.AddOrUpdate(tenant, _ => Words(text), (_, used) => used + Words(text));

        private static int Words(string text) => text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Length;

        private async Task Reply(IClientProxy hub, JsonObject record, string message)
        {
            record["Reply"] = message;
            _log.WriteLine($"assistant: {message}");
            await hub.SendAsync("ReceiveAssistantStream", record["Tenant"]!.GetValue<Guid>(), record["Administrator"]!.GetValue<int>(),
                new { MessageType = "Run Completed", Message = message, ResponseId = record["ResponseId"]!.GetValue<string>() });
        }

        /// <summary>
        /// The reply to a tool's answer: the names of the list it holds ({"total":2,"doors":[{"Name":"A"},...]} gives "There are
        /// 2 doors: A, B."), else the answer as it came (an error sentence).
        /// </summary>
        private static string ReplyFrom(string answer)
        {
            JsonNode node;
            try
            {
                node = JsonNode.Parse(answer);
            }
            catch (JsonException)
            {
                return answer;
            }
            if (node is not JsonObject result || result.FirstOrDefault(p => p.Value is JsonArray) is not { Key: { } kind, Value: JsonArray items })
                return answer;
            var names = items.Select(i => i?["Name"]?.ToString()).Where(n => !string.IsNullOrEmpty(n)).ToList();
            var total = result["total"] is JsonValue t && t.TryGetValue<int>(out var n) ? n : names.Count;
            return names.Count == 0 ? $"There are no {kind}." : $"There are {total} {kind}: {string.Join(", ", names)}.";
        }
    }
}
