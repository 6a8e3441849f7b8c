/*
 * GetEntry's Task itself is nullable, so callers must check the task before awaiting it and then
 * check the HexFile result.
 */
using ProtectorNet.CommonActors;

namespace ProtectorNet.UDPFirmwareUpdater.Hex
{
    public interface IHexFileManager
    {
        Task<HexFile?>? GetEntry(FirmwareDeviceType hexFile);

        void OverrideSelection(String fileName);
    }
}
