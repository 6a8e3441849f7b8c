/*
 * Drives one panel's firmware upload over UDP as a stop-and-wait exchange. ProcessRecievedData and
 * the resend timer both hold receiveSemaphore, so only one of them at a time touches the send
 * queue, _lastSent and the stage. A received packet goes through ProcessCommand, whose handler
 * queues what to send next. ProcessOutgoingData then sends queued packets until one needs a reply,
 * arms the resend timer and stops. The sequence is login, flash erase, ProgramFlash chunks, CRC
 * read, then jump to the application, with progress and outcome reported through the ClientStatus,
 * ClientLoggedIn and ClientDisconnected events.
 */
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.CommonActors;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using ProtectorNet.DateHelpers;
using ProtectorNet.Lang;
using ProtectorNet.Controllers;
using ProtectorNet.ByteTools;
using ProtectorNet.UDPFirmwareUpdater.Hex;

namespace ProtectorNet.UDPFirmwareUpdater.Server
{
    class ClientUpdateSession : IClientUpdateSession, IDisposable
    {
        const int ERASE_FLASH_RETRY_DELAY = 5000;
        readonly ILogger<ClientUpdateSession> _log;
        readonly IHexFileManager _hexFileManager;
        readonly IPanelTypeTracker _panelTypeTracker;
        readonly UDPFirmwareServerSettings _config;
        readonly ITimeProvider _timeProvider;
        /// <summary>
        /// Held by ProcessRecievedData and by the resend timer callback for their whole run, so a
        /// resend cannot interleave with the handling of a reply.
        /// </summary>
        readonly SemaphoreSlim receiveSemaphore = new SemaphoreSlim(1);
        UdpClient _client;
        /// <summary>
        /// Packets waiting to go out; ProcessOutgoingData drains it front to back, and sending an
        /// item that expects a reply discards whatever is queued behind it.
        /// </summary>
        readonly Queue<QueueItem> _sendQueue = new Queue<QueueItem>();
        FirmwareVersion _firmwareVersion;
        BootLoaderVersion _bootloaderVersion;
        uint _panelId;
        HexFile _currentHexFile;
        /// <summary>
        /// Index of the next hex line to send; SendNextFlashChunk advances it, and it goes back to
        /// zero on a new file, after the last chunk, on a CRC mismatch or on a reset.
        /// </summary>
        int _currentHexLine;
        string _id;
        Timer _resendTimer;
        Timer _abandonTimer;
        UDPFirmwareUpdateServer.UpdateStage _stage;
        IPEndPoint _endPoint;
        /// <summary>
        /// Item most recently sent; the resend timer re-queues it, and ProcessCommand clears it
        /// once a reply arrives.
        /// </summary>
        QueueItem _lastSent;
        DateTime _startedOn;
        /// <summary>
        /// Last multiple of ten already logged at Information level, so each ten-percent mark is
        /// logged once.
        /// </summary>
        int _lastPercent;
        /// <summary>
        /// Set at login when the panel shows it is running a boot updater; it switches the upload
        /// to the boot loader update file.
        /// </summary>
        bool _isBootUpdater;

        public ClientUpdateSession(ILogger<ClientUpdateSession> log, ITimeProvider timeProvider, UDPFirmwareServerSettings config, IHexFileManager hexFileManager, IPanelTypeTracker panelTypeTracker)
        {
            _config = config;
            _hexFileManager = hexFileManager;
            _panelTypeTracker = panelTypeTracker;
            _timeProvider = timeProvider;
            _log = log;
        }

        public event EventHandler<ClientStatusEventArgs> ClientStatus;
        public event EventHandler<ClientLoggedInEventArgs> ClientLoggedIn;
        public event EventHandler<ClientDisconnectedEventArgs> ClientDisconnected;

        public FirmwareVersion FirmwareVersion => _firmwareVersion;
        public BootLoaderVersion BootloaderVersion => _bootloaderVersion;

        public uint PanelId => _panelId;

        public string Id => _id;

        public UDPFirmwareUpdateServer.UpdateStage Stage => _stage;

        public string MacAddress { get ; set; }

