/*
 * Translates commands from the web front end, each keyed by an integration id, into calls on the
 * RENBELIX panel session held by the UDP server. Each public method looks up the session and then the
 * partition, zone or keypad through the private helpers, which throw when an index is absent. It
 * maps front-end enum values to SDK values, builds an access credential from the session's stored
 * master code, and runs the SDK call through ExecuteRequest. ExecuteRequest turns any result other
 * than Request_Ok into an exception. The master code on the session's AlarmPanel is state shared
 * by most commands, and UpdateMasterCode replaces it. Access-code management is handed to the
 * session's AccessCodes object.
 */
using App.RENBELIXServer.SDK;
using App.RENBELIXServer.Server;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using ProtectorNet.Alarm.Abstract;
using ProtectorNet.Alarm.Abstract.Enums;
using ProtectorNet.CommonActors;
using ProtectorNet.Lang;
using System.Data;
using System.Runtime.InteropServices;
using BRAVEBEX.RENBELIX_InteractiveSDK;
using BRAVEBEX.RENBELIX_InteractiveSDK.Security;

namespace App.RENBELIXServer.WebToRENBELIX
{
    public class WebToAlarmLink : IWebToAlarmLink
    {
        private readonly ILogger<WebToAlarmLink> _logger;
        /// <summary>
        /// Source of panel sessions; every command resolves its session here by integration id.
        /// </summary>
        private readonly RENBELIXAlarmUDPServer _udpServer;

        public WebToAlarmLink(ILogger<WebToAlarmLink> logger, RENBELIXAlarmUDPServer udpServer)
        {
            _logger = logger;
            _udpServer = udpServer;
        }

        /// <summary>
        /// Disposing the session ends the panel link; an id with no session gives null and makes
        /// this a no-op.
        /// </summary>
        public Task DisconnectPanel(string integrationId)
        {
            var session = GetRENBELIXSession(integrationId);
            session?.Dispose();

            return Task.CompletedTask;
        }

        /// <summary>
        /// The credential is built from the old master code before anything changes, and the
        /// partitions' codes are read with it. The first code equal to the master code is written
        /// with newCode and that ends the update; AlarmPanel.MasterCode becomes newCode only when
        /// the write succeeds.
        /// </summary>
        public async Task UpdateMasterCode(string integrationId, string newCode)
        {
            // get renbelix panel
            var session = GetRENBELIXSession(integrationId);

            // read access code indexes
            IAccessCredentials credential = session.CreateAccessCredential(session.AlarmPanel.MasterCode);
            // Freshens each code and skips codes whose read fails. It stops at the first code
            // equal to the master code and returns the SetValue result. With no match it returns
            // null.
            IRequestResult getAllCodes(IPartition partition, IAccessCredentials credential)
            {
                IRequestResult ret = null;
                foreach (var code in partition.AccessCodeManager.AccessCodes)
                {
                    ret = code.Freshen(credential);
                    if (ret.ReadWriteResultCode != RequestResultCode.Request_Ok)
                    {
                        continue;
                    }

                    if (code.Value == session.AlarmPanel.MasterCode)
                    {
                        // write access codes
                        ret = code.SetValue(credential, newCode);
                        if (ret.ReadWriteResultCode == RequestResultCode.Request_Ok)
                            session.AlarmPanel.MasterCode = newCode;
                        return ret;
                    }
                }
                return null;
            }

            // get user code to update
            foreach (var partition in session.SecurityBase.PartitionManager.Partitions)
            {
                // A failed write raises an exception here. The first code written ends the search,
                // as the codes of later partitions are then checked against the new master code.
                var result = getAllCodes(partition, credential);
                if (result != null)
                {
                    await ExecuteRequest(() => result);
                    return;
                }
            }
        }

        public async Task WritePartitionLabel(string integrationId, int partitionIndex, string label)
        {
            var renbelixPartition = GetRENBELIXPartition(integrationId, partitionIndex);
            await ExecuteRequest(() => renbelixPartition.UpdateLabel(label));
        }

        public async Task WriteZoneLabel(string integrationId, int partitionIndex, int zoneIndex, string label)
        {
            var renbelixZone = GetRENBELIXZone(integrationId, partitionIndex, zoneIndex);
            await ExecuteRequest(() => renbelixZone.UpdateLabel(label));
        }

