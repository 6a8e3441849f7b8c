using System.Net;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Storage;
using Backend.Tests.WebServer;

namespace Backend.Tests.Storage
{
    /// <summary>
    /// The file storage as the web server registers it (the local disk, with no cloud connection
    /// string set) keeps an upload where the path locator says, /content/cloud serves it, and a
    /// delete removes it.
    /// </summary>
    // The web server's start loads the status metadata cache, which loads once per process.
    [Collection("Status metadata")]
    public class FileStorageTests
    {
        [Fact]
        public async Task AnUploadIsServedThroughContentCloudUntilItIsDeleted()
        {
            using var server = new TestWebServer();
            using var client = server.CreateClient();
            var storage = server.Services.GetRequiredService<IFileStorage>();
            var pathLocator = server.Services.GetRequiredService<IPathLocator>();
            var name = Guid.NewGuid().ToString("N") + ".png";
            var image = new byte[] { 0x89, 0x50, 0x4E, 0x47, 1, 2, 3 };

            await storage.SaveFileAsync(image, Guid.Empty, "1", UploadType.Map, name);
            var onDisk = Path.Combine(pathLocator.GetUploadPath(Guid.Empty, UploadType.Map), name);
            Assert.Equal(image, await File.ReadAllBytesAsync(onDisk));

            var response = await client.GetAsync("/content/cloud/Maps/" + name);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal("image/png", response.Content.Headers.ContentType?.MediaType);
            Assert.Equal(image, await response.Content.ReadAsByteArrayAsync());

            await storage.DeleteFileAsync(name, Guid.Empty, UploadType.Map, name);
            Assert.False(File.Exists(onDisk));
            Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("/content/cloud/Maps/" + name)).StatusCode);
        }

        [Fact]
        public async Task NoFileOutsideTheUploadFolderIsHandedOut()
        {
            using var server = new TestWebServer();
            var storage = server.Services.GetRequiredService<IFileStorage>();
            var outside = Path.GetTempFileName();
            try
            {
                Assert.Null(await storage.GetFileAsync(outside));
            }
            finally
            {
                File.Delete(outside);
            }
        }
    }
}
