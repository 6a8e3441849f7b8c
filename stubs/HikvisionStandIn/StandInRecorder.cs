/*
 * Stands in for a Hikvision NVR as the web server's Hikvision syncronizer and actions (084) call it:
 * ISAPI over HTTP with Digest authentication (MD5, qop=auth). It keeps the IP cameras it was given
 * as proxied input channels 1..n and answers
 *   GET /ISAPI/ContentMgmt/InputProxy/channels           the channel list
 *   GET /ISAPI/ContentMgmt/InputProxy/channels/status    every channel online
 *   GET /ISAPI/ContentMgmt/PTZCtrlProxy/channels/N/...   a ResponseStatus: these channels have no PTZ
 *   GET /ISAPI/Streaming/channels/(100*N+1)/picture      a PNG snapshot of channel N's main stream (a solid colour of its own)
 * A request without valid credentials gets 401 and a fresh Digest challenge.
 */
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;

namespace ProtectorNet.Stubs.HikvisionStandIn
{
    public sealed class StandInRecorder : IDisposable
    {
        private const string Realm = "HikvisionStandIn";
        private readonly HttpListener _listener = new();
        private readonly string _user;
        private readonly string _password;
        private readonly string[] _cameras;

        public string Address { get; }

        /// <summary>Port 0 takes a free port.</summary>
        public StandInRecorder(int port, string user, string password, params string[] cameras)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            _user = user;
            _password = password;
            _cameras = cameras;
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
                try { Answer(context); }
                catch (Exception) { context.Response.StatusCode = 500; }
                context.Response.Close();
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            if (!Authorized(request.Headers["Authorization"], request.HttpMethod))
            {
                var nonce = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
                context.Response.StatusCode = 401;
                context.Response.AddHeader("WWW-Authenticate", $"Digest realm=\"{Realm}\", qop=\"auth\", nonce=\"{nonce}\", algorithm=MD5");
                return;
            }

            var path = request.Url!.AbsolutePath.TrimEnd('/');
            if (path == "/ISAPI/ContentMgmt/InputProxy/channels")
                Xml(context, 200, "<InputProxyChannelList>" + string.Concat(_cameras.Select((name, i) =>
                    $"<InputProxyChannel><id>{i + 1}</id><name>{WebUtility.HtmlEncode(name)}</name><sourceInputPortDescriptor>" +
                    $"<proxyProtocol>HIKVISION</proxyProtocol><addressingFormatType>ipaddress</addressingFormatType><ipAddress>192.0.2.{i + 1}</ipAddress>" +
                    $"<managePortNo>8000</managePortNo><srcInputPort>1</srcInputPort><userName>admin</userName><model>DS-2CD-STANDIN</model>" +
                    $"<serialNumber>STANDIN{i + 1:D4}</serialNumber><firmwareVersion>V5.0.0</firmwareVersion></sourceInputPortDescriptor></InputProxyChannel>")) +
                    "</InputProxyChannelList>");
            else if (path == "/ISAPI/ContentMgmt/InputProxy/channels/status")
                Xml(context, 200, "<InputProxyChannelStatusList>" + string.Concat(_cameras.Select((_, i) =>
                    $"<InputProxyChannelStatus><id>{i + 1}</id><online>true</online></InputProxyChannelStatus>")) + "</InputProxyChannelStatusList>");
            else if (path.StartsWith("/ISAPI/Streaming/channels/") && path.EndsWith("/picture")
                && int.TryParse(path.Split('/')[4], out var stream) && stream % 100 == 1 && stream / 100 is var channel && channel >= 1 && channel <= _cameras.Length)
            {
                // A real recorder returns a JPEG snapshot from the camera. Here the body is a
                // 16x16 PNG whose colour depends only on the channel number: channel 1 gives RGB
                // 70, 205, 128, and channel 2 gives 140, 155, 128.
                var png = Png(16, 16, (byte)(channel * 70), (byte)(255 - channel * 50), 128);
                context.Response.ContentType = "image/jpeg";
                context.Response.OutputStream.Write(png);
            }
            else
                Xml(context, 404, "<ResponseStatus><statusCode>4</statusCode><statusString>Invalid Operation</statusString><subStatusCode>notSupport</subStatusCode></ResponseStatus>");
        }

        private static void Xml(HttpListenerContext context, int status, string body)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/xml";
            context.Response.OutputStream.Write(Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + body));
        }

        /// <summary>RFC 7616 Digest with MD5 and qop=auth (or the older form without qop).</summary>
        private bool Authorized(string? header, string method)
        {
            if (header == null || !header.StartsWith("Digest ", StringComparison.OrdinalIgnoreCase))
                return false;
            var fields = header[7..].Split(',').Select(e => e.Trim().Split('=', 2)).Where(e => e.Length == 2)
                .ToDictionary(e => e[0].ToLowerInvariant(), e => e[1].Trim('"'));
            // Only the username, uri, nonce and response fields are required, and the nonce is
            // never compared with one that Answer issued, so any nonce passes; a real recorder
            // rejects nonces it did not hand out.
            if (!fields.TryGetValue("username", out var user) || user != _user || !fields.TryGetValue("uri", out var uri)
                || !fields.TryGetValue("nonce", out var nonce) || !fields.TryGetValue("response", out var response))
                return false;
            var ha1 = Md5($"{_user}:{Realm}:{_password}");
            var ha2 = Md5($"{method}:{uri}");
            var expected = fields.TryGetValue("qop", out var qop)
                ? Md5($"{ha1}:{nonce}:{fields.GetValueOrDefault("nc")}:{fields.GetValueOrDefault("cnonce")}:{qop}:{ha2}")
                : Md5($"{ha1}:{nonce}:{ha2}");
            return string.Equals(expected, response, StringComparison.OrdinalIgnoreCase);
        }

        private static string Md5(string text) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();

        /// <summary>A width x height PNG of one RGB colour.</summary>
        public static byte[] Png(int width, int height, byte r, byte g, byte b)
        {
            var raw = new MemoryStream();
            for (var y = 0; y < height; y++)
            {
                raw.WriteByte(0);
                for (var x = 0; x < width; x++) { raw.WriteByte(r); raw.WriteByte(g); raw.WriteByte(b); }
            }
            var packed = new MemoryStream();
            using (var z = new ZLibStream(packed, CompressionLevel.Optimal, true))
                z.Write(raw.ToArray());

            var png = new MemoryStream();
            png.Write([0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A]);
            var header = new byte[13];
            WriteBigEndian(header, 0, width);
            WriteBigEndian(header, 4, height);
            header[8] = 8; header[9] = 2;
            Chunk(png, "IHDR", header);
            Chunk(png, "IDAT", packed.ToArray());
            Chunk(png, "IEND", []);
            return png.ToArray();
        }

        private static void Chunk(Stream png, string type, byte[] data)
        {
            var head = new byte[4];
            WriteBigEndian(head, 0, data.Length);
            png.Write(head);
            var body = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            png.Write(body);
            WriteBigEndian(head, 0, (int)Crc32(body));
            png.Write(head);
        }

        private static void WriteBigEndian(byte[] buffer, int offset, int value)
        {
            buffer[offset] = (byte)(value >> 24); buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8); buffer[offset + 3] = (byte)value;
        }

        private static uint Crc32(byte[] data)
        {
            var crc = 0xFFFFFFFFu;
            foreach (var d in data)
            {
                crc ^= d;
                for (var k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
            }
            return ~crc;
        }

        public void Dispose() => _listener.Close();
    }
}
