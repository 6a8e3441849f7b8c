/*
 * Adds an access code through the panel's virtual keypad. It gathers the access codes known across
 * all partitions and picks a slot index from them. It then types the new code value into that slot
 * with key presses and writes the label through the SDK on the first partition. It runs inside the
 * executor after SetKeypad has built _keypad, and it subscribes SetEvent so a session event can
 * release the shared gate for the next queued action.
 */
using Microsoft.Extensions.Logging;
using ProtectorNet.Alarm.Abstract.Enums;
using App.RENBELIXServer.SDK;
using BRAVEBEX.RENBELIX_InteractiveSDK.Security;

namespace App.RENBELIXServer.Keypad
{
    public class CreateAccessCodeAction : KeypadAction
    {
        /// <summary>
        /// _label goes to the panel through the SDK, while _value is typed on the keypad.
        /// </summary>
        private string _label;
        private string _value;
        public CreateAccessCodeAction(ILogger logger, App.RENBELIXServer.Server.RENBELIXAlarmPanelSession session, App.RENBELIXServer.EventBuffer.DSCAPPanel panel, string code, string label, string value) : base(logger, session, panel, code)
        {
            _label = label;
            _value = value;
        }

        public override Task ExecuteAsync()
        {
            try
            {
                // Subscribing here lets the session's SetEvent signal the gate that the executor
                // handed over through SetResetEvent.
                _session.SetEvent += this.SetEvent;
                List<IAccessCode> systemAccesses = new List<IAccessCode>();
                foreach (var item in _session.SecurityBase.PartitionManager.Partitions)
                {
                    App.RENBELIXServer.Server.RENBELIXAccessCodeManager manager = _session.AccessCodes;
                    foreach (var access in item.AccessCodeManager.AccessCodes)
                    {
                        // Codes are de-duplicated by SystemIndex, so a code assigned to several
                        // partitions counts once.
                        if (!systemAccesses.Select(a => a.SystemIndex).Contains(access.SystemIndex))
                            systemAccesses.Add(access);
                    }
                }
                int index = 1;
                // With no codes the slot stays 1, so no arrow keys are pressed below.
                if (systemAccesses.Count>0)
                    index = GetIndex(systemAccesses.Select(a => a.SystemIndex).ToArray());

                // The keys are command, command, shift, six, then the login code's keys, then
                // index − 1 right arrows to reach the chosen slot. For example, index 3 gives two
                // arrow presses.
                var keys = new List<AlarmKeypad>() { AlarmKeypad.KeyStar,AlarmKeypad.KeyStar, AlarmKeypad.KeyPound, AlarmKeypad.Key6 };
                keys.AddRange(_code.FromString());
                keys.AddRange(Enumerable.Repeat(AlarmKeypad.KeyArrowR,index - 1));
                _keypad.PressKey(keys.ToArray());
                // Two shifts, the value's keys and a closing command enter the new value in the
                // slot reached above.
                var keys2 = new List<AlarmKeypad>() { AlarmKeypad.KeyPound, AlarmKeypad.KeyPound };
                keys2.AddRange(_value.FromString());
                keys2.Add(AlarmKeypad.KeyStar);
                _keypad.PressKey(keys2.ToArray());
                IAccessCredentials cred = _session.CreateAccessCredential(_code);
                // Each ExecuteRequest call issues its SDK request before returning, and the
                // returned task is not awaited here. The manager refresh and the slot refresh
                // reload the data so that AccessCodes[index - 1] addresses the slot the keys just
                // filled before its label is written.
                ExecuteRequest(() => _session.SecurityBase.PartitionManager.Partitions[0].AccessCodeManager.Refresh(cred));

                ExecuteRequest(() => _session.SecurityBase.PartitionManager.Partitions[0].AccessCodeManager.AccessCodes[index-1].Refresh(cred));
                ExecuteRequest(() => _session.SecurityBase.PartitionManager.Partitions[0].AccessCodeManager.AccessCodes[index - 1].WriteAccessCodeLabel(cred, _label));
                _keypad.PressKey(AlarmKeypad.KeyStar);
                return Task.CompletedTask;
            }
            catch (Exception)
            {
                // Any exception ends the action with a completed task, so Ex returns normally and
                // the executor's catch does not run for this action.
                return Task.CompletedTask;
            }
        }


        /// <summary>
        /// Sorts the indices and returns the slot after the last one in the first consecutive run.
        /// For example, [1,2,4] gives 3, [1,2,3] gives 4 and [5] gives 6. The array must be
        /// non-empty, which the caller checks through Count.
        /// </summary>
        private int GetIndex(uint[] indice)
        {
            var keys = indice.OrderBy(i => i).ToArray();
            if (keys.Length == 1)
                return (int)keys[0] + 1;
            for (int i = 0; i < keys.Length - 1; i++)
            {
                if ((keys[i + 1]) - (keys[i]) != 1)
                {
                    return (int)keys[i]+1;
                }
            }
            return (int)keys[keys.Length-1]+1;
        }
    }
}
