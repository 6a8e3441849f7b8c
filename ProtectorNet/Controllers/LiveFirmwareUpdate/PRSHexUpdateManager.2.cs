/*
 * Drives a live firmware update of one panel session as a state machine. Start loads the image,
 * either from a process-wide cache or from the web server's firmware folder, hands it to a
 * PRSHexManager and sends an erase command. Each later step runs when the panel's reply arrives
 * through an IHexUpdateManager method: erase, program flash one sector per acknowledgement, read
 * the CRC, then restart the app. A CRC mismatch returns to Idle and calls Start again, up to a
 * retry limit. A per-instance semaphore serialises Start, Cancel and the reply handlers, and each
 * state change raises UpdateStatus with a percentage derived from the state.
 */
using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;
using ProtectorNet.CommonActors;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Notifications;

namespace ProtectorNet.Controllers.LiveFirmwareUpdate;

/// <summary>
/// What is the recommended way of doing something?
/// 
/// Recommended Way:
/// 1. Call 'Start' to start the sequence and progress between states
/// 2. Handle events 
/// </summary>
public sealed class PRSHexUpdateManager : IHexUpdateManager, IDisposable
{
    /// <summary>
    /// Static, so one image per device type is shared by every manager instance in the process and
    /// is read from disk once at most per type.
    /// </summary>
    private readonly static ConcurrentDictionary<FirmwareDeviceType, byte[]> cachedFirmware
        = new ConcurrentDictionary<FirmwareDeviceType, byte[]>();
    /// <summary>
    /// Static lock around file reads, so concurrent managers for different panels open the firmware
    /// file one at a time.
    /// </summary>
    private readonly static SemaphoreSlim fileSeph = new SemaphoreSlim(1);

    private readonly ILogger<PRSHexUpdateManager> _log;
    private readonly IPanelDataManager _dataManager;
    private readonly INotificationManager _notificationManager;
    private readonly NotificationFactory _notificationFactory;
    private readonly IPathLocator _pathLocator;
    private readonly IPanelStateManager _panelStateManager;
    private readonly CommunicationServer _commServer;
    /// <summary>
    /// GetFullPathToFirmwareFile picks between this name and the OSDP one below, depending on
    /// whether the session's panel model supports OSDP.
    /// </summary>
    private readonly string FIRMWARE_FILE_NAME = "35ade8b5-9027-4cbb-b2d7.hex";
    private readonly string OSDP_FIRMWARE_FILE_NAME = "1aa07b46-1a10-4f52-9994.hex";
    private readonly PRSHexManager hexManager = new PRSHexManager();
    /// <summary>
    /// Per-instance lock held by Start, Cancel and every reply handler, so State and the hex
    /// manager's sector pointer are changed by one caller at a time; it is not reentrant.
    /// </summary>
    private readonly SemaphoreSlim seph = new SemaphoreSlim(1);
    private const int MAX_ATTEMPTS_BEFORE_FAIL = 3;
    /// <summary>
    /// Counts CRC failures across restarts of the sequence; only Reset, AcceptRestartApp and the
    /// give-up branch of AcceptVerifyCRC set it back to zero.
    /// </summary>
    private int attempts = 0;
    public event EventHandler<UpdateStatusEventArgs> UpdateStatus;
    public HexUpdateStep State { get; private set; }
    public IGen1PanelSession Session { get; }
    /// <summary>
    /// Fixed values mark the bounding states, and programming maps linearly into 0.11 to 0.98. For
    /// example, 40 of 100 sectors sent gives 0.11 + 0.87 × 0.4 = 0.458.
    /// </summary>
    public double PercentComplete 
    { 
        get
        {
            if (this.State == HexUpdateStep.Idle)
            {
                return 0;
            }
            else if (this.State == HexUpdateStep.Erase_Flash)
            {
                return 0.1;
            }
            else if (this.State == HexUpdateStep.Read_CRC)
            {
                return 0.99;
            }
            else if (this.State == HexUpdateStep.Switch_App)
            {
                return 1;
            }
            else
            {
                // Map between 11-99.
                var multiplier = 0.87;
                var percentage = (double)hexManager.SentSectorCount / (double)hexManager.NumOfValidSector;
                return 0.11 + (multiplier * percentage);
            }
        }
    }

