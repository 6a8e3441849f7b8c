/*
 * Drives one panel through a firmware upload as a state machine that runs on the packets the panel
 * sends. ProcessRecievedData handles one packet at a time: it restarts the abandon countdown, lets
 * ProcessCommand pass the packet to a handler that updates Stage and queues replies, then drains
 * the queue through ProcessOutgoingData. When a sent packet expects a reply, the rest of the queue
 * is dropped, the packet becomes _lastSent and the resend timer is armed until the panel answers
 * or the retries run out. The flow is login, erase, chunked flash writes, CRC check, then jump to
 * the application, or a fresh erase if the CRC fails. Setup must run before any packet is
 * processed, because it sets the client and creates both timers.
 */
using Microsoft.Extensions.Logging;
using ProtectorNet.ByteTools;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Controllers.Gen1.Firmware;
using ProtectorNet.DateHelpers;
using ProtectorNet.Lang;
using ProtectorNet.UDPFirmwareUpdater.Hex;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace ProtectorNet.UDPFirmwareUpdater.Server
{
    internal class ClientUpdateSession : IClientUpdateSession
    {
        /// <summary>
        /// Pairs an outgoing packet with its retry bookkeeping; the same instance is queued again
        /// on each resend, so its Retries count carries across attempts.
        /// </summary>
        private class QueueItem
        {
            public QueueItem(OutgoingPacket outgoingPacket, int totalRetries, Packet expectedResponse = null)
            {
                // Starts at 1 so the first send counts as attempt one. With TotalRetries 3 the
                // resend timer raises it to 2, 3 and 4, so the packet goes out four times before 4
                // <= 3 fails and the session gives up.
                Retries = 1;
                OutgoingPacket = outgoingPacket;
                TotalRetries = totalRetries;
                ExpectedResponse = expectedResponse;
            }

            public OutgoingPacket OutgoingPacket { get; }

            public int Retries { get; set; }

            public int TotalRetries { get; }

            public DateTime LastTry { get; set; }

            /// <summary>
            /// Only its Command is compared against the incoming packet. When it is non-null,
            /// ProcessOutgoingData stops and waits for that reply instead of sending the next
            /// queued item.
            /// </summary>
            public Packet ExpectedResponse { get; }
        }

        private const int ERASE_FLASH_RETRY_DELAY = 5000;
        private readonly ILogger<ClientUpdateSession> _log;
        private readonly IHexFileManager _hexFileManager;
        private readonly IPanelTypeTracker _panelTypeTracker;
        private readonly FirmwareOverrides _firmwareOverrides;
        private readonly UDPFirmwareServerSettings _config;
        private readonly ITimeProvider _timeProvider;
        private UdpClient _client;
        /// <summary>
        /// Filled by the handlers and drained by ProcessOutgoingData. It is emptied by ResetState
        /// and whenever a packet that expects a reply is sent.
        /// </summary>
        private readonly Queue<QueueItem> _sendQueue = new Queue<QueueItem>();
        private HexFile _currentHexFile;
        private Timer _resendTimer;
        private Timer _abandonTimer;
        private IPEndPoint _endPoint;
        /// <summary>
        /// The most recently sent packet, held until the next incoming packet clears it; null means
        /// no reply is awaited. The resend timer reads it to decide between a resend and giving up.
        /// </summary>
        private QueueItem _lastSent;
        /// <summary>
        /// Index of the next hex line to send. It moves forward by the chunk's line count once a
        /// chunk is queued, so it counts lines queued rather than lines acknowledged.
        /// </summary>
        private int _currentHexLine;
        private DateTime _startedOn;
        /// <summary>
        /// The last whole percent logged at Information level, so each multiple of ten is logged
        /// only once.
        /// </summary>
        private int _lastPercent;
        /// <summary>
        /// A count of 1 makes ProcessRecievedData run one packet at a time, so Stage, _lastSent and
        /// the queue are not changed by two packets at once.
        /// </summary>
        private readonly SemaphoreSlim receiveSemaphore = new SemaphoreSlim(1);
        /// <summary>
        /// Set at login when the panel's bootloader is already an updater; it picks the update file
        /// instead of the updater file.
        /// </summary>
        private bool _isBootUpdater;

        public ClientUpdateSession(ILogger<ClientUpdateSession> log, ITimeProvider timeProvider, UDPFirmwareServerSettings config, IHexFileManager hexFileManager, IPanelTypeTracker panelTypeTracker, FirmwareOverrides firmwareOverrides)
        {
            _config = config;
            _hexFileManager = hexFileManager;
            _panelTypeTracker = panelTypeTracker;
            _firmwareOverrides = firmwareOverrides;
            _timeProvider = timeProvider;
            _log = log;
        }

        /// <summary>
        /// gets the firmware version of the panel
        /// </summary>
        public FirmwareVersion FirmwareVersion { get; private set; }

        /// <summary>
        /// gets the bootloader version of the panel
        /// </summary>
        public BootLoaderVersion BootloaderVersion { get; private set; }

        /// <summary>
        /// gets the panel's unique id
        /// </summary>
        public uint PanelId { get; private set; }

        /// <summary>
        /// gets the panel's endpoint:port
        /// </summary>
        public string Id { get; private set; }

        /// <summary>
        /// gets the current firmware upload stage
        /// </summary>
        public UDPFirmwareUpdateServer.UpdateStage Stage { get; private set; }

		/// <summary>
		/// gets the panel's MAC address
		/// </summary>
		public string MacAddress { get; set; }

		/// <summary>
		/// gets the percent completed of the firware upload
		/// </summary>
		public double PercentComplete
        {
            get
            {
                // Fixed points: 0 before the upload starts, 0.1 once erased, 0.99 while the CRC is
                // checked and 1 at restart. Every other stage uses the line ratio below.
                if (_currentHexFile == null || Stage == UDPFirmwareUpdateServer.UpdateStage.Unknown || Stage == UDPFirmwareUpdateServer.UpdateStage.LoggedIn)
                    return 0;
                else if (Stage == UDPFirmwareUpdateServer.UpdateStage.Erased)
                    return 0.1;
                else if (Stage == UDPFirmwareUpdateServer.UpdateStage.Restart)
                    return 1;
                else if (Stage == UDPFirmwareUpdateServer.UpdateStage.VerifyCRC)
                    return 0.99;
                
                // Flash writing spans 0.11 to 0.98. For example, 500 of 1000 lines gives 0.11 +
                // 0.87 * 0.5 = 0.545, and the last chunk gives 0.98, just below the 0.99 of
                // VerifyCRC.
                const double FlashWriteWeight = 0.87;
                var currentHexPercent = (double)_currentHexLine / (double)_currentHexFile.TotalLines;
                return 0.11 + (FlashWriteWeight * currentHexPercent);
            }
        }

        public bool NeedsBootLoaderUpdate
        {
            get
            {
                // The two comm firmware types are compared with the PRSBootLoader setting and
                // every other type with ODMBootLoader. FirmwareVersion and BootloaderVersion come
                // from the login packet, so this is only meaningful after HandleLogin.
                if (FirmwareVersion.TypeOfDevice == FirmwareDeviceType.ODM || FirmwareVersion.TypeOfDevice == FirmwareDeviceType.ODM_WIFI)
                {
                    if (BootloaderVersion < _config.PRSBootLoaderVersion)
                        return true;
                }
                else
                {
                    if (BootloaderVersion < _config.ODMBootLoaderVersion)
                        return true;
                }

                return false;
            }
        }

        /// <summary>
        /// raised when the state machine changes
        /// </summary>
        public event EventHandler<ClientStatusEventArgs> ClientStatus;

        /// <summary>
        /// raised when the panel logs in
        /// </summary>
        public event EventHandler<ClientLoggedInEventArgs> ClientLoggedIn;

        /// <summary>
        /// raised when the panel disconnects
        /// </summary>
        public event EventHandler<ClientDisconnectedEventArgs> ClientDisconnected;

        /// <summary>
        /// Stores the panel's identity and socket and creates both timers. The abandon timer starts
        /// running now; the resend timer is created disabled.
        /// </summary>
        public void Setup(string id, IPEndPoint endPoint, UdpClient client)
        {
            Id = id;
            _endPoint = endPoint;
            _client = client;
            _startedOn = _timeProvider.UtcNow();

            // Fires every TimeBeforeAbandon unless incoming packets keep pushing it back. The
            // logout is only queued here; it goes out the next time ProcessOutgoingData drains the
            // queue.
            _abandonTimer = new Timer(state =>
            {
                _log.LogError("Abandon timer has elapsed, panel {0} will be disconnected", Id);
                //reset the panel and close connections
                _sendQueue.Enqueue(new QueueItem(new OutgoingPacket(Commands.Logout), 1));
                RaiseClientDisconnected(Validation.PanelTimedOut);
            },
            this,
            _config.TimeBeforeAbandon,
            _config.TimeBeforeAbandon);

            // Armed only by ProcessOutgoingData after a packet that expects a reply, and stopped
            // whenever any packet arrives.
            _resendTimer = new Timer(async state =>
            {
                await receiveSemaphore.WaitAsync().ConfigureAwait(false);
                try
                {
                    // Firing with nothing outstanding means the session is in an unexpected state,
                    // so everything is cleared rather than resent.
                    if (_lastSent == null)
                    {
                        _log.LogWarning("Resend Timer Elapsed but no last sent command. Clearing State");
                        ResetState(Validation.ResendTimeout);
                        return;
                    }
                    else if (_lastSent.Retries <= _lastSent.TotalRetries)
                    {
                        _lastSent.Retries++;
                        _log.LogWarning("No Response From Panel {0} to last command {1} at {4:P2}. Resending Attempt {2}/{3}",
                            Id,
                            _lastSent.OutgoingPacket.CommandType,
                            _lastSent.Retries - 1,
                            _lastSent.TotalRetries,
                            PercentComplete);

                        // Queuing the same item again keeps its raised Retries, so
                        // ProcessOutgoingData arms the next wait with a longer interval.
                        _sendQueue.Enqueue(_lastSent);

                        await ProcessOutgoingData();
                    }
                    else
                    {
                        _log.LogWarning("No Response From Panel {0} to last command {1} at {3:P2}. Max Retries of {2} Hit.",
                            Id,
                            _lastSent.OutgoingPacket.CommandType,
                            _lastSent.TotalRetries,
                            PercentComplete);
                        //reset the panel and close connections
                        _sendQueue.Enqueue(new QueueItem(new OutgoingPacket(Commands.Logout), 0));
                        RaiseClientDisconnected(Validation.RetriesExceed);
                    }
                }   
                catch(Exception e)
                {
                    _log.LogError(e, "Error during resend timer on "+Id);
                }
                finally
                {
                    receiveSemaphore.Release();
                }
            },
            null,
            -1,
            -1);
        }

        public async Task<bool> ProcessRecievedData(Packet packet)
        {
            await receiveSemaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                // Dispose has cleared the client, so the packet is ignored and true, the value a
                // finished session returns, is reported.
                if (_client == null)
                    return true;

                // Any packet counts as a sign of life and restarts the abandon countdown. The
                // resend timer is stopped because a reply has arrived; it is armed again if the
                // handler queues another packet that expects a reply.
                _abandonTimer.Change(_config.TimeBeforeAbandon, _config.TimeBeforeAbandon);
                _resendTimer.Change(-1, -1);

                await ProcessCommand(packet).ConfigureAwait(false);

                // True only once JumpToApp has been sent, meaning the upload finished.
                return await ProcessOutgoingData().ConfigureAwait(false);
            }
            catch(Exception e)
            {
                _log.LogError(e, "Error during process received on "+Id);
                return false;
            }
            finally
            {
                receiveSemaphore.Release();
            }
        }

        /// <summary>
        /// Stage is reset before the status event so listeners see Unknown with 0 progress. The
        /// timers are stopped with null checks because this can run before Setup has created them.
        /// </summary>
        public void ResetState(string message = "")
        {
            _currentHexLine = 0;
            Stage = UDPFirmwareUpdateServer.UpdateStage.Unknown;
            RaiseClientStatus(message);
            _lastSent = null;
            _abandonTimer?.Change(-1, -1);
            _resendTimer?.Change(-1, -1);
            while (_sendQueue.Count > 0)
                _sendQueue.Dequeue();
        }

        private async Task ProcessCommand(Packet packet)
        {
            _log.LogDebug("Processing command for panel {0}:{1}. Data Length {2}, Command Type {3}",
                Id,
                PanelId,
                packet.PacketData.Length,
                packet.Command);

            // Before login only LoginWithInfo is accepted. The stage comparison relies on the
            // order of the UpdateStage values, with Unknown below LoggedIn.
            if (packet.Command != Commands.LoginWithInfo && Stage < UDPFirmwareUpdateServer.UpdateStage.LoggedIn)
            {
                _log.LogError("Received command of type {0} but panel at {1} is not logged in", packet.Command, Id);
                return;
            }


            // A reply of the expected command type releases the wait. Any packet at all clears a
            // wait that had no expected reply. After a mismatch the state is reset, and only a
            // login still reaches the switch below.
            if (_lastSent != null)
            {
                if (_lastSent.ExpectedResponse != null)
                {
                    if (_lastSent.ExpectedResponse.Command != packet.Command)
                    {
                        _log.LogError("Waiting on a response of type {0} but received a command of type {1}. Something appears to have gone wrong, reseting state", _lastSent.ExpectedResponse.Command, packet.Command);
                        ResetState(Validation.BadResponse);
                        if (packet.Command != Commands.LoginWithInfo)
                            return;
                    }
                    else
                    {
                        _lastSent = null;
                    }
                }
                else
                {
                    _lastSent = null;
                }
            }

            switch (packet.Command)
            {
                case Commands.ReadCRC:
                    await HandleCRC(packet.PacketData);
                    break;
                case Commands.ProgramFlash:
                    await HandleProgramFlash(packet.PacketData);
                    break;
                case Commands.Logout:
                    await HandleLogout(packet.PacketData);
                    break;
                case Commands.LoginWithInfo:
                    await HandleLogin(packet.PacketData);
                    break;
                case Commands.JumpToApp:
                    await HandleJumpToApp(packet.PacketData);
                    break;
                case Commands.EraseFlash:
                    await HandleEraseFlash(packet.PacketData);
                    break;
                default:
                    _log.LogError("Unknown command of type {0} received for panel {1}", packet.Command, Id);
                    break;
            }
        }

        /// <summary>
        /// Holds the fields parsed from a login payload before they are copied onto the session.
        /// </summary>
        class LoginCommand
        {
            public uint PanelId { get; set; }
            public FirmwareVersion FirmwareVersion { get; set; }
            public BootLoaderVersion BootloaderVersion { get; set; }
            public string MacAddress { get; set; }
        }

        private async Task HandleLogin(byte[] data)
        {
            // Fields are read in order: the panel id, bootloader version and firmware version. The
            // MAC address is read only when the payload is longer than 12 bytes; otherwise
            // MacAddress stays null and is looked up from the tracker later.
            var reply = ByteParser.MapTo(new LoginCommand(), data, (context, obj) =>
            {
                obj.PanelId = context.ReadUInt32();
                obj.BootloaderVersion = context.ReadBootLoaderVersion();
                obj.FirmwareVersion = context.ReadFirmwareVersion();
                if (data.Length > 12)
                    obj.MacAddress = context.ReadMacAddress();
            });

            BootloaderVersion = reply.BootloaderVersion;
            FirmwareVersion = reply.FirmwareVersion;
            PanelId = reply.PanelId;
            MacAddress = reply.MacAddress;

            // The saved device type is keyed by the address part of Id, the text before the first
            // ':', together with PanelId.
            var savedVal = _panelTypeTracker.GetPanelType(Id.Split(':').First(), PanelId);
            // If the reported type matches the saved one, it is only logged. An unknown type is
            // replaced by the saved one when there is one. A known type that differs from the
            // saved one is refused only for firmware from the year checked below; otherwise the
            // reported type is used.
            if ( FirmwareVersion.TypeOfDevice != savedVal )
            {
                if (FirmwareVersion.TypeOfDevice == FirmwareDeviceType.Unknown )
                {
                    _log.LogWarning("Received Unknown Firmware Device Type for {0}", Id);
                    if (savedVal.HasValue)
                    {
                        _log.LogInformation("Found saved firmware device type for {0} - {1}", Id, savedVal);
                        // The with expression builds a copy that differs only in TypeOfDevice, so
                        // the stored FirmwareVersion now carries the saved type.
                        FirmwareVersion = FirmwareVersion with { TypeOfDevice = savedVal.Value };
                    }
                }
                else if ( savedVal.HasValue && FirmwareVersion.FirmwareDate.Year == 2016 )
                {
                    //outdated firmware file created on or before 2016. There is a bug with the detection
                    _log.LogWarning("Could not determine correct firmware for {0}. Panel reports {1}, server reports {2}", Id, FirmwareVersion.TypeOfDevice, savedVal);
                    // Logged-in is raised before the disconnect, so listeners know which panel and
                    // type were refused.
                    RaiseClientLoggedIn(FirmwareVersion.TypeOfDevice);
                    RaiseClientDisconnected(Validation.FirmwareMismatch);
                    return;
                }
            }   
            else
            {
                _log.LogInformation("Connected Client {0} Reports Device Type of {1}", Id, FirmwareVersion);
            }

            uint convertedBootloaderVersionPanel = (uint) (data[4] & 0x00F); //Assa's lockset version
            convertedBootloaderVersionPanel |= (uint)(data[7] << 4); //integration's version

            // For an ODM bootloader, only the low nibble of data[4] decides the 0x0F test, because
            // data[7] is shifted above it. For example, data[4] = 0x3F gives 0x0F and marks a boot
            // updater.
            _isBootUpdater = ((BootloaderVersion.TypeOfDevice == BootLoaderType.ODM_BOOT_UPDATER || BootloaderVersion.TypeOfDevice == BootLoaderType.PRS_BOOT_UPDATER) ||
                (BootloaderVersion.TypeOfDevice == BootLoaderType.ODM && (convertedBootloaderVersionPanel & 0x0F) == 0x0F));

            // The acknowledgement expects no reply, so it is sent right away, ahead of the erase
            // queued below.
            _sendQueue.Enqueue(new QueueItem(new OutgoingPacket(Commands.LoginWithInfo), 0));

            // Set before the file is chosen, so packets that follow pass the login check in
            // ProcessCommand.
            Stage = UDPFirmwareUpdateServer.UpdateStage.LoggedIn;

            //figure out the right file
            var updaterHex = (FirmwareVersion.TypeOfDevice == FirmwareDeviceType.ODM || FirmwareVersion.TypeOfDevice == FirmwareDeviceType.ODM_WIFI) 
                ? FirmwareDeviceType.BootUpdater 
                : FirmwareDeviceType.BootUpdaterPRS;
            // Both pairs depend on the firmware family: the comm types get the Intel ODM files and
            // all others get the PRS files.
            var updateHex = (FirmwareVersion.TypeOfDevice == FirmwareDeviceType.ODM || FirmwareVersion.TypeOfDevice == FirmwareDeviceType.ODM_WIFI)
                ? FirmwareDeviceType.BootODM
                : FirmwareDeviceType.BootPRS;

            // The boot path is taken when the bootloader is already an updater, or when it is out
            // of date and the firmware is newer than the fixed cutoff version. A panel running an
            // updater gets the update file; any other panel gets the updater file.
            if (_isBootUpdater || (NeedsBootLoaderUpdate && FirmwareVersion > FirmwareVersion.GetVersion(new DateTime(2018, 5, 1), 0, FirmwareVersion.TypeOfDevice, FirmwareVersion.FirmwareMode.Release)))
            {
                _log.LogInformation("Connected Client {0} Entering boot updater mode", Id, FirmwareVersion);
                var hexFile = await _hexFileManager.GetEntry(updaterHex);
                var updateFile = await _hexFileManager.GetEntry(updateHex);
                if (hexFile == null || updateFile == null)
                {
                    // If either boot file is missing, nothing is sent from this branch and the
                    // panel falls through to a normal firmware update.
                    _log.LogWarning("Panel {0} needs a boot loader update but bootloader files not available. Skipping", Id);
                }
                else
                {
                    _log.LogInformation("Panel {0} reports old bootloader version {1}, uploading {2}", Id, BootloaderVersion, _isBootUpdater ? updateHex : updaterHex);
                    RaiseClientLoggedIn(_isBootUpdater ? updateHex : updaterHex);
                    RaiseClientStatus("");
                    SetActiveHexFile(_isBootUpdater ? updateFile : hexFile);
                    DoFlashErase();
                    return;
                }
            }

            //make the firmware up to date
            var macAddress = MacAddress ?? _panelTypeTracker.GetPanelMacAddress(Id.Split(':').First(), PanelId);
            // The override is looked up by MAC address, either from the login packet or from the
            // tracker, together with the running type, the PrBin format and the board family
            // derived from the bootloader type.
            var boardFamily = FirmwareOverrides.GetFamily(BootloaderVersion.TypeOfDevice);
            var target = _firmwareOverrides.Resolve(macAddress, FirmwareVersion.TypeOfDevice, FirmwareFileFormat.PrBin, boardFamily);
            if (target.Error != FirmwareOverrideError.None)
            {
                // Could not use this firmware for this panel: refuse it instead of uploading
                // firmware that could brick it.
                _log.LogWarning("Refusing firmware update for panel {Id} ({MacAddress}): its firmware override '{Override}' cannot be used ({OverrideError}) on a {BoardFamily} board running {RunningType}",
                    Id, macAddress, target.Override, target.Error, boardFamily, FirmwareVersion.TypeOfDevice);
                _sendQueue.Enqueue(new QueueItem(new OutgoingPacket(Commands.Logout), 1));
                // OtherFamily is reported as a firmware mismatch; every other override error is
                // reported as firmware not found.
                RaiseClientDisconnected(target.Error == FirmwareOverrideError.OtherFamily ? Validation.FirmwareMismatch : Validation.FirmwareNotFound);
                return;
            }

            // An override that names a file loads that file. Otherwise the default entry for the
            // resolved type is used.
            var firmwareFile = target.FileName != null
                ? await _hexFileManager.GetFile(target.FileName, target.Type)
                : await _hexFileManager.GetEntry(target.Type);

            if (firmwareFile == null)
            {
                _log.LogWarning("Firmware does not exist for panel {0} of type {1}", Id, target.FileName ?? target.Type.ToString());
                _sendQueue.Enqueue(new QueueItem(new OutgoingPacket(Commands.Logout), 1));
                RaiseClientDisconnected(Validation.FirmwareNotFound);
                return;
            }

            if (target.IsOverridden)
                _log.LogWarning("Firmware override for panel {Id} ({MacAddress}): sending '{Override}' to a panel running {RunningFirmware}, file {Path}",
                    Id, macAddress, target.Override, FirmwareVersion, firmwareFile.FullPath);
            else
                _log.LogInformation("Panel {0} reports firmware {1}, uploading {2}", Id, FirmwareVersion, target.Type);
            // Events fire before the file is set and the erase is queued, so listeners learn which
            // file was chosen before progress is reported.
            RaiseClientLoggedIn(target.Type);
            RaiseClientStatus("");
            SetActiveHexFile(firmwareFile);
            DoFlashErase();
        }

        /// <summary>
        /// Queues the erase with MaxAttempts retries and an expected EraseFlash reply.
        /// ProcessOutgoingData waits EraseRetryDelay for it instead of the scaled retry interval.
        /// </summary>
        private void DoFlashErase()
        {
            RaiseClientStatus("");
            _sendQueue.Enqueue(new QueueItem(new OutgoingPacket(Commands.EraseFlash), _config.MaxAttempts, new Packet(Commands.EraseFlash, new byte[0])));
        }

        /// <summary>
        /// Resetting the line index makes a newly chosen file always start from its first line.
        /// </summary>
        private void SetActiveHexFile(HexFile hexFile)
        {
            _currentHexLine = 0;
            _currentHexFile = hexFile;
        }

        /// <summary>
        /// Each acknowledged flash write triggers the next chunk; the reply payload is not
        /// inspected.
        /// </summary>
        private async Task HandleProgramFlash(byte[] data)
        {
            await SendNextFlashChunk();
        }

        /// <summary>
        /// A logout from the panel ends the session's state without queuing anything back.
        /// </summary>
        private Task HandleLogout(byte[] data)
        {
            ResetState();
            return Task.CompletedTask;
        }

        private Task HandleJumpToApp(byte[] data)
        {
            ResetState();
            return Task.CompletedTask;
        }

        /// <summary>
        /// The erase acknowledgement moves the stage to Erased and starts sending the image with
        /// the first chunk.
        /// </summary>
        private async Task HandleEraseFlash(byte[] data)
        {
            Stage = UDPFirmwareUpdateServer.UpdateStage.Erased;
            _log.LogDebug("Panel {0} reports flash memory erased successfully", Id);
            await SendNextFlashChunk() ;
        }

        private Task HandleCRC(byte[] data)
        {
            // Little-endian 16-bit value from the first two payload bytes; for example, data[0] =
            // 0x34 and data[1] = 0x12 gives 0x1234.
            var reportedCrc = (data[1] << 8 & 0xFF00) | data[0] & 0xFF;
            if (reportedCrc == _currentHexFile.CRC)
            {
                // A match moves the stage to Restart, which makes RaiseClientDisconnected report
                // success, and tells the panel to start the new application.
                Stage = UDPFirmwareUpdateServer.UpdateStage.Restart;
                _sendQueue.Enqueue(new QueueItem(new OutgoingPacket(Commands.JumpToApp), 1));
                RaiseClientStatus("");
            }
            else
            {
                // On a mismatch the upload starts over from the erase. The stage drops back to
                // LoggedIn, which resets progress to 0, and _startedOn is reset so the timing logs
                // measure the new attempt.
                _log.LogWarning("Panel {0} CRC failed. Restarting Process", Id);
                _currentHexLine = 0;
                Stage = UDPFirmwareUpdateServer.UpdateStage.LoggedIn;
                _startedOn = _timeProvider.UtcNow();
                _lastSent = null;
                DoFlashErase();
                RaiseClientStatus(Validation.CRCFail);
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Queues either the next ProgramFlash chunk or, once the image is exhausted, the CRC
        /// request. Called after the erase reply and after each flash write reply.
        /// </summary>
        private Task SendNextFlashChunk()
        {
            if (_currentHexFile == null)
            {
                _log.LogError("Hex file not set for panel {0} something has gone wrong", Id);
                _sendQueue.Enqueue(new QueueItem(new OutgoingPacket(Commands.Logout), 1));
                RaiseClientDisconnected(Validation.NoHexSet);
                return Task.CompletedTask;
            }

            // Asks for up to LinesToSend lines starting at the current index; lineCount reports
            // how many were actually returned, so the last chunk can be shorter.
            var bytes = _currentHexFile.GetLineSelection(_currentHexLine, _config.LinesToSend, out var lineCount);
            if (bytes == null || lineCount == 0)
            {
                //we're at the end
                Stage = UDPFirmwareUpdateServer.UpdateStage.VerifyCRC;
                RaiseClientStatus("");
                // A 10-byte payload: start address in four little-endian bytes, image length in
                // four, then the CRC in two. For example, a start address of 0x1000 is sent as 00
                // 10 00 00.
                _sendQueue.Enqueue(new QueueItem(new OutgoingPacket(Commands.ReadCRC,
                    new byte[] { (byte)_currentHexFile.VirtualStartAddress,
                                    (byte)(_currentHexFile.VirtualStartAddress >> 8),
                                    (byte)(_currentHexFile.VirtualStartAddress >> 16),
                                    (byte)(_currentHexFile.VirtualStartAddress >> 24),
                                    (byte)_currentHexFile.FirmwareByteLength,
                                    (byte)(_currentHexFile.FirmwareByteLength >> 8),
                                    (byte)(_currentHexFile.FirmwareByteLength >> 16),
                                    (byte)(_currentHexFile.FirmwareByteLength >> 24),
                                    (byte)_currentHexFile.CRC,
                                    (byte)(_currentHexFile.CRC >> 8)
                                }), _config.MaxAttempts, new Packet(Commands.ReadCRC, new byte[0])));
                // Resetting the index prepares for a retry of the whole upload; while VerifyCRC is
                // the stage, progress stays at 0.99 regardless of it.
                _currentHexLine = 0;
                return Task.CompletedTask;
            }
            Stage = UDPFirmwareUpdateServer.UpdateStage.UpdatingFirmware;
            RaiseClientStatus("");
            _sendQueue.Enqueue(new QueueItem(new OutgoingPacket(Commands.ProgramFlash, bytes), _config.MaxAttempts, new Packet(Commands.ProgramFlash, new byte[0])));
            _currentHexLine += lineCount;

            return Task.CompletedTask;
        }

        /// <summary>
        /// Sends queued packets in order until one expects a reply, which stops the loop and arms
        /// the resend timer. Returns true only after JumpToApp is sent, and false in every other
        /// case.
        /// </summary>
        private async Task<bool> ProcessOutgoingData()
        {
            if (_client == null)
                return false;

            while (_sendQueue.Count > 0)
            {
                //pull next packet to send
                var packet = _sendQueue.Dequeue();
                if (packet == null)
                    continue;

                var hasResponse = packet.ExpectedResponse != null;

                var sendData = packet.OutgoingPacket.ToByteArray();

                // Progress is floored to a whole percent. For example, 0.545 gives 54 and is
                // logged at Debug level, while 0.60 gives 60 and is logged once at Information
                // level. At 0, nothing is logged at Information level, because _lastPercent starts
                // at 0.
                var percent = (int)Math.Floor(PercentComplete * 100);
                if ( percent % 10 == 0 && percent != _lastPercent )
                {
                    //logging full progress can be noisey, so we want to slow it down
                    _log.LogInformation("Panel {0} reports {1} upload {2}% after {3:N0}ms", Id, _currentHexFile?.FileType.ToString() ?? "firmware", percent, (DateTime.UtcNow - _startedOn).TotalMilliseconds);
                    _lastPercent = percent;
                }
                else
                {
                    _log.LogDebug("Sending Command of type {0} to {1} with {2} bytes. Overall Progress: {3:P2}, Retries {4}/{5}",
                        packet.OutgoingPacket.CommandType,
                        Id,
                        sendData.Length,
                        PercentComplete,
                        packet.Retries,
                        packet.TotalRetries);
                }
                

                if (_config.DelayBeforeTransmission > 0)
                {
                    await Task.Delay(_config.DelayBeforeTransmission)
                        .ConfigureAwait(false);
                }

                //send the packet
                _client.SendAsync(sendData, sendData.Length, _endPoint);

                // Every packet becomes _lastSent, even one that expects no reply; the next
                // incoming packet clears it in ProcessCommand.
                _lastSent = packet;
                _lastSent.LastTry = DateTime.UtcNow;

                if (hasResponse)
                {
                    //if we're expecting a response, we lock up everything until we get a response
                    while (_sendQueue.Count > 0)
                        _sendQueue.Dequeue();

                    // The wait grows with each attempt: Retries 3 with an InitialRetryDelay of 500
                    // gives 1500. An erase always waits EraseRetryDelay, and both are capped at
                    // MaxRetryDelay.
                    var interval = packet.Retries * _config.InitialRetryDelay;
                    if (_lastSent.OutgoingPacket.CommandType == Commands.EraseFlash)
                        interval = _config.EraseRetryDelay;

                    if (interval > _config.MaxRetryDelay)
                        interval = _config.MaxRetryDelay;
                    
                    // The period equals the first delay, so the timer fires again at that rate
                    // until an incoming packet or a resend re-arms it.
                    _resendTimer.Change(interval, interval);

                    return false;
                }
                else if ( _lastSent.OutgoingPacket.CommandType == Commands.JumpToApp )
                {
                    //ok done, we can stop the timers then
                    _resendTimer.Change(-1, -1);
                    _abandonTimer.Change(-1, -1);
                    return true;
                }

                packet = null;
                sendData = null;
            }

            return false;
        }

        private void RaiseClientLoggedIn(FirmwareDeviceType file)
        {
            ClientLoggedIn?.Invoke(this, new ClientLoggedInEventArgs
            {
                BootloaderVersion = BootloaderVersion.ToString(),
                FirmwareVersion = FirmwareVersion.ToString(),
                Id = Id,
                PanelId = PanelId,
                FirmwareFile = file,
                MacAddress = MacAddress
            });
        }

        /// <summary>
        /// WasSuccessful is true only when the stage is Restart, which is set only after a matching
        /// CRC.
        /// </summary>
        private void RaiseClientDisconnected(string reason)
        {
            ClientDisconnected?.Invoke(this, new ClientDisconnectedEventArgs
            {
                Id = Id,
                PanelId = PanelId,
                WasSuccessful = Stage == UDPFirmwareUpdateServer.UpdateStage.Restart,
                DisconnectReason = reason
            });
        }

        /// <summary>
        /// Sends the current Stage and PercentComplete, so callers set Stage before raising the
        /// event.
        /// </summary>
        private void RaiseClientStatus(string message = "")
        {
            ClientStatus?.Invoke(this, new ClientStatusEventArgs
            {
                Id = Id,
                PanelId = PanelId,
                Stage = Stage,
                OverallProgress = PercentComplete,
                Message = message
            });
        }

        public void Dispose()
        {
            // Each timer is disposed in its own try, so a failure on the first does not skip the
            // second.
            try
            {
                _abandonTimer.Dispose();
            }
            catch { }
            try
            {
                _resendTimer.Dispose();
            }
            catch { }
            // With the client cleared, later calls to ProcessRecievedData and ProcessOutgoingData
            // return early without sending.
            _client = null;
        }
    }
}
