/*
 * Stands in for the Schlage ENGAGE cloud account that the web server's EngageCloudService (085) calls, written
 * from its calls; it keeps one operator account (Basic authorization "email:password", anything else gets 401)
 * and the sites and devices it is sent:
 *   POST   /sites                          {SiteName, Base64Key}: registers a site, answers its reference as text
 *   GET    /sites                          {Results: [{SiteReference, Name, IsEngageManaged}]}
 *   PUT    /sites/REF                      {Name}: renames the site
 *   DELETE /sites/REF                      deletes the site with its devices
 *   GET    /sites/REF/devices              the site's devices [{DeviceReference, FriendlyName, DeviceType, SerialNumberShort,
 *                                          SerialNumberLong, TimeStamp}]
 *   POST   /sites/REF/devices              {FriendlyName, DeviceType ("gwe" for a gateway), SerialNumberShort, SerialNumberLong}:
 *                                          commissions a device into the site as the vendor's phone app does; answers it
 *   PUT    /sites/REF/devices/DEVREF       {FriendlyName, Timestamp}: renames the device, answers it with a new timestamp
 *   DELETE /sites/REF/devices/DEVREF       removes the device
 *   GET    /sites/REF/operators, POST /sites/REF/operators {Email, Role}: the site's operators
 *   GET    /firmware/TYPE                  the firmware releases it knows for a device type (none)
 */
using System.Collections.Concurrent;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace ProtectorNet.Stubs.EngageCloudStandIn
{
    public sealed class StandInEngageCloud : IDisposable
    {
        public sealed class Device
        {
            public string DeviceReference { get; set; }
            public string FriendlyName { get; set; }
            public string DeviceType { get; set; }
            public string SerialNumberShort { get; set; }
            public string SerialNumberLong { get; set; }
            public string TimeStamp { get; set; }
        }

        public sealed class Operator
        {
            public string UserName { get; set; }
            public string Role { get; set; }
            public long OperatorId { get; set; }
        }

        public sealed class Site
        {
            public string SiteReference { get; set; }
            public string Name { get; set; }
            public bool IsEngageManaged { get; set; }
            internal string Base64Key;
            internal readonly List<Device> Devices = new();
            internal readonly List<Operator> Operators = new();
        }

        private static readonly JsonSerializerOptions Json = new() { PropertyNameCaseInsensitive = true };
        private readonly HttpListener _listener = new();
        private readonly ConcurrentDictionary<string, Site> _sites = new();
        private readonly string _authorization;
        private readonly TextWriter _log;
        private int _next;

        public string Address { get; }
        public IReadOnlyCollection<Site> Sites => _sites.Values.ToArray();

        public StandInEngageCloud(int port, string email, string password, TextWriter log = null)
        {
            _authorization = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes($"{email}:{password}"));
            _log = log ?? TextWriter.Null;
            Address = $"http://127.0.0.1:{port}";
            _listener.Prefixes.Add(Address + "/");
            _listener.Start();
            _ = Task.Run(Serve);
        }

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await _listener.GetContextAsync(); }
                catch (Exception) { return; }
                try { await Answer(context); }
                catch (Exception e)
                {
                    _log.WriteLine($"! {e.Message}");
                    context.Response.StatusCode = 400;
                }
                context.Response.Close();
            }
        }

        private async Task Answer(HttpListenerContext context)
        {
            var request = context.Request;
            var path = request.Url!.AbsolutePath.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
            _log.WriteLine($"{request.HttpMethod} {request.Url.AbsolutePath}");
            if (request.Headers["Authorization"] != _authorization)
            {
                await Write(context, 401, "unknown operator or wrong password");
                return;
            }
            var body = request.HasEntityBody ? await new StreamReader(request.InputStream).ReadToEndAsync() : null;
            Site site = path.Length >= 2 && path[0] == "sites" ? _sites.GetValueOrDefault(path[1]) : null;
            if (path.Length >= 2 && path[0] == "sites" && site == null)
            {
                await Write(context, 404, $"no site {path[1]}");
                return;
            }
            switch (request.HttpMethod, path.Length, path.Length > 2 ? path[2] : null)
            {
                case ("POST", 1, _) when path[0] == "sites":
                    var register = JsonNode.Parse(body)!;
                    var added = new Site { SiteReference = $"site{Interlocked.Increment(ref _next):D4}", Name = (string)register["SiteName"], Base64Key = (string)register["Base64Key"] };
                    _sites[added.SiteReference] = added;
                    await Write(context, 201, added.SiteReference);
                    return;
                case ("GET", 1, _) when path[0] == "sites":
                    await WriteJson(context, new { Results = Sites });
                    return;
                case ("PUT", 2, _):
                    site.Name = (string)JsonNode.Parse(body)!["Name"];
                    await Write(context, 200, site.SiteReference);
                    return;
                case ("DELETE", 2, _):
                    _sites.TryRemove(site.SiteReference, out _);
                    await Write(context, 200, site.SiteReference);
                    return;
                case ("GET", 3, "devices"):
                    List<Device> devices;
                    lock (site.Devices) devices = site.Devices.ToList();
                    await WriteJson(context, devices);
                    return;
                case ("POST", 3, "devices"):
                    var device = JsonSerializer.Deserialize<Device>(body, Json)!;
                    device.DeviceReference = $"dev{Interlocked.Increment(ref _next):D4}";
                    device.TimeStamp = DateTime.UtcNow.ToString("o");
                    lock (site.Devices) site.Devices.Add(device);
                    await WriteJson(context, device, 201);
                    return;
                case ("PUT" or "DELETE", 4, "devices"):
                    Device found;
                    lock (site.Devices) found = site.Devices.FirstOrDefault(e => e.DeviceReference == path[3]);
                    if (found == null)
                    {
                        await Write(context, 404, $"no device {path[3]}");
                        return;
                    }
                    if (request.HttpMethod == "DELETE")
                    {
                        lock (site.Devices) site.Devices.Remove(found);
                        await Write(context, 200, found.DeviceReference);
                        return;
                    }
                    found.FriendlyName = (string)JsonNode.Parse(body)!["FriendlyName"];
                    found.TimeStamp = DateTime.UtcNow.ToString("o");
                    await WriteJson(context, new { found.DeviceReference, found.FriendlyName, found.DeviceType, found.SerialNumberShort, found.SerialNumberLong, Timestamp = found.TimeStamp });
                    return;
                case ("GET", 3, "operators"):
                    await WriteJson(context, site.Operators);
                    return;
                case ("POST", 3, "operators"):
                    var invite = JsonNode.Parse(body)!;
                    site.Operators.Add(new Operator { UserName = (string)invite["Email"], Role = (string)invite["Role"], OperatorId = Interlocked.Increment(ref _next) });
                    await Write(context, 201, (string)invite["Email"]);
                    return;
                case ("GET", 2, _) when path[0] == "firmware":
                    await WriteJson(context, Array.Empty<object>());
                    return;
            }
            await Write(context, 404, $"no such resource {request.Url.AbsolutePath}");
        }

        private static Task WriteJson(HttpListenerContext context, object value, int status = 200)
        {
            context.Response.ContentType = "application/json";
            return Write(context, status, JsonSerializer.Serialize(value));
        }

        private static async Task Write(HttpListenerContext context, int status, string text)
        {
            context.Response.StatusCode = status;
            var bytes = Encoding.UTF8.GetBytes(text);
            await context.Response.OutputStream.WriteAsync(bytes);
        }

        public void Dispose() => _listener.Close();
    }
}
