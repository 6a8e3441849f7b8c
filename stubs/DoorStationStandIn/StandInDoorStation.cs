/*
 * Stand-in for the door-station side of the vendor's recording server (the SIP intercom engine that
 * the web server reaches only through /rt/recordingHub). It connects to the hub as a recording server
 * does: NewServer with its RSA public key (PEM, kept in its key file); a registered server row with that
 * key (LastLogin empty) is authorized with Authorize(id, hub key, secret encrypted to this key), and
 * it then logs in with the secret encrypted to the hub's key (OAEP SHA-512, as 034 PKICrypto reads it).
 * It keeps the config items it is sent (the forward lists by their extension) and raises call events
 * through InvokeService when told (HandleAsync, one console line):
 *   call INTERCOMID EXTENSION   an incoming call from that intercom to that extension (CallIncoming), then
 *                               rings the extension's forward list: Sequential one number after the other,
 *                               each for its RingDuration, Parallel all at once for the list's RingDuration,
 *                               Random as Sequential in a shuffled order; unanswered, the call is hung up
 *   ring TYPE NUMBER [parallel] rings a destination (CallRinging; TYPE 0 user, 1 administrator,
 *                               2 security group, 3 mobile credential); prints the server's answer
 *   ringend TYPE NUMBER         that destination stops ringing (CallRingingEnd)
 *   answer TYPE NUMBER          the destination picked up (CallAnswer)
 *   dtmf DIGITS                 keypad tones, one CallDTMFTone each
 *   hangup                      the call ends (CallHangup)
 * An AnswerCall from the hub (a browser or phone answering) is answered with an SDP text and raises
 * CallAnswer for that destination; a PreviewCall is answered with an SDP text; a HangupCall raises CallHangup.
 * A GetCallSnapshot for a call it raised is answered with the caller's image (a PNG it makes, of the calling intercom's own
 * colour, base64 as SnapshotResponse.Snapshot); an unknown call id is answered null (no snapshot).
 * It also keeps the intercoms and integrations it is sent: CheckIntercomConnection checks a step against them (an unknown
 * intercom or integration fails), and StartTestPeerConnection answers the browser's offer with an SDP text.
 * It plays one door station at its Address (a setting pointing at this machine; none, no search reaches it), with its
 * integration type, credentials, model and settings: SearchIntercoms at that address with that type answers it, with the
 * right username and password (InvalidAuth otherwise); any other address gets NoResponse, an unparsable one InvalidAddress.
 * RebootIntercom and FactoryResetIntercom are logged; a reboot is counted, a factory reset drops the intercom's config.
 */
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.SignalR.Client;
using ProtectorNet.Stubs.HikvisionStandIn;

namespace ProtectorNet.Stubs.DoorStationStandIn;

public sealed class StandInDoorStation : IAsyncDisposable
{
    /// <summary>OEM partner VPI (3) in the high 16 bits, API version 1 in the low ones.</summary>
    public const string Version = "1.0.0-196609";

    private readonly HubConnection _connection;
    private readonly RSA _rsa = RSA.Create(2048);
    private TaskCompletionSource _picked = new();

    public int Id { get; private set; }
    public bool LoggedIn { get; private set; }
    public Guid CallId { get; private set; }
    /// <summary>The calls it raised, with the intercom that calls.</summary>
    public ConcurrentDictionary<Guid, int> Calls { get; } = new();
    /// <summary>The forward lists the hub configured, by the extension they answer (their JSON).</summary>
    public ConcurrentDictionary<string, JsonElement> ForwardLists { get; } = new();
    /// <summary>The intercoms and intercom integrations the hub configured, by their id (their JSON).</summary>
    public ConcurrentDictionary<int, JsonElement> Intercoms { get; } = new();
    public ConcurrentDictionary<int, JsonElement> Integrations { get; } = new();
    public Action<string> Log { get; set; } = _ => { };