        /// <summary>
        /// ArmHome maps to ArmedStay and ArmHomeSilent to ArmedStayImmediate. Any other state
        /// throws before a session is looked up, so nothing reaches the panel.
        /// </summary>
        public async Task ArmPartitionAsync(string integrationId,int partitionIndex, AlarmArmState state)
        {
            PartitionArmedState renbelixState;

            switch (state)
            {
                case AlarmArmState.Away:
                    renbelixState = PartitionArmedState.ArmedAway;
                    break;
                case AlarmArmState.Stay:
                    renbelixState = PartitionArmedState.ArmedStay;
                    break;
                case AlarmArmState.Night:
                    renbelixState = PartitionArmedState.ArmedStayImmediate;
                    break;
                default:
                    throw new NotImplementedException($"Unsupported AlarmArmState {state} for ArmPartition");
            }

            // Arming is authorised with the panel's stored master code, not a code supplied by the
            // front end.
            var renbelixSession = GetRENBELIXSession(integrationId);
            var accessCred = renbelixSession.CreateAccessCredential(renbelixSession.AlarmPanel.MasterCode);
            var renbelixPartition = GetRENBELIXPartition(integrationId, partitionIndex);
            await ExecuteRequest(() => renbelixPartition.ArmPartitionWithAccessCredentials(accessCred, renbelixState));
        }

        public async Task DisarmPartitionAsync(string integrationId, int partitionIndex)
        {
            var renbelixSession = GetRENBELIXSession(integrationId);
            var accessCred = renbelixSession.CreateAccessCredential(renbelixSession.AlarmPanel.MasterCode);
            var renbelixPartition = GetRENBELIXPartition(integrationId, partitionIndex);
            await ExecuteRequest(() => renbelixPartition.DisarmPartitionWithAccessCredentials(accessCred));
        }

        /// <summary>
        /// Fire, medical and panic map to FAP types, and the request is sent without an access
        /// credential. Other values throw before any panel lookup.
        /// </summary>
        public async Task ActivateAlarmAsync(string integrationId, int partitionIndex, ActivateAlarmType type)
        {
            FAPType fapType;
            switch (type)
            {
                case ActivateAlarmType.Fire:
                    fapType = FAPType.FiretType;
                    break;
                case ActivateAlarmType.Aux:
                    fapType = FAPType.Medical;
                    break;
                case ActivateAlarmType.Panic:
                    fapType = FAPType.Panic;
                    break;
                default:
                    throw new NotImplementedException($"Unsupported ActivateAlarmType {type} for ActivateAlarm");
            }

            var renbelixPartition = GetRENBELIXPartition(integrationId, partitionIndex);
            await ExecuteRequest(() => renbelixPartition.ActivateFAP(fapType));
        }

        /// <summary>
        /// Calls SilenceTroubleBeepsForThisPartition with the master-code credential.
        /// </summary>
        public async Task SilenceAlarmAsync(string integrationId, int partitionIndex)
        {
            var session = GetRENBELIXSession(integrationId);
            var accessCred = session.CreateAccessCredential(session.AlarmPanel.MasterCode);
            var renbelixPartition = GetRENBELIXPartition(integrationId, partitionIndex);
            await ExecuteRequest(() => renbelixPartition.SilenceTroubleBeepsForThisPartition(accessCred));
        }

        /// <summary>
        /// Toggle maps to PulseOutput, so the output is pulsed rather than flipped between its two
        /// states.
        /// </summary>
        public async Task ActivateCommandOutputAsync(string integrationId, int partitionIndex, int outputIndex, ToggleState state)
        {
            CommandOutputState commandState;
            switch (state)
            {
                case ToggleState.Activate:
                    commandState = CommandOutputState.Enabled;
                    break;
                case ToggleState.Deactivate:
                    commandState = CommandOutputState.Disabled;
                    break;
                case ToggleState.Toggle:
                    commandState = CommandOutputState.PulseOutput;
                    break;
                default:
                    throw new NotImplementedException($"Unsupported ToggleState {state} for ActivateCommandOutput");
            }

            var renbelixSession = GetRENBELIXSession(integrationId);
            var accessCred = renbelixSession.CreateAccessCredential(renbelixSession.AlarmPanel.MasterCode);
            var renbelixPartition = GetRENBELIXPartition(integrationId, partitionIndex);
            // The output index is narrowed to a byte; in an unchecked context 257 becomes 1.
            await ExecuteRequest(() => renbelixPartition.ActivateCommandOutput(accessCred, (byte)outputIndex, commandState));
        }

