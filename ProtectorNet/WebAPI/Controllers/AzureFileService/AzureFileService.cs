/*
 * Serves files from the injected file storage over an HTTP GET whose catch-all route segment is
 * the storage path. The handler fetches the file and answers 404 when storage returns null.
 * Otherwise it picks a Content-Type from the file extension and, for paths containing
 * "Notification", adds ETag handling so a repeat request can get 304. Any exception becomes a 500
 * whose body carries the exception message.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.ACE.Server;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Cameras.Common;
using ProtectorNet.CommonActors;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebServices;
using ProtectorNet.Db;
using ProtectorNet.DateHelpers;
using ProtectorNet.Controllers.Gen1;
using ProtectorNet.NCE;
using ProtectorNet.Storage;
using System.IO;

namespace ProtectorNet.WebAPI.Controllers.AzureFileService
{
    public class AzureFileService : SydeRo
    {
        private readonly IFileStorage _fileStorage;
        private readonly IDateString _dateString;
        private readonly ITimeProvider _timeProvider;

        public AzureFileService(IMultiTenantConfigurationManager multiTenantConfigurationManager,
            ITenantDatabaseLocator dbLocator,
            ILinkingManager linkingManager,
            IAdminActivityFactory adminActivityFactory,
            IPrivilegeCache privilegeCache,
            IDateString dateString,
            ITimeProvider timeProvider,
            IFileStorage fileStorage) :
            base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
        {
            _fileStorage = fileStorage;
            _dateString = dateString;
            _timeProvider = timeProvider;
        }

        /// <summary>
        /// The {*filePath} catch-all keeps slashes, so "/content/cloud/a/b/c.png" binds filePath to
        /// "a/b/c.png".
        /// </summary>
        [Microsoft.AspNetCore.Mvc.HttpGet("/content/cloud/{*filePath}")]
        public async Task<ActionResult> GetAzurePhoto([Microsoft.AspNetCore.Mvc.FromRoute] string filePath)
        {
            try
            {
                var fileStream = await _fileStorage.GetFileAsync(filePath);
                if (fileStream == null)
                {
                    return NotFound();
                }

                string contentType = "application/octet-stream";
                // Lower-casing makes the match case-insensitive, so "Photo.JPG" gives ".jpg" and
                // image/jpeg. An extension not listed leaves application/octet-stream.
                var fileExtension = Path.GetExtension(filePath).ToLower();
                if (fileExtension == ".jpg" || fileExtension == ".jpeg")
                {
                    contentType = "image/jpeg";
                }
                else if (fileExtension == ".png")
                {
                    contentType = "image/png";
                }
                else if (fileExtension == ".gif")
                {
                    contentType = "image/gif";
                }

                // This is a second, independent chain. An extension can equal only one of these
                // values, so its result never clashes with the image chain above.
                if (fileExtension == ".mp3")
                {
                    contentType = "audio/mpeg";
                }
                else if (fileExtension == ".wav")
                {
                    contentType = "audio/wav";
                }
                else if (fileExtension == ".ogg")
                {
                    contentType = "audio/ogg";
                }

                // Only paths whose text contains "Notification" get ETag revalidation, and the
                // match is case-sensitive. Other files are always sent in full without an ETag
                // header.
                if (filePath.Contains("Notification"))
                {
                    // Check if the client's ETag matches the file's ETag
                    var clientETag = Request.Headers["If-None-Match"].ToString();
                    // The header is compared as an exact string, so the client must echo the ETag
                    // value precisely, including any quotes, to get 304.
                    if (!string.IsNullOrEmpty(clientETag) && clientETag == fileStream.ETag)
                    {
                        return StatusCode(304); // Not Modified
                    }

                    Response.Headers.Add("ETag", fileStream.ETag);
                }

                // "inline" asks the browser to display the file rather than save it. The name sent
                // is the last path segment, e.g. "c.png".
                Response.Headers.Add("Content-Disposition", "inline; filename=" + Path.GetFileName(filePath));

                return File(fileStream.Content, contentType);

            }
            catch (Exception ex)
            {
                return StatusCode(StatusCodes.Status500InternalServerError, "Internal server error: " + ex.Message);
            }
        }
    }
}
