/*
 * Resolves hex firmware files, either the entry for a device type or a named file.
 * OverrideSelection takes a file name to change which file is selected.
 */
using System.Collections.Concurrent;
using ProtectorNet.CommonActors;

namespace ProtectorNet.UDPFirmwareUpdater.Hex;

public interface IHexFileManager
{
    Task<HexFile> GetEntry(FirmwareDeviceType hexFile);
    Task<HexFile> GetFile(string fileName, FirmwareDeviceType fileType);
    void OverrideSelection(string fileName);
}
