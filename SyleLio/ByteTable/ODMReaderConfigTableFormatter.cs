using ProtectorNet.Controllers;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using System;

namespace ProtectorNet.ByteTable
{
    public partial class ODMReaderConfigTableFormatter : OneBankTableFormatter<ODMReaderConfigTable, ODMReaderConfigTableCollection>
    {
        //<summary>
        //  Flags to configure. All non-specified should be off
        //</summary>
        public enum ReaderBitFieldSettings : short
        {
            //<summary>
            //  Enables keypad operation
            //</summary>
            EnableKeypad = 0x0001,

            //<summary>
            //  Enables digital filter to reject back-to-back presentations
            //</summary>
            EnableDigitalFilter = 0x0002,

            //<summary>
            //  Triple swiping card is recognized
            //</summary>
            EnableTripleSwipe = 0x0004,

            //<summary>
            //  Only keypad operation enabled without card
            //</summary>
            KeypadOnly = 0x0008,

            //<summary>
            //  USER_ACTION - disable
            //</summary>
            UserActionDisable = 0x0010,

            //<summary>
            //  Reader_ACTION only applied to valid user
            //</summary>
            ReaderActionValidUserOnly = 0x0020,

            //<summary>
            //  Disable keypad wrong pin siren time
            //</summary>
            KeypadWrongPinLimitDisable = 0x0040,

            //<summary>
            //  Reader is disabled
            //</summary>
            DisableReader = 0x0080

        }

        //<summary>
        //  Flags to configure. All non-specified should be off
        //</summary>
        public enum ReaderBitField2Settings : short
        {    
        
            //<summary>
            //  Sampling Mode1 by the design
            //</summary>
            SamplingMode1 = 0x0010,
            //<summary>
            //  Sampling Mode2 by the design
            //</summary>
            SamplingMode2 = 0x0020,
            //<summary>
            //  Sampling Mode3 by the design
            //</summary>
            SamplingMode3 = 0x0030
        }

        //<summary>
        //  Reader linked device definition
        //</summary>
        public enum ReaderLinkedDevice : byte
        {
            //<summary>
            //  not linked device
            //</summary>
            Reader_Linked_None = 0x00,
            //<summary>
            //  Firedoor sensor outside
            //</summary>
            Reader_Linked_Door_Outside = 0x01,
            //<summary>
            //  Firedoor sensor inside
            //</summary>
            Reader_Linked_Door_Inside = 0X02,
            //<summary>
            //  Elevator
            //</summary>
            Reader_Linked_Elevator = 0X03,
            //<summary>
            //  Standalone
            //</summary>
            Reader_Linked_StandAlone = 0x04
        }
    }
}
