/*
 * Wraps one SDK virtual keypad. It configures the keypad for a partition in real-time mode and
 * sends key presses converted from AlarmKeypad values, pausing 100 ms after each one. Every SDK
 * call goes through ExecuteRequest, which logs the thread id and turns a non-success result or an
 * SDK exception into a thrown Exception.
 */
using BRAVEBEX.RENBELIX_InteractiveSDK.Security;
using Microsoft.Extensions.Logging;
using ProtectorNet.Alarm.Abstract.Enums;


namespace App.RENBELIXServer.Keypad
{
    using SDK;
    public class RENBELIXVirtualKeyPad
    {
        private IVirtualKeypad _keypad;
        private ILogger _logger;

        public RENBELIXVirtualKeyPad(IVirtualKeypad keypad, ILogger logger)
        {
            _keypad = keypad;
            _logger = logger;
        }

        public void Configure(int partitionIndex)
        {
            ExecuteRequest(() => _keypad.Configure((uint)partitionIndex, VirtualKeypadMode.RealTime));
        }

        /// <summary>
        /// Returns true when the press succeeds; a failed press throws from ExecuteRequest before
        /// the return is reached.
        /// </summary>
        public bool PressKey(AlarmKeypad key)
        {
            var convertedKey = key.ToRENBELIX();
            IRequestResult ret = null;
            ExecuteRequest(() => ret = _keypad.KeyPress(convertedKey));
            // The 100 ms pause means a sequence of n keys takes at least n times 100 ms.
            Thread.Sleep(100);
            return ret.ReadWriteResultCode == RequestResultCode.IFace_RequestSuccessful;
        }

        public bool PressKey(AlarmKeypad[] keys)
        {
            IRequestResult ret = null;
            foreach (var key in keys)
            {
                var convertedKey = key.ToRENBELIX();
                ExecuteRequest(() => ret = _keypad.KeyPress(convertedKey));
                Thread.Sleep(100);
                // A failed press reaches the caller as the exception from ExecuteRequest, which
                // ends the loop, so the remaining keys are not sent.
                if (ret.ReadWriteResultCode != RequestResultCode.IFace_RequestSuccessful)
                    return false;
            }
            return true;
        }

        private void ExecuteRequest(Func<IRequestResult> action)
        {
            var requestResult = (IRequestResult)null;
            _logger.LogDebug("current thread id is {0}", Thread.CurrentThread.ManagedThreadId);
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
            // The full code name is logged before the message is cut down to its second underscore
            // segment below.
            _logger.LogError("RENBELIX Alarm command request failed: {0}", requestResult.ReadWriteResultCode);
            var errorCode = requestResult.ReadWriteResultCode.ToString().Split("_");
            if (errorCode.Length > 1)
                throw new Exception("Failed to perform request: " + errorCode[1]);
            throw new Exception("Failed to perform request: " + requestResult.ReadWriteResultCode.ToString());

        }
    }
}
