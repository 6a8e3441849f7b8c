/*
 * Fulfils the hex firmware update manager contract without doing any update work. Start raises one
 * UpdateStatus event at the erase-flash stage and reports Started, and every other call completes
 * at once without touching the panel session.
 */
using ProtectorNet.Controllers.LiveFirmwareUpdate;
using System;
using System.Threading.Tasks;

namespace ProtectorNet.Controllers.LiveFirmwareUpdate
{
    public class NullHexUpdateManager : IHexUpdateManager, IDisposable
    {
        public NullHexUpdateManager(IGen1PanelSession session)
        {
            Session = session;
        }

        public HexUpdateStep State { get; private set; }

        public IGen1PanelSession Session { get; }

        public event EventHandler<UpdateStatusEventArgs> UpdateStatus;

        public Task<FirmwareUpdateStatusCode> Start()
        {
            // Raised synchronously before the task is returned, and the null-conditional call
            // skips it when no handler is subscribed.
            UpdateStatus?.Invoke(this, new UpdateStatusEventArgs { Stage=HexUpdateStep.Erase_Flash});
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
        /// <summary>
        /// These return an already completed Task&lt;bool&gt; through the plain Task return type,
        /// so awaiting callers continue at once.
        /// </summary>
        Task IHexUpdateManager.AcceptSectorResult(ushort sectorNumber)
            => Task.FromResult(false);

        Task IHexUpdateManager.FailSectorResult(ushort sectorNumber, HexErrorCode errorCode)
            => Task.FromResult(false);

        Task IHexUpdateManager.AcceptRestartApp()
            => Task.FromResult(false);

        Task IHexUpdateManager.AcceptVerifyCRC(ushort crc)
            => Task.FromResult(false);

        Task IHexUpdateManager.AcceptEraseResult()
            => Task.FromResult(false);

        /// <summary>
        /// Holds nothing to release, and the session is not disposed here.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
