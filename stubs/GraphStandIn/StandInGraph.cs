/*
 * Stands in for Microsoft Graph and its sign-in authority, as 057's EntraIDServer calls them through Azure.Identity and
 * the Graph SDK, for one directory tenant and one application (client id and secret). https only (the authority must be),
 * with a self-signed certificate for 127.0.0.1 made at the start and written out as PEM.
 *   POST /{tenant}/oauth2/v2.0/token    client_credentials: a bearer token for the client; an unknown tenant 400
 *                                       invalid_request, an unknown client 400 unauthorized_client, a wrong secret
 *                                       401 invalid_client (AADSTS7000215)
 * Under /v1.0, with that token (else 401 InvalidAuthenticationToken); $select is applied, ids not found give 404:
 *   GET users, users/{id}, users/delta()    the users; the delta gives the users changed since its $deltatoken
 *   GET groups ($filter startsWith(displayName,'x')), groups/{id}, groups/{id}/members
 *   GET groups/delta() ($filter id eq 'x')  the group with its members@delta: every member at first, then the members
 *                                           added and removed ("@removed") since the $deltatoken
 * What it keeps is changed over /standin (no token): POST users {"displayName","givenName","surname",...any attribute}
 * (its id in the answer), PATCH users/{id} (attributes), POST groups {"displayName"}, POST and DELETE
 * groups/{id}/members/{userId}, GET state.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace ProtectorNet.Stubs.GraphStandIn
{
    public sealed class StandInGraph : IAsyncDisposable
    {
        private sealed class Member
        {
            public long Changed;
            public bool Removed;
        }

        private sealed class Group
        {
            public string Id;
            public string DisplayName;
            public readonly Dictionary<string, Member> Members = new();
        }

        private readonly object _lock = new();
        private readonly Dictionary<string, JsonObject> _users = new();
        private readonly Dictionary<string, long> _userChanged = new();
        private readonly Dictionary<string, Group> _groups = new();
        private readonly ConcurrentDictionary<string, DateTime> _tokens = new();
        private readonly string _tenant, _clientId, _clientSecret;
        private readonly TextWriter _log;
        private WebApplication _app;
        private long _sequence;

        public string Address { get; private set; }

        private StandInGraph(string tenant, string clientId, string clientSecret, TextWriter log)
        {
            (_tenant, _clientId, _clientSecret, _log) = (tenant, clientId, clientSecret, log ?? TextWriter.Null);
        }

        /// <summary>Port 0 takes a free port. The certificate is written to certFile (PEM).</summary>
        public static async Task<StandInGraph> Start(int port, string tenant, string clientId, string clientSecret, string certFile, TextWriter log = null)
        {
            var graph = new StandInGraph(tenant, clientId, clientSecret, log);
            var certificate = MakeCertificate();
            File.WriteAllText(certFile, certificate.ExportCertificatePem());
            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, port, o => o.UseHttps(certificate)));
            graph._app = builder.Build();
            graph.Map(graph._app);
            await graph._app.StartAsync();
            graph.Address = graph._app.Urls.First().Replace("[::]", "127.0.0.1");
            return graph;
        }

        private static X509Certificate2 MakeCertificate()
        {
            using var key = RSA.Create(2048);
            var request = new CertificateRequest("CN=127.0.0.1", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var names = new SubjectAlternativeNameBuilder();
            names.AddIpAddress(IPAddress.Loopback);
            names.AddDnsName("localhost");
            request.CertificateExtensions.Add(names.Build());
            request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
            using var made = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
            return X509CertificateLoader.LoadPkcs12(made.Export(X509ContentType.Pfx), null);
        }

        private void Map(WebApplication app)
        {
            app.MapPost("/{tenant}/oauth2/v2.0/token", Token);
            app.MapGet("/v1.0/users", (HttpContext c) => Authorized(c, () => List(c, _users.Values)));
            // users/delta() and groups/delta() (the SDK's function call) come in as an {id}.
            app.MapGet("/v1.0/users/{id}", (HttpContext c, string id) => Authorized(c, () =>
                id == "delta()" ? UserDelta(c) : _users.TryGetValue(id, out var user) ? Results.Json(Select(c, user)) : NotFound(id)));
            app.MapGet("/v1.0/groups", (HttpContext c) => Authorized(c, () =>
            {
                var prefix = Regex.Match(c.Request.Query["$filter"].ToString(), @"startsWith\(displayName,\s*'(.*)'\)");
                var groups = _groups.Values.Where(g => !prefix.Success || g.DisplayName.StartsWith(prefix.Groups[1].Value.Replace("''", "'"), StringComparison.OrdinalIgnoreCase));
                return List(c, groups.Select(GroupJson));
            }));
            app.MapGet("/v1.0/groups/{id}", (HttpContext c, string id) => Authorized(c, () =>
                id == "delta()" ? GroupDelta(c) : _groups.TryGetValue(id, out var group) ? Results.Json(Select(c, GroupJson(group))) : NotFound(id)));
            app.MapGet("/v1.0/groups/{id}/members", (HttpContext c, string id) => Authorized(c, () =>
                _groups.TryGetValue(id, out var group)
                    ? List(c, group.Members.Where(m => !m.Value.Removed).Select(m => _users[m.Key]))
                    : NotFound(id)));

            app.MapPost("/standin/users", async (HttpContext c) =>
            {
                var user = (JsonObject)JsonNode.Parse(await new StreamReader(c.Request.Body).ReadToEndAsync());
                var id = Guid.NewGuid().ToString();
                user["id"] = id;
                lock (_lock)
                {
                    _users[id] = user;
                    _userChanged[id] = ++_sequence;
                }
                _log.WriteLine($"user {id} ({user["displayName"]}) added");
                return Results.Json(user);
            });
            app.MapMethods("/standin/users/{id}", new[] { "PATCH" }, async (HttpContext c, string id) =>
            {
                var changes = (JsonObject)JsonNode.Parse(await new StreamReader(c.Request.Body).ReadToEndAsync());
                lock (_lock)
                {
                    if (!_users.TryGetValue(id, out var user)) return Results.NotFound();
                    foreach (var change in changes.ToList())
                        if (change.Key != "id") user[change.Key] = change.Value?.DeepClone();
                    _userChanged[id] = ++_sequence;
                    return Results.Json(user);
                }
            });
            app.MapPost("/standin/groups", async (HttpContext c) =>
            {
                var body = JsonNode.Parse(await new StreamReader(c.Request.Body).ReadToEndAsync());
                var group = new Group { Id = Guid.NewGuid().ToString(), DisplayName = (string)body["displayName"] };
                lock (_lock) _groups[group.Id] = group;
                _log.WriteLine($"group {group.Id} ({group.DisplayName}) added");
                return Results.Json(GroupJson(group));
            });
            app.MapPost("/standin/groups/{id}/members/{userId}", (string id, string userId) => SetMember(id, userId, false));
            app.MapDelete("/standin/groups/{id}/members/{userId}", (string id, string userId) => SetMember(id, userId, true));
            app.MapGet("/standin/state", () =>
            {
                lock (_lock)
                    return Results.Json(new JsonObject
                    {
                        ["users"] = new JsonArray(_users.Values.Select(u => u.DeepClone()).ToArray()),
                        ["groups"] = new JsonArray(_groups.Values.Select(g =>
                        {
                            var json = GroupJson(g);
                            json["members"] = new JsonArray(g.Members.Where(m => !m.Value.Removed).Select(m => (JsonNode)m.Key).ToArray());
                            return (JsonNode)json;
                        }).ToArray()),
                    });
            });
        }

        private async Task<IResult> Token(HttpContext c, string tenant)
        {
            var form = await c.Request.ReadFormAsync();
            if (tenant != _tenant)
                return OAuthError(400, "invalid_request", $"AADSTS90002: Tenant '{tenant}' not found.");
            if (form["grant_type"] != "client_credentials")
                return OAuthError(400, "unsupported_grant_type", "AADSTS70003: The app requested an unsupported grant type.");
            if (form["client_id"] != _clientId)
                return OAuthError(400, "unauthorized_client", $"AADSTS700016: Application with identifier '{form["client_id"]}' was not found in the directory '{tenant}'.");
            if (form["client_secret"] != _clientSecret)
                return OAuthError(401, "invalid_client", $"AADSTS7000215: Invalid client secret provided. Ensure the secret being sent in the request is the client secret value, not the client secret ID, for a secret added to app '{_clientId}'.");
            var token = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));
            _tokens[token] = DateTime.UtcNow.AddHours(1);
            _log.WriteLine($"token issued to {_clientId}");
            return Results.Json(new { token_type = "Bearer", expires_in = 3599, ext_expires_in = 3599, access_token = token });
        }

        private static IResult OAuthError(int status, string error, string description) =>
            Results.Json(new { error, error_description = description }, statusCode: status);

        private IResult Authorized(HttpContext c, Func<IResult> answer)
        {
            var header = c.Request.Headers.Authorization.ToString();
            if (!header.StartsWith("Bearer ") || !_tokens.TryGetValue(header["Bearer ".Length..], out var expires) || expires < DateTime.UtcNow)
                return GraphError(401, "InvalidAuthenticationToken", "Access token is empty or invalid.");
            _log.WriteLine($"{c.Request.Method} {c.Request.Path}{c.Request.QueryString}");
            lock (_lock) return answer();
        }

        private static IResult GraphError(int status, string code, string message) =>
            Results.Json(new { error = new { code, message } }, statusCode: status);

        private static IResult NotFound(string id) =>
            GraphError(404, "Request_ResourceNotFound", $"Resource '{id}' does not exist or one of its queried reference-property objects are not present.");

        private IResult SetMember(string groupId, string userId, bool removed)
        {
            lock (_lock)
            {
                if (!_groups.TryGetValue(groupId, out var group) || !_users.ContainsKey(userId)) return Results.NotFound();
                group.Members[userId] = new Member { Changed = ++_sequence, Removed = removed };
            }
            _log.WriteLine($"user {userId} {(removed ? "removed from" : "added to")} group {groupId}");
            return Results.Ok();
        }

        private static JsonObject GroupJson(Group group) => new() { ["id"] = group.Id, ["displayName"] = group.DisplayName };

        /// <summary>The attributes named by $select (always with the id), or all of them.</summary>
        private static JsonObject Select(HttpContext c, JsonObject item)
        {
            var select = c.Request.Query["$select"].ToString();
            if (select == "") return (JsonObject)item.DeepClone();
            var picked = new JsonObject { ["id"] = item["id"]?.DeepClone() };
            foreach (var name in select.Split(',').Select(n => n.Trim()).Where(n => n != "id" && item.ContainsKey(n)))
                picked[name] = item[name]?.DeepClone();
            return picked;
        }

        private static IResult List(HttpContext c, IEnumerable<JsonObject> items, string deltaLink = null)
        {
            var page = new JsonObject
            {
                ["value"] = new JsonArray(items.Select(i =>
                {
                    var json = Select(c, i);
                    // The @odata.type is guessed from the attributes rather than stored. A user
                    // created over /standin without givenName, surname or userPrincipalName is
                    // typed #microsoft.graph.group here.
                    json["@odata.type"] = i.ContainsKey("givenName") || i.ContainsKey("surname") || i.ContainsKey("userPrincipalName") ? "#microsoft.graph.user" : "#microsoft.graph.group";
                    return (JsonNode)json;
                }).ToArray()),
            };
            if (deltaLink != null) page["@odata.deltaLink"] = deltaLink;
            return Results.Json(page);
        }

        private string DeltaLink(HttpContext c, string path, string token) =>
            $"https://{c.Request.Host}/v1.0/{path}/delta()?$deltatoken={token}";

        /// <summary>Every user at first; after that the users changed since the token's sequence number.</summary>
        private IResult UserDelta(HttpContext c)
        {
            long.TryParse(c.Request.Query["$deltatoken"], out var since);
            var changed = _users.Values.Where(u => _userChanged[(string)u["id"]] > since);
            // The next round selects the attributes of this one: the link carries the select list.
            var select = c.Request.Query["$select"].ToString();
            var link = DeltaLink(c, "users", _sequence.ToString()) + (select == "" ? "" : "&$select=" + Uri.EscapeDataString(select));
            return List(c, changed, link);
        }

        /// <summary>
        /// The group of the filter (or of the token) with its members@delta: every member at first, then each member whose
        /// membership changed since the token's sequence number, "@removed" when it left. A group without changes is not listed.
        /// </summary>
        private IResult GroupDelta(HttpContext c)
        {
            string groupId;
            long since = 0;
            var token = c.Request.Query["$deltatoken"].ToString();
            if (token != "")
            {
                // Unlike Graph's opaque delta tokens, the token here is the group id and the
                // sequence number joined by a dot. For example, "abc.7" lists members of group abc
                // changed after change 7. A token without a dot or with a non-numeric tail throws,
                // which Serve's caller turns into an error.
                var parts = token.Split('.');
                (groupId, since) = (parts[0], long.Parse(parts[1]));
            }
            else
                groupId = Regex.Match(c.Request.Query["$filter"].ToString(), @"id eq '(.*)'").Groups[1].Value;
            var groups = new JsonArray();
            if (_groups.TryGetValue(groupId, out var group))
            {
                var members = group.Members.Where(m => since == 0 ? !m.Value.Removed : m.Value.Changed > since).Select(m =>
                {
                    var entry = new JsonObject { ["@odata.type"] = "#microsoft.graph.user", ["id"] = m.Key };
                    if (m.Value.Removed) entry["@removed"] = new JsonObject { ["reason"] = "deleted" };
                    return (JsonNode)entry;
                }).ToArray();
                if (since == 0 || members.Length > 0)
                {
                    var json = GroupJson(group);
                    json["members@delta"] = new JsonArray(members);
                    groups.Add(json);
                }
            }
            return Results.Json(new JsonObject { ["value"] = groups, ["@odata.deltaLink"] = DeltaLink(c, "groups", $"{groupId}.{_sequence}") });
        }

        /// <summary>Completes when the process is told to stop (SIGTERM, Ctrl+C).</summary>
        public Task WaitForShutdownAsync() => _app.WaitForShutdownAsync();

        public async ValueTask DisposeAsync()
        {
            if (_app != null) await _app.DisposeAsync();
        }
    }
}
