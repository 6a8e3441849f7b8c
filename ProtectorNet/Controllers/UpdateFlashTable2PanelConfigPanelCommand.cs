/*
 * Reads the inherited bank, sector and nack state from an update reply; a zero-length array leaves
 * all three at their defaults.
 */
using System;
using ProtectorNet.Controllers.Gen1.Abstract;

namespace ProtectorNet.Controllers
{
    public class UpdateFlashTable2PanelConfigPanelCommand : SplitMessagePanelCommandBase
    {
        private UpdateFlashTable2PanelConfigPanelCommand()
        {

        }

        public static UpdateFlashTable2PanelConfigPanelCommand PopulateFieldsFromData(byte[] data)
        {
            UpdateFlashTable2PanelConfigPanelCommand obj = new UpdateFlashTable2PanelConfigPanelCommand();

            // When bytes are present, index 0 holds the bank and index 1 holds the sector, so a
            // reply needs at least two bytes.
            if (data.Length != 0)
            {
                obj.LastBankNumber = Convert.ToUInt32(data[0]);
                obj.LastSectorNumber = Convert.ToUInt32(data[1]);

                // A nack reason is taken from byte 2 only if NackReceived is true.
                if (obj.NackReceived)
                    obj.NackCode = (NackReasonCode)(byte)Convert.ToInt32(data[2]);
            }

            return obj;
        }
    }
}
