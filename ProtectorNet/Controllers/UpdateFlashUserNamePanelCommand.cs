/*
 * Reads the bank and sector numbers, and a nack reason when flagged, from an update reply into the
 * base class fields.
 */
using System;
using ProtectorNet.Controllers.Gen1.Abstract;

namespace ProtectorNet.Controllers
{
    public class UpdateFlashUserNamePanelCommand : SplitMessagePanelCommandBase
    {
       
        private UpdateFlashUserNamePanelCommand()
        {

        }

        public static UpdateFlashUserNamePanelCommand PopulateFieldsFromData(byte[] data)
        {
            UpdateFlashUserNamePanelCommand obj = new UpdateFlashUserNamePanelCommand();

            // An empty reply returns the object with bank and sector at 0 and NackCode null.
            if (data.Length == 0)
                return obj;       // The panel won't reply to this command, it just gaps the reply so the command terminates

            // Past the empty case, the reply must hold at least two bytes: the bank, then the
            // sector.
            obj.LastBankNumber = Convert.ToUInt32(data[0]);
            obj.LastSectorNumber = Convert.ToUInt32(data[1]);

            // The reason is read from byte 2 only when NackReceived is set.
            if (obj.NackReceived)
                obj.NackCode = (NackReasonCode)(byte)Convert.ToInt32(data[2]);

            return obj;
        }
    }
}
