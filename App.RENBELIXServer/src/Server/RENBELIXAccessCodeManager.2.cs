/*
 * Manages the access codes of one panel session. Adding and removing codes is queued as keypad
 * actions on an executor started in the constructor. Updates, attribute changes and partition
 * assignment go to the SDK directly, using a credential built from the panel's master code. Every
 * direct SDK write passes through ExecuteRequest, which serializes calls under one static lock
 * shared by all instances and turns any result other than NoError into an exception.
 */
using App.RENBELIXServer.Keypad;

using Microsoft.Extensions.Logging;
using ProtectorNet.Alarm.Abstract.Enums;

using System;
using System.Linq;
using System.Threading.Tasks;
using BRAVEBEX.RENBELIX_InteractiveSDK;
using BRAVEBEX.RENBELIX_InteractiveSDK.Security;

namespace App.RENBELIXServer.Server
{
    public class RENBELIXAccessCodeManager
    {
        private readonly ILogger _logger;
        private readonly RENBELIXAlarmPanelSession _session;
        /// <summary>
        /// Static, so SDK writes from every manager instance, and thus from every panel session,
        /// are serialized, not only those of this instance.
        /// </summary>
        private static object lockObject = new object(); // Define a lock object to handle synchronization
        /// <summary>
        /// Started in the constructor, so actions queued by the add and remove methods run without
        /// a separate start call.
        /// </summary>
        private readonly KeypadActionExecutor _keypadExecutor = new KeypadActionExecutor();

        public RENBELIXAccessCodeManager(ILogger logger, RENBELIXAlarmPanelSession session)
        {
            _logger = logger;
            _session = session;
            _keypadExecutor.Start();
        }

        public async Task AddAccessCodeAsync(string name, string value)
        {
            // The action receives the panel's master code, and the returned task completes when
            // the executor's AddActionAsync task does.
            await _keypadExecutor.AddActionAsync(new CreateAccessCodeAction(_logger, _session, _session.AlarmPanel, _session.AlarmPanel.MasterCode, name, value));
        }

        public async Task RemoveAccessCodeAsync(int accessCodeIndex)
        {
            await _keypadExecutor.AddActionAsync(new RemoveAccessCodeAction(_logger, _session, _session.AlarmPanel, _session.AlarmPanel.MasterCode, accessCodeIndex));
        }

        public async Task UpdateAccessCodeAsync(uint accessCodeIndex, string name, string value)
        {
            // The same credential is used for the new writes and for the rollback writes.
            IAccessCredentials credential = _session.CreateAccessCredential(_session.AlarmPanel.MasterCode); // Create the credentials using the master code from the panel

            // Partitions are searched in order, and the first one holding a code with this system
            // index is used. If none holds it, the method returns without writing and without an
            // error.
            foreach (var partition in _session.SecurityBase.PartitionManager.Partitions)
            {
                // SingleOrDefault throws if one partition lists two codes with the same system
                // index.
                var code = partition.AccessCodeManager.AccessCodes.Where(c => c.SystemIndex == accessCodeIndex).SingleOrDefault();
                if (code == null)
                {
                    continue;
                }

                // The current label, trimmed, and the current value are captured before any write
                // so a failure can restore them.
                var oldName = code.Label.Trim();
                var oldValue = code.Value;

                try
                {
                    ExecuteRequest(() => code.WriteAccessCodeLabel(credential, name));
                    ExecuteRequest(() => code.WriteAccessCodeValue(credential, value));
                }
                catch (Exception)
                {
                    // If either write fails, both fields are written back to the captured values
                    // and the original exception is rethrown. If a restoring write fails, its
                    // exception replaces the original.
                    ExecuteRequest(() => code.WriteAccessCodeLabel(credential, oldName));
                    ExecuteRequest(() => code.WriteAccessCodeValue(credential, oldValue));
                    throw;
                }

                // Only the first matching partition is updated; later partitions holding the same
                // index are left as they were.
                return;
            }
        }