        public double PercentComplete
        {
            get
            {
                if (_currentHexFile == null || _stage == UDPFirmwareUpdateServer.UpdateStage.Unknown || _stage == UDPFirmwareUpdateServer.UpdateStage.LoggedIn)
                    return 0;
                else if (_stage == UDPFirmwareUpdateServer.UpdateStage.Erased)
                    return .1;
                else if (_stage == UDPFirmwareUpdateServer.UpdateStage.Restart)
                    return 1;
                else if(_stage == UDPFirmwareUpdateServer.UpdateStage.VerifyCRC)
                    return .99;
                else
                {
                    double y = .87;
                    double x = (double)_currentHexLine / (double)_currentHexFile.TotalLines;
                    return .11 + (y * x);
                }
            }
        }


        /// <summary>
        /// Compares the reported boot loader version with a configured minimum: the PRS minimum for
        /// Mercury and PRS_Mercury panels, the ODM minimum for every other device type.
        /// </summary>
        public bool NeedsBootLoaderUpdate
        {
            get
            {
                if (FirmwareVersion.TypeOfDevice == FirmwareDeviceType.Mercury || FirmwareVersion.TypeOfDevice == FirmwareDeviceType.PRS_Mercury)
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
        /// Binds the session to its endpoint and shared socket and creates both timers; until this
        /// runs, _client is null and received packets are ignored.
        /// </summary>
        public void Setup(string id, IPEndPoint endPoint, UdpClient client)
        {
            _id = id;
            _endPoint = endPoint;
            _client = client;
            _startedOn = _timeProvider.UtcNow();
            // Fires TimeBeforeAbandon after setup and then at that period; each received packet
            // pushes it back, so it fires only when the panel stays silent that long. It queues a
            // Logout and reports the panel as timed out.
            _abandonTimer = new Timer((state) => { 
                _log.LogError("Abandon timer has elapsed, panel {0} will be disconnected", _id);
                _sendQueue.Enqueue(new QueueItem(new OutgoingPacket(Commands.Logout), 1));
                RaiseClientDisconnected(Validation.PanelTimedOut);
            }, this, _config.TimeBeforeAbandon, _config.TimeBeforeAbandon);

            // Created stopped; ProcessOutgoingData arms it after sending a packet that expects a
            // reply, and ProcessRecievedData stops it when any packet comes back.
            _resendTimer = new Timer(async (state) =>
            {
                await receiveSemaphore.WaitAsync().ConfigureAwait(false);
                try
                {
                    
                    // With nothing awaiting a reply, the session drops back to Unknown.
                    if (_lastSent == null)
                    {
                        _log.LogWarning($"Resend Timer Elapsed but no last sent command. Clearing State");
                        ResetState(Validation.ResendTimeout);
                        return;
                    }

                    // Retries starts at 1 on the first send. With TotalRetries 3, the packet is
                    // resent as Retries goes 1→2, 2→3 and 3→4, and the next firing gives up: one
                    // send plus three resends.
                    if (_lastSent.Retries <= _lastSent.TotalRetries)
                    {
                        _lastSent.Retries++;
                        _log.LogWarning("No Response From Panel {0} to last command {1} at {4:P2}. Resending Attempt {2}/{3}", _id, _lastSent.OutgoingPacket.CommandType, _lastSent.Retries - 1, _lastSent.TotalRetries, PercentComplete);
                        _sendQueue.Enqueue(_lastSent);
                        // ProcessOutgoingData recomputes the delay from the raised Retries count
                        // and re-arms this timer.
                        await ProcessOutgoingData();
                    } else
                    {
                        _log.LogWarning("No Response From Panel {0} to last command {1} at {3:P2}. Max Retries of {2} Hit.", _id, _lastSent.OutgoingPacket.CommandType, _lastSent.TotalRetries, PercentComplete);
                        // Past the limit, a Logout is queued and the panel is reported
                        // disconnected for exceeding its retries.
                        _sendQueue.Enqueue(new QueueItem(new OutgoingPacket(Commands.Logout), 0));
                        RaiseClientDisconnected(Validation.RetriesExceed);
                    }
                    
                } catch(Exception ex) {
                    _log.LogError(ex, "Error during resend timer on " + _id);
                } finally
                {
                    receiveSemaphore.Release();
                }

            }, null, System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
        }




        /// <summary>
        /// Returns true only when the last packet sent was a JumpToApp or the session has no
        /// client; it returns false otherwise, including after an error.
        /// </summary>
        public async Task<bool> ProcessRecievedData(Packet packet)
        {
            await receiveSemaphore.WaitAsync().ConfigureAwait(false);

            try
            {
                if (_client == null)
                    return true;

                // Any packet from the panel counts as activity: the abandon countdown restarts and
                // the pending resend is cancelled before the reply is checked.
                _abandonTimer.Change(_config.TimeBeforeAbandon, _config.TimeBeforeAbandon);
                _resendTimer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
                

                // Do Command
                await ProcessCommand(packet)
                    .ConfigureAwait(false);

                // Do Outgoing
                return await ProcessOutgoingData()
                    .ConfigureAwait(false);

            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Error during process received on " + _id);
                return false;
            } finally
            {
                receiveSemaphore.Release();
            }
        }

        /// <summary>
        /// Returns the session to Unknown and stops both timers, so the panel must log in again.
        /// The status event follows the stage change and so reports Unknown with 0 progress. The
        /// hex file is kept; only the line position is cleared.
        /// </summary>
        public void ResetState(string message = "")
        {
            _currentHexLine = 0;
            _stage = UDPFirmwareUpdateServer.UpdateStage.Unknown;
            RaiseClientStatus(message);
            _lastSent = null;
            _abandonTimer?.Change(Timeout.Infinite, Timeout.Infinite);
            _resendTimer?.Change(Timeout.Infinite, Timeout.Infinite);

            while (_sendQueue.Count > 0)
                _sendQueue.Dequeue();
        }

        /// <summary>
        /// Sends queued packets in order. A packet without an expected response is sent and the
        /// loop continues. The first packet with one is sent, everything after it is dropped and
        /// the resend timer is armed, so at most one request awaits an answer. Returns true only
        /// after a JumpToApp goes out.
        /// </summary>
        async Task<bool> ProcessOutgoingData()
        {
            if (_client == null)
                return false;

            QueueItem item = null;
            while (_sendQueue.Count > 0)
            {
                item = _sendQueue.Dequeue();
                if (item == null)
                    continue;

                bool needVerification = item.ExpectedResponse != null;

                byte[] data = item.OutgoingPacket.ToByteArray();
                
                if (_currentHexFile != null)
                {
                    // Progress is floored to whole percent: 0.545 becomes 54 and is logged at
                    // Debug, while 0.1 becomes 10 and is logged at Information once.
                    var percent = (int)Math.Floor(PercentComplete * 100);
                    if (percent % 10 == 0 && percent != _lastPercent)
                    {
                        _log.LogInformation($"Panel {Id} reports {_currentHexFile?.FileType.ToString() ?? "firmware"} upload {percent}% after {(DateTime.UtcNow - _startedOn).TotalMilliseconds:N0}ms");
                        _lastPercent = percent;
                    }
                    else
                    {
                        _log.LogDebug("Sending Command of type {0} to {1} with {2} bytes. Overall Progress: {3:P2}, Retries {4}/{5}", item.OutgoingPacket.CommandType, _id, data.Length, PercentComplete, item.Retries, item.TotalRetries);
                    }
                }
                else
                {
                    _log.LogDebug("Sending Command of type {0} to {1} with {2} bytes. Overall Progress: {3:P2}, Retries {4}/{5}", item.OutgoingPacket.CommandType, _id, data.Length, PercentComplete, item.Retries, item.TotalRetries);
                }
                
                // Give a small window for the panel to process last command, 
                // if we dont do this for most commands panel gets disconnected before it can finish processing last request
                if (_config.DelayBeforeTransmission > 0)
                {
                    await Task.Delay(_config.DelayBeforeTransmission);
                }

                // _lastSent is recorded for every packet, so ProcessCommand matches the next
                // arriving reply against it.
                _client.SendAsync(data, data.Length, _endPoint);
                _lastSent = item;
                _lastSent.LastTry = DateTime.UtcNow;

                // Packet will get resend on timeout, so clear any more send events
                if (needVerification)
                {
                    while (_sendQueue.Count > 0)
                        _sendQueue.Dequeue();

                    // The delay grows with each attempt: with InitialRetryDelay 1000, the third
                    // try waits 3000 ms. An EraseFlash always waits EraseRetryDelay, and either
                    // value is capped at MaxRetryDelay, so a 2500 cap turns 3000 into 2500.
                    int delay = (item.Retries * _config.InitialRetryDelay);

                    if(_lastSent.OutgoingPacket.CommandType == Commands.EraseFlash)
                        delay = _config.EraseRetryDelay;

                    if (delay > _config.MaxRetryDelay)
                        delay = _config.MaxRetryDelay;


                    // The period equals the due time, so the timer keeps firing at this interval
                    // until a reply stops it or the callback re-arms it.
                    _resendTimer.Change(delay, delay);
                    return false;
                } 
                else
                {
                    // JumpToApp ends the upload: both timers stop, so the restarting panel is
                    // neither resent to nor abandoned.
                    if (_lastSent.OutgoingPacket.CommandType == Commands.JumpToApp)
                    {
                        _resendTimer.Change(Timeout.Infinite, Timeout.Infinite);
                        _abandonTimer.Change(Timeout.Infinite, Timeout.Infinite);
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Accepts only a login from a session in Unknown and checks the reply against the awaited
        /// one. It then dispatches to the handler for the command, which queues what to send next.
        /// </summary>
        async Task ProcessCommand(Packet packet)
        {

            _log.LogDebug("Processing command for panel {0}:{1}. Data Length {2}, Command Type {3}", _id, _panelId, packet.PacketData.Length, packet.Command);

            if (packet.Command != Commands.LoginWithInfo && _stage == UDPFirmwareUpdateServer.UpdateStage.Unknown)
            {
                _log.LogError("Received command of type {0} but panel at {1} is not logged in", packet.Command, _id);
                return;
            }

            // Check if we recieved the command we are waiting on
            if (_lastSent != null)
            {
                if (_lastSent.ExpectedResponse != null)
                {
                    // Only the command is compared; the payload of the expected Packet plays no
                    // part.
                    if (_lastSent.ExpectedResponse.Command != packet.Command)
                    {
                        _log.LogError("Waiting on a response of type {0} but received a command of type {1}. Something appears to have gone wrong, reseting state", _lastSent.ExpectedResponse.Command, packet.Command);
                        ResetState(Validation.BadResponse);
                        // After the reset only a login is handled, as for any session in Unknown.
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
                    // A sent packet that expected no reply is simply forgotten when anything
                    // arrives.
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
                    _log.LogError("Unknown command of type {0} received for panel {1}", packet.Command, _id);
                    break;
            }


        }

        /// <summary>
        /// Fields that HandleLogin parses from a LoginWithInfo payload.
        /// </summary>
        private class LoginCommand
        {
            public uint PanelId { get; set; }
            public FirmwareVersion FirmwareVersion { get; set; }
            public BootLoaderVersion BootloaderVersion { get; set; }
            public string MacAddress { get; set; }

        }

        /// <summary>
        /// Records the panel's identity and versions, reconciles the device type with the one
        /// stored for this panel, and picks the file to upload. A panel in boot-updater mode gets
        /// the boot loader update file. One whose boot loader is below the minimum and whose
        /// firmware is newer than a fixed reference version gets the boot updater. Every other
        /// panel gets the firmware for its device type, and each path that continues queues the
        /// login reply and then an erase.
        /// </summary>
        async Task HandleLogin(byte[] data)
        {
            var request = ByteParser.MapTo(new LoginCommand(), data, (context, obj) =>
            {
                obj.PanelId = context.ReadUInt32();
                obj.BootloaderVersion = context.ReadBootLoaderVersion();
                obj.FirmwareVersion = context.ReadFirmwareVersion();
                // The MAC address is read only when the payload is longer than 12 bytes; otherwise
                // MacAddress stays null.
                if (data.Length > 12)
                    obj.MacAddress = context.ReadMacAddress();
            });



            _bootloaderVersion = request.BootloaderVersion;
            _firmwareVersion = request.FirmwareVersion;
            _panelId = request.PanelId;
            MacAddress = request.MacAddress;


            // The tracker is keyed by the part of Id before the first colon together with the
            // panel id, and returns null when nothing is stored.
            var savedPanelType = _panelTypeTracker.GetPanelType(Id.Split(':').First(), PanelId);

            if(FirmwareVersion.TypeOfDevice != savedPanelType)
            {

                // A reported INVALID type is replaced by the stored type when there is one;
                // otherwise INVALID is kept and used to look up the firmware file.
                if(FirmwareVersion.TypeOfDevice == FirmwareDeviceType.INVALID)
                {
                    _log.LogWarning("Received Unknown Firmware Device Type for {0}", Id);
                    if (savedPanelType != null)
                    {
                        _log.LogInformation("Found saved firmware device type for {0} - {1}", Id, savedPanelType);
                        _firmwareVersion.TypeOfDevice = savedPanelType.Value;
                    }
                }
                else if (savedPanelType != null) { 
                    
                    // When a stored type differs from the reported one, the session stops only if
                    // the firmware date's year is 2016; for any other year the reported type is
                    // used.
                    if(FirmwareVersion.FirmwareDate.Year == 2016)
                    {
                        _log.LogWarning("Could not determine correct firmware for {0}. Panel reports {1}, server reports {2}", Id, FirmwareVersion.TypeOfDevice, savedPanelType);
                        RaiseClientLoggedIn(FirmwareVersion.TypeOfDevice);
                        RaiseClientDisconnected(Validation.FirmwareMismatch);
                        return;
                    }
                }
            } else
            {
                _log.LogInformation("Connected Client {0} Reports Device Type of {1}", Id, FirmwareVersion);
            }

            // Combines the low nibble of payload byte 4 with byte 7 shifted up by four, so only
            // byte 4's low nibble decides the ODM case. For example, byte 4 = 0x2F gives low
            // nibble 0xF, so an ODM boot loader counts as a boot updater.
            uint convertedBootloaderVersionPanel = data[4] & 0xFu;
            convertedBootloaderVersionPanel |= (uint)(data[7] << 4);

            _isBootUpdater = BootloaderVersion.TypeOfDevice == BootLoaderType.ODM_BOOT_UPDATER
                        || BootloaderVersion.TypeOfDevice == BootLoaderType.PRS_BOOT_UPDATER
                        || (BootloaderVersion.TypeOfDevice == BootLoaderType.ODM && (convertedBootloaderVersionPanel & 0xF) == 0xF);

            // The login reply expects no response, so it goes out ahead of the erase in the same
            // ProcessOutgoingData pass.
            _sendQueue.Enqueue(new QueueItem(new OutgoingPacket(Commands.LoginWithInfo), 0));

            _stage = UDPFirmwareUpdateServer.UpdateStage.LoggedIn;

            // Mercury and PRS_Mercury panels use the PRS boot files; every other type uses the ODM
            // ones.
            var updaterHex = (FirmwareVersion.TypeOfDevice == FirmwareDeviceType.Mercury ||
                                FirmwareVersion.TypeOfDevice == FirmwareDeviceType.PRS_Mercury) ? 
                                FirmwareDeviceType.PRS_Boot_Updater : FirmwareDeviceType.ODM_Boot_Updater;
            var updateHex = (FirmwareVersion.TypeOfDevice == FirmwareDeviceType.Mercury ||
                                FirmwareVersion.TypeOfDevice == FirmwareDeviceType.PRS_Mercury) ?
                                FirmwareDeviceType.PRS_Update_Boot_Loader : FirmwareDeviceType.ODM_Update_Boot_Loader;

            if (_isBootUpdater || 
                (NeedsBootLoaderUpdate && FirmwareVersion > FirmwareVersion.GetVersion(new DateTime(2018, 5, 1), 0, default(FirmwareDeviceType), default(FirmwareVersion.FirmwareMode))))
            {
                _log.LogInformation("Connected Client {0} Entering boot updater mode", Id, FirmwareVersion);
                var hexFile = await _hexFileManager.GetEntry(updaterHex);
                var updateFile = await _hexFileManager.GetEntry(updateHex);
                // Both boot files must exist; if either is missing, the panel falls through to a
                // normal firmware upload.
                if (hexFile == null || updateFile == null)
                {
                    _log.LogWarning("Panel {0} needs a boot loader update but bootloader files not available. Skipping", Id);
                } else
                {
                    _log.LogInformation("Panel {0} reports old bootloader version {1}, uploading {2}", Id, BootloaderVersion, _isBootUpdater ? updateHex : updaterHex);
                    RaiseClientLoggedIn(_isBootUpdater ? updateHex : updaterHex);
                    RaiseClientStatus("");

                    SetActiveHexFile(_isBootUpdater ? updateFile : hexFile);
                    DoFlashErase();
                    return;
                }
            }

            // With no file for the device type, the panel is logged out and reported disconnected
            // without any upload.
            var firmwareFile = await _hexFileManager.GetEntry(FirmwareVersion.TypeOfDevice);
            if(firmwareFile == null)
            {
                _log.LogWarning("Firmware does not exist for panel {0} of type {1}", Id, FirmwareVersion.TypeOfDevice);
                _sendQueue.Enqueue(new QueueItem(new OutgoingPacket(Commands.Logout), 1));
                RaiseClientDisconnected(Validation.FirmwareNotFound);
                return;
            }


            _log.LogInformation("Panel {0} reports firmware {1}, uploading {2}", Id, FirmwareVersion, FirmwareVersion.TypeOfDevice);
            RaiseClientLoggedIn(FirmwareVersion.TypeOfDevice);
            RaiseClientStatus("");
            SetActiveHexFile(firmwareFile);
            DoFlashErase();
        }

        /// <summary>
        /// Queues an EraseFlash that waits for an EraseFlash reply, with up to MaxAttempts resends;
        /// that reply starts the chunk upload.
        /// </summary>
        void DoFlashErase()
        {
            RaiseClientStatus("");
            _sendQueue.Enqueue(new QueueItem(new OutgoingPacket(Commands.EraseFlash), _config.MaxAttempts, new Packet(Commands.EraseFlash, Array.Empty<byte>())));
        }

        /// <summary>
        /// Changing files restarts the line position, so the new file is sent from its first line.
        /// </summary>
        void SetActiveHexFile(HexFile hexFile)
        {
            _currentHexLine = 0;
            _currentHexFile = hexFile;
        }

        /// <summary>
        /// Each acknowledged chunk triggers the next; the reply payload is not inspected.
        /// </summary>
        async Task HandleProgramFlash(byte[] data)
        {
            await SendNextFlashChunk();
        }

        Task HandleLogout(byte[] data)
        {
            ResetState();
            return Task.CompletedTask;
        }

        /// <summary>
        /// A JumpToApp from the panel ends the session the same way as a logout.
        /// </summary>
        Task HandleJumpToApp(byte[] data)
        {
            ResetState();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Marks the erase done, which moves progress to 0.1, and queues the first chunk.
        /// </summary>
        async Task HandleEraseFlash(byte[] data)
        {
            _stage = UDPFirmwareUpdateServer.UpdateStage.Erased;
            
            _log.LogDebug("Panel {0} reports flash memory erased successfully", _id);
            await SendNextFlashChunk();
        }

        /// <summary>
        /// Compares the panel's CRC with the file's. A match moves to Restart and queues a
        /// JumpToApp; a mismatch starts again from a fresh erase with the line position and timing
        /// reset.
        /// </summary>
        Task HandleCRC(byte[] data)
        {

            // The panel sends the CRC low byte first: data [0x34, 0x12] gives 0x1234.
            int calculatedCRC = data[1] << 8 & 0xFF00 | data[0] & 0xFF;

            if (calculatedCRC == _currentHexFile.CRC)
            {
                _stage = UDPFirmwareUpdateServer.UpdateStage.Restart;
                // JumpToApp expects no reply, so ProcessOutgoingData sends it, stops the timers
                // and returns true.
                _sendQueue.Enqueue(new QueueItem(new OutgoingPacket(Commands.JumpToApp), 1));

                RaiseClientStatus("");
            }
            else
            {
                _log.LogWarning("Panel {0} CRC failed. Restarting Process", _id);

                _currentHexLine = 0;
                _stage = UDPFirmwareUpdateServer.UpdateStage.LoggedIn;
                _startedOn = _timeProvider.UtcNow();
                // Clearing _lastSent drops the finished ReadCRC, so the erase becomes the only
                // awaited request.
                _lastSent = null;
                DoFlashErase();

                RaiseClientStatus(Validation.CRCFail);
            }

            return  Task.CompletedTask;
        }
 


        /// <summary>
        /// Queues the next block of up to LinesToSend lines as a ProgramFlash that awaits a
        /// ProgramFlash reply; once no lines remain, it queues a ReadCRC instead.
        /// </summary>
        Task SendNextFlashChunk()
        {
            if(_currentHexFile == null)
            {
                _log.LogError("Hex file not set for panel {0} something has gone wrong", _id);
                _sendQueue.Enqueue(new QueueItem(new OutgoingPacket(Commands.Logout), 1));
                RaiseClientDisconnected(Validation.NoHexSet);
                return Task.CompletedTask;
            }

            // The position advances by the line count GetLineSelection reports, for example from
            // 32 to 48 when it returns 16 lines.
            var block = _currentHexFile.GetLineSelection(_currentHexLine, _config.LinesToSend, out int sectionLines);
            if (block == null || sectionLines == 0)
            {
                ushort crc = _currentHexFile.CRC;

                // Verify the CRC!

                _stage = UDPFirmwareUpdateServer.UpdateStage.VerifyCRC;
                RaiseClientStatus("");

                // The ReadCRC payload is ten bytes, each field least significant byte first: four
                // bytes of start address, four of firmware length and two of CRC.
                _sendQueue.Enqueue(new QueueItem(new OutgoingPacket(Commands.ReadCRC, 
                    new byte[] { 
                        (byte)_currentHexFile.VirtualStartAddress,
                        (byte)((_currentHexFile.VirtualStartAddress) >> 8), 
                        (byte)((_currentHexFile.VirtualStartAddress) >> 16), 
                        (byte)((_currentHexFile.VirtualStartAddress) >> 24),
                        (byte)_currentHexFile.FirmwareByteLength,
                        (byte)(_currentHexFile.FirmwareByteLength >> 8),
                        (byte)(_currentHexFile.FirmwareByteLength >> 16),
                        (byte)(_currentHexFile.FirmwareByteLength >> 24),
                        (byte)_currentHexFile.CRC,
                        (byte)(_currentHexFile.CRC >> 8)
                    }), 
                    _config.MaxAttempts, new Packet(Commands.ReadCRC, null)));

                // Progress stays at 0.99 during VerifyCRC whatever the line position.
                _currentHexLine = 0;

                return Task.CompletedTask;
            }

            _stage = UDPFirmwareUpdateServer.UpdateStage.UpdatingFirmware;
            RaiseClientStatus("");

            _sendQueue.Enqueue(new QueueItem(new OutgoingPacket(Commands.ProgramFlash, block), _config.MaxAttempts, new Packet(Commands.ProgramFlash, Array.Empty<byte>())));
            _currentHexLine += sectionLines;

            return Task.CompletedTask;
        }


        /// <summary>
        /// Reports the versions as text together with the file type chosen for upload.
        /// </summary>
        void RaiseClientLoggedIn(FirmwareDeviceType file)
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
        /// A disconnect counts as successful only in the Restart stage, which follows a matching
        /// CRC.
        /// </summary>
        void RaiseClientDisconnected(string reason) { 
            ClientDisconnected?.Invoke(this, new ClientDisconnectedEventArgs
            {
                Id = Id,
                PanelId = PanelId,
                WasSuccessful = Stage == UDPFirmwareUpdateServer.UpdateStage.Restart,
                DisconnectReason = reason
            });
        }

        /// <summary>
        /// The status reads Stage and PercentComplete at call time, so callers change the stage
        /// before raising it.
        /// </summary>
        void RaiseClientStatus(string message = "")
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

        /// <summary>
        /// Errors from disposing the timers are swallowed, including the null reference when Setup
        /// never ran. Clearing _client makes later receive and send calls return without sending.
        /// </summary>
        public void Dispose()
        {
            try
            {
                _abandonTimer.Dispose();
            }catch(Exception)
            {

            }

            try
            {
                _resendTimer.Dispose();
            }catch(Exception)
            {

            }
            _client = null;
        }

        /// <summary>
        /// Retries starts at 1, so the first send counts as attempt one and the first resend delay
        /// equals InitialRetryDelay. The resend timer is armed only for items with an
        /// ExpectedResponse.
        /// </summary>
        class QueueItem
        {
            public QueueItem(OutgoingPacket outgoingPacket, int totalRetries, Packet expectedResponse = null)
            {
                Retries = 1;
                OutgoingPacket = outgoingPacket;
                TotalRetries = totalRetries;
                ExpectedResponse = expectedResponse;
            }
            public OutgoingPacket OutgoingPacket { get; }
            public int Retries { get; set; }
            public int TotalRetries { get; }
            public DateTime LastTry { get; set; }
            public Packet ExpectedResponse { get; }
        }
    }

    
}
