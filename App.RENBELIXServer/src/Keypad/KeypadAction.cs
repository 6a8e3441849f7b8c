/*
 * Base for keypad jobs. It holds the session, panel and login code, receives the shared gate,
 * builds a configured virtual keypad and runs the subclass's ExecuteAsync. The executor calls
 * SetResetEvent, then SetKeypad, then Ex, and subclasses rely on _keypad and _auto being set by
 * then.
 */
using Microsoft.Extensions.Logging;
using ProtectorNet.Alarm.Abstract.Enums;
using App.RENBELIXServer.SDK;
using BRAVEBEX.RENBELIX_InteractiveSDK;
using BRAVEBEX.RENBELIX_InteractiveSDK.Security;

namespace App.RENBELIXServer.Keypad
{
    public abstract class KeypadAction
    {
        protected readonly App.RENBELIXServer.Server.RENBELIXAlarmPanelSession _session;
        private readonly ILogger _logger;
        protected App.RENBELIXServer.EventBuffer.DSCAPPanel _panel;
        protected List<AlarmKeypad> _keys;
        protected RENBELIXVirtualKeyPad _keypad;
        /// <summary>
        /// The login code is typed after the opening keys, and CreateAccessCodeAction also uses it
        /// to build SDK credentials.
        /// </summary>
        protected string _code;
        protected AutoResetEvent _auto;
        public abstract Task ExecuteAsync();
        public KeypadAction(ILogger logger, App.RENBELIXServer.Server.RENBELIXAlarmPanelSession session, App.RENBELIXServer.EventBuffer.DSCAPPanel panel, string code)
        {
            _logger = logger;
            _session = session;
            _panel = panel;
            _code = code;
        }

        /// <summary>
        /// Handles the session's SetEvent and releases the gate only when the sending session
        /// reports it is connected, and then stops listening to the session. The sender must be a
        /// RENBELIXAlarmPanelSession.
        /// </summary>
        public void SetEvent(object sender, EventArgs args)
        {
            if((sender as App.RENBELIXServer.Server.RENBELIXAlarmPanelSession).IsConnected)
            {
                _auto.Set();
                _session.SetEvent -= SetEvent;
            }
        }
        public void SetResetEvent(AutoResetEvent autoEvent)
        {
            _auto = autoEvent;
        }
        /// <summary>
        /// Uses the session's first virtual keypad and configures it for partition 1. It throws
        /// ArgumentException when the panel reports zero supported local touchpad keypads.
        /// </summary>
        public void SetKeypad()
        {
            if(!IsKeypadAvailable())
            {
                throw new ArgumentException("kepad is not available now");
            }
            var keypad = _session.VirtualKeypadManager.VirtualKeypads[0];
            var security = _session.SecurityBase.SystemManager;
            _keypad = new RENBELIXVirtualKeyPad(keypad, _logger);
            _keypad.Configure(1);
        }

        /// <summary>
        /// BeingUsed is true while ExecuteAsync runs synchronously. Its task is not awaited, so the
        /// flag clears as soon as the call returns.
        /// </summary>
        public void Ex()
        {
            _session.BeingUsed = true;
            ExecuteAsync();
            _session.BeingUsed = false;
        }
        public bool IsKeypadAvailable()
        {
            uint maxKeypad = 0;
            // maxKeypad is written when the lambda runs, before ExecuteRequest's first await, so
            // it is set by the time the check below reads it.
            try
            {
                ExecuteRequest(()=> _session.VirtualKeypadManager.NumberOfSupportedVirtualKeypads(VirtualKeypadType.LocalTouchpad,out maxKeypad)).GetAwaiter().GetResult();
            }
            catch (System.Exception ex)
            {
                _logger.LogError(ex, "Failed to read the number of supported virtual keypads");
                return false;
            }
            return maxKeypad != 0;
        }

        /// <summary>
        /// The SDK call runs synchronously, and the success check follows a 100 ms pause. A failure
        /// therefore faults the returned task rather than throwing at the call site.
        /// </summary>
        protected async Task ExecuteRequest(Func<IRequestResult> action)
        {
            IRequestResult response=null;
            try 
            {
                response = action.Invoke();
            }
            catch (InteractiveSdkException tie)
            {
                response = tie.SdkRequestResult;
            }
            catch (System.Exception)
            {
                throw;
            }
            await Task.Delay(100).ConfigureAwait(false);
            if (response.ReadWriteResultCode == RequestResultCode.ResultCode_Success)
                return;
            string[] message = response.ReadWriteResultCode.ToString().Split("_");
            if (message.Length > 1)
                throw new Exception("Failed to perform request: " + message[1]);
            throw new Exception("Failed to perform request: "+response.ReadWriteResultCode.ToString());
        }
    }
}