    public PRSHexUpdateManager(ILogger<PRSHexUpdateManager> log, 
        NotificationFactory notificationFactory, 
        IPathLocator pathLocator, 
        IPanelDataManager dataManager,
        INotificationManager notificationManager,
        IPanelStateManager panelStateManager,
        CommunicationServer commServer,
        IGen1PanelSession session)
    {
        this.Session = session;
        this._notificationFactory = notificationFactory;
        this._pathLocator = pathLocator;
        this._log = log;
        this._notificationManager = notificationManager;
        this._dataManager = dataManager;
        this._panelStateManager = panelStateManager;
        this._commServer = commServer;
    }

    /// <summary>
    /// Entry point of the update sequence; also re-entered from AcceptVerifyCRC after a CRC
    /// mismatch. Returns Started once the erase command is sent, and the rest of the sequence is
    /// driven by the panel's replies. While a sequence runs it returns Started and does nothing.
    /// </summary>
    public async Task<FirmwareUpdateStatusCode> Start()
    {
        this._log.LogDebug("Start Firmware Update Called for Panel {0}", Session.MacAddress);
        
        // Held through loading, notification and the erase send, so a panel reply that arrives
        // early waits until State is Erase_Flash; the finally releases it even when an exception
        // escapes.
        await this.seph.WaitAsync().ConfigureAwait(false);

        try
        {
            // When a sequence is already running, the call is logged and ignored so the running
            // sequence carries on undisturbed.
            if (this.State != HexUpdateStep.Idle)
            {
                this._log.LogWarning("Start Firmware Update Called for Panel {0} but firmware updater already in state {1} ignoring", 
                    Session.MacAddress, 
                    this.State);
                return FirmwareUpdateStatusCode.Started;
            }

            try
            {
                // Loading failures return a status code instead of throwing, and they leave State
                // at Idle because PlaceIntoEraseMode has not run.
                var buffer = await GetRawFirmware(this.Session.Version.TypeOfDevice)
                    .ConfigureAwait(false);
                this.hexManager.Initialize(buffer);
            }
            catch (System.IO.FileNotFoundException fileNotFound)
            {
                this._log.LogError(fileNotFound, fileNotFound.Message);
                return FirmwareUpdateStatusCode.FileNotFound;
            }
            catch (Exception ex)
            {
                this._log.LogError(ex, ex.Message);
                return FirmwareUpdateStatusCode.GenericError;
            }

            // Setup the notification for this panel
            var site = await this._dataManager.FindSite(Session.TenantId, this.Session.SiteId, false);
            var panel = await this._dataManager.FindPanel(Session.TenantId, (int)this.Session.PanelId, false);
            
            if (site != null && panel != null)
                await this._notificationManager.SendNotifications(
                    this.Session, 
                    panel, 
                    this._notificationFactory.PanelEventNotifications.CreatePanelFirmwareUpdateModeNotification(
                    this.Session.TenantId, 
                    site, 
                    panel, 
                    panel.Name, 
                    canRestoreToPreviousState: false).Finalize()).ConfigureAwait(false);

            // Place into Erase 
            await this.PlaceIntoEraseMode().ConfigureAwait(false);

            // Started only means the erase command went out; the outcome arrives later through the
            // reply handlers and UpdateStatus.
            return FirmwareUpdateStatusCode.Started;
        }
        catch (Exception ex)
        {
            this._log.LogError(ex, "Failed to Start Firmware Update");
            return FirmwareUpdateStatusCode.GenericError;
        }
        finally
        {
            this.seph.Release();
        }
    }

