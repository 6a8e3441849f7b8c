/*
 * Runs access-code changes on the alarm panel, authorised by the panel's master code. New and
 * removed codes are queued on a keypad action executor that is started when the manager is built.
 * Label, value, attribute and partition-assignment changes call the SDK directly through
 * ExecuteRequest. ExecuteRequest holds one static lock during each call and turns any non-Ok
 * result code into an exception.
 */
using App.RENBELIXServer.Keypad;
using Microsoft.Extensions.Logging;
using ProtectorNet.Alarm.Abstract.Enums;
using BRAVEBEX.RENBELIX_InteractiveSDK;
using BRAVEBEX.RENBELIX_InteractiveSDK.Security;

namespace App.RENBELIXServer.Server
{
    public class RENBELIXAccessCodeManager
    {
        private readonly ILogger _logger;
        private readonly RENBELIXAlarmPanelSession _session;
        /// <summary>
        /// Started in the constructor, so add and remove actions can be queued as soon as the
        /// manager exists; these actions do not go through ExecuteRequest's lock.
        /// </summary>
        private readonly KeypadActionExecutor _keypadExecutor = new KeypadActionExecutor();
        /// <summary>
        /// Static, so SDK requests made through ExecuteRequest are serialised across every manager
        /// instance in the process, not only within one panel session.
        /// </summary>
        private static object lockObject = new object();
        public RENBELIXAccessCodeManager(ILogger logger, RENBELIXAlarmPanelSession session)
        {
            _logger = logger;
            _session = session;
            _keypadExecutor.Start();
        }

        /// <summary>
        /// Builds a create action with the panel's master code and awaits handing it to the
        /// executor; any failure is reported by the executor, not by this method.
        /// </summary>
        public async Task AddAccessCodeAsync(string name, string value)
        {
            _logger.LogInformation("Adding new Access Code {0} to {1}", name, _session.AlarmPanel.Name);
            await _keypadExecutor.AddActionAsync(new CreateAccessCodeAction(_logger, _session, _session.AlarmPanel, _session.AlarmPanel.MasterCode, name, value));
        }

        public async Task RemoveAccessCodeAsync(int accessCodeIndex)
        {
            await _keypadExecutor.AddActionAsync(new RemoveAccessCodeAction(_logger, _session, _session.AlarmPanel, _session.AlarmPanel.MasterCode, accessCodeIndex));
        }

        /// <summary>
        /// Changes the first code found with this system index, in partition order. It writes the
        /// label, then the value. If either write throws, it writes back the old label and value
        /// and then rethrows the original error. If the
        /// restore itself fails, that exception reaches the caller. No partition holding the index
        /// means nothing is written.
        /// </summary>
        public async Task UpdateAccessCodeAsync(uint accessCodeIndex, string name, string value)
        {
            IAccessCredentials credential = _session.CreateAccessCredential(_session.AlarmPanel.MasterCode);
            foreach (IPartition partition in _session.SecurityBase.PartitionManager.Partitions)
            {
                // SingleOrDefault throws InvalidOperationException if one partition lists two
                // codes with the same system index.
                IAccessCode code = partition.AccessCodeManager.AccessCodes.Where(c => c.SystemIndex == accessCodeIndex).SingleOrDefault();
                if (code == null)
                    continue;

                // The label is trimmed before it is saved, so a restore writes the trimmed text.
                string oldName = code.Label.Trim();
                string oldValue = code.Value;
                try
                {
                    ExecuteRequest(() => code.WriteAccessCodeLabel(credential, name));
                    ExecuteRequest(() => code.WriteAccessCodeValue(credential, value));
                }
                catch (Exception)
                {
                    ExecuteRequest(() => code.WriteAccessCodeLabel(credential, oldName));
                    ExecuteRequest(() => code.WriteAccessCodeValue(credential, oldValue));
                    throw;
                }
                break;
            }
        }