        /// <summary>
        /// As with outputs, Toggle maps to the Pulsed chime state.
        /// </summary>
        public async Task SetDoorChimeStateAsync(string integrationId, int partitionIndex, ToggleState state)
        {
            DoorChimeEnabledState renbelixState;
            switch (state)
            {
                case ToggleState.Activate:
                    renbelixState = DoorChimeEnabledState.On;
                    break;
                case ToggleState.Deactivate:
                    renbelixState = DoorChimeEnabledState.Off;
                    break;
                case ToggleState.Toggle:
                    renbelixState = DoorChimeEnabledState.Pulsed;
                    break;
                default:
                    throw new NotImplementedException($"Unsupported ToggleState {state} for SetDoorChimeState");
            }

            var renbelixSession = GetRENBELIXSession(integrationId);
            var accessCred = renbelixSession.CreateAccessCredential(renbelixSession.AlarmPanel.MasterCode);
            var renbelixPartition = GetRENBELIXPartition(integrationId, partitionIndex);
            await ExecuteRequest(() => renbelixPartition.WriteDoorChimeEnabledState(accessCred, renbelixState));
        }

        /// <summary>
        /// Returns false when no session exists for the id; otherwise the keypad is usable only
        /// while the session is not flagged BeingUsed.
        /// </summary>
        public async Task<bool> CanUseKeypad(string integrationId)
        {
            var session = GetRENBELIXSession(integrationId);
            if (session == null) return false;

            return !session.BeingUsed;
        }

        /// <summary>
        /// ToRENBELIX converts the front-end key to the SDK key. The press goes to the keypad GetKeyPad
        /// returns, configured for partitionIndex.
        /// </summary>
        public async Task KeyPressed(string integrationId, int partitionIndex, AlarmKeypad key)
        {
            var keypad = GetKeyPad(integrationId, partitionIndex);
            var converted = key.ToRENBELIX();
            await ExecuteRequest(() => keypad.KeyPress(converted));
        }

        /// <summary>
        /// The refresh result is discarded rather than passed to ExecuteRequest, so a failed
        /// refresh raises no exception.
        /// </summary>
        public async Task RefreshAlarmPartition(string integrationId, int partitionIndex)
        { 
            var renbelixSession = GetRENBELIXSession(integrationId);
            var renbelixPartition = GetRENBELIXPartition(integrationId, partitionIndex);
            var accessCred = renbelixSession.CreateAccessCredential(renbelixSession.AlarmPanel.MasterCode);
            renbelixPartition.Refresh(accessCred);
        }

        /// <summary>
        /// state true asks the panel to bypass the zone and false to remove the bypass.
        /// </summary>
        public async Task BypassZoneAsync(string integrationId, int partitionIndex, int zoneIndex, bool state)
        {
            var renbelixSession = GetRENBELIXSession(integrationId);
            var accessCred = renbelixSession.CreateAccessCredential(renbelixSession.AlarmPanel.MasterCode);
            var renbelixZone = GetRENBELIXZone(integrationId, partitionIndex, zoneIndex);
            await ExecuteRequest(() =>  renbelixZone.WriteZoneBypass(accessCred, state));
        }

        public async Task SetZoneBypassEnableAsync(string integrationId, int partitionIndex, int zoneIndex, bool state)
        {
            var renbelixSession = GetRENBELIXSession(integrationId);
            var accessCred = renbelixSession.CreateAccessCredential(renbelixSession.AlarmPanel.MasterCode);
            var renbelixZone = GetRENBELIXZone(integrationId, partitionIndex, zoneIndex);
            // Changes the zone's local attributes, writes them to the panel and then refreshes the
            // zone. A failed write is returned to ExecuteRequest; otherwise the refresh result is
            // checked.
            await ExecuteRequest(() => { renbelixZone.Attributes.BypassEnable = state ? ZoneAttributesBypassEnableState.On : ZoneAttributesBypassEnableState.Off; var writeResult = renbelixZone.Attributes.WriteZoneAttributes(accessCred); if (writeResult.ReadWriteResultCode != RequestResultCode.Request_Ok) return writeResult; return renbelixZone.Refresh(accessCred); });
        }

        public async Task SetZoneChimeFunctionEnableAsync(string integrationId, int partitionIndex, int zoneIndex, bool state)
        {
            var renbelixSession = GetRENBELIXSession(integrationId);
            var accessCred = renbelixSession.CreateAccessCredential(renbelixSession.AlarmPanel.MasterCode);
            var renbelixZone = GetRENBELIXZone(integrationId, partitionIndex, zoneIndex);
            // Same sequence as the bypass-enable setter, applied to the zone's chime function
            // attribute.
            await ExecuteRequest(() => { renbelixZone.Attributes.ChimeFunction = state ? ZoneAttributesChimeFunctionState.On : ZoneAttributesChimeFunctionState.Off; var writeResult = renbelixZone.Attributes.WriteZoneAttributes(accessCred); if (writeResult.ReadWriteResultCode != RequestResultCode.Request_Ok) return writeResult; return renbelixZone.Refresh(accessCred); });
        }