        public void UpdateAccessCodeAttributes(uint accessCodeIndex, AccessCodeAttributes attributes)
        {
            IAccessCredentials credential = _session.CreateAccessCredential(_session.AlarmPanel.MasterCode); // Create the credentials using the master code from the panel

            foreach (var partition in _session.SecurityBase.PartitionManager.Partitions)
            {
                var code = partition.AccessCodeManager.AccessCodes.Where(c => c.SystemIndex == accessCodeIndex).SingleOrDefault();
                if (code == null)
                {
                    continue;
                }

                // Each flag becomes Enable when set and Disable when clear, so all six attributes
                // are overwritten. For example, passing only DuressCode also disables BellSquawk,
                // OneTimeUse, Supervisor, RemoteAccessEnabled and CanBypassZone.
                code.Attributes.BellSquawk = attributes.HasFlag(AccessCodeAttributes.BellSquawk) ? AccessCodeAttributesBellSquawkState.Enable : AccessCodeAttributesBellSquawkState.Disable;
                code.Attributes.DuressCode = attributes.HasFlag(AccessCodeAttributes.DuressCode) ? AccessCodeAttributesDuressCodeState.Enable : AccessCodeAttributesDuressCodeState.Disable;
                code.Attributes.OneTimeUse = attributes.HasFlag(AccessCodeAttributes.OneTimeUse) ? AccessCodeAttributesOneTimeUseState.Enable : AccessCodeAttributesOneTimeUseState.Disable;
                code.Attributes.Supervisor = attributes.HasFlag(AccessCodeAttributes.Supervisor) ? AccessCodeAttributesSupervisorState.Enable : AccessCodeAttributesSupervisorState.Disable;
                code.Attributes.RemoteAccessEnabled = attributes.HasFlag(AccessCodeAttributes.RemoteAccessEnabled) ? AccessCodeAttributesRemoteAccessState.Enable : AccessCodeAttributesRemoteAccessState.Disable;
                code.Attributes.CanBypassZone = attributes.HasFlag(AccessCodeAttributes.CanBypassZone) ? AccessCodeAttributesCanBypassZoneState.Enable : AccessCodeAttributesCanBypassZoneState.Disable;

                // The six local changes are sent together in a single write request.
                ExecuteRequest(() => code.Attributes.WriteAccessCodeAttributes(credential));
                return;
            }
        }

        public void AssignAccessCode(uint accessCodeIndex, uint[] partitionIndice)
        {
            IAccessCredentials credential = _session.CreateAccessCredential(_session.AlarmPanel.MasterCode); // Create the credentials using the master code from the panel
            // One SDK call adds the code to every listed partition.
            ExecuteRequest(() => _session.SecurityBase.SystemManager.AddAccessCodeToPartitions(credential, accessCodeIndex, partitionIndice));
        }

        public void UnassignAccessCode(uint accessCodeIndex, uint[] partitionIndice)
        {
            IAccessCredentials credential = _session.CreateAccessCredential(_session.AlarmPanel.MasterCode); // Create the credentials using the master code from the panel
            ExecuteRequest(() => _session.SecurityBase.SystemManager.RemoveAccessCodeFromPartitions(credential, accessCodeIndex, partitionIndice));
        }

        private void ExecuteRequest(Func<IRequestResult> action)
        {
            IRequestResult result = null;

            try
            {
                lock (lockObject)  // Lock this section to ensure only one thread can access it at a time
                {
                    // The lock covers only the SDK call, so building the error message below
                    // happens outside it.
                    result = action.Invoke();
                }
            }
            catch (InteractiveSdkException iSdkEx)
            {
                // A failure thrown by the SDK carries its request result, so it is checked by the
                // same code path as a failure the SDK returns.
                result = iSdkEx.SdkRequestResult; // Store the failure request in a local variable to be read after the call
            }
            catch (Exception)
            {
                throw;
            }
            if (result.ReadWriteResultCode == RequestResultCode.NoError)
            {
                return;
            }

            // The result code's name is split on underscores and the second segment is used. For a
            // name of the form A_B_C the message ends in B; a name without an underscore is used
            // whole.
            var parts = result.ReadWriteResultCode.ToString().Split("_");
            if (parts.Length > 1)
            {
                throw new Exception("Failed to perform request: " + parts[1]);
            }

            throw new Exception("Failed to perform request: " + result.ReadWriteResultCode.ToString());
        }
    }
}
