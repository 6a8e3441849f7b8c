/*
 * Routes alarm operations for an integration id to that panel's live session, which is fetched
 * from the UDP server on every call. Partitions, zones and the virtual keypad are looked up by
 * system index, and a lookup that finds nothing throws with a localized message. Most commands
 * build an access credential from the session's stored master code and pass the SDK call to
 * ExecuteRequest, which runs it on a pool thread and turns any non-success result into a logged
 * exception. UpdateMasterCode changes that stored code, so every command after it authenticates
 * with the new value. Enabling zone bypass also saves the flag to the tenant database after the
 * panel write succeeds, and access-code operations are handed to the session's access-code
 * manager.
 */
#define RENBELIX

using App.RENBELIXServer.SDK;
using Microsoft.Extensions.Logging;
using ProtectorNet;
using ProtectorNet.Alarm.Abstract;
using ProtectorNet.Alarm.Abstract.Enums;
using ProtectorNet.CommonActors;
using ProtectorNet.Lang;
using ProtectorNet.MultiTenant.Database;
using System;
using System.Linq;
using System.Threading.Tasks;
using BRAVEBEX.RENBELIX_InteractiveSDK;
using BRAVEBEX.RENBELIX_InteractiveSDK.Security;

namespace App.RENBELIXServer.Server
{
    /// <summary>
    /// Translates platform-level alarm requests into RENBELIX Interactive SDK calls on the live panel
    /// session found by integration id. Most panel commands authenticate with the panel's stored
    /// master code.
    /// </summary>
    public class WebToAlarmLink : IWebToAlarmLink
    {
        /// <summary>
        /// Holds the live panel sessions keyed by integration id; every public method reaches the
        /// panel through it.
        /// </summary>
        private readonly RENBELIXAlarmUDPServer _udpServer;
        private readonly ILogger<WebToAlarmLink> _logger;
        /// <summary>
        /// Finds the tenant database from the session's tenant id; SetZoneBypassEnableAsync is its
        /// only user.
        /// </summary>
        private readonly ITenantDatabaseLocator _dbLocator;

        public WebToAlarmLink(ILogger<WebToAlarmLink> logger, RENBELIXAlarmUDPServer udpServer, ITenantDatabaseLocator dbLocator)
        {
            _logger = logger;
            _udpServer = udpServer;
            _dbLocator = dbLocator;
        }

        /// <summary>
        /// The null-conditional call skips a null session instead of throwing, so the returned task
        /// is already complete in both cases.
        /// </summary>
        public Task DisconnectPanel(string integrationId)
        {
            var panel = GetRENBELIXSession(integrationId);
            panel?.Dispose();
            return Task.CompletedTask;
        }

        /// <summary>
        /// The credential is built from the current master code before anything changes, and
        /// partitions are walked in array order. Codes whose Freshen result is not Success are
        /// skipped. Only the first code whose value equals the stored master code is rewritten. If
        /// no code matches, the method returns without writing anything and the stored master code
        /// stays as it was.
        /// </summary>
        public async Task UpdateMasterCode(string integrationId, string newCode)
        {
            var session = GetRENBELIXSession(integrationId);

            var credential = session.CreateAccessCredential(session.AlarmPanel.MasterCode);

            var partitions = session.SecurityBase.PartitionManager.Partitions;

            for (int i = 0; i < partitions.Length; i++)
            {
                var partition = partitions[i];
                foreach(var code in partition.AccessCodeManager.AccessCodes){
                      var ret = code.Freshen(credential);
                    if (ret.ReadWriteResultCode != RequestResultCode.Success)
                    {
                        continue;
                    }
                    // The first code written ends the update, as later partitions would be checked
                    // against the new master code with the old credential.
                    if (code.Value == session.AlarmPanel.MasterCode)
                    {
                        // ExecuteRequest throws on a failed result, so a rejected write leaves
                        // session.AlarmPanel.MasterCode holding the old code and the loop is not
                        // continued.
                        await ExecuteRequest(() => code.SetValue(credential, newCode));
                        // The stored master code is updated locally only after SetValue succeeds.
                        // Every later command builds its credential from this value.
                        session.AlarmPanel.MasterCode = newCode;
                        return;
                    }
                }



            }
        }