        /// <summary>
        /// Clears only the Duress flag from the partition's alarm source and keeps the other flags;
        /// for example Duress|Fire becomes Fire.
        /// </summary>
        public async Task ResetDuress(string integrationId, int partitionIndex) 
        {
            var renbelixSession = GetRENBELIXSession(integrationId);

            if (renbelixSession == null) return;

            // A partition with no recorded alarm source has nothing to clear.
            if (!renbelixSession.PartitionAlarms.TryGetValue((uint)partitionIndex, out var alarmSource)) return;

            var newSource = alarmSource & ~AlarmSource.Duress;

            // TryUpdate replaces the value only if it still equals the one just read. If another
            // thread changed it in between, the call returns false and the duress flag stays set.
            renbelixSession.PartitionAlarms.TryUpdate((uint)partitionIndex, newSource, alarmSource);
            // Refresh the partition to force checking for the duress resetting
            var partition = renbelixSession.SecurityBase.PartitionManager.Partitions
                .FirstOrDefault(e => e.SystemIndex == partitionIndex);
            if (partition != null)
            {
                _logger.LogDebug("Refresh Partition for Duress reset");
                // Both refreshes use the installer credentials rather than the master code. Only
                // the partition refresh result is logged, and neither result raises an exception.
                var res = partition.Refresh(renbelixSession.SecurityBase.InstallerCredentials);
                _logger.LogDebug("Refresh res = {0}", res.ResultDescription);
                partition.PartitionStateData.Refresh(renbelixSession.SecurityBase.InstallerCredentials);
            }
        }

        /// <summary>
        /// Like RefreshAlarmPartition, the zone refresh result is discarded.
        /// </summary>
        public async Task RefreshAlarmZone(string integrationId, int partitionIndex, int zoneIndex)
        {
            var renbelixSession = GetRENBELIXSession(integrationId);
            var accessCred = renbelixSession.CreateAccessCredential(renbelixSession.AlarmPanel.MasterCode);
            var renbelixZone= GetRENBELIXZone(integrationId, partitionIndex, zoneIndex);
            renbelixZone.Refresh(accessCred);
        }

        /// <summary>
        /// Adding, removing, updating and setting attributes of codes are all handed to the
        /// session's AccessCodes object, which decides how indices are allocated.
        /// </summary>
        public async Task AddAccessCodeAsync(string integrationId, string name, string value)
        {
            var session = GetRENBELIXSession(integrationId);
            await session.AccessCodes.AddAccessCodeAsync(name, value);
        }

        public async Task RemoveAccessCodeAsync(string integrationId, int accessCodeIndex)
        {
            var session = GetRENBELIXSession(integrationId);
            await session.AccessCodes.RemoveAccessCodeAsync(accessCodeIndex);
        }

        public async Task AssignAccessCodeAsync(string integrationId, int accessCodeIndex, int[] partitionIndice)
        {
            var session = GetRENBELIXSession(integrationId);
            // Partition indices are converted element by element to uint; a negative int such as
            // -1 becomes 4294967295.
            session.AccessCodes.AssignAccessCode((uint)accessCodeIndex, partitionIndice.Select(i => (uint)i).ToArray());
        }

        public async Task UnassignAccessCodeAsync(string integrationId, int accessCodeIndex, int[] partitionIndice)
        {
            var session = GetRENBELIXSession(integrationId);
            session.AccessCodes.UnassignAccessCode((uint)accessCodeIndex, partitionIndice.Select(i => (uint)i).ToArray());
        }

        public async Task UpdateAccessCodeAsync(string integrationId, int accessCodeIndex, string label, string value)
        {
            var session = GetRENBELIXSession(integrationId);
            await session.AccessCodes.UpdateAccessCodeAsync((uint)accessCodeIndex, label, value);
        }

        public async Task SetAccessCodeAttributesAsync(string integrationId, int accessCodeIndex, AccessCodeAttributes permission)
        {
            var session = GetRENBELIXSession(integrationId);
            session.AccessCodes.UpdateAccessCodeAttributes((uint)accessCodeIndex, permission);
        }


