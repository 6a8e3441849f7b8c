/*
 * The blob container behind the cloud file storage: uploads, downloads, deletes, existence checks
 * and prefix listings by blob name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using ProtectorNet.Storage.Models;

namespace ProtectorNet.Storage
{
    public interface ICloudStorageService
    {
        Task<List<string>> CheckMapPhotosAsync(string fileName, int mapId);
        Task<List<Dictionary<string, string>>> CheckUserProfilePhotoAsync(string fileName, int userId);
        Task<bool> DeletePhotoAsync(string fileName);
        Task<string> UploadFileAsync(string fileName, Stream photoStream);
        Task<BlobDto> DownloadFileAsync(string fileName);
        Task<Dictionary<string, DateTimeOffset>> ListBlobsAsync(string prefix);
        Task<string> CheckFileExistAsync(string fileName);
    }
}
