/*
 * Reprograms one panel's flash as a state machine in which Start and each reply from the panel
 * move it forward one step. Start loads and checks the image and sends the erase. The erase ack
 * sends the first sector, each sector ack sends the next, and the last ack asks the panel for its
 * CRC. A matching CRC sends the restart, and the restart ack closes the connection and resets
 * everything. Every entry point waits on one semaphore, which guards State, the hex manager's
 * sector pointer and the attempt counter. A CRC mismatch cancels and calls Start again until the
 * retry budget runs out.
 */
using Microsoft.Extensions.Logging;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Controllers.Gen1.Firmware;
using ProtectorNet.Db;
using ProtectorNet.Notifications;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using ProtectorNet.CommonActors;
using ProtectorNet.ByteTools;

namespace ProtectorNet.Controllers.LiveFirmwareUpdate
{
    /// <summary>
    /// Serves the single session passed to the constructor and keeps the loaded image and pass
    /// progress between the panel's replies.
    /// </summary>
    public sealed class PRSHexUpdateManager : IHexUpdateManager, IDisposable
    {
        private readonly FirmwareStore _firmwareStore;
        private readonly FirmwareOverrides _firmwareOverrides;
        private readonly NotificationFactory _notificationFactory;
        private readonly CommunicationServer _commServer;
        private readonly ILogger<PRSHexUpdateManager> _log;
        private readonly IPanelDataManager _dataManager;
        private readonly INotificationManager _notificationManager;
        private readonly IPanelStateManager _panelStateManager;

        /// <summary>
        /// A CRC mismatch is retried while the incremented count is at most this, so a panel gets a
        /// first pass plus three retries, and the fourth mismatch gives up.
        /// </summary>
        private const int MAX_ATTEMPTS_BEFORE_FAIL = 3;

        /// <summary>
        /// Counts CRC failures and survives Cancel, so retries share one budget. Only Reset or
        /// running out of retries clears it.
        /// </summary>
        private int attempts;
        /// <summary>
        /// Set when the erase command is sent and read only to log how long the panel took to
        /// acknowledge it.
        /// </summary>
        private DateTime _eraseSentUtc;
        /// <summary>
        /// Cleared at each erase, so it counts mismatched acknowledgements for the current pass
        /// only and is reported with the CRC request.
        /// </summary>
        private int _unexpectedSectorAcks;

        /// <summary>
        /// A single-count lock taken by every entry point. It is not reentrant, so code that holds
        /// it must never call Start, Cancel or Reset, because each of them takes it again.
        /// </summary>
        private readonly SemaphoreSlim seph = new SemaphoreSlim(1);
        /// <summary>
        /// Holds the parsed image, the next-sector pointer, the sent count and the expected CRC.
        /// Start loads it and the send paths advance it.
        /// </summary>
        private readonly PRSHexManager hexManager = new PRSHexManager();

        public event EventHandler<UpdateStatusEventArgs> UpdateStatus;

        public HexUpdateStep State { get; private set; }
        public IGen1PanelSession Session { get; }
        /// <summary>
        /// Maps State to a fraction from 0 to 1 for progress reports: fixed points for erase, CRC
        /// read and restart, and a linear band from 0.11 to 0.98 while sectors are sent.
        /// </summary>
        public double PercentComplete
        {
            get
            {
                if (State == HexUpdateStep.Idle) return 0.0;
                else if (State == HexUpdateStep.Erase_Flash) return 0.100;
                else if (State == HexUpdateStep.Read_CRC) return 0.99;
                else if (State == HexUpdateStep.Switch_App) return 1.0;
                else
                {
                    // Example: 50 of 200 sectors sent gives 0.11 + 0.87 × 0.25 = 0.3275, and all
                    // sectors sent gives 0.98, just under the 0.99 of the CRC step.
                    double percentPerSector = 0.87;
                    // Double division never throws, so with zero valid sectors this yields NaN or
                    // infinity rather than an exception.
                    double sectorPercentComplete = (double)hexManager.SentSectorCount / (double)hexManager.NumOfValidSector;
                    return 0.110 + (percentPerSector * sectorPercentComplete);
                }
            }
        }

        /// <summary>
        /// Only stores the collaborators; nothing is loaded or sent until Start runs.
        /// </summary>
        public PRSHexUpdateManager(ILogger<PRSHexUpdateManager> log, NotificationFactory notificationFactory, FirmwareStore firmwareStore, FirmwareOverrides firmwareOverrides, IPanelDataManager dataManager, INotificationManager notificationManager, IPanelStateManager panelStateManager, CommunicationServer commServer, IGen1PanelSession session)
        {
            this.Session = session;
            _notificationFactory = notificationFactory;
            _firmwareStore = firmwareStore;
            _firmwareOverrides = firmwareOverrides;
            _log = log;
            _notificationManager = notificationManager;
            _dataManager = dataManager;
            _panelStateManager = panelStateManager;
            _commServer = commServer;
        }