    /// <summary>
    /// Unlike Cancel, this also clears the CRC retry counter, so the next Start gets the full
    /// number of attempts.
    /// </summary>
    public async Task Reset()
    {
        this._log.LogDebug("Reset Firmware Update Called for Panel {0}", Session.MacAddress);
        this.attempts = 0;
        await ((IHexUpdateManager)this).Cancel().ConfigureAwait(false);
    }

    public async Task<byte[]> GetRawFirmware(FirmwareDeviceType firmwareDeviceType)
    {
        // The cache is read without the lock. Two callers that miss at the same time both read the
        // file in turn; the second TryAdd leaves the first buffer cached and returns its own copy.
        if (cachedFirmware.TryGetValue(firmwareDeviceType, out var rawFirmware))
        {
            return rawFirmware;
        }

        await fileSeph.WaitAsync();
        try
        {
            // Process hex file into memory and process
            var filePath = GetFullPathToFirmwareFile();

            if (!System.IO.File.Exists(filePath))
            {
                throw new System.IO.FileNotFoundException($"Unable to locate firmware file for Panel {this.Session.MacAddress}. ({filePath})");
            }

            // FileShare.Read lets other processes keep the file open for reading while it is
            // loaded.
            using var fs = new System.IO.FileStream(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
            byte[] tempBuffer = new byte[fs.Length];
            var read = fs.Read(tempBuffer, 0, (int)fs.Length);

            // Cache having successfully read the whole file
            cachedFirmware.TryAdd(firmwareDeviceType, tempBuffer);

            return tempBuffer;
        }
        catch (Exception ex)
        {
            this._log.LogError("Failed to open firmware file for Panel {0}", Session.MacAddress);
            this._log.LogError(ex, "Firmware File Open Error");
            // Rethrown unchanged so Start can tell a FileNotFoundException apart from other errors
            // and return the matching status code.
            throw;
        }
        finally
        {
            fileSeph.Release();
        }
    }

    async Task IHexUpdateManager.AcceptSectorResult(ushort sectorNumber)
    {
        this._log.LogDebug("Accept Sector Result Called for Panel {0}", Session.MacAddress);
        
        await this.seph.WaitAsync().ConfigureAwait(false);
        try
        {
            // A sector ack outside the programming step is dropped so it cannot advance the
            // sector pointer or send flash data while idle, erasing or reading the CRC.
            if (this.State != HexUpdateStep.Program_Flash)
            {
                this._log.LogError("Accept Sector Result Recieved but current state is {0}. Ignoring", this.State);
                return;
            }

            // A null sector means every sector has been sent, which moves the sequence on to the
            // CRC check instead of another program command.
            var sector = hexManager.GetNextSector();
            if (sector != null)
            {
                this._log.LogDebug("Sending Firmware Sector {1} to Panedl {0}", 
                    Session.MacAddress, 
                    hexManager.SectorIndex);
                // Raised before the send, so the reported percentage follows the hex manager's
                // sent-sector count as the sequence advances.
                this.RaiseUpdateStatus();
                await Session.Send(LiveFirmwareUpdateCommand.ProgramFlash(Session.PanelId, sector, hexManager.SectorIndex))
                    .ConfigureAwait(false);
            }
            else
            {
                this._log.LogDebug("No more sectors to send to Panel {0}. Verifying CRC", 
                    Session.MacAddress, 
                    hexManager.SectorIndex);
                await PlaceIntoCRCVerifyMode()
                    .ConfigureAwait(false);
            }
        }
        finally
        {
            this.seph.Release();
        }
    }

    async Task IHexUpdateManager.FailSectorResult(ushort sectorNumber, HexErrorCode errorCode)
    {
        this._log.LogDebug("Fail Sector Result Called for Panel {0}", Session.MacAddress);
        await this.seph.WaitAsync().ConfigureAwait(false);
        try
        {
            // Dont really know what to do in this case if the panel says we failed to send a sector
        }
        finally
        {
            this.seph.Release();
        }
    }

    async Task IHexUpdateManager.AcceptRestartApp()
    {
        this._log.LogDebug("Accept Restart App Called for Panel {0}", Session.MacAddress);
        
        await this.seph.WaitAsync().ConfigureAwait(false);
        try
        {
            // The panel will drop connection without it, this save a race condition as sometimes it does not. This is a bad state to be in as panel state never resets.
            await this._commServer.CloseClientSocket(Session, PanelDisconnectionReason.FirmwareUpdated)
                .ConfigureAwait(false);
            
            // Returning to Idle with a cleared counter lets a later Start run a fresh update on
            // this instance.
            this.attempts = 0;
            this.ResetProgress();
        }
        finally
        {
            this.seph.Release();
        }
    }

    async Task IHexUpdateManager.AcceptVerifyCRC(ushort crc)
    {
        this._log.LogDebug("Accept Verify CRC Called for Panel {0}", Session.MacAddress);

        var restart = false;
        await this.seph.WaitAsync().ConfigureAwait(false);
        try
        {
            // Validate the CRC, if failed increment attempts and re-attempt
            if (crc != hexManager.CRCResult)
            {
                this._log.LogError("Firmware update to Panel {0} failed CRC on attempt {1}. Restarting", 
                    Session.MacAddress,
                    this.attempts);
                this.attempts++;
                this.ResetProgress();

                // With a limit of 3, the failures move attempts through 1, 2 and 3, each of which
                // restarts. A fourth failure makes it 4, which gives up, so the image is
                // programmed four times at most.
                if (this.attempts <= MAX_ATTEMPTS_BEFORE_FAIL)
                {
                    restart = true;
                }
                else
                {
                    this._log.LogError("Firmware update to Panel {0} exceed max failure attempts ({1}). Canceling", 
                    Session.MacAddress,
                    this.attempts);
                    // Giving up leaves State at Idle with no restart; UpdateStatus has already
                    // reported Idle through ResetProgress.
                    this.attempts = 0;
                    this.ResetProgress();
                }
            }
            else
            {
                this._log.LogDebug("Panel {0} Firmware CRC Verified", Session.MacAddress);

                // Place into completion stuff
                await PlaceIntoRestartAppMode().ConfigureAwait(false);
            }
        }
        finally
        {
            this.seph.Release();
        }

        // Start is called only after the lock is released, because it waits on the same
        // non-reentrant semaphore and would block forever if awaited inside. ResetProgress has
        // already set Idle, so Start does not ignore the call.
        if (restart)
        {
            await this.Start().ConfigureAwait(false);
        }
    }

    async Task IHexUpdateManager.AcceptEraseResult()
    {
        this._log.LogDebug("Accept Erase Result Called for Panel {0}", Session.MacAddress);
        await this.seph.WaitAsync().ConfigureAwait(false);
        try
        {
            // An erase acknowledgement is honoured only in Erase_Flash, so a late or repeated one
            // cannot restart programming partway through.
            if (this.State != HexUpdateStep.Erase_Flash)
            {
                this._log.LogError("Accept Erase Recieved but current state is {0}. Ignoring", this.State);
            }
            else
            {
                await PlaceIntoSendMode().ConfigureAwait(false);
            }
        }
        finally
        {
            this.seph.Release();
        }
    }

    private async Task PlaceIntoRestartAppMode()
    {
        // Switch_App maps to 100% in PercentComplete, so listeners see completion before the panel
        // drops the connection.
        this.State = HexUpdateStep.Switch_App;
        this._log.LogDebug("Sending App Restart Command to Panel {0}", Session.MacAddress);
        this.RaiseUpdateStatus();
        
        // This needs to occur before this command gets sent as panel will restart quick and close connection
        var site = await this._dataManager.FindSite(Session.TenantId, this.Session.SiteId, false);
            var panel = await this._dataManager.FindPanel(Session.TenantId, (int)this.Session.PanelId, false);
            
        if (site != null && panel != null)
            await this._notificationManager.SendNotifications(
                this.Session, 
                panel, 
                this._notificationFactory.PanelEventNotifications.CreatePanelFirmwareUpdateModeNotification(
                this.Session.TenantId, 
                site, 
                panel, 
                panel.Name, 
                canRestoreToPreviousState: true).Finalize()).ConfigureAwait(false);
        
        await Session.Send(LiveFirmwareUpdateCommand.RestartApp(Session.PanelId))
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Panel should acknowledge the CRC verify, which is handled by AcceptVerifyCRC
    /// and leads on to the app restart.
    /// </summary>
    /// <returns></returns>
    private async Task PlaceIntoCRCVerifyMode()
    {
        this.State = HexUpdateStep.Read_CRC;
        this._log.LogDebug("Sending CRC Command to Panel {0}", Session.MacAddress);
        this.RaiseUpdateStatus();
        // The CRC is requested over the sector range the hex manager reports for the loaded image.
        await Session.Send(LiveFirmwareUpdateCommand.ReadCRC(Session.PanelId, hexManager.StartSector, hexManager.LastSector))
            .ConfigureAwait(false);
    }

    private async Task PlaceIntoEraseMode()
    {
        this.State = HexUpdateStep.Erase_Flash;
        this._log.LogDebug("Sending Erase Flash Command to Panel {0}", Session.MacAddress);
        this.RaiseUpdateStatus();
        await Session.Send(LiveFirmwareUpdateCommand.EraseFlash(Session.PanelId))
            .ConfigureAwait(false);
    }

    private async Task PlaceIntoSendMode()
    {
        // Set before the first sector goes out, so the panel's acknowledgement passes the
        // Program_Flash check in AcceptSectorResult, which then sends each following sector.
        this.State = HexUpdateStep.Program_Flash;

        // Send first sector
        var firstSector = hexManager.GetNextSector();

        this._log.LogDebug("Sending Firmware Sector {1} to Panel {0}", 
            Session.MacAddress, 
             hexManager.SectorIndex);
        this.RaiseUpdateStatus();
        await Session.Send(LiveFirmwareUpdateCommand.ProgramFlash(Session.PanelId, firstSector, hexManager.SectorIndex))
            .ConfigureAwait(false);
    }

    private string GetFullPathToFirmwareFile()
    {
        
        // Resolves to the web server path, then the firmware folder, then one of the two fixed
        // file names.
        return System.IO.Path.Combine(
            this._pathLocator.WebServerPath, 
            "firmware", 
            PanelModelHelpers.SupportForOSDP(PanelModelHelpers.Has(this.Session)) ? OSDP_FIRMWARE_FILE_NAME : FIRMWARE_FILE_NAME);
    }

    private void RaiseUpdateStatus(string message = "")
    {
        // Handlers run synchronously on the calling thread. Every caller in this class holds seph
        // at that moment.
        this.UpdateStatus?.Invoke(this, new UpdateStatusEventArgs()
        {
            Session = this.Session,
            Stage = this.State,
            Percent = this.PercentComplete
        });
    }

    /// <summary>
    /// Resets only local progress and sends nothing to the panel. The CRC retry counter is left as
    /// it is.
    /// </summary>
    public async Task Cancel()
    {
        this._log.LogDebug("Cancel Firmware Update Called for Panel {0}", Session.MacAddress);
        await this.seph.WaitAsync();
        try
        {
            this.ResetProgress();
        }
        finally
        {
            this.seph.Release();
        }
    }

    private void ResetProgress()
    {
        // Rewinding the sector pointer makes the next Start program from the first sector again,
        // and the event reports Idle, which is 0%.
        this.hexManager.ResetSectorPointer();
        State = HexUpdateStep.Idle;
        RaiseUpdateStatus("");
    }


    public void Dispose()
    {
        
    }
}
