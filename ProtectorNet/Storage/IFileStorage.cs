/*
 * Where uploaded files (profile pictures, maps) are kept: on the local disk or in cloud storage,
 * one folder per tenant and upload type. The session overloads take the tenant from the session.
 */
using System;
using System.Threading.Tasks;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Storage.Models;

namespace ProtectorNet.Storage
{
    public interface IFileStorage
    {
        Task DeleteFileAsync(string filePath, IAdminSession session, UploadType uploadType, string id);
        Task DeleteFileAsync(string filePath, Guid tenantId, UploadType uploadType, string id);
        Task<string?> GetFilePathAsync(IAdminSession session, string id, UploadType uploadType, string filePath);
        Task<string?> GetFilePathAsync(Guid tenantId, string id, UploadType uploadType, string filePath);
        Task<string?> SaveFileAsync(byte[] imageBytes, IAdminSession session, string id, UploadType uploadType, string filePath);
        Task<string?> SaveFileAsync(byte[] imageBytes, Guid tenantId, string id, UploadType uploadType, string filePath);
        Task<string?> SaveFileAsync(byte[] file, IAdminSession session, string id, UploadType uploadType);
        /// <summary>
        /// The stored file at a path that GetFilePathAsync(Guid, ...) gave, or null when there is none.
        /// </summary>
        Task<BlobDto?> GetFileAsync(string filePath);
        Task<long?> GetProfilePictureTicksAsync(Guid tenantId, string userId, string fileName);
    }
}