        public async System.Threading.Tasks.Task Reset()
        {
            // Fully abandoning the update: clear the attempt budget too. Cancel() alone keeps
            // the budget because it is also the bookkeeping step of the internal retry path.
            _log.LogDebug("Reset Firmware Update Called for Panel {0}", Session.MacAddress);
            attempts = 0;
            // Cancel waits on the semaphore, so Reset must be called without holding it.
            await ((IHexUpdateManager)this).Cancel();
        }

        /// <summary>
        /// Rewinds the sector pointer and returns to Idle without touching attempts. It sends
        /// nothing to the panel, so a transfer in progress is dropped only on this side.
        /// </summary>
        public async System.Threading.Tasks.Task Cancel()
        {
            _log.LogDebug("Cancel Firmware Update Called for Panel {0}", this.Session.MacAddress);

            await seph.WaitAsync();

            try
            {
                hexManager.ResetSectorPointer();
                State = HexUpdateStep.Idle;
                RaiseUpdateStatus();
            }
            finally
            {
                seph.Release();
            }
        }

        /// <summary>
        /// Runs for each sector acknowledgement. It checks the ack against the sector last sent,
        /// then sends the next sector, or asks for the CRC once the image is exhausted.
        /// </summary>
        async System.Threading.Tasks.Task IHexUpdateManager.AcceptSectorResult(ushort sectorNumber)
        {
            _log.LogDebug("Accept Sector Result Called for Panel {0}", this.Session.MacAddress);
            await seph.WaitAsync();
            try
            {
                // A sector ack outside the programming step is dropped so it cannot advance the
                // sector pointer or send flash data while idle, erasing or reading the CRC.
                if (State != HexUpdateStep.Program_Flash)
                {
                    _log.LogError("Accept Sector Result Recieved but current state is {0}. Ignoring", State);
                    return;
                }

                // SectorIndex still names the sector sent before this ack, because only
                // GetNextSector below advances it.
                bool sectorMatches = sectorNumber == hexManager.SectorIndex;
                if (!sectorMatches)
                {
                    // A result for a sector other than the one sent means the transfer
                    // is desynchronized. Keep going; the panel CRC check decides success,
                    // but record that it happened so a failed update can be diagnosed.
                    _unexpectedSectorAcks++;
                    // Only the first five mismatches of a pass are logged, so a badly
                    // desynchronized transfer cannot flood the log, while the counter keeps
                    // counting.
                    if (_unexpectedSectorAcks <= 5)
                        _log.LogWarning("Panel {MacAddress} acknowledged sector {AckedSector} while sector {SentSector} was outstanding",
                            Session.MacAddress, sectorNumber, hexManager.SectorIndex);
                }

                // Null means every valid sector has already been sent.
                byte[] sector = hexManager.GetNextSector();
                if (sector != null)
                {
                    // Read after GetNextSector so the command carries the index of the sector just
                    // fetched, which the next acknowledgement is compared against.
                    var sectorIndex = hexManager.SectorIndex;
                    _log.LogDebug("Sending Firmware Sector {1} to Panedl {0}", this.Session.MacAddress, hexManager.SectorIndex);
                    RaiseUpdateStatus();
                    await Session.Send(LiveFirmwareUpdateCommand.ProgramFlash(this.Session.PanelId, sector, sectorIndex), false);
                }
                else
                {
                    _log.LogDebug("No more sectors to send to Panel {0}. Verifying CRC", this.Session.MacAddress, hexManager.SectorIndex);
                    // Still inside the lock, which PlaceIntoCRCVerifyMode relies on instead of
                    // taking it itself.
                    await PlaceIntoCRCVerifyMode();
                }
            }
            finally
            {
                seph.Release();
            }
        }

        /// <summary>
        /// Only logs under the lock. State and the sector pointer stay unchanged, so the transfer
        /// moves on only when a later acknowledgement arrives, and the CRC check judges the result.
        /// </summary>
        async System.Threading.Tasks.Task IHexUpdateManager.FailSectorResult(ushort sectorNumber, HexErrorCode errorCode)
        {
            _log.LogDebug("Fail Sector Result Called for Panel {0}", this.Session.MacAddress);
            await seph.WaitAsync();
            try
            {
                _log.LogWarning("Panel {MacAddress} reported error {HexError} programming sector {Sector} ({State}); the update does not resend failed sectors",
                    this.Session.MacAddress, errorCode, sectorNumber, State);
            }
            finally
            {
                seph.Release();
            }
        }

