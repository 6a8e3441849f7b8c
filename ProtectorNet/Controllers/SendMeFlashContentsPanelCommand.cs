using ProtectorNet.Controllers.Gen1.Abstract;
using System;
using System.Linq;

namespace ProtectorNet.Controllers
{
    /// <summary>
    /// Holds either raw flash contents or a NACK reason.
    /// </summary>
    public class SendMeFlashContentsPanelCommand
    {
        /// <summary>
        /// Private constructor to prevent direct construction since this object needs to be populated by a command class and is capable of throwing exceptions
        /// </summary>
        private SendMeFlashContentsPanelCommand() { }

        /// <summary>
        /// This method populates a new instance of the class with the data contained in the given byte array
        /// </summary>
        /// <param name="data">The data to based the new instance of this class on</param>
        /// <returns>A new instance of the class populated with the contents of the given byte array</returns>
        public static SendMeFlashContentsPanelCommand PopulateFieldsFromData(byte[] data)
        {
            SendMeFlashContentsPanelCommand obj = new SendMeFlashContentsPanelCommand();
            // NackReceived is never set in this class, so this branch is not reached and the data
            // is always stored as contents.
            if (obj.NackReceived)
            {
                obj.NackCode = (NackReasonCode)(byte)System.Convert.ToInt32(data[2]);
            }
            else
            {
                // The array is stored as given, not copied.
                obj.FlashContents = data;
            }
            return obj;
        }


        /// <summary>
        /// This property returns the data from flash memory, 8192 bytes per sector
        /// When a device goes into factory mode, all reads to Flash memory return
        /// an all 0 flash sector.
        /// </summary>
        public byte[] FlashContents { get; private set; }

        public bool NackReceived { get; protected set; }

        public NackReasonCode? NackCode { get; protected set; }
    }
}
