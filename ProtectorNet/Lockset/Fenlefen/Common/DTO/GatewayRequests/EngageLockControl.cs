/*
 * Defines the lock command payloads, all sent under a lockControl key. The full form can clear or
 * rebaseline tamper, reset the device, set the next lock state with an optional momentary unlock
 * time, flash LEDs and drive the beeper. The pulse form sends only the next lock state, and
 * members left unset stay null.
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

    /// <summary>
    /// Uses the same lockControl key as EngageLockControl, but its body can carry only
    /// nextLockState, so no momentary time, LED or beeper settings go with it.
    /// </summary>
    [DataContract]
    public class EngageLockPulseControl
    {
        [DataMember(Name = "lockControl")]
        public EngageLockPulseControlBody LockControl { get; set; }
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
        /// The LED block is sent under the lockLedFlash key, not a key named after the property.
        /// </summary>
        [DataMember(Name = "lockLedFlash")]
        public EngageLockUserInterface UserInterface { get; set; }

        [DataMember(Name = "bprPrmtrs")]
        public EngageBeeperParameters BeeperParams { get; set; }
    }

    [DataContract]
    public class EngageLockState
    {
        /// <summary>
        /// "LOCK", "UNLOCK", or "SECURE"
        /// </summary>
        [DataMember(Name = "nextLockState")]
        public string NextLockState { get; set; }

        /// <summary>
        /// Optional and unsigned: null means no momentary time is set, and a negative time cannot
        /// be held.
        /// </summary>
        [DataMember(Name = "momUnlckTm")]
        public uint? MomentaryUnlock { get; set; }
    }

    [DataContract]
    public class EngageLockPulseState
    {
        /// <summary>
        /// "LOCK", "UNLOCK", or "SECURE"
        /// </summary>
        [DataMember(Name = "nextLockState")]
        public string NextLockState { get; set; }
    }

    [DataContract]
    public class EngageLockPulseControlBody
    {
        [DataMember(Name = "lockState")]
        public EngageLockPulseState LockState { get; set; }
    }

    [DataContract]
    public class EngageLockUserInterface
    {
        /// <summary>
        /// "A" for enagled, "R" for reset to factory defaults
        /// </summary>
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
        /// <summary>
        /// "{\"GREEN\",\"RED\"}"
        /// </summary>
        [DataMember(Name = "ledColors")]
        public string LEDBlinkColors { get; set; }

        /// <summary>
        /// The on and off times are strings, while the repeat count and interval below are nullable
        /// unsigned numbers.
        /// </summary>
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
        /// Reuses the onTime and repeatNum key names of the LED classes, but inside its own
        /// bprPrmtrs object, so the values do not collide.
        /// </summary>
        [DataMember(Name = "onTime")]
        public string BeeperOnInterval { get; set; }

        [DataMember(Name = "repeatNum")]
        public uint? BeeperRepeatPattern { get; set; }
    }
}