        /// <summary>
        /// Last step after the restart command; the connection is closed while the lock is held.
        /// </summary>
        async System.Threading.Tasks.Task IHexUpdateManager.AcceptRestartApp()
        {
            _log.LogDebug("Accept Restart App Called for Panel {0}", this.Session.MacAddress);

            await seph.WaitAsync();
            try
            {
                await _commServer.CloseClientSocket(Session, PanelDisconnectionReason.ServiceRequested);
            }
            finally
            {
                seph.Release();
            }

            // Reset runs after the lock is released because the Cancel inside it waits on the same
            // non-reentrant semaphore and could never acquire it otherwise.
            await Reset();
        }

        /// <summary>
        /// Compares the panel's CRC with the one the hex manager computed. A match sends the
        /// restart; a mismatch counts an attempt and then either starts over from the erase or
        /// gives up at Idle.
        /// </summary>
        async System.Threading.Tasks.Task IHexUpdateManager.AcceptVerifyCRC(ushort crc)
        {
            _log.LogDebug("Accept Verify CRC Called for Panel {0}", this.Session.MacAddress);

            bool crcFailed = false;
            bool retry = false;

            await seph.WaitAsync();
            try
            {
                // Example: with attempts at 0, the first mismatch makes it 1 and retries. The
                // fourth mismatch makes it 4, which exceeds 3, so the update stops and attempts is
                // cleared.
                if (crc != hexManager.CRCResult)
                {
                    _log.LogError("Firmware update to Panel {MacAddress} failed CRC on attempt {Attempt}: panel reported 0x{PanelCrc:X4}, expected 0x{ExpectedCrc:X4} over sectors {StartSector}-{LastSector}. Restarting",
                        this.Session.MacAddress, attempts, crc, hexManager.CRCResult, hexManager.StartSector, hexManager.LastSector);
                    attempts++;
                    crcFailed = true;
                    retry = attempts <= MAX_ATTEMPTS_BEFORE_FAIL;
                    if (!retry)
                    {
                        _log.LogError("Firmware update to Panel {0} exceed max failure attempts ({1}). Canceling", this.Session.MacAddress, attempts);
                        // Cleared so that a later manual Start gets a full budget again.
                        attempts = 0;
                    }
                }
                else
                {
                    _log.LogInformation("Panel {MacAddress} firmware CRC verified (0x{PanelCrc:X4})",
                        this.Session.MacAddress, crc);
                    await PlaceIntoRestartAppMode();
                }
            }
            finally
            {
                seph.Release();
            }

            // Cancel and Start take the lock themselves, so the retry decision is carried out of
            // the locked block in these two flags.
            if (!crcFailed) return;

            // Cancel() resets the transfer and returns the updater to idle while keeping the
            // attempt budget. Start() returns before the transfer runs, so only whether the
            // retry could be started is observed here.
            await Cancel();

            if (retry)
            {
                // Start reloads the image and sends a fresh erase; its result code is only logged
                // here.
                FirmwareUpdateStatusCode result = await Start();
                if (result != FirmwareUpdateStatusCode.Started)
                    _log.LogError("Firmware update to Panel {0} could not restart after a failed CRC: {1}", this.Session.MacAddress, result);
            }
        }

