/*
 * Clears an access code slot by keypad. It sends the same opening keys as creation with the login
 * code, right arrows to reach the slot, then three shifts and a command, and finally a separate
 * command. Exceptions are not caught here, so they reach the executor, which reopens the gate.
 */
using Microsoft.Extensions.Logging;
using ProtectorNet.Alarm.Abstract.Enums;
using App.RENBELIXServer.SDK;
using BRAVEBEX.RENBELIX_InteractiveSDK.Security;

namespace App.RENBELIXServer.Keypad
{
    public class RemoveAccessCodeAction : KeypadAction
    {
        /// <summary>
        /// The slot is 1-based: 1 means no arrow presses and 4 means three.
        /// </summary>
        private int _systemIndex;
        public RemoveAccessCodeAction(ILogger logger, App.RENBELIXServer.Server.RENBELIXAlarmPanelSession session, App.RENBELIXServer.EventBuffer.DSCAPPanel panel, string code, int index) : base(logger, session, panel, code)
        {
            _systemIndex = index;
        }

        public override Task ExecuteAsync()
        {
            _session.SetEvent += this.SetEvent;
            var keys = new List<AlarmKeypad>() { AlarmKeypad.KeyStar, AlarmKeypad.KeyStar, AlarmKeypad.KeyPound, AlarmKeypad.Key6 };
            keys.AddRange(_code.FromString());
            keys.AddRange(Enumerable.Repeat(AlarmKeypad.KeyArrowR, _systemIndex - 1));
            keys.AddRange(new[] { AlarmKeypad.KeyPound, AlarmKeypad.KeyPound, AlarmKeypad.KeyPound });
            keys.Add(AlarmKeypad.KeyStar);
            _keypad.PressKey(keys.ToArray());
            _keypad.PressKey(AlarmKeypad.KeyStar);
            return Task.CompletedTask;
        }
    }
}
