/*
 * Keeps the photo badge images of a tenant in its card template upload folder: an image is stored
 * as {id}.png and served by GET /api/PhotoBadge/Image/{hash}, the source its template elements
 * and PhotoBadgeImage.Src point at; the SHA-1 of the uploaded bytes finds a repeated upload.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace ProtectorNet.WebAPI.Controllers.PhotoBadgeService
{
    public class PBImageHelper
    {
        /// <summary>
        /// The SHA-1 of the bytes as 40 lower-case hex digits.
        /// </summary>
        public string GetHashSHA1(byte[] bytes) => Convert.ToHexString(SHA1.HashData(bytes)).ToLowerInvariant();

        /// <summary>
        /// Decodes the image, writes it as PNG to {folder}/{id}.png and returns its source path.
        /// A file that is no image throws.
        /// </summary>
        public string StoreImage(byte[] bytes, Guid tenantId, int id, string hash, string folder)
        {
            Directory.CreateDirectory(folder);
            using var image = UploadHelper.DecodeImage(bytes);
            File.WriteAllBytes(Path.Combine(folder, id + ".png"), UploadHelper.EncodePng(image));
            return "/api/PhotoBadge/Image/" + hash;
        }

        /// <summary>
        /// Removes {id}.png and the {id}_resize.png that ResizeImage made from it, where they exist.
        /// </summary>
        public void DeleteImage(int id, Guid tenantId, string folder)
        {
            File.Delete(Path.Combine(folder, id + ".png"));
            File.Delete(Path.Combine(folder, id + "_resize.png"));
        }
    }
}