    /// <summary>With a handler (a test server's), over long polling through it.</summary>
    public StandInDoorStation(string hubUrl, string keyFile, Func<HttpMessageHandler>? handler = null)
    {
        if (File.Exists(keyFile)) _rsa.ImportFromPem(File.ReadAllText(keyFile));
        else File.WriteAllText(keyFile, _rsa.ExportPkcs8PrivateKeyPem());
        _connection = new HubConnectionBuilder().WithUrl(hubUrl, options =>
        {
            if (handler == null) return;
            options.Transports = Microsoft.AspNetCore.Http.Connections.HttpTransportType.LongPolling;
            options.HttpMessageHandlerFactory = _ => handler();
        }).Build();
        // Hub methods are invoked off the receive loop (Task.Run): an invocation awaited inside a handler never completes.
        _connection.On<int, string, string>("Authorize", (id, hubKeyPem, secretCipher) => Task.Run(async () =>
        {
            var secret = Encoding.UTF8.GetString(_rsa.Decrypt(Convert.FromBase64String(secretCipher), RSAEncryptionPadding.OaepSHA512));
            using var hubKey = RSA.Create();
            hubKey.ImportFromPem(hubKeyPem);
            var cipher = Convert.ToBase64String(hubKey.Encrypt(Encoding.UTF8.GetBytes(secret), RSAEncryptionPadding.OaepSHA512));
            Id = id;
            LoggedIn = await _connection.InvokeAsync<bool>("Login", Version, id, cipher);
            Log(LoggedIn ? $"logged in as recording server {id}" : $"login as {id} refused");
        }));
        _connection.On<string, Guid, string>("AddOrUpdateConfig", (type, configId, content) =>
        {
            var item = JsonDocument.Parse(content).RootElement;
            if (type == "ForwardList") ForwardLists[item.GetProperty("Extension").GetString() ?? ""] = item;
            if (type == "Intercom") Intercoms[item.GetProperty("Id").GetInt32()] = item;
            if (type == "Integration") Integrations[item.GetProperty("Id").GetInt32()] = item;
            Log($"config {type} {configId}: {content}");
        });
        _connection.On<string, Guid, int>("DeleteConfig", (type, configId, id) => Log($"config {type} {id} deleted"));
        _connection.On<Guid, JsonElement>("AnswerCall", (requestId, request) => Task.Run(async () =>
        {
            Log($"answer requested: {request}");
            await _connection.InvokeAsync("Response", requestId, "v=0 stand-in-answer");
            await Raise("CallAnswer", new { CallId = request.GetProperty("CallId").GetGuid(), DestType = request.GetProperty("Type").GetInt32(), Number = request.GetProperty("DestId").GetInt32().ToString() });
            _picked.TrySetResult();
        }));
        _connection.On<Guid, JsonElement>("PreviewCall", (requestId, request) => Task.Run(() => _connection.InvokeAsync("Response", requestId, "v=0 stand-in-preview")));
        _connection.On<Guid, Guid>("GetCallSnapshot", (requestId, callId) => Task.Run(() =>
        {
            var known = Calls.TryGetValue(callId, out var intercomId);
            Log(known ? $"snapshot of call {callId} from intercom {intercomId}" : $"snapshot of unknown call {callId}");
            return Reply(requestId, known ? new { Result = 0, Snapshot = Convert.ToBase64String(Snapshot(intercomId)) } : null);
        }));
        _connection.On<Guid, int, string>("CheckIntercomConnection", (requestId, intercomId, step) => Task.Run(() =>
        {
            var fails = new List<object>();
            var notes = new List<object>();
            if (!Intercoms.TryGetValue(intercomId, out var intercom)) fails.Add(Reason("IntercomUnknown", ("id", intercomId.ToString())));
            else if (!Integrations.TryGetValue(intercom.GetProperty("IntercomIntegrationId").GetInt32(), out var integration))
                fails.Add(Reason("IntegrationUnknown", ("name", Text(intercom, "Name"))));
            else notes.Add(step == "IntercomSIP" ? Reason("IntercomExtension", ("extension", intercom.GetProperty("Extension").ToString()))
                : Reason(step + "Reached", ("address", Text(integration, "Address"))));
            return Reply(requestId, new { Result = fails.Count > 0 ? 1 : 0, Reasons = fails, Notes = notes });
        }));
        _connection.On<Guid, Guid, string>("StartTestPeerConnection", (requestId, sessionId, offer) => Task.Run(() =>
            Reply(requestId, new { Result = 0, Answer = $"v=0 stand-in-test {sessionId}" })));
        _connection.On<Guid>("HangupCall", id => Task.Run(() => Hangup(id)));
        OnDeviceRequests();
    }

