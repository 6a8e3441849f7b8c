/*
 * Drives one session's firmware update through its steps and raises UpdateStatus events. Start
 * returns a status code, and the Accept and Fail methods take the panel's erase, per-sector, CRC
 * and restart results.
 */
namespace ProtectorNet.Controllers.LiveFirmwareUpdate
{
    public interface IHexUpdateManager : IDisposable
    {
        HexUpdateStep State { get; }

        IGen1PanelSession Session { get; }

        event EventHandler<UpdateStatusEventArgs> UpdateStatus;

        Task<FirmwareUpdateStatusCode> Start();

        Task Reset();

        Task Cancel();

        Task AcceptSectorResult(ushort sectorNumber);

        Task FailSectorResult(ushort sectorNumber, HexErrorCode errorCode);

        Task AcceptEraseResult();

        Task AcceptVerifyCRC(ushort crc);

        Task AcceptRestartApp();
    }
}
