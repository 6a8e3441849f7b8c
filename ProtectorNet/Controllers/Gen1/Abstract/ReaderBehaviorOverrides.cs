/*
 * Reader LED and buzzer behaviors numbered 0 to 9 in declaration order, each with a Description
 * label.
 */
namespace ProtectorNet.Controllers.Gen1.Abstract
{
    using System.ComponentModel;
    public enum ReaderBehaviorOverrides
    {
        [Description("Short Blink")]
        ReaderOutputSetLedOneBlinkShort = 0,
        [Description("Blink")]
        ReaderOutputSetLedOneBlink,
        [Description("Turn Off LED")]
        ReaderOutputLedTurnOff,
        [Description("Buzzer On")]
        ReaderOutputBuzzerTurnOn,
        [Description("Buzzer Off")]
        ReaderOutputBuzzerTurnOff,
        [Description("Slow Beep")]
        ReaderOutputStartEndlessBeepingSlow,
        [Description("Fast Beep")]
        ReaderOutputStartEndlessBeeppingFast,
        /// <summary>
        /// From here the Description text differs from the member names: TripleSwipeReadySignal
        /// reads Double Beep and the two done signals read Triple and Long Beep.
        /// </summary>
        [Description("Double Beep")]
        ReaderOutputTripleSwipeReadySignal,
        [Description("Triple Beep")]
        ReaderOutputTripleSwipeDoneSignal,
        [Description("Long Beep")]
        ReaderOutputTripleSwipeDoneSignal2
    }
}
