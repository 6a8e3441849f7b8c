/*
 * Wraps an SDK virtual keypad so callers can send AlarmKeypad keys, converted with ToRENBELIX, singly
 * or as a sequence, once Configure has bound it to a partition in PreferVFY mode. Every SDK call
 * goes through ExecuteRequest, which logs a non-success result and throws, so a failed key press
 * reaches the caller as an exception.
 */
using Microsoft.Extensions.Logging;
using ProtectorNet.Alarm.Abstract.Enums;
using App.RENBELIXServer.SDK;
using BRAVEBEX.RENBELIX_InteractiveSDK;
using BRAVEBEX.RENBELIX_InteractiveSDK.Security;

namespace App.RENBELIXServer.Keypad
{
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
            ExecuteRequest(() => _keypad.Configure((uint)partitionIndex, VirtualKeypadMode.PreferVFY));
        }
        public bool PressKey(AlarmKeypad key)
        {
            var convertedKey = key.ToRENBELIX();
            IRequestResult ret=  null;
            // ret is assigned inside the lambda, which ExecuteRequest invokes synchronously before
            // the result is read.
            ExecuteRequest(() => { ret = _keypad.KeyPress(convertedKey); return ret; });
            return ret.ReadWriteResultCode == RequestResultCode.ResultCode_Success;
        }
        /// <summary>
        /// Keys are sent in array order, and the loop stops at the first key whose result is not
        /// success.
        /// </summary>
        public bool PressKey(AlarmKeypad[] keys)
        {
            IRequestResult ret = null;
            foreach (var key in keys)
            {
                var convertedKey = key.ToRENBELIX();
                ExecuteRequest(() => { ret = _keypad.KeyPress(convertedKey); return ret; });
                if (ret.ReadWriteResultCode != RequestResultCode.ResultCode_Success)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// An SDK exception is unpacked into its result and judged like a normal return, while any
        /// other exception propagates unchanged.
        /// </summary>
        private void ExecuteRequest(Func<IRequestResult> action)
        {
            IRequestResult response = null;
            try
            {
                response = action.Invoke();
            }
            catch (InteractiveSdkException sdkError)
            {
                response = sdkError.SdkRequestResult;
            }
            catch (Exception)
            {
                throw;
            }

            if (response.ReadWriteResultCode == RequestResultCode.ResultCode_Success)
                return;

            _logger.LogError("RENBELIX Alarm command request failed: {0}", response.ReadWriteResultCode);
            // Only the segment after the first underscore of the result-code name is kept. A name
            // of the form ResultCode_X gives "Failed to perform request: X", and a name without an
            // underscore is used whole.
            string[] e = response.ReadWriteResultCode.ToString().Split("_");
            if (e.Length > 1)
                throw new Exception("Failed to perform request: "+e[1]);
            throw new Exception("Failed to perform request: " + response.ReadWriteResultCode.ToString());
        }
    }
}