        /// <summary>
        /// Label writes take no access credential. An unknown partition index throws from
        /// GetRENBELIXPartition before any panel request is made.
        /// </summary>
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
        /// The platform state is mapped first, for example Night becomes Armed_Stay_Instant. Any
        /// state outside Away, Day and Night throws NotImplementedException before a session is
        /// fetched, so nothing is sent to the panel.
        /// </summary>
        public async Task ArmPartitionAsync(string integrationId, int partitionIndex, AlarmArmState state)
        {
            var renbelixState = state switch
            {
                AlarmArmState.Away => PartitionArmedState.Armed_Away,
                AlarmArmState.Day => PartitionArmedState.Armed_Stay,
                AlarmArmState.Night => PartitionArmedState.Armed_Stay_Instant,
                _ => throw new NotImplementedException($"Unsupported AlarmArmState {state} for ArmPartition")
            };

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
        /// Fire, ambulance and police alarms map one-to-one to panel FAP types. The request is sent
        /// without an access credential, unlike arming and disarming.
        /// </summary>
        public async Task ActivateAlarmAsync(string integrationId, int partitionIndex, ActivateAlarmType type)
        {
            var fapType = type switch
            {
                ActivateAlarmType.Fire => FAPType.FireAlarm,
                ActivateAlarmType.Ambulance => FAPType.AmbulanceAlarm,
                ActivateAlarmType.Police => FAPType.PoliceAlarm,
                _ => throw new NotImplementedException($"Unsupported ActivateAlarmType {type} for ActivateAlarm")
            };

            var renbelixPartition = GetRENBELIXPartition(integrationId, partitionIndex);

            await ExecuteRequest(() => renbelixPartition.ActivateFAP(fapType));
        }

        /// <summary>
        /// Trouble beeps are silenced only for the given partition, authenticated with the
        /// master-code credential.
        /// </summary>
        public async Task SilenceAlarmAsync(string integrationId, int partitionIndex)
        {
            var session = GetRENBELIXSession(integrationId);
            var accessCred = session.CreateAccessCredential(session.AlarmPanel.MasterCode);
            var renbelixPartition = GetRENBELIXPartition(integrationId, partitionIndex);

            await ExecuteRequest(() => renbelixPartition.SilenceTroubleBeepsForThisPartition(accessCred));
        }

        /// <summary>
        /// Pulse is accepted here but not by SetDoorChimeStateAsync. outputIndex is passed as a
        /// byte, so callers must keep it within 0–255.
        /// </summary>
        public async Task ActivateCommandOutputAsync(string integrationId, int partitionIndex, int outputIndex, ToggleState state)
        {
            var commandState = state switch
            {
                ToggleState.On => CommandOutputState.Activate,
                ToggleState.Off => CommandOutputState.Deactivate,
                ToggleState.Pulse => CommandOutputState.Pulse,
                _ => throw new NotImplementedException($"Unsupported ToggleState {state} for ActivateCommandOutput")
            };
            var renbelixSession = GetRENBELIXSession(integrationId);
            var accessCred = renbelixSession.CreateAccessCredential(renbelixSession.AlarmPanel.MasterCode);
            var renbelixPartition = GetRENBELIXPartition(integrationId, partitionIndex);

            await ExecuteRequest(() => renbelixPartition.ActivateCommandOutput(accessCred, (byte)outputIndex, commandState));
        }

        /// <summary>
        /// Toggle is accepted here, while Pulse falls to the default arm and throws before any
        /// panel traffic.
        /// </summary>
        public async Task SetDoorChimeStateAsync(string integrationId, int partitionIndex, ToggleState state)
        {
            var renbelixState = state switch
            {
                ToggleState.On => DoorChimeEnabledState.ActivateDoorChime,
                ToggleState.Off => DoorChimeEnabledState.DeactivateDoorChime,
                ToggleState.Toggle => DoorChimeEnabledState.ToggleDoorChime,
                _ => throw new NotImplementedException($"Unsupported ToggleState {state} for SetDoorChimeState")
            };
            var renbelixSession = GetRENBELIXSession(integrationId);
            var accessCred = renbelixSession.CreateAccessCredential(renbelixSession.AlarmPanel.MasterCode);
            var renbelixPartition = GetRENBELIXPartition(integrationId, partitionIndex);

            await ExecuteRequest(() => renbelixPartition.WriteDoorChimeEnabledState(accessCred, renbelixState));
        }

        /// <summary>
        /// Returns the opposite of the session's BeingUsed flag, so the keypad counts as free only
        /// while the session is not in use.
        /// </summary>
        public async Task<bool> CanUseKeypad(string integrationId)
        {
            var session = GetRENBELIXSession(integrationId);

            return !session.BeingUsed;
        }

        /// <summary>
        /// The keypad is fetched first, which may rebind it to this partition, and the key is
        /// converted afterwards. Each press is sent as its own request.
        /// </summary>
        public async Task KeyPressed(string integrationId, int partitionIndex, AlarmKeypad key)
        {
            var keypad = GetKeyPad(integrationId, partitionIndex);
            var converted = key.ToRENBELIX();

            await ExecuteRequest(() => keypad.KeyPress(converted));
        }

        /// <summary>
        /// Sets or clears the bypass of one zone. This differs from SetZoneBypassEnableAsync, which
        /// changes the zone attribute that allows bypassing.
        /// </summary>
        public async Task BypassZoneAsync(string integrationId, int partitionIndex, int zoneIndex, bool state)
        {
            var renbelixSession = GetRENBELIXSession(integrationId);
            var accessCred = renbelixSession.CreateAccessCredential(renbelixSession.AlarmPanel.MasterCode);
            var renbelixZone = GetRENBELIXZone(integrationId, partitionIndex, zoneIndex);

            await ExecuteRequest(() => renbelixZone.WriteZoneBypass(accessCred, state));
        }

        /// <summary>
        /// The tenant database is located before the panel write, but it is only changed after
        /// ExecuteRequest returns. If the panel request fails, the exception leaves the database
        /// untouched.
        /// </summary>
        public async Task SetZoneBypassEnableAsync(string integrationId, int partitionIndex, int zoneIndex, bool state)
        {
            var renbelixSession = GetRENBELIXSession(integrationId);
            var accessCred = renbelixSession.CreateAccessCredential(renbelixSession.AlarmPanel.MasterCode);
            var renbelixZone = GetRENBELIXZone(integrationId, partitionIndex, zoneIndex);

            var tenantConnection = await _dbLocator.LocateDatabase(renbelixSession.TenantId);
            await ExecuteRequest(() =>
            {
                // The attribute is set on the in-memory zone, written to the panel, then
                // refreshed. A failed write is returned as the result before any refresh.
                renbelixZone.Attributes.BypassEnable = state ? ZoneAttributesBypassEnableState.Enabled : ZoneAttributesBypassEnableState.Disabled;
                var writeResult = renbelixZone.Attributes.WriteZoneAttributes(accessCred);
                if (writeResult.ReadWriteResultCode != RequestResultCode.Success)
                    return writeResult;
                return renbelixZone.Refresh(accessCred);
            });
            // The stored zone is matched by system index and panel id among rows that are not
            // soft-deleted, without using partitionIndex. A missing row is ignored, so the panel
            // change stands without a database record.
            var zone = tenantConnection.AlarmZones.FilterSoftDeleted().Where(z => z.SystemIndex == zoneIndex && z.AlarmPanelId == renbelixSession.AlarmPanelId ).FirstOrDefault();
            if (zone != null)
            {
                zone.BypassEnable = state;
                await tenantConnection.SaveChangesAsync();
            }
            
        }

        /// <summary>
        /// This follows the same set, write and refresh steps as SetZoneBypassEnableAsync for the
        /// chime attribute, but nothing is saved to the database.
        /// </summary>
        public async Task SetZoneChimeFunctionEnableAsync(string integrationId, int partitionIndex, int zoneIndex, bool state)
        {
            var renbelixSession = GetRENBELIXSession(integrationId);
            var accessCred = renbelixSession.CreateAccessCredential(renbelixSession.AlarmPanel.MasterCode);
            var renbelixZone = GetRENBELIXZone(integrationId, partitionIndex, zoneIndex);

            await ExecuteRequest(() =>
            {
                renbelixZone.Attributes.ChimeFunction = state ? ZoneAttributesChimeFunctionState.Enabled : ZoneAttributesChimeFunctionState.Disabled;
                var writeResult = renbelixZone.Attributes.WriteZoneAttributes(accessCred);
                if (writeResult.ReadWriteResultCode != RequestResultCode.Success)
                    return writeResult;
                return renbelixZone.Refresh(accessCred);
            });
        }

        /// <summary>
        /// Adding and removing codes are awaited operations on the session's access-code manager,
        /// which also chooses how the panel is updated.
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

        /// <summary>
        /// The call runs synchronously, so the returned task has already completed, or faulted,
        /// when the method returns.
        /// </summary>
        public async Task AssignAccessCodeAsync(string integrationId, int accessCodeIndex, int[] partitionIndice)
        {
            var session = GetRENBELIXSession(integrationId);

            session.AccessCodes.AssignAccessCode((uint)accessCodeIndex, partitionIndice.Cast<uint>().ToArray());
        }

        public async Task UnassignAccessCodeAsync(string integrationId, int accessCodeIndex, int[] partitionIndice)
        {
            var session = GetRENBELIXSession(integrationId);

            session.AccessCodes.UnassignAccessCode((uint)accessCodeIndex, partitionIndice.Cast<uint>().ToArray());
        }

        /// <summary>
        /// The label and value are updated together for the code at accessCodeIndex.
        /// </summary>
        public async Task UpdateAccessCodeAsync(string integrationId, int accessCodeIndex, string label, string value)
        {
            var session = GetRENBELIXSession(integrationId);

            await session.AccessCodes.UpdateAccessCodeAsync((uint)accessCodeIndex, label, value);
        }

        /// <summary>
        /// Attributes are applied synchronously through the access-code manager; the returned task
        /// carries any exception it throws.
        /// </summary>
        public async Task SetAccessCodeAttributesAsync(string integrationId, int accessCodeIndex, AccessCodeAttributes permission)
        {
            var session = GetRENBELIXSession(integrationId);

            session.AccessCodes.UpdateAccessCodeAttributes((uint)accessCodeIndex, permission);
        }

        #region Helpers

        /// <summary>
        /// Returns whatever session the UDP server holds for the id, without changing it; every
        /// helper below starts here.
        /// </summary>
        private RENBELIXAlarmPanelSession GetRENBELIXSession(string integrationId)
        {
            var renbelixSession = _udpServer.GetSession(integrationId);

            return renbelixSession;
        }

        /// <summary>
        /// The index is matched against each partition's SystemIndex, not its array position. For
        /// example, with partitions whose system indices are 1 and 2, index 2 returns the second
        /// one and index 0 throws. SingleOrDefault throws if two partitions share the same system
        /// index.
        /// </summary>
        private IPartition GetRENBELIXPartition(string integrationId, int partitionIndex)
        {
            var renbelixSession = GetRENBELIXSession(integrationId);
            if (!renbelixSession.SecurityBase.PartitionManager.Partitions.Select(p => p.SystemIndex).Contains((uint)partitionIndex))
                throw new Exception(string.Format(Validation.AlarmPartitionNotFound, partitionIndex, integrationId));

            return renbelixSession.SecurityBase.PartitionManager.Partitions.Where(p => p.SystemIndex == partitionIndex).SingleOrDefault();
        }

        /// <summary>
        /// The zone index is a system index looked up only among the given partition's zones. An
        /// unknown partition therefore throws before the zone check runs.
        /// </summary>
        private IZone GetRENBELIXZone(string integrationId, int partitionIndex, int zoneIndex)
        {
            var renbelixPartition = GetRENBELIXPartition(integrationId, partitionIndex);
            if (!renbelixPartition.ZoneManager.Zones.Select(z => z.SystemIndex).Contains((uint)zoneIndex))
                throw new Exception(string.Format(Validation.AlarmZoneNotFound, zoneIndex, integrationId));

            return renbelixPartition.ZoneManager.Zones.Where(z => z.SystemIndex == zoneIndex).SingleOrDefault();
        }

        /// <summary>
        /// The lookup throws when the panel reports that it supports no IP100 virtual keypads.
        /// </summary>
        private IVirtualKeypad GetKeyPad(string integrationId, int partitionIndex)
        {
            var renbelixSession = GetRENBELIXSession(integrationId);

            var keypadManager = renbelixSession.VirtualKeypadManager;
            keypadManager.NumberOfSupportedVirtualKeypads(VirtualKeypadType.IP100, out uint numberOfSupportedVirtualKeypads);
            if (numberOfSupportedVirtualKeypads < 1)
                throw new Exception(string.Format(Validation.AlarmZoneNotFound, partitionIndex, integrationId));
            IVirtualKeypad keypad = null;
            // Only one virtual keypad is ever made. Later calls reuse keypad 0 and configure it
            // for the partitionIndex they pass when it is bound to another one.
            if (keypadManager.VirtualKeypads.Count() < 1)
            {
                keypadManager.CreateVirtualKeypad(VirtualKeypadType.IP100, out keypad);
                // A new keypad is set to suppress messages, while rebinding an existing keypad
                // keeps whatever mode it already has.
                keypad.Configure((uint)partitionIndex, VirtualKeypadMode.SuppressMessages);
            }
            else
            {
                keypad = keypadManager.VirtualKeypads[0];
                if (keypad.Partition != (uint)partitionIndex)
                    keypad.Configure((uint)partitionIndex, keypad.Mode);
            }

            return keypad;
        }

        /// <summary>
        /// The SDK call runs on a pool thread through Task.Run. An InteractiveSdkException is
        /// turned into its attached result, so it is handled the same way as a failure the call
        /// returns. Any other exception is rethrown unchanged.
        /// </summary>
        private async Task ExecuteRequest(Func<IRequestResult> action)
        {
            IRequestResult response;
            try
            {
                response = await Task.Run(action);
            }
            catch (InteractiveSdkException ie)
            {
                response = ie.SdkRequestResult;
            }
            catch (Exception)
            {
                throw;
            }

            if (response.ReadWriteResultCode == RequestResultCode.Success)
                return;

            // Every non-success result is logged with its raw code before the exception is thrown.
            _logger.LogError("RENBELIX Alarm command request failed: {0}", response.ReadWriteResultCode);

            // The result code's name is split at underscores and only the second piece is
            // reported. A name such as X_Y_Z gives "Y", and a name without an underscore is
            // reported whole.
            var message = response.ReadWriteResultCode.ToString().Split("_");
            if (message.Length > 1)
                throw new Exception($"Failed to perform request: {message[1]}");
            throw new Exception($"Failed to perform request: {response.ReadWriteResultCode}");
        }


        #endregion
    }
}