    /// <summary>Connects and registers with its public key; true when the hub took the registration.</summary>
    public async Task<bool> Start()
    {
        await _connection.StartAsync();
        return await _connection.InvokeAsync<bool>("NewServer", Version, _rsa.ExportSubjectPublicKeyInfoPem(), 0, 0);
    }

    /// <summary>One console command (see the top of the file).</summary>
    public async Task HandleAsync(string line)
    {
        var p = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        switch (p.FirstOrDefault())
        {
            case "call":
                CallId = Guid.NewGuid();
                _picked = new();
                Calls[CallId] = int.Parse(p[1]);
                await Raise("CallIncoming", new { CallId, SourceType = 0, SourceId = int.Parse(p[1]), Extension = p[2], SupportsVideo = false });
                if (ForwardLists.TryGetValue(p[2], out var list))
                    _ = Task.Run(() => RingForwardList(CallId, list));
                break;
            case "ring":
                await Raise("CallRinging", new { CallId, DestType = int.Parse(p[1]), Number = p[2], Timeout = 30, Parallel = p.Length > 3 && p[3] == "parallel" });
                break;
            case "ringend":
                await Raise("CallRingingEnd", new { CallId, DestType = int.Parse(p[1]), Number = p[2] });
                break;
            case "answer":
                await Raise("CallAnswer", new { CallId, DestType = int.Parse(p[1]), Number = p[2] });
                _picked.TrySetResult();
                break;
            case "dtmf":
                foreach (var tone in p[1]) await Raise("CallDTMFTone", new { CallId, Tone = tone.ToString() });
                break;
            case "hangup":
                await Hangup(CallId);
                break;
        }
    }

    /// <summary>
    /// Rings the forward list's numbers (ForwardListConfig: ForwardStrategy 0 Sequential, 1 Parallel, 2 Random) until one
    /// answers or the call ends; a destination the hub could not reach (not Success) is passed over at once.
    /// </summary>
    private async Task RingForwardList(Guid callId, JsonElement list)
    {
        var strategy = list.GetProperty("ForwardStrategy").GetInt32();
        var numbers = list.GetProperty("Numbers").EnumerateArray().OrderBy(e => e.GetProperty("Sequence").GetInt32()).ToList();
        if (strategy == 2) numbers = numbers.OrderBy(_ => Random.Shared.Next()).ToList();
        var picked = _picked.Task;
        int Seconds(JsonElement number) => (strategy == 1 ? list : number).GetProperty("RingDuration").GetInt32();
        foreach (var group in strategy == 1 ? [numbers] : numbers.Select(e => new List<JsonElement> { e }))
        {
            var rung = new List<JsonElement>();
            foreach (var number in group)
            {
                var answer = await Raise("CallRinging", new { CallId = callId, DestType = number.GetProperty("Type").GetInt32(),
                    Number = number.GetProperty("Number").GetString(), Timeout = Seconds(number), Parallel = strategy == 1 });
                if (answer.ToString() is "2" or "Success") rung.Add(number);
            }
            if (rung.Count == 0) continue;
            if (await Task.WhenAny(picked, Task.Delay(TimeSpan.FromSeconds(Seconds(rung[0])))) == picked || callId != CallId) return;
            foreach (var number in rung)
                await Raise("CallRingingEnd", new { CallId = callId, DestType = number.GetProperty("Type").GetInt32(), Number = number.GetProperty("Number").GetString() });
        }
        if (!picked.IsCompleted && callId == CallId) await Hangup(callId);
    }

