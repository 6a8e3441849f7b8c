/*
 * Stands in for a hex firmware updater without writing anything. Start raises one UpdateStatus
 * event at the Erase_Flash stage and reports Started, while reset, cancel and every panel callback
 * finish at once and do nothing. State is never assigned here, so it keeps HexUpdateStep's default
 * value.
 */
using System;
using System.Threading.Tasks;

namespace ProtectorNet.Controllers.LiveFirmwareUpdate
{

    /// <summary>
    /// Firmware update manager that performs no update: it reports a start and ignores all further steps.
    /// </summary>
    public class NullHexUpdateManager : IHexUpdateManager, IDisposable
    {
        public NullHexUpdateManager(IGen1PanelSession session)
        {
            Session = session;
        }

        public event EventHandler<UpdateStatusEventArgs> UpdateStatus;

        public HexUpdateStep State { get; private set; }        

        public IGen1PanelSession Session { get; }        

        public Task<FirmwareUpdateStatusCode> Start()
        {
            // The null-conditional skips the event when nobody subscribed. Handlers run
            // synchronously, before the completed task is returned.
            UpdateStatus?.Invoke(this, new UpdateStatusEventArgs() { Stage = HexUpdateStep.Erase_Flash });
            return Task.FromResult(FirmwareUpdateStatusCode.Started);
        }

        public Task Reset()
        {
            return Task.CompletedTask;
        }

        public Task Cancel()
        {
            return Task.CompletedTask;
        }

        Task IHexUpdateManager.AcceptSectorResult(ushort sectorNumber)
        {
            // These explicit implementations are reachable only through IHexUpdateManager. Each
            // returns an already completed Task, so a caller that awaits it continues immediately.
            return Task.FromResult(false);
        }

        Task IHexUpdateManager.FailSectorResult(ushort sectorNumber, HexErrorCode errorCode)
        {
            return Task.FromResult(false);
        }

        Task IHexUpdateManager.AcceptRestartApp()
        {
            return Task.FromResult(false);
        }

        Task IHexUpdateManager.AcceptVerifyCRC(ushort crc)
        {
            return Task.FromResult(false);
        }

        Task IHexUpdateManager.AcceptEraseResult() 
        {
            return Task.FromResult(false);
        }

        public void Dispose()
        {
            
        }
    }
}
