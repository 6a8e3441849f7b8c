/*
 * Disposable contract for a live hex firmware update of one panel session. Start begins it, and
 * the Accept and Fail calls feed in the panel's replies for each step. UpdateStatus raises
 * progress events while State tracks the current step.
 */
namespace ProtectorNet.Controllers.LiveFirmwareUpdate;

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
