/*
 * Decodes a two-byte reply into a relay override mode and a relay index, each kept as a raw byte
 * behind a typed property.
 */
using ProtectorNet.Controllers.Gen1.Abstract;
using System;

namespace ProtectorNet.Controllers
{
    public class OverrideSingleRelayPanelCommand
    {
        /// <summary>
        /// These are backing bytes, so setting RelayMode keeps only the low byte of the enum value.
        /// </summary>
        private Byte relayIndex;
        private Byte relayMode;

        private OverrideSingleRelayPanelCommand() { }

        public RelayOverrideType RelayMode
        {
            get { return (RelayOverrideType)relayMode; }
            set { relayMode = (byte)value; }
        }

        public Byte RelayIndex
        {
            get { return relayIndex; }
            set { relayIndex = value; }
        }

        public static OverrideSingleRelayPanelCommand PopulateFieldsFromData(byte[] data)
        {
            OverrideSingleRelayPanelCommand obj = new OverrideSingleRelayPanelCommand();
            // With exactly two bytes, byte 0 is the mode and byte 1 is the index, so {3, 5} gives
            // mode 3 and index 5.
            if (data.Length == 2)
            {
                obj.RelayMode = (RelayOverrideType) data[0];
                obj.RelayIndex = data[1];
            }
            else
            {
                // Any other length, including empty, sets the index to 99 and leaves the mode at
                // its zero default.
                obj.RelayIndex = 99;
            }
           
            return obj;
        }


    }
}
