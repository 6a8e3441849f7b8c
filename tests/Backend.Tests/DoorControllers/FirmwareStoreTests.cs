using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging.Abstractions;
using ProtectorNet.CommonActors;
using ProtectorNet.Config.Common;
using ProtectorNet.Controllers.Gen1;
using ProtectorNet.Controllers.Gen1.Firmware;
using Xunit;

namespace Backend.Tests.DoorControllers;

// Panel firmware comes from the firmware folder by the device type's file name, is cached, is read
// again once the file changes, and an operator's override names a file in that folder, never a path.
public class FirmwareStoreTests
{
    [Fact]
    public async Task Firmware_is_read_from_the_folder_and_again_after_it_changes()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        var store = new FirmwareStore(NullLogger<FirmwareStore>.Instance, new DebugPathLocator(), new HexFileManagerConfig { FirmwareFolder = folder });
        var name = FirmwareStore.GetFileName(FirmwareDeviceType.ODM, FirmwareFileFormat.PrBin);
        var path = Path.Combine(folder, name);
        File.WriteAllBytes(path, new byte[] { 1, 2, 3 });

        var first = await store.Get(FirmwareDeviceType.ODM, FirmwareFileFormat.PrBin);
        Assert.Equal(new byte[] { 1, 2, 3 }, first.Data);
        Assert.Same(first, await store.GetFile(name));

        File.WriteAllBytes(path, new byte[] { 4, 5, 6, 7 });
        File.SetLastWriteTimeUtc(path, first.LastWriteTimeUtc.AddMinutes(1));
        var second = await store.Get(FirmwareDeviceType.ODM, FirmwareFileFormat.PrBin);
        Assert.Equal(new byte[] { 4, 5, 6, 7 }, second.Data);
        Assert.NotEqual(first.Sha256, second.Sha256);

        await Assert.ThrowsAsync<FileNotFoundException>(() => store.GetFile("../" + name));
    }
}
