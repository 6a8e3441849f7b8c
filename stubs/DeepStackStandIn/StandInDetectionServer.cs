/*
 * Stands in for a DeepStack object-detection server as the web server's camera analytics (024 DeepstackAnalytics) call
 * it: POST /v1/vision/detection with the picture as the multipart field "image". A detector is not rebuilt here: for a
 * PNG or JPEG picture it reads the size from the image header and answers one prediction of the label it was started
 * with, covering the whole picture at confidence 0.9 ({success, predictions: [{label, confidence, x_min, y_min, x_max,
 * y_max}]}); a request without a picture it can read gets 400 with success false. It counts the pictures it was sent.
 */
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Net.Http.Headers;

namespace ProtectorNet.Stubs.DeepStackStandIn
{
    public sealed class StandInDetectionServer : IDisposable
    {
        private readonly HttpListener _listener = new();
        private readonly string _label;
        private int _pictures;

        public string Address { get; }

        /// <summary>How many pictures were sent for detection.</summary>
        public int Pictures => _pictures;

        /// <summary>Port 0 takes a free port.</summary>
        public StandInDetectionServer(int port, string label)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            _label = label;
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
                catch (Exception) { context.Response.StatusCode = 500; }
                context.Response.Close();
            }
        }

        private async Task Answer(HttpListenerContext context)
        {
            var request = context.Request;
            if (request.Url!.AbsolutePath != "/v1/vision/detection" || request.HttpMethod != "POST" || request.ContentType == null)
            {
                Json(context, 404, new { success = false, error = "Not found" });
                return;
            }
            var size = (Width: 0, Height: 0);
            if (MediaTypeHeaderValue.TryParse(request.ContentType, out var type) && type.MediaType == "multipart/form-data")
            {
                var reader = new MultipartReader(HeaderUtilities.RemoveQuotes(type.Boundary).Value!, request.InputStream);
                for (var section = await reader.ReadNextSectionAsync(); section != null; section = await reader.ReadNextSectionAsync())
                    if (ContentDispositionHeaderValue.TryParse(section.ContentDisposition, out var disposition) && HeaderUtilities.RemoveQuotes(disposition.Name).Value == "image")
                    {
                        using var image = new MemoryStream();
                        await section.Body.CopyToAsync(image);
                        size = ImageSize(image.ToArray());
                    }
            }
            if (size.Width == 0)
            {
                Json(context, 400, new { success = false, error = "No valid image file was found" });
                return;
            }
            Interlocked.Increment(ref _pictures);
            Json(context, 200, new { success = true, predictions = new[] { new { label = _label, confidence = 0.9, x_min = 0, y_min = 0, x_max = size.Width, y_max = size.Height } } });
        }

        /// <summary>The width and height from a PNG's IHDR or a JPEG's first SOF segment; 0, 0 for anything else.</summary>
        private static (int Width, int Height) ImageSize(byte[] image)
        {
            if (image.Length >= 24 && image[0] == 0x89 && image[1] == (byte)'P' && image[2] == (byte)'N' && image[3] == (byte)'G')
                return (image[16] << 24 | image[17] << 16 | image[18] << 8 | image[19], image[20] << 24 | image[21] << 16 | image[22] << 8 | image[23]);
            for (var i = 2; image.Length > 3 && image[0] == 0xFF && image[1] == 0xD8 && i + 9 < image.Length; i += 2 + (image[i + 2] << 8 | image[i + 3]))
                if (image[i] == 0xFF && image[i + 1] is 0xC0 or 0xC1 or 0xC2)
                    return (image[i + 7] << 8 | image[i + 8], image[i + 5] << 8 | image[i + 6]);
            return (0, 0);
        }

        private static void Json(HttpListenerContext context, int status, object body)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(JsonSerializer.SerializeToUtf8Bytes(body));
        }

        public void Dispose() => _listener.Close();
    }
}