        /// <summary>
        /// Each attribute is set to Enabled when its matching flag is present and to Disabled when
        /// it is absent, so omitted flags always clear. Only the first partition containing the
        /// index is updated; an index that no partition holds is ignored silently.
        /// </summary>
        public void UpdateAccessCodeAttributes(uint accessCodeIndex, AccessCodeAttributes attributes)
        {
            IAccessCredentials credential = _session.CreateAccessCredential(_session.AlarmPanel.MasterCode);
            foreach (IPartition partition in _session.SecurityBase.PartitionManager.Partitions)
            {
                IAccessCode code = partition.AccessCodeManager.AccessCodes.Where(c => c.SystemIndex == accessCodeIndex).SingleOrDefault();
                if (code == null)
                    continue;

                code.Attributes.BellSquawk = attributes.HasFlag(AccessCodeAttributes.BellSquawk) ? AccessCodeAttributesBellSquawkState.Enabled : AccessCodeAttributesBellSquawkState.Disabled;
                code.Attributes.DuressCode = attributes.HasFlag(AccessCodeAttributes.DuressCode) ? AccessCodeAttributesDuressCodeState.Enabled : AccessCodeAttributesDuressCodeState.Disabled;
                code.Attributes.OneTimeUse = attributes.HasFlag(AccessCodeAttributes.OneTimeUse) ? AccessCodeAttributesOneTimeUseState.Enabled : AccessCodeAttributesOneTimeUseState.Disabled;
                code.Attributes.Supervisor = attributes.HasFlag(AccessCodeAttributes.Supervisor) ? AccessCodeAttributesSupervisorState.Enabled : AccessCodeAttributesSupervisorState.Disabled;
                code.Attributes.RemoteAccessEnabled = attributes.HasFlag(AccessCodeAttributes.RemoteAccessEnabled) ? AccessCodeAttributesRemoteAccessState.Enabled : AccessCodeAttributesRemoteAccessState.Disabled;
                code.Attributes.CanBypassZone = attributes.HasFlag(AccessCodeAttributes.CanBypassZone) ? AccessCodeAttributesCanBypassZoneState.Enabled : AccessCodeAttributesCanBypassZoneState.Disabled;
                // The six properties are set locally first and sent to the panel in one write.
                ExecuteRequest(() => code.Attributes.WriteAccessCodeAttributes(credential));
                break;
            }
        }

        /// <summary>
        /// Adds one code to every partition index in the array in a single SDK request; a non-Ok
        /// result throws from ExecuteRequest.
        /// </summary>
        public void AssignAccessCode(uint accessCodeIndex, uint[] partitionIndice)
        {
            IAccessCredentials credential = _session.CreateAccessCredential(_session.AlarmPanel.MasterCode);
            ExecuteRequest(() => _session.SecurityBase.SystemManager.AddAccessCodeToPartitions(credential, accessCodeIndex, partitionIndice));
        }

        public void UnassignAccessCode(uint accessCodeIndex, uint[] partitionIndice)
        {
            IAccessCredentials credential = _session.CreateAccessCredential(_session.AlarmPanel.MasterCode);
            ExecuteRequest(() => _session.SecurityBase.SystemManager.RemoveAccessCodeFromPartitions(credential, accessCodeIndex, partitionIndice));
        }

        /// <summary>
        /// Both a returned result and the result carried by an InteractiveSdkException go through
        /// the same check, so callers only ever see a plain Exception with a short reason. Other
        /// exceptions propagate unchanged.
        /// </summary>
        private void ExecuteRequest(Func<IRequestResult> action)
        {
            IRequestResult result = null;
            try
            {
                lock (lockObject)
                {
                    result = action();
                }
            }
            catch (InteractiveSdkException e)
            {
                result = e.SdkRequestResult;
            }
            catch (Exception)
            {
                throw;
            }

            // The message uses the second underscore-separated part of the result code's name, so
            // a code named X_Y_Z reports "Y"; a name without an underscore is reported whole.
            if (result.ReadWriteResultCode != RequestResultCode.Ok)
            {
                var parts = result.ReadWriteResultCode.ToString().Split("_");
                if (parts.Length > 1)
                    throw new Exception("Failed to perform request: " + parts[1]);
                throw new Exception("Failed to perform request: " + result.ReadWriteResultCode.ToString());
            }
        }
    }
}
