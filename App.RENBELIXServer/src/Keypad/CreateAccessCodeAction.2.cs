/*
 * Creates a new panel access code by keying a programming sequence into the virtual keypad, then
 * names it through SDK requests. ExecuteAsync gathers every distinct system index used across all
 * partitions and picks the next free one with GetIndex. It types the entry sequence and the new
 * code value, refreshes the first partition's code list with the session's credential, and writes
 * the label. The work runs synchronously and needs SetKeypad to have set _keypad first. It also
 * subscribes SetEvent to the session, so the shared wait handle is released later.
 */
using App.RENBELIXServer.SDK;
using ProtectorNet.Alarm.Abstract.Enums;
using ProtectorNet.Alarm.Abstract.Interfaces;
using Microsoft.Extensions.Logging;
using BRAVEBEX.RENBELIX_InteractiveSDK.Security;
using App.RENBELIXServer.Server;

namespace App.RENBELIXServer.Keypad
{
    public class CreateAccessCodeAction : KeypadAction
    {
        private string _label;
        private string _value;

        public CreateAccessCodeAction(
            ILogger logger,
            RENBELIXAlarmPanelSession session,
            IAlarmPanel panel, 
            string code,
            string label,
            string value)
            : base(logger, session, panel, code)
        {
            _label = label;
            _value = value;

        }

        public override Task ExecuteAsync()
        {
            _session.SetEvent += new EventHandler(SetEvent);
            List<IAccessCode> codes = new List<IAccessCode>();
            foreach (IPartition partition in _session.SecurityBase.PartitionManager.Partitions)
            {
                foreach (IAccessCode access in partition.AccessCodeManager.AccessCodes)
                {
                    // Removing duplicates by SystemIndex keeps the indexes passed to GetIndex
                    // distinct, so neighbouring sorted entries always differ by at least one.
                    if (!codes.Select(a => a.SystemIndex).Contains(access.SystemIndex))
                        codes.Add(access);
                }
            }
            int index = GetIndex(codes.Select(a => a.SystemIndex).ToArray());
            List<AlarmKeypad> keys = new() { AlarmKeypad.ENTER, AlarmKeypad.ENTER, AlarmKeypad.STAR, AlarmKeypad.Five };
            keys.AddRange(_code.FromString());
            // The slot is chosen by pressing Zero index minus one times; for index 3 that is two
            // presses, and for index 1 none.
            keys.AddRange(Enumerable.Repeat(AlarmKeypad.Zero, index - 1));
            _keypad.PressKey(keys.ToArray());

            List <AlarmKeypad> keys2 = new() { AlarmKeypad.STAR, AlarmKeypad.STAR };
            keys2.AddRange(_value.FromString());
            keys2.Add(AlarmKeypad.ENTER);
            _keypad.PressKey(keys2.ToArray());

            // The credential is built from the same code passed to the base class and keyed in
            // above.
            var cred = _session.CreateAccessCredential(_code);
            ExecuteRequest(() => _session.SecurityBase.PartitionManager.Partitions[0].AccessCodeManager.Refresh(cred));
            Thread.Sleep(100);

            // Change the name of this user to something more descriptive.
            ExecuteRequest(() => _session.SecurityBase.PartitionManager.Partitions[0].AccessCodeManager.AccessCodes[index-1].Refresh(cred));
            Thread.Sleep(100);
            ExecuteRequest(() => _session.SecurityBase.PartitionManager.Partitions[0].AccessCodeManager.AccessCodes[index-1].WriteAccessCodeLabel(cred, _label));

            _keypad.PressKey(AlarmKeypad.ENTER);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Sorted ascending; returns one past the first value not followed by its successor, e.g.
        /// {1,2,4} gives 3 and {1,2,3} gives 4. A single entry 5 gives 6; an empty array gives 1.
        /// </summary>
        private int GetIndex(uint[] indice)
        {
            uint[] indexes = indice.OrderBy(i => i).ToArray();
            if (indexes.Length == 0)
                return 1;
            if (indexes.Length == 1)
                return (int)indexes[0] + 1;
            for (int i = 0; i <= indexes.Length - 2; i++)
            {
                // Because the values are uint and sorted ascending with no duplicates, this
                // difference cannot wrap below zero.
                if (indexes[i + 1] - indexes[i] == 1)
                    continue;
                else
                {
                    return (int)indexes[i] + 1;
                }
            }
            return (int)indexes[indexes.Length - 1] + 1;
        }
    }

    
}
