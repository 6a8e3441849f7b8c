/*
 * Base class for queued keypad jobs. It holds the session, the panel, the code used for
 * credentials, the virtual keypad wrapper and a wait handle shared with the executor. The executor
 * calls SetResetEvent, then SetKeypad, then Ex, which marks the session busy while the subclass's
 * ExecuteAsync runs. Subclasses attach SetEvent to the session. Once the session raises that event
 * while connected, the shared handle is set and the next job can start.
 */
using Microsoft.Extensions.Logging;
using ProtectorNet.Alarm.Abstract.Enums;
using ProtectorNet.Alarm.Abstract.Interfaces;
using BRAVEBEX.RENBELIX_InteractiveSDK.Security;
using App.RENBELIXServer.Server;

namespace App.RENBELIXServer.Keypad
{
    public abstract class KeypadAction
    {
        protected readonly RENBELIXAlarmPanelSession _session;
        protected IAlarmPanel _panel;
        protected List<AlarmKeypad> _keys;
        protected RENBELIXVirtualKeyPad _keypad;
        protected string _code;
        protected AutoResetEvent _auto;
        private readonly ILogger _logger;

        public abstract Task ExecuteAsync();
        public KeypadAction(
            ILogger logger,
            RENBELIXAlarmPanelSession session,
            IAlarmPanel panel, 
            string code) 
        { 
            _logger = logger;
            _session = session;
            _panel = panel;
            _code = code;
        }

        /// <summary>
        /// Releases the next queued action only while the session is connected, and then stops
        /// listening to the session.
        /// </summary>
        public void SetEvent(Object sender, EventArgs args)
        {
            // Throws NullReferenceException if the sender is not a RENBELIXAlarmPanelSession.
            if((sender as RENBELIXAlarmPanelSession).IsConnected)
            {
                _auto.Set();
                _session.SetEvent -= SetEvent;
            }
        }

        public void SetResetEvent(AutoResetEvent autoEvent)
        {
            _auto = autoEvent;
        }

        public void SetKeypad()
        {
            // Throws before VirtualKeypads[0] is touched when no real virtual keypad is reported.
            if (!IsKeypadAvailable())
            {
                throw new ArgumentException("kepad is not available now");
            }

            var keypad = _session.VirtualKeypadManager.VirtualKeypads[0];
            var sys = _session.SecurityBase.SystemManager;

            // Always wraps the first virtual keypad and configures it for partition 1.
            _keypad = new RENBELIXVirtualKeyPad(keypad, _logger);
            _keypad.Configure(1);

        }

        public void Ex()
        {
            // ExecuteAsync is not awaited. Both subclasses shown do all their work before
            // returning a completed task, so BeingUsed is cleared only after the key presses end.
            // An exception from ExecuteAsync skips the reset.
            _session.BeingUsed = true;
            ExecuteAsync();
            _session.BeingUsed = false;
        }
        public bool IsKeypadAvailable()
        {
            uint number = 0;
            // A failed count request throws from ExecuteRequest instead of making this method
            // return false.
            ExecuteRequest(() => _session.VirtualKeypadManager.NumberOfSupportedVirtualKeypads(VirtualKeypadType.Real, out number));
            return number > 0;
        }

        protected void ExecuteRequest(Func<IRequestResult> action)
        {
            var requestResult = (IRequestResult)null;
            try
            {
                requestResult = action();
            }
            catch (BRAVEBEX.RENBELIX_InteractiveSDK.InteractiveSdkException ex)
            {
                requestResult = ex.SdkRequestResult;
            }
            catch (Exception)
            {
                throw;
            }
            if (requestResult.ReadWriteResultCode == RequestResultCode.IFace_RequestSuccessful)
                return;
            // A non-success code becomes an Exception whose message holds the part after the first
            // underscore of the code name. For example, A_B_C gives B, and a name with no
            // underscore is used whole.
            var errorCode = requestResult.ReadWriteResultCode.ToString().Split("_");
            if(errorCode.Length > 1)
                throw new Exception("Failed to perform request: " + errorCode[1]);
            throw new Exception("Failed to perform request: " + requestResult.ReadWriteResultCode.ToString());
        }
    }
}