        /// <summary>
        /// Returns whatever the server holds for the id, possibly null. Only DisconnectPanel,
        /// CanUseKeypad and ResetDuress check for null; the other callers use the result directly.
        /// </summary>
        private RENBELIXAlarmPanelSession GetRENBELIXSession(string integrationId)
        {
            var session = _udpServer.GetSession(integrationId);

            return session;
        }

        /// <summary>
        /// Throws a formatted Validation message when no partition carries the SystemIndex.
        /// SingleOrDefault also throws if two partitions share one index.
        /// </summary>
        private IPartition? GetRENBELIXPartition(string integrationId, int partitionIndex)
        {
            var session = GetRENBELIXSession(integrationId);

            if (!session.SecurityBase.PartitionManager.Partitions.Select(p=>p.SystemIndex).Contains((uint)partitionIndex))
                throw new Exception(string.Format(Validation.AlarmPartitionNotFound, partitionIndex, integrationId));

            return session.SecurityBase.PartitionManager.Partitions.Where(p => p.SystemIndex == partitionIndex).SingleOrDefault();
        }

        /// <summary>
        /// The zone is looked up inside the given partition's ZoneManager, so a zone index that
        /// exists only in another partition gives the not-found exception.
        /// </summary>
        private IZone? GetRENBELIXZone(string integrationId, int partitionIndex, int zoneIndex)
        {
            var session = GetRENBELIXPartition(integrationId, partitionIndex);
            if (!session.ZoneManager.Zones.Select(z => z.SystemIndex).Contains((uint)zoneIndex))
                throw new Exception(string.Format(Validation.AlarmZoneNotFound, zoneIndex, integrationId));
            return session.ZoneManager.Zones.Where(z => z.SystemIndex == zoneIndex).SingleOrDefault();
        }

        /// <summary>
        /// Throws when the panel reports no support for LCD addressable virtual keypads. A keypad
        /// is created and configured for partitionIndex only when none exists yet. Otherwise the
        /// first existing keypad is reused, and configured for partitionIndex in its own mode when
        /// it is bound to another partition.
        /// </summary>
        private IVirtualKeypad GetKeyPad(string integrationId, int partitionIndex)
        {
            var session = GetRENBELIXSession(integrationId);

            var manager = session.VirtualKeypadManager;
            manager.NumberOfSupportedVirtualKeypads(VirtualKeypadType.LCD_AddressableKeypad, out var numberOfKeypad);
            if (numberOfKeypad < 1)
                throw new Exception(string.Format(Validation.AlarmZoneNotFound, partitionIndex, integrationId));
            IVirtualKeypad keypad = null;

            if (manager.VirtualKeypads.Count()<1)
            {
                manager.CreateVirtualKeypad(VirtualKeypadType.LCD_AddressableKeypad, out keypad);
                keypad.Configure((uint)partitionIndex, VirtualKeypadMode.Standard);
            }
            else
            {
                keypad = manager.VirtualKeypads[0];
                if (keypad.Partition != (uint)partitionIndex)
                    keypad.Configure((uint)partitionIndex, keypad.Mode);
            }

            return keypad;
        }
        /// <summary>
        /// Runs the blocking SDK call on the thread pool. The request result carried by an
        /// InteractiveSdkException is treated like a returned result, and other exceptions
        /// propagate unchanged. A result other than Request_Ok is logged and raised as an
        /// exception.
        /// </summary>
        private async Task ExecuteRequest(Func<IRequestResult> action)
        {
            IRequestResult response = null;
            try
            {
                response = await Task.Run(() => action());
            }
            catch (InteractiveSdkException tie)
            {
                response = tie.SdkRequestResult;
            }
            catch (Exception)
            {
                throw;
            }

            if (response.ReadWriteResultCode == RequestResultCode.Request_Ok)
                return;

            _logger.LogError("RENBELIX Alarm command request failed: {0}", response.ReadWriteResultCode);

            // The message keeps the second underscore-separated part of the result code's name; a
            // name with three parts, such as A_B_C, yields only B. A name without an underscore is
            // used whole.
            var message = response.ReadWriteResultCode.ToString().Split("_");

            if (message.Length > 1)
                throw new Exception("Failed to perform request: " + message[1]);
            else
                throw new Exception("Failed to perform request: " + response.ReadWriteResultCode.ToString());
        }

        /// <summary>
        /// Only writes the message to the console.
        /// </summary>
        public async Task SendMessage(string message)
        {
            Console.WriteLine(message);
        }
    }
}
