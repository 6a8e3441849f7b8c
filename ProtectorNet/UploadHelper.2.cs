/*
 * Decodes base64 data-URL uploads into sound bytes or images under a megabyte cap, saves images as
 * PNG files in a tenant's upload folder, and deletes uploaded files while ignoring any failure.
 */
using ProtectorNet.Config.Abstract;
using System;
using System.Drawing;
using System.IO;
using System.Net.Http;

namespace ProtectorNet {
    public static class UploadHelper {
        public static byte[] GetSound(string data, int maxSize) {
            // Decoding starts right after the first "base64," marker, whose seven characters are
            // skipped, so the data-URL header before it is dropped.
            var trimIndex = data.IndexOf("base64,", StringComparison.CurrentCultureIgnoreCase);
            var res = Convert.FromBase64String(data.Substring(trimIndex + 7));
            // The cap uses 1,000,000 bytes per megabyte and is checked after decoding; maxSize 2
            // allows at most 2,000,000 bytes.
            if (res.Length > 1000000 * maxSize)
                throw new InvalidOperationException($"Sound Exceeds {maxSize}MB");
            return res;
        }

        public static Image GetImage(string data, int maxSize) {
            var trimIndex = data.IndexOf("base64,", StringComparison.CurrentCultureIgnoreCase);
            var res = Convert.FromBase64String(data.Substring(trimIndex + 7));
            if (res.Length > 1000000 * maxSize)
                throw new InvalidOperationException($"Image Exceeds {maxSize}MB");
            // The stream is left open because the returned Image may still read from it.
            var imgStream = new MemoryStream(res, 0, res.Length);
            imgStream.Write(res, 0, res.Length);
            // The write leaves the position at the end, so it is reset before the image reads the
            // stream.
            imgStream.Position = 0;
            var image = Image.FromStream(imgStream, true);
            return image;
        }

        public static void DeleteUpload(Guid tenantId, IPathLocator pathLocator, int id, UploadType uploadType) {
            var baseUploadsPath = pathLocator.GetUploadPath(tenantId, uploadType);
            // Id-based deletes assume the id.png name that SaveImage writes.
            var pathString = Path.Combine(baseUploadsPath, id.ToString() + ".png");
            try {
                // Errors from the delete are swallowed, so the caller is not told whether a file
                // was removed.
                System.IO.File.Delete(pathString);
            } catch {
            }
        }

        public static void DeleteUpload(Guid tenantId, IPathLocator pathLocator, string file, UploadType uploadType) {
            var baseUploadsPath = pathLocator.GetUploadPath(tenantId, uploadType);

            var pathString = Path.Combine(baseUploadsPath, file);
            try {
                System.IO.File.Delete(pathString);
            } catch {
            }
        }

        public static void SaveImage(this Image image, Guid tenantId, IPathLocator pathLocator, string id,
            UploadType uploadType) {
            var baseUploadsPath = pathLocator.GetUploadPath(tenantId, uploadType);
            if (!Directory.Exists(baseUploadsPath))
                Directory.CreateDirectory(baseUploadsPath);
            var pathString = Path.Combine(baseUploadsPath, id + ".png");

            image.Save(pathString, System.Drawing.Imaging.ImageFormat.Png);
        }

    }
}