        /// <summary>
        /// Moves from erase to programming by sending the first sector.
        /// </summary>
        async System.Threading.Tasks.Task IHexUpdateManager.AcceptEraseResult()
        {
            _log.LogDebug("Accept Erase Result Called for Panel {0}", this.Session.MacAddress);

            await seph.WaitAsync();

            try
            {
                // A stray erase ack outside the erase step is dropped so it cannot push an extra
                // sector into a transfer already under way.
                if (State != HexUpdateStep.Erase_Flash)
                {
                    _log.LogError("Accept Erase Recieved but current state is {0}. Ignoring", State);
                    return;
                }

                _log.LogInformation("Panel {MacAddress} acknowledged the flash erase after {EraseMs:N0} ms",
                    this.Session.MacAddress, (DateTime.UtcNow - _eraseSentUtc).TotalMilliseconds);

                await PlaceIntoSendMode();
            }
            finally
            {
                seph.Release();
            }
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Called with the lock held. It sets Read_CRC before raising status so listeners see 0.99,
        /// then asks the panel for a CRC over StartSector to LastSector, the same range logged with
        /// the expected value.
        /// </summary>
        private async System.Threading.Tasks.Task PlaceIntoCRCVerifyMode()
        {
            this.State = HexUpdateStep.Read_CRC;

            _log.LogInformation("Requesting CRC from panel {MacAddress} for sectors {StartSector}-{LastSector}: sent {SentSectors} of {ValidSectors} sectors, {UnexpectedAcks} unexpected sector acks, expected CRC 0x{ExpectedCrc:X4}",
                this.Session.MacAddress, hexManager.StartSector, hexManager.LastSector, hexManager.SentSectorCount,
                hexManager.NumOfValidSector, _unexpectedSectorAcks, hexManager.CRCResult);

            RaiseUpdateStatus();
            await Session.Send(LiveFirmwareUpdateCommand.ReadCRC(this.Session.PanelId, hexManager.StartSector, hexManager.LastSector), false);
        }

        /// <summary>
        /// Called from Start with the lock held. The timestamp and the cleared counter mark the
        /// start of a new pass, including each CRC retry.
        /// </summary>
        private async System.Threading.Tasks.Task PlaceIntoEraseMode()
        {
            this.State = HexUpdateStep.Erase_Flash;
            _eraseSentUtc = DateTime.UtcNow;
            _unexpectedSectorAcks = 0;

            _log.LogDebug("Sending Erase Flash Command to Panel {0}", this.Session.MacAddress);
            RaiseUpdateStatus();
            await Session.Send(LiveFirmwareUpdateCommand.EraseFlash(this.Session.PanelId), false);
        }

        /// <summary>
        /// Called from AcceptEraseResult with the lock held. It fetches the sector data and index
        /// the same way AcceptSectorResult does, so the first ack can be matched.
        /// </summary>
        private async System.Threading.Tasks.Task PlaceIntoSendMode()
        {
            this.State = HexUpdateStep.Program_Flash;

            byte[] sector = hexManager.GetNextSector();
            var sectorIndex = hexManager.SectorIndex;
            _log.LogDebug("Sending Firmware Sector {1} to Panel {0}", this.Session.MacAddress, hexManager.SectorIndex);

            RaiseUpdateStatus();
            await Session.Send(LiveFirmwareUpdateCommand.ProgramFlash(this.Session.PanelId, sector, sectorIndex), false);
        }

        /// <summary>
        /// Handlers run synchronously on the calling thread, usually while the lock is held, so a
        /// handler must not block waiting on Start, Cancel or Reset. Percent reflects State at the
        /// moment of the call.
        /// </summary>
        private void RaiseUpdateStatus(string message = "")
        {
            this.UpdateStatus?.Invoke(this, new UpdateStatusEventArgs() { Session = this.Session, Stage = this.State, Percent = this.PercentComplete });
        }

        /// <summary>
        /// Called with the lock held after a CRC match. The notification goes out only when both
        /// the site and the panel record are found, and the restart command is sent either way.
        /// </summary>
        private async System.Threading.Tasks.Task PlaceIntoRestartAppMode()
        {
            State = HexUpdateStep.Switch_App;
            _log.LogDebug("Sending App Restart Command to Panel {0}", this.Session.MacAddress);
            RaiseUpdateStatus();

            var site = await _dataManager.FindSite(Session.TenantId, Session.SiteId, false);
            HardwarePanel hPanel = await _dataManager.FindPanel(Session.TenantId, (int)Session.PanelId, false);

            if (site != null && hPanel != null)
            {
                // The last argument is true here and false in Start.
                await _notificationManager.SendNotifications(Session, hPanel,
                    _notificationFactory.PanelEventNotifications.CreatePanelFirmwareUpdateModeNotification(Session.TenantId, site, hPanel, hPanel.Name, true).Finalize());
            }

            await Session.Send(LiveFirmwareUpdateCommand.RestartApp(this.Session.PanelId), false);
        }

        /// <summary>
        /// Start the flashing process of the panel
        /// </summary>
        public async Task<FirmwareUpdateStatusCode> Start()
        {
            _log.LogDebug("Start Firmware Update Called for Panel {0}", this.Session.MacAddress);

            // The lock is held for the whole start, including the store read and the erase send,
            // so no panel reply is processed until the erase command is out.
            await seph.WaitAsync();
            try
            {
                // Starting while an update is still in flight restarts it from sector 0;
                // surface it as a warning rather than a debug note.
                if (this.State != HexUpdateStep.Idle)
                    _log.LogWarning("Start Firmware Update Called for Panel {0} but firmware updater already in state {1}; restarting the update", this.Session.MacAddress, this.State);

                // Image selection: a per-panel override wins, otherwise the store
                // image matching the panel's running firmware family is used.
                FirmwareTarget target = _firmwareOverrides.Resolve(this.Session.MacAddress, this.Session.FirmwareDeviceType, FirmwareFileFormat.Hex, null);
                // Any override error ends the start here. Only OtherFamily gets its own status
                // code; every other error maps to FirmwareOverrideInvalid.
                if (target.Error != FirmwareOverrideError.None)
                {
                    // The override is unusable and must never fall back to the model default.
                    _log.LogWarning("Refusing live firmware update for panel {MacAddress} (tenant {TenantId}): its firmware override '{Override}' cannot be used ({OverrideError}) for panel model {PanelModel}",
                        this.Session.MacAddress, this.Session.TenantId, target.Override, target.Error, this.Session.PanelModel);
                    return target.Error == FirmwareOverrideError.OtherFamily
                        ? FirmwareUpdateStatusCode.FirmwareTypeMismatch
                        : FirmwareUpdateStatusCode.InvalidFirmwareFile;
                }

                FirmwareDeviceType targetType = target.Type;
                FirmwareDeviceType currentType = Session.Version.TypeOfDevice;
                // The running-type check applies only without an override, so an override may send
                // an image of a different type than the panel runs.
                if (!target.IsOverridden && currentType != targetType)
                {
                    _log.LogWarning("Refusing live firmware update for panel {MacAddress} (tenant {TenantId}): it is running {RunningType} firmware but its panel model {PanelModel} takes {TargetType}",
                        this.Session.MacAddress, this.Session.TenantId, currentType, this.Session.PanelModel, targetType);
                    return FirmwareUpdateStatusCode.FirmwareTypeMismatch;
                }

                try
                {
                    FirmwareImage firmware;
                    // A file name on the resolved target takes priority; otherwise the store's
                    // image for the target type is used.
                    if (target.FileName != null)
                        firmware = await _firmwareStore.GetFile(target.FileName);
                    else
                        firmware = await _firmwareStore.Get(targetType, FirmwareFileFormat.Hex);

                    if (target.IsOverridden)
                        _log.LogWarning("Firmware override for panel {MacAddress} (tenant {TenantId}): sending '{Override}' instead of the {PanelModel} model's firmware; panel is running {RunningType}. Image {Path}, SHA-256 {Sha256}",
                            this.Session.MacAddress, this.Session.TenantId, target.Override, Session.PanelModel, currentType, firmware.FullPath, firmware.Sha256);
                    else
                        _log.LogInformation("Live firmware update for panel {MacAddress} (tenant {TenantId}) using {TargetType} image {Path}, SHA-256 {Sha256}",
                            this.Session.MacAddress, this.Session.TenantId, targetType, firmware.FullPath, firmware.Sha256);

                    // A parse failure is reported through HexLoadedFlag and HexLastErrorCode,
                    // which are checked before anything is sent to the panel.
                    hexManager.Initialize(firmware.Data);
                    if (!hexManager.HexLoadedFlag)
                    {
                        _log.LogError("Refusing live firmware update for panel {MacAddress} (tenant {TenantId}): {Path} (SHA-256 {Sha256}) is not a valid PRS image ({HexError})",
                            this.Session.MacAddress, this.Session.TenantId, firmware.FullPath, firmware.Sha256, hexManager.HexLastErrorCode);
                        return FirmwareUpdateStatusCode.InvalidFirmwareFile;
                    }
                }
                catch (FileNotFoundException e)
                {
                    _log.LogError(e, e.Message);
                    // A missing image gets its own code. The general catch below turns any other
                    // load or parse exception into GenericError.
                    return FirmwareUpdateStatusCode.FileNotFound;
                }
                catch (Exception e)
                {
                    _log.LogError(e, e.Message);
                    return FirmwareUpdateStatusCode.GenericError;
                }


                // These lookups and the erase send sit outside the inner try, so their exceptions
                // leave Start to the caller after the finally releases the lock.
                var site = await _dataManager.FindSite(Session.TenantId, Session.SiteId, false);
                HardwarePanel hPanel = await _dataManager.FindPanel(Session.TenantId, (int)Session.PanelId, false);

                if (site != null && hPanel != null)
                {
                    await _notificationManager.SendNotifications(Session, hPanel,
                        _notificationFactory.PanelEventNotifications.CreatePanelFirmwareUpdateModeNotification(Session.TenantId, site, hPanel, hPanel.Name, false).Finalize());
                }

                // Sets Erase_Flash and sends the erase; the panel's replies drive the remaining
                // steps.
                await PlaceIntoEraseMode();
                // Started means only that the erase command was sent, not that flashing succeeded.
                return FirmwareUpdateStatusCode.Started;
            }
            finally
            {
                seph.Release();
            }
        }
    }
}