    /// <summary>The caller's image at an intercom: a 32 x 24 PNG of that intercom's own colour.</summary>
    public static byte[] Snapshot(int intercomId) => StandInRecorder.Png(32, 24, (byte)(intercomId * 50), 140, (byte)(255 - intercomId * 30));

    private static string? Text(JsonElement item, string name) => item.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.String ? value.GetString() : null;
    private static object Reason(string key, params (string Name, string? Value)[] values) => new { Key = key, Params = values.ToDictionary(v => v.Name, v => v.Value) };
    private Task Reply(Guid requestId, object? body) => _connection.InvokeAsync("Response", requestId, JsonSerializer.Serialize(body));

    private async Task Hangup(Guid callId)
    {
        await Raise("CallHangup", new { CallId = callId, Duration = 0 });
        _picked.TrySetResult();
    }

    private async Task<JsonElement> Raise(string method, object body)
    {
        var result = await _connection.InvokeAsync<JsonElement>("InvokeService", method, JsonSerializer.Serialize(body));
        Log($"{method} {CallId} -> {result}");
        return result;
    }

    public async ValueTask DisposeAsync()
    {
        await _connection.DisposeAsync();
        _rsa.Dispose();
    }

    /// <summary>The door station's HTTP API address (e.g. http://127.0.0.1:12220); null plays none.</summary>
    public string? Address { get; set; }
    /// <summary>Its integration type as the hub numbers it (1 Bas-IP, 2 Akuvox), credentials and identity.</summary>
    public int Type { get; set; } = 2;
    public string Username { get; set; } = "admin";
    public string Password { get; set; } = "admin";
    public string Name { get; set; } = "Door station";
    public string Model { get; set; } = "X915";
    public string Serial { get; set; } = "DS0001";
    public string MACAddress { get; set; } = "02:00:00:00:00:01";
    public string FirmwareVersion { get; set; } = "1.0.0";
    /// <summary>Its settings as a search reports them (its Network.IP is its address's host).</summary>
    public Dictionary<string, string> Config { get; } = new() { ["Device.Timezone"] = "UTC" };
    /// <summary>How often each intercom was rebooted.</summary>
    public ConcurrentDictionary<int, int> Reboots { get; } = new();

    private void OnDeviceRequests()
    {
        _connection.On<Guid, JsonElement>("SearchIntercoms", (requestId, request) => Task.Run(() =>
        {
            var address = At(Text(request, "Address"));
            var own = At(Address);
            // IntercomSearchResult: 0 Success, 1 NoResponse, 2 InvalidAddress, 3 InvalidAuth.
            var result = address == null ? 2
                : !address.Authority.Equals(own?.Authority, StringComparison.OrdinalIgnoreCase) || request.GetProperty("Type").GetInt32() != Type ? 1
                : Text(request, "Username") != Username || Text(request, "Password") != Password ? 3 : 0;
            Log($"search at {Text(request, "Address")}: {result}");
            var found = result != 0 ? [] : new[] { new { Name, Model, Serial, MACAddress, FirmwareVersion, Features = 0,
                Config = new Dictionary<string, string>(Config) { ["Network.IP"] = own!.Host } } };
            return Reply(requestId, new { Result = result, Intercoms = found });
        }));
        _connection.On<int>("RebootIntercom", id =>
        {
            Reboots.AddOrUpdate(id, 1, (_, n) => n + 1);
            Log($"intercom {id} rebooting");
        });
        _connection.On<int>("FactoryResetIntercom", id =>
            Log(Intercoms.TryRemove(id, out _) ? $"intercom {id} reset to its factory settings" : $"intercom {id} reset: it had no config"));
    }

    private static Uri? At(string? address) =>
        address != null && Uri.TryCreate(address.Contains("://") ? address : "http://" + address, UriKind.Absolute, out var uri) ? uri : null;
}
