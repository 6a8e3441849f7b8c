/*
 * Deletes an access code by keying the programming sequence for the given system index, then three
 * STAR presses and ENTER, followed by one more ENTER. Like the create action, it runs
 * synchronously on the keypad prepared by SetKeypad and subscribes SetEvent to the session.
 */
using App.RENBELIXServer.SDK;
using ProtectorNet.Alarm.Abstract.Enums;
using ProtectorNet.Alarm.Abstract.Interfaces;
using Microsoft.Extensions.Logging;
using BRAVEBEX.RENBELIX_InteractiveSDK.Security;
using App.RENBELIXServer.Server;

namespace App.RENBELIXServer.Keypad
{
    public class RemoveAccessCodeAction : KeypadAction
    {
        private int _systemIndex;
        
        public RemoveAccessCodeAction(
            ILogger logger,
            RENBELIXAlarmPanelSession session, 
            IAlarmPanel panel, 
            string code, 
            int index)
            : base(logger, session, panel, code)
        {
            _systemIndex = index;
        }

        public override Task ExecuteAsync()
        {
            _session.SetEvent += new EventHandler(SetEvent);
            List<AlarmKeypad> keys = new() { AlarmKeypad.ENTER, AlarmKeypad.ENTER, AlarmKeypad.STAR, AlarmKeypad.Five };
            keys.AddRange(_code.FromString());
            // Index 4 gives three Zero presses. An index below 1 makes the count negative, and
            // Enumerable.Repeat then throws ArgumentOutOfRangeException.
            keys.AddRange(Enumerable.Repeat(AlarmKeypad.Zero, _systemIndex - 1));
            keys.AddRange(new AlarmKeypad[] { AlarmKeypad.STAR, AlarmKeypad.STAR, AlarmKeypad.STAR });
            keys.Add(AlarmKeypad.ENTER);

            _keypad.PressKey(keys.ToList().ToArray());
            _keypad.PressKey(AlarmKeypad.ENTER);

            return Task.CompletedTask;
        }

    }
}
