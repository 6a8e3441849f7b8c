/*
 * Shapes a lock-control request. EngageLockControl wraps an EngageLockControlBody under
 * "lockControl". The body holds tamper-clear, tamper-rebaseline and device-reset strings, plus
 * nested blocks for the lock state, the LED pattern and the beeper. The LED block nests its own
 * pattern and repeat parameter objects, so a full LED command sits three levels below the body.
 * Numeric counts and times use nullable uint so they can be left unset.
 */
using System.Runtime.Serialization;

namespace ProtectorNet.Lockset.Schlage.Common.DTO.GatewayRequests
{
    [DataContract]
    public class EngageLockControl
    {
        [DataMember(Name = "lockControl")]
        public EngageLockControlBody LockControl { get; set; }
    }

    [DataContract]
    public class EngageLockControlBody
    {
        [DataMember(Name = "tmprClr")]
        public string TamperClear { get; set; }

        [DataMember(Name = "tmprRebaseline")]
        public string TamperReBaseline { get; set; }

        [DataMember(Name = "dvcReset")]
        public string DeviceReset { get; set; }

        [DataMember(Name = "lockState")]
        public EngageLockState LockState { get; set; }

        /// <summary>
        /// The property is named UserInterface but serializes under lockLedFlash, and
        /// LEDControlEnable below serializes under ledName. The JSON keys, not the C# names, decide
        /// the wire format.
        /// </summary>
        [DataMember(Name = "lockLedFlash")]
        public EngageLockUserInterface UserInterface { get; set; }

        [DataMember(Name = "bprPrmtrs")]
        public EngageBeeperParameters BeeperParams { get; set; }
    }

    [DataContract]
    public class EngageLockState
    {
        [DataMember(Name = "nextLockState")]
        public string NextLockState { get; set; }

        [DataMember(Name = "momUnlckTm")]
        public uint? MomentaryUnlock { get; set; }
    }

    [DataContract]
    public class EngageLockUserInterface
    {
        [DataMember(Name = "ledName")]
        public string LEDControlEnable { get; set; }

        [DataMember(Name = "pattPrmtrs")]
        public EngageLEDPatternParamaters LEDPatternParams { get; set; }

        [DataMember(Name = "repeatPrmts")]
        public EnagageLEDRepeatParameters LEDRepeatParams { get; set; }
    }

    [DataContract]
    public class EngageLEDPatternParamaters
    {
        [DataMember(Name = "ledColors")]
        public string LEDBlinkColors { get; set; }

        [DataMember(Name = "onTime")]
        public string LEDOnTime { get; set; }

        [DataMember(Name = "offTime")]
        public string LEDOffTime { get; set; }
    }

    [DataContract]
    public class EnagageLEDRepeatParameters
    {
        [DataMember(Name = "repeatPatt")]
        public string LEDRepeatPattern { get; set; }

        [DataMember(Name = "repeatNum")]
        public uint? LEDRepeatPatternNumber { get; set; }

        [DataMember(Name = "repeatInterval")]
        public uint? LEDIntervalTime { get; set; }
    }

    [DataContract]
    public class EngageBeeperParameters
    {
        /// <summary>
        /// onTime and repeatNum are the same keys used by the LED pattern and repeat blocks; here
        /// they hold beeper values.
        /// </summary>
        [DataMember(Name = "onTime")]
        public string BeeperOnInterval { get; set; }

        [DataMember(Name = "repeatNum")]
        public uint? BeeperRepeatPattern { get; set; }
    }
}
