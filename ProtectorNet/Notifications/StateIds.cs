/*
 * Declares every state identifier as a public string constant whose value is its own field name,
 * and attaches metadata to each one through attributes. The metadata covers the actor types it may
 * be reported for, the value strings it may carry, a category, live camera support and a vendor
 * feature flag. Nothing here executes. The attribute data can be read at run time only through
 * reflection on these fields, while callers use the constants directly. Because the fields are
 * const, their strings are copied into every assembly that compiles against them, so changing a
 * value requires rebuilding those assemblies.
 */
using ProtectorNet.CommonActors;

namespace ProtectorNet.Notifications
{
    /// <summary>
    /// Static and made only of const fields, so it is never instantiated. Attribute arguments must
    /// be compile-time constants, which is why actors, values and categories appear as constants or
    /// literals.
    /// </summary>
    public static class StateIds
    {
        #region Fire Panel

        /// <summary>
        /// With nameof, the value is exactly "EXPANDER_STATUS", so renaming the field also changes
        /// the string. The category is the literal "PANEL" rather than a StateCategories member.
        /// This is a separate identifier from PANEL_EXPANDER_STATUS, which declares ONLINE/OFFLINE
        /// instead of OPEN/CLOSED.
        /// </summary>
        [AvailableActors(ActorTypes.PANEL)]
        [AvailableStateValues("OPEN", "CLOSED")]
        [StateCategory("PANEL")]
        public const string EXPANDER_STATUS = nameof(EXPANDER_STATUS);

        #endregion Fire Panel
        #region Agent/Ace
        /// <summary>
        /// Needs the AntiPassback vendor feature, like READER_APB_STATUS. It adds area actors,
        /// which no other identifier here lists, and it declares no value list.
        /// </summary>
        [VendorFeature(VendorFeatureFlags.AntiPassback)]
        [AvailableActors(ActorTypes.PANEL, ActorTypes.AREA, ActorTypes.USER, ActorTypes.CARD)]
        [StateCategory(StateCategories.ACCESS)]
        public const string USER_AREA_CHANGED = nameof(USER_AREA_CHANGED);

        /// <summary>
        /// Carries only an actor list, with no values, category or feature flag. A reflection
        /// lookup for any of those attributes on this field therefore returns nothing.
        /// </summary>
        [AvailableActors(ActorTypes.USER, ActorTypes.READER, ActorTypes.CARD)]
        public const string USER_APP_ACTION = nameof(USER_APP_ACTION);
        #endregion Agent/Ace

        #region door

        #region Assa
        /// <summary>
        /// Declares fourteen values covering lock, activator, tamper, handle and connectivity
        /// conditions. ONLINE and OFFLINE are also declared by the device-state identifier below,
        /// so a value string alone does not tell which of the two raised it.
        /// </summary>
        [AvailableActors(ActorTypes.PANEL, ActorTypes.DOOR)]
        [AvailableStateValues("LOCK_JAMMED", "LOCK_SECURED", "LOCK_LOCKED", "LOCK_UNLOCKED", "ACTIVATOR_ACTIVE", "ACTIVATOR_INACTIVE", "ACTIVATOR_UNKNOWN", "TAMPER_TRIGGERED", "TAMPER_OK", "TAMPER_UNKNOWN","HANDLE_USED","HANDLE_NOT_USED","ONLINE","OFFLINE")]
        [SupportsLiveCamera]
        [StateCategory(StateCategories.APERIO)]
        public const string APERIO_DOOR_STATE = nameof(APERIO_DOOR_STATE);
        /// <summary>
        /// Neither this field nor the device-state field below carries SupportsLiveCamera. In this
        /// group, only the door-state identifier above does.
        /// </summary>
        [AvailableActors(ActorTypes.PANEL, ActorTypes.DOOR)]
        [AvailableStateValues("RESET_DOOR_MODE", "SET_DOOR_MODE_UNLOCK", "APERIO_VERSION")]
        [StateCategory(StateCategories.APERIO)]
        public const string APERIO_DEBUG_STATUS = nameof(APERIO_DEBUG_STATUS);
        /// <summary>
        /// Reports device health rather than door position: restarts, watchdog resets, disturbance
        /// detection and clearing, three battery levels, and connectivity.
        /// </summary>
        [AvailableActors(ActorTypes.PANEL, ActorTypes.DOOR)]
        [AvailableStateValues("RESTARTED", "WATCHDOG_RESET", "DISTURBANCE_CLEARED", "DISTURBANCE_DETECTED", "BATTERY_OK", "BATTERY_LOW", "BATTERY_FLAT","ONLINE","OFFLINE")]
        [StateCategory(StateCategories.APERIO)]
        public const string APERIO_DEVICE_STATE = nameof(APERIO_DEVICE_STATE);
        #endregion
        /// <summary>
        /// Every value here repeats the identifier's own prefix, so these value strings do not
        /// collide with any other identifier's. The attribute carries the spellings exactly as
        /// written here.
        /// </summary>
        [AvailableActors(ActorTypes.PANEL, ActorTypes.DOOR)]
        [AvailableStateValues("SCHLAGE_LOCK_LINKED", "SCHLAGE_LOCK_UNLINKED", "SCHLAGE_LOCK_MAGNETIC_TAMPER", "SCHLAGE_LOCK_BLUEETOOTH_TAMPER", "SCHLAGE_LOCK_CORRUPTED_DATABASE", "SCHLAGE_LOCK_UPDATED_DATABASE", "SCHLAGE_LOCK_DEADBOLT_EXTENDED", "SCHLAGE_LOCK_DEADBOLT_RETRACTED", "SCHLAGE_LOCK_LOST_CONNECTION", "SCHLAGE_LOCK_COMISSIONED")]
        [SupportsLiveCamera]
        [StateCategory(StateCategories.DOOR)]
        public const string SCHLAGE_LOCK_STATE = nameof(SCHLAGE_LOCK_STATE);

        /// <summary>
        /// Battery conditions get their own identifier instead of sharing the lock-state list
        /// above: low, critical and a reset value.
        /// </summary>
        [AvailableActors(ActorTypes.DOOR,ActorTypes.PANEL)]
        [AvailableStateValues("SCHLAGE_LOCK_LOW_BATTERY", "SCHLAGE_LOCK_CRIT_BATTERY", "SCHLAGE_LOCK_BATTERY_RESET")]
        [StateCategory(StateCategories.DOOR)]
        public const string SCHLAGE_LOCK_BATTERY_STATUS = nameof(SCHLAGE_LOCK_BATTERY_STATUS);

        /// <summary>
        /// The two values tell apart the lock and the gateway as the source. The identifier is the
        /// same for both.
        /// </summary>
        [AvailableActors(ActorTypes.DOOR,ActorTypes.PANEL)]
        [AvailableStateValues("SCHLAGE_LOCK_BUFFER_OVERUN", "SCHLAGE_GATEWAY_BUFFER_OVERUN")]
        [StateCategory(StateCategories.DOOR)]
        public const string SCHLAGE_BUFFER_OVERRUN = nameof(SCHLAGE_BUFFER_OVERRUN);

        /// <summary>
        /// Uses the four-value input set ON, OFF, NOTCONNECTED and SHORT, shared by every
        /// input-style identifier in this class. It is categorised as DOOR_DEVICE rather than DOOR.
        /// </summary>
        [AvailableActors(ActorTypes.PANEL, ActorTypes.DOOR)]
        [AvailableStateValues("ON", "OFF", "NOTCONNECTED", "SHORT")]
        [SupportsLiveCamera]
        [StateCategory(StateCategories.DOOR_DEVICE)]
        public const string DOOR_EXITBUTTON = nameof(DOOR_EXITBUTTON);

        /// <summary>
        /// Covers interpreted door conditions, including held open and the start and end of a
        /// forced open. UNLOCKED_BY_REX is also declared under DOOR_LOCK_STATE, so that value is
        /// ambiguous without its identifier.
        /// </summary>
        [AvailableActors(ActorTypes.PANEL, ActorTypes.DOOR)]
        [AvailableStateValues("CLOSED", "OPEN", "HELD_OPEN", "FORCED_OPEN", "FORCED_OPEN_ENDED", "UNLOCKED_BY_REX")]
        [SupportsLiveCamera]
        [StateCategory(StateCategories.DOOR)]
        public const string DOOR_CONTACT_STATE = nameof(DOOR_CONTACT_STATE);


        /// <summary>
        /// Five values. Four of them name how the door was unlocked, and one is the plain LOCKED
        /// state.
        /// </summary>
        [AvailableActors(ActorTypes.PANEL, ActorTypes.DOOR)]
        [AvailableStateValues("UNLOCKED", "LOCKED", "UNLOCKED_BY_REX", "UNLOCKED_BY_INTERIOR_PUSH_BUTTON", "UNLOCKED_BY_KEY")]
        [SupportsLiveCamera]
        [StateCategory(StateCategories.DOOR)]
        public const string DOOR_LOCK_STATE = nameof(DOOR_LOCK_STATE);

        /// <summary>
        /// Shares the AUTO_OPENER category with the enter and exit input identifiers further down.
        /// Only this one declares ACTIVATED/DEACTIVATED rather than input levels.
        /// </summary>
        [AvailableActors(ActorTypes.PANEL, ActorTypes.DOOR)]
        [AvailableStateValues("ACTIVATED", "DEACTIVATED")]
        [SupportsLiveCamera]
        [StateCategory(StateCategories.AUTO_OPENER)]
        public const string DOOR_AUTOOPENER = nameof(DOOR_AUTOOPENER);

        /// <summary>
        /// Declares SCHEDULE, HOLIDAY and OTR, the same set as FLOOR_TZ_STATE. INPUT_TZ_STATE omits
        /// OTR, and OUTPUT_TZ_STATE has ACTION in its place.
        /// </summary>
        [AvailableActors(ActorTypes.PANEL, ActorTypes.DOOR)]
        [AvailableStateValues("SCHEDULE", "HOLIDAY", "OTR")]
        [SupportsLiveCamera]
        [StateCategory(StateCategories.DOOR)]
        public const string DOOR_TZ_STATE = nameof(DOOR_TZ_STATE);

        /// <summary>
        /// Its value set AUTO, MANUAL, TIME, RESUMED is identical to FLOOR_OVERRIDE_STATE's.
        /// </summary>
        [AvailableActors(ActorTypes.PANEL, ActorTypes.DOOR)]
        [AvailableStateValues("AUTO", "MANUAL", "TIME", "RESUMED")]
        [SupportsLiveCamera]
        [StateCategory(StateCategories.DOOR)]
        public const string DOOR_OVERRIDE_STATE = nameof(DOOR_OVERRIDE_STATE);

        /// <summary>
        /// Has no attributes at all, so reflection finds no actors, values or category for it. The
        /// same holds for DOOR_STATE, INPUT_DEBUG, OUTPUT_DEBUG and FLOOR_DEBUG.
        /// </summary>
        public const string DOOR_DEBUG = nameof(DOOR_DEBUG);

        [AvailableActors(ActorTypes.PANEL, ActorTypes.DOOR)]
        [AvailableStateValues("ON", "OFF", "NOTCONNECTED", "SHORT")]
        [SupportsLiveCamera]
        [StateCategory(StateCategories.DOOR_DEVICE)]
        public const string DOOR_MOTION = nameof(DOOR_MOTION);

        /// <summary>
        /// Declares actors, live camera support and a category but no value list, so the metadata
        /// gives no allowed values for it.
        /// </summary>
        [AvailableActors(ActorTypes.PANEL, ActorTypes.DOOR)]
        [SupportsLiveCamera]
        [StateCategory(StateCategories.DOOR)]
        public const string DOOR_SECURITY_LEVEL = nameof(DOOR_SECURITY_LEVEL);

        /// <summary>
        /// A bare constant. DOOR_STATUS just below is a different identifier with a different
        /// string.
        /// </summary>
        public const string DOOR_STATE = nameof(DOOR_STATE);

        /// <summary>
        /// Listed for door actors only, without panel. It declares neither values nor live camera
        /// support.
        /// </summary>
        [AvailableActors(ActorTypes.DOOR)]
        [StateCategory(StateCategories.DOOR)]
        public const string DOOR_STATUS = nameof(DOOR_STATUS);

        /// <summary>
        /// This is the only field here set from a literal instead of nameof, and the literal
        /// differs in letter case from the field name. A case-sensitive comparison against the
        /// field name spelled out would not match, so comparisons must use this constant.
        /// </summary>
        [AvailableActors(ActorTypes.DOOR, ActorTypes.PANEL)]
        [AvailableStateValues("ASSA_LOCK_LOW_BATTERY", "ASSA_LOCK_DEPLETED_BATTERY")]
        [StateCategory(StateCategories.DOOR)]
        public const string ASSA_LOCK_BATTERY_STATUS = "Assa_LOCK_BATTERY_STATUS";

        #endregion door

        #region IO

        /// <summary>
        /// The generic input identifier, categorised IO. The door input identifiers below reuse the
        /// same four values under their own identifiers and categories.
        /// </summary>
        [AvailableActors(ActorTypes.PANEL, ActorTypes.INPUT)]
        [AvailableStateValues("ON", "OFF", "NOTCONNECTED", "SHORT")]
        [StateCategory(StateCategories.IO)]
        public const string INPUT_STATE = nameof(INPUT_STATE);

        /// <summary>
        /// Declares only SCHEDULE and HOLIDAY, one fewer than the door and floor equivalents.
        /// </summary>
        [AvailableActors(ActorTypes.PANEL, ActorTypes.INPUT)]
        [AvailableStateValues("SCHEDULE", "HOLIDAY")]
        [StateCategory(StateCategories.IO)]
        public const string INPUT_TZ_STATE = nameof(INPUT_TZ_STATE);

        public const string INPUT_DEBUG = nameof(INPUT_DEBUG);

        /// <summary>
        /// Panel-only, categorised ALARM, with no value list. FIRE_ALARM_STATUS below has the same
        /// shape.
        /// </summary>
        [AvailableActors(ActorTypes.PANEL)]
        [StateCategory(StateCategories.ALARM)]
        public const string FIRE_ALARM_INPUT_STATE = nameof(FIRE_ALARM_INPUT_STATE);

        [AvailableActors(ActorTypes.PANEL)]
        [StateCategory(StateCategories.ALARM)]
        public const string FIRE_ALARM_STATUS = nameof(FIRE_ALARM_STATUS);
        #endregion

        #region DOOR_INPUTS

        /// <summary>
        /// Carries the raw four-value input level of the contact. This differs from
        /// DOOR_CONTACT_STATE, which carries interpreted conditions such as HELD_OPEN.
        /// </summary>
        [AvailableActors(ActorTypes.PANEL, ActorTypes.DOOR)]
        [AvailableStateValues("ON", "OFF", "NOTCONNECTED", "SHORT")]
        [StateCategory(StateCategories.DOOR_DEVICE)]
        public const string DOOR_CONTACT_INPUT_STATE = nameof(DOOR_CONTACT_INPUT_STATE);

        /// <summary>
        /// The enter and exit inputs are separate identifiers with identical metadata. Only the
        /// identifier string distinguishes the direction.
        /// </summary>
        [AvailableActors(ActorTypes.PANEL, ActorTypes.DOOR)]
        [AvailableStateValues("ON", "OFF", "NOTCONNECTED", "SHORT")]
        [StateCategory(StateCategories.AUTO_OPENER)]
        public const string AUTOOPENER_ENTER_INPUT_STATE = nameof(AUTOOPENER_ENTER_INPUT_STATE);

        [AvailableActors(ActorTypes.PANEL, ActorTypes.DOOR)]
        [AvailableStateValues("ON", "OFF", "NOTCONNECTED", "SHORT")]
        [StateCategory(StateCategories.AUTO_OPENER)]
        public const string AUTOOPENER_EXIT_INPUT_STATE = nameof(AUTOOPENER_EXIT_INPUT_STATE);

        /// <summary>
        /// Panel-only and categorised ALARM, unlike the other door inputs in this region, which
        /// also list door actors.
        /// </summary>
        [AvailableActors(ActorTypes.PANEL)]
        [AvailableStateValues("ON", "OFF", "NOTCONNECTED", "SHORT")]
        [StateCategory(StateCategories.ALARM)]
        public const string EXTERNAL_ALARM_INPUT_STATE = nameof(EXTERNAL_ALARM_INPUT_STATE);

        /// <summary>
        /// An input-level identifier. The MAN_TRAP value of READER_ACCESS_DENIED is a different
        /// identifier and value pair.
        /// </summary>
        [AvailableActors(ActorTypes.PANEL, ActorTypes.DOOR)]
        [AvailableStateValues("ON", "OFF", "NOTCONNECTED", "SHORT")]
        [StateCategory(StateCategories.DOOR_DEVICE)]
        public const string MAN_TRAP_INPUT_STATE = nameof(MAN_TRAP_INPUT_STATE);

        #endregion

        #region Output

        /// <summary>
        /// Declares only ON and OFF, without the NOTCONNECTED and SHORT values that the input
        /// identifiers carry.
        /// </summary>
        [AvailableActors(ActorTypes.PANEL, ActorTypes.OUTPUT)]
        [AvailableStateValues("ON", "OFF")]
        [StateCategory(StateCategories.IO)]
        public const string OUTPUT_STATE = nameof(OUTPUT_STATE);

        /// <summary>
        /// ACTION takes the place that OTR has in the door and floor sets.
        /// </summary>
        [AvailableActors(ActorTypes.PANEL, ActorTypes.OUTPUT)]
        [AvailableStateValues("SCHEDULE", "HOLIDAY", "ACTION")]
        [StateCategory(StateCategories.IO)]
        public const string OUTPUT_TZ_STATE = nameof(OUTPUT_TZ_STATE);

        public const string OUTPUT_DEBUG = nameof(OUTPUT_DEBUG); //No States defined
        #endregion IO

        #region Elevator

        /// <summary>
        /// Every floor identifier with attributes needs the Elevator vendor feature. Only this one
        /// adds user and card actors, and its four values combine allowed or unlocked with whether
        /// a card was presented.
        /// </summary>
        [VendorFeature(VendorFeatureFlags.Elevators)]
        [AvailableActors(ActorTypes.PANEL, ActorTypes.ELEVATOR, ActorTypes.FLOOR, ActorTypes.USER, ActorTypes.CARD)]
        [AvailableStateValues("NOT_ALLOWED_WITHOUT_CARD", "NOT_ALLOWED_WITH_CARD", "UNLOCKED_WITHOUT_CARD", "UNLOCKED_WITH_CARD")]
        [SupportsLiveCamera]
        [StateCategory(StateCategories.ELEVATOR)]
        public const string FLOOR_LOCK_STATE = nameof(FLOOR_LOCK_STATE);

        /// <summary>
        /// Unlike DOOR_TZ_STATE, this carries no SupportsLiveCamera.
        /// </summary>
        [VendorFeature(VendorFeatureFlags.Elevators)]
        [AvailableActors(ActorTypes.PANEL, ActorTypes.ELEVATOR, ActorTypes.FLOOR)]
        [AvailableStateValues("SCHEDULE", "HOLIDAY", "OTR")]
        [StateCategory(StateCategories.ELEVATOR)]
        public const string FLOOR_TZ_STATE = nameof(FLOOR_TZ_STATE);

        [VendorFeature(VendorFeatureFlags.Elevators)]
        [AvailableActors(ActorTypes.PANEL, ActorTypes.ELEVATOR, ActorTypes.FLOOR)]
        [AvailableStateValues("AUTO", "MANUAL", "TIME", "RESUMED")]
        [SupportsLiveCamera]
        [StateCategory(StateCategories.ELEVATOR)]
        public const string FLOOR_OVERRIDE_STATE = nameof(FLOOR_OVERRIDE_STATE);

        public const string FLOOR_DEBUG = nameof(FLOOR_DEBUG);

        /// <summary>
        /// Reuses the four-value input set but is categorised ELEVATOR, not IO.
        /// </summary>
        [VendorFeature(VendorFeatureFlags.Elevators)]
        [AvailableActors(ActorTypes.PANEL, ActorTypes.ELEVATOR, ActorTypes.FLOOR)]
        [AvailableStateValues("ON", "OFF", "NOTCONNECTED", "SHORT")]
        [SupportsLiveCamera]
        [StateCategory(StateCategories.ELEVATOR)]
        public const string FLOOR_BUTTON = nameof(FLOOR_BUTTON);

        #endregion Elevator

        #region Panel
        /// <summary>
        /// Declares no values. The BATTERY_INFO value under PANEL_DEBUG is a separate identifier
        /// and value pair.
        /// </summary>
        [AvailableActors(ActorTypes.PANEL)]
        [StateCategory(StateCategories.PANEL)]
        public const string PANEL_BATTERY_STATE = nameof(PANEL_BATTERY_STATE);

        /// <summary>
        /// Along with connectivity, covers three firmware update outcomes: failure, entering update
        /// mode and completing it.
        /// </summary>
        [AvailableActors(ActorTypes.PANEL)]
        [AvailableStateValues("OFFLINE", "ONLINE", "STARTED","FIRMWARE_UPDATE_FAILED","FIRMWARE_UPDATE_MODE", "FIRMWARE_UPDATE_MODE_COMPLETE")]
        [StateCategory(StateCategories.PANEL)]
        public const string PANEL_STATUS = nameof(PANEL_STATUS);

        /// <summary>
        /// RESTARTED is also a value of the device-state identifier in the door region, so the
        /// identifier must be checked along with the value.
        /// </summary>
        [AvailableActors(ActorTypes.PANEL)]
        [AvailableStateValues("DEBUG_ACTIVATED", "DEBUG_DEACTIVATED", "BATTERY_INFO", "USER_HTZ_MODE", "USER_HG", "USER_TZ_MODE", "USER_TZ_INDEX","RESTARTED")]
        [StateCategory(StateCategories.PANEL)]
        public const string PANEL_DEBUG = nameof(PANEL_DEBUG);

        [AvailableActors(ActorTypes.PANEL)]
        [AvailableStateValues("CLOSED", "OPEN")]
        [StateCategory(StateCategories.PANEL)]
        public const string PANEL_COVER = nameof(PANEL_COVER);

        /// <summary>
        /// UNKNOWN_EVENT appears here and also as the only value of PANEL_UNKNOWN, so the two
        /// identifiers share that string.
        /// </summary>
        [AvailableActors(ActorTypes.PANEL)]
        [AvailableStateValues("UNKNOWN_EVENT", "PANEL_DATABASE_MISMATCH")]
        [StateCategory(StateCategories.PANEL)]
        public const string PANEL_ERROR = nameof(PANEL_ERROR);

        [AvailableActors(ActorTypes.PANEL)]
        [AvailableStateValues("UNKNOWN_EVENT")]
        [StateCategory(StateCategories.PANEL)]
        public const string PANEL_UNKNOWN = nameof(PANEL_UNKNOWN);

        /// <summary>
        /// Same value pair as ALARM_PANEL_STATUS minus STARTED, and different from
        /// EXPANDER_STATUS's OPEN/CLOSED.
        /// </summary>
        [AvailableActors(ActorTypes.PANEL)]
        [AvailableStateValues("OFFLINE", "ONLINE")]
        [StateCategory(StateCategories.PANEL)]
        public const string PANEL_EXPANDER_STATUS = nameof(PANEL_EXPANDER_STATUS);
        #endregion Panel


        #region User, Card, Reader

        #region Local Events

        /// <summary>
        /// Eight denial reasons, including a MAN_TRAP value. Like the grant identifier below, it
        /// lists user and card actors and is categorised ACCESS rather than READER.
        /// </summary>
        [AvailableActors(ActorTypes.PANEL, ActorTypes.DOOR, ActorTypes.READER, ActorTypes.USER, ActorTypes.CARD)]
        [AvailableStateValues("NO_PRIVILEGE", "WRONG_TZ", "CARD_INVALID", "INVALID_START_WORK_DATE", "INVALID_LAST_WORK_DATE", "INCORRECT_PIN", "WRONG_SECURITY_LEVEL", "MAN_TRAP")]
        [SupportsLiveCamera]
        [StateCategory(StateCategories.ACCESS)]
        public const string READER_ACCESS_DENIED = nameof(READER_ACCESS_DENIED);

        /// <summary>
        /// Four grant values. FIRST_CARD_IN_ACTIVATED is a grant outcome here, not a separate
        /// identifier.
        /// </summary>
        [AvailableActors(ActorTypes.PANEL, ActorTypes.DOOR, ActorTypes.READER, ActorTypes.USER, ActorTypes.CARD)]
        [AvailableStateValues("ACCESS_GRANTED", "MASTER", "PIN_VALID", "FIRST_CARD_IN_ACTIVATED")]
        [SupportsLiveCamera]
        [StateCategory(StateCategories.ACCESS)]
        public const string READER_ACCESS_GRANTED = nameof(READER_ACCESS_GRANTED);


        /// <summary>
        /// Shares the value TRIPLE_SWIPE_ACTIVATED_BY_USER with READER_UAPM_SWIPE below. That value
        /// alone does not show which identifier reported it.
        /// </summary>
        [AvailableActors(ActorTypes.PANEL, ActorTypes.DOOR, ActorTypes.READER, ActorTypes.USER, ActorTypes.CARD)]
        [AvailableStateValues("TRIPLE_SWIPE_ACTIVATED", "TRIPLE_SWIPE_ACTIVATED_BY_USER")]
        [SupportsLiveCamera]
        [StateCategory(StateCategories.READER)]
        public const string READER_TRIPLE_SWIPE = nameof(READER_TRIPLE_SWIPE);

        [AvailableActors(ActorTypes.PANEL, ActorTypes.DOOR, ActorTypes.READER, ActorTypes.USER, ActorTypes.CARD)]
        [AvailableStateValues("UAPM_SWIPE_ACTIVATED_BY_USER", "TRIPLE_SWIPE_ACTIVATED_BY_USER")]
        [SupportsLiveCamera]
        [StateCategory(StateCategories.READER)]
        public const string READER_UAPM_SWIPE = nameof(READER_UAPM_SWIPE);

        /// <summary>
        /// The value list is spread over several lines inside one attribute. It lists no user or
        /// card actors and no live camera support, unlike most reader identifiers.
        /// </summary>
        [AvailableActors(ActorTypes.PANEL, ActorTypes.DOOR, ActorTypes.READER)]
        [AvailableStateValues(
            "INVALID_START_WORK_DATE", "INVALID_LAST_WORK_DATE", "DOOR_CHANGED_FROM_CARDANDPIN", "USER_TZ_NOT_ALLOWED", "DOOR_IS_IN_PIN_MODE", "DOOR_IS_IN_CARD_MODE", 
            "DOOR_IS_IN_DUAL_CARD_MODE", "DOOR_IS_IN_CARDANDPIN_MODE", "READER_IS_KEYPAD_ONLY", "USER_DOOR_FLAG_DISABLED", "USER_ELEVATOR_FLAG_DISABLED", 
            "DOOR_IS_IN_EXTERNAL_ALARM", "DOOR_IS_IN_LOCKDOWN_MODE", "DOOR_IS_IN_DUALCARD_NOT_SUPERVISOR", "DUAL_CARD_DUPLICATE", "TRIPLE_SWIPE_UNAVAILABLE", "READER_DISABLED")]
        [StateCategory(StateCategories.READER)]
        public const string READER_DEBUG = nameof(READER_DEBUG);

        /// <summary>
        /// Two values, one for an unknown card format and one for a locked card format.
        /// </summary>
        [AvailableActors(ActorTypes.PANEL, ActorTypes.DOOR, ActorTypes.READER)]
        [AvailableStateValues("UNKNOWN_CARD_FORMAT", "LOCKED_CARD_FORMAT")]
        [SupportsLiveCamera]
        [StateCategory(StateCategories.READER)]
        public const string READER_CREDENTIAL_ERROR = nameof(READER_CREDENTIAL_ERROR);

        /// <summary>
        /// Gated by the same AntiPassback feature as USER_AREA_CHANGED. Its two values say whether
        /// the violation was still allowed.
        /// </summary>
        [VendorFeature(VendorFeatureFlags.AntiPassback)]
        [AvailableActors(ActorTypes.PANEL, ActorTypes.DOOR, ActorTypes.READER, ActorTypes.USER, ActorTypes.CARD)]
        [AvailableStateValues("APB_VIOLATED_ALLOWED", "APB_VIOLATED_NOT_ALLOWED")]
        [SupportsLiveCamera]
        [StateCategory(StateCategories.ACCESS)]
        public const string READER_APB_STATUS = nameof(READER_APB_STATUS);

        /// <summary>
        /// Lists user and card actors like the access identifiers, yet its category is READER, not
        /// ACCESS.
        /// </summary>
        [AvailableActors(ActorTypes.PANEL, ActorTypes.DOOR, ActorTypes.READER, ActorTypes.USER, ActorTypes.CARD)]
        [AvailableStateValues("ACTION_EXECUTED", "USER_TRIGGERED_ACTION", "USER_ACTION_DENIED")]
        [SupportsLiveCamera]
        [StateCategory(StateCategories.READER)]
        public const string READER_ACTION = nameof(READER_ACTION);
        #endregion
        #region Reader

        /// <summary>
        /// Twelve values mixing keypad state, connectivity, tamper and secure-channel expectations.
        /// The last two pair an expected mode with the observed one.
        /// </summary>
        [AvailableActors(ActorTypes.PANEL, ActorTypes.DOOR, ActorTypes.READER)]
        [AvailableStateValues("KEYPAD_BLOCKED", "PIN_EXPECTED", "ONLINE", "OFFLINE", "SECURE", "SECURE_FAIL","TAMPER_NORMAL", "TAMPER_TAMPERED","NOT_ENCRYPTED","NOT_ENCRYPTED_KEYPAD", "SECURE_EXPECTED_BUT_NORMAL", "NORMAL_EXPECTED_BUT_SECURE")]
        [SupportsLiveCamera]
        [StateCategory(StateCategories.READER)]
        public const string READER_STATUS = nameof(READER_STATUS);

        #endregion Reader
        #endregion User, Card, Reader

        #region actionplans
        /// <summary>
        /// The actor is the literal "ACTIONPLAN". The blank line before the field does not detach
        /// these attributes, which still apply to ACTIONPLAN_STATE.
        /// </summary>
        [VendorFeature(VendorFeatureFlags.ActionControlEngine)]
        [AvailableActors("ACTIONPLAN")]
        [AvailableStateValues("STARTED", "FAILED", "FINISHED")]
        [StateCategory(StateCategories.ACE)]

        public const string ACTIONPLAN_STATE = nameof(ACTIONPLAN_STATE);

        /// <summary>
        /// Same feature, actor and category as ACTIONPLAN_STATE. Its values are four message levels
        /// rather than lifecycle steps.
        /// </summary>
        [VendorFeature(VendorFeatureFlags.ActionControlEngine)]
        [AvailableActors("ACTIONPLAN")]
        [AvailableStateValues("INFO", "SUCCESS", "ERROR","DEBUG")]
        [StateCategory(StateCategories.ACE)]
        public const string ACTIONPLAN_MESSAGE = nameof(ACTIONPLAN_MESSAGE);
        #endregion
        #region Alarm Panel

        /// <summary>
        /// Lists only the ALARM_PANEL actor, as does every alarm panel identifier in this region.
        /// </summary>
        [AvailableActors(ActorTypes.ALARM_PANEL)]
        [AvailableStateValues("OFFLINE", "ONLINE", "STARTED")]
        [StateCategory(StateCategories.ALARM)]
        public const string ALARM_PANEL_STATUS = nameof(ALARM_PANEL_STATUS);

        /// <summary>
        /// ACCESSCODE is also a value of ALARM_PANEL_PROGRAMMING_MODE, so the value is not unique
        /// to this identifier.
        /// </summary>
        [AvailableActors(ActorTypes.ALARM_PANEL)]
        [AvailableStateValues("MASTERCODE", "INTEGRATIONID", "ACCESSCODE")]
        [StateCategory(StateCategories.ALARM)]
        public const string ALARM_PANEL_ERROR = nameof(ALARM_PANEL_ERROR);

        /// <summary>
        /// Programming start and end, mode and source are three separate identifiers, each with its
        /// own value list.
        /// </summary>
        [AvailableActors(ActorTypes.ALARM_PANEL)]
        [AvailableStateValues("STARTED", "ENDED")]
        [StateCategory(StateCategories.ALARM)]
        public const string ALARM_PANEL_PROGRAMMING_STATE = nameof(ALARM_PANEL_PROGRAMMING_STATE);

        [AvailableActors(ActorTypes.ALARM_PANEL)]
        [AvailableStateValues("ACCESSCODE", "BYPASS", "INSTALLER", "USERFUNCTION", "DEVICE_OR_MODULE")]
        [StateCategory(StateCategories.ALARM)]
        public const string ALARM_PANEL_PROGRAMMING_MODE = nameof(ALARM_PANEL_PROGRAMMING_MODE);

        /// <summary>
        /// Four values, three remote and one local.
        /// </summary>
        [AvailableActors(ActorTypes.ALARM_PANEL)]
        [AvailableStateValues("REMOTE_CONNECT24", "REMOTE_DLS", "REMOTE_INTERACTIVE", "LOCAL_SITE")]
        [StateCategory(StateCategories.ALARM)]
        public const string ALARM_PANEL_PROGRAMMING_SOURCE = nameof(ALARM_PANEL_PROGRAMMING_SOURCE);
        #endregion Alarm Panel

        #region Partition and Partition Zones
        /// <summary>
        /// Six arm states, one of which is DISARMED.
        /// </summary>
        [AvailableActors(ActorTypes.ALARM_PANEL, ActorTypes.ALARM_PARTITION)]
        [AvailableStateValues("STAY_ARMED", "AWAY_ARMED", "STAY_ARMED_WITH_NO_ENTRY_DELAY", "AWAY_ARMED_WITH_NO_ENTRY_DELAY", "NIGHT_MODE_ARMED", "DISARMED")]
        [StateCategory(StateCategories.ALARM)]
        public const string ALARM_PARTITION_ARM_STATE = nameof(ALARM_PARTITION_ARM_STATE);

        /// <summary>
        /// Its IN_ALARM/NO_ALARM pair is repeated by ALARM_ZONE_ALARM_STATE, so only the identifier
        /// separates a partition alarm from a zone alarm.
        /// </summary>
        [AvailableActors(ActorTypes.ALARM_PANEL, ActorTypes.ALARM_PARTITION)]
        [AvailableStateValues("IN_ALARM", "NO_ALARM")]
        [StateCategory(StateCategories.ALARM)]
        public const string ALARM_PARTITION_ALARM_STATE = nameof(ALARM_PARTITION_ALARM_STATE);

        [AvailableActors(ActorTypes.ALARM_PANEL, ActorTypes.ALARM_PARTITION)]
        [AvailableStateValues("READY", "NOT_READY")]
        [StateCategory(StateCategories.ALARM)]
        public const string ALARM_PARTITION_READY_STATE = nameof(ALARM_PARTITION_READY_STATE);

        [AvailableActors(ActorTypes.ALARM_PANEL, ActorTypes.ALARM_PARTITION)]
        [AvailableStateValues("TROUBLEPRESENT", "NO_TROUBLEPRESENT")]
        [StateCategory(StateCategories.ALARM)]
        public const string ALARM_PARTITION_TROUBLE_STATE = nameof(ALARM_PARTITION_TROUBLE_STATE);

        /// <summary>
        /// Each zone identifier lists panel, partition and zone actors and declares a two-value
        /// pair.
        /// </summary>
        [AvailableActors(ActorTypes.ALARM_PANEL, ActorTypes.ALARM_PARTITION, ActorTypes.ALARM_ZONE)]
        [AvailableStateValues("BYPASSED", "NOT_BYPASSED")]
        [StateCategory(StateCategories.ALARM)]
        public const string ALARM_ZONE_BYPASS_STATE = nameof(ALARM_ZONE_BYPASS_STATE);

        [AvailableActors(ActorTypes.ALARM_PANEL, ActorTypes.ALARM_PARTITION, ActorTypes.ALARM_ZONE)]
        [AvailableStateValues("OPEN", "CLOSED")]
        [StateCategory(StateCategories.ALARM)]
        public const string ALARM_ZONE_OPEN_CLOSED_STATE = nameof(ALARM_ZONE_OPEN_CLOSED_STATE);

        [AvailableActors(ActorTypes.ALARM_PANEL, ActorTypes.ALARM_PARTITION, ActorTypes.ALARM_ZONE)]
        [AvailableStateValues("LOW_BATTERY", "CHARGED")]
        [StateCategory(StateCategories.ALARM)]
        public const string ALARM_ZONE_BATTERY_STATE = nameof(ALARM_ZONE_BATTERY_STATE);

        [AvailableActors(ActorTypes.ALARM_PANEL, ActorTypes.ALARM_PARTITION, ActorTypes.ALARM_ZONE)]
        [AvailableStateValues("FAULT", "NO_FAULT")]
        [StateCategory(StateCategories.ALARM)]
        public const string ALARM_ZONE_FAULT_STATE = nameof(ALARM_ZONE_FAULT_STATE);

        [AvailableActors(ActorTypes.ALARM_PANEL, ActorTypes.ALARM_PARTITION, ActorTypes.ALARM_ZONE)]
        [AvailableStateValues("TAMPER", "NO_TAMPER")]
        [StateCategory(StateCategories.ALARM)]
        public const string ALARM_ZONE_TAMPER_STATE = nameof(ALARM_ZONE_TAMPER_STATE);

        [AvailableActors(ActorTypes.ALARM_PANEL, ActorTypes.ALARM_PARTITION, ActorTypes.ALARM_ZONE)]
        [AvailableStateValues("IN_ALARM", "NO_ALARM")]
        [StateCategory(StateCategories.ALARM)]
        public const string ALARM_ZONE_ALARM_STATE = nameof(ALARM_ZONE_ALARM_STATE);
        #endregion Partition and Partition Zones

        #region Camera

        /// <summary>
        /// Declares the same four values as ALARM_SERVER_STATUS, but for the camera integrator and
        /// in the CAMERA category.
        /// </summary>
        [AvailableActors(ActorTypes.CAMERA_INTEGRATOR)]
        [AvailableStateValues("OFFLINE", "ONLINE", "STARTED", "FAILED_LOGIN")]
        [StateCategory(StateCategories.CAMERA)]
        public const string RECORDING_SERVER_STATUS = nameof(RECORDING_SERVER_STATUS);

        /// <summary>
        /// Adds the recording storage actor to the camera integrator. Its values are the three
        /// exact strings written here.
        /// </summary>
        [AvailableActors(ActorTypes.CAMERA_INTEGRATOR, ActorTypes.RECORDING_STORAGE)]
        [AvailableStateValues("NOT_FOUND", "FULL", "WRITE_ERROR")]
        [StateCategory(StateCategories.CAMERA)]
        public const string RECORDING_STORAGE_ERROR = nameof(RECORDING_STORAGE_ERROR);

        [AvailableActors(ActorTypes.CAMERA_INTEGRATOR)]
        [AvailableStateValues("DATABASE_WRITE_FAILED")]
        [StateCategory(StateCategories.CAMERA)]
        public const string RECORDING_SERVER_ERROR = nameof(RECORDING_SERVER_ERROR);

        /// <summary>
        /// Six values, running from OFFLINE through RECORDING.
        /// </summary>
        [AvailableActors(ActorTypes.CAMERA_INTEGRATOR, ActorTypes.CAMERA)]
        [AvailableStateValues("OFFLINE", "ERROR", "UNAUTHORIZED", "IDLE", "ONLINE", "RECORDING")]
        [StateCategory(StateCategories.CAMERA)]
        public const string CAMERA_STATUS = nameof(CAMERA_STATUS);

        [AvailableActors(ActorTypes.CAMERA_INTEGRATOR, ActorTypes.CAMERA)]
        [AvailableStateValues("SERIAL_CHANGED", "NO_STORAGE_AVAILABLE", "FILE_CREATION_FAILED")]
        [StateCategory(StateCategories.CAMERA)]
        public const string CAMERA_ERROR = nameof(CAMERA_ERROR);

        /// <summary>
        /// The only identifier listing the CAMERA_PROFILE actor. It pairs SIGNAL_LOSS with
        /// SIGNAL_RESTORED.
        /// </summary>
        [AvailableActors(ActorTypes.CAMERA_INTEGRATOR, ActorTypes.CAMERA, ActorTypes.CAMERA_PROFILE)]
        [AvailableStateValues("UNSUPPORTED_VIDEO_CODEC", "NO_DATA_RECEIVED", "INVALID_TRANSPORT_PROTOCOL", "SIGNAL_LOSS", "SIGNAL_RESTORED")]
        [StateCategory(StateCategories.CAMERA)]
        public const string CAMERA_STREAM_ERROR = nameof(CAMERA_STREAM_ERROR);

        /// <summary>
        /// Carries a CAMERA category. CAMERA_INPUT_STATUS and CAMERA_RELAY_STATUS below have the
        /// same ON/OFF values but no category.
        /// </summary>
        [AvailableActors(ActorTypes.CAMERA_INTEGRATOR, ActorTypes.CAMERA)]
        [AvailableStateValues("ON", "OFF")]
        [StateCategory(StateCategories.CAMERA)]
        public const string CAMERA_MOTION_STATUS = nameof(CAMERA_MOTION_STATUS);

        /// <summary>
        /// No StateCategory is declared here, nor on the camera identifiers after it or the
        /// intercom identifier. All 18 values are repeated verbatim under
        /// CAMERA_ANALYTICS_INACTIVE, so the identifier, not the value, tells whether the analytic
        /// became active or inactive.
        /// </summary>
        [AvailableActors(ActorTypes.CAMERA_INTEGRATOR, ActorTypes.CAMERA)]
        [AvailableStateValues("CELL_MOTION", "TAMPER", "LINE_CROSSED", "INSIDE_FIELD", "FACE_DETECTION", "FACE_RECOGNITION",
            "TEMPERATURE", "FIRE_ALARM", "AUDIO_DETECTED", "OBJECT_REMOVED", "OBJECT_WRONG_DIRECTION", "OBJECT_LEFT", "CROWDED",
            "LOITERING", "OBJECT_ENTERED", "IMAGE_DARK", "IMAGE_BLURRY", "IMAGE_BRIGHT")]
        public const string CAMERA_ANALYTICS_ACTIVE = nameof(CAMERA_ANALYTICS_ACTIVE);

        [AvailableActors(ActorTypes.CAMERA_INTEGRATOR, ActorTypes.CAMERA)]
        [AvailableStateValues("CELL_MOTION", "TAMPER", "LINE_CROSSED", "INSIDE_FIELD", "FACE_DETECTION", "FACE_RECOGNITION",
            "TEMPERATURE", "FIRE_ALARM", "AUDIO_DETECTED", "OBJECT_REMOVED", "OBJECT_WRONG_DIRECTION", "OBJECT_LEFT", "CROWDED",
            "LOITERING", "OBJECT_ENTERED", "IMAGE_DARK", "IMAGE_BLURRY", "IMAGE_BRIGHT")]
        public const string CAMERA_ANALYTICS_INACTIVE = nameof(CAMERA_ANALYTICS_INACTIVE);

        /// <summary>
        /// Two network values and no category.
        /// </summary>
        [AvailableActors(ActorTypes.CAMERA_INTEGRATOR, ActorTypes.CAMERA)]
        [AvailableStateValues("IP_BLOCKED", "IP_CONFLICT")]
        public const string CAMERA_NETWORK_ERROR = nameof(CAMERA_NETWORK_ERROR);

        [AvailableActors(ActorTypes.CAMERA_INTEGRATOR, ActorTypes.CAMERA)]
        [AvailableStateValues("ON", "OFF")]
        public const string CAMERA_INPUT_STATUS = nameof(CAMERA_INPUT_STATUS);

        [AvailableActors(ActorTypes.CAMERA_INTEGRATOR, ActorTypes.CAMERA)]
        [AvailableStateValues("ON", "OFF")]
        public const string CAMERA_RELAY_STATUS = nameof(CAMERA_RELAY_STATUS);
        #endregion Camera

        #region Intercom

        /// <summary>
        /// Lists the camera integrator with the intercom actor. Its three values name who was
        /// granted access, and it has no category.
        /// </summary>
        [AvailableActors(ActorTypes.CAMERA_INTEGRATOR, ActorTypes.INTERCOM)]
        [AvailableStateValues("ADMIN", "PHONE", "USER")]
        public const string INTERCOM_ACCESS_GRANTED = nameof(INTERCOM_ACCESS_GRANTED);

        #endregion

        #region Alarm Server

        /// <summary>
        /// Uses the same four values as RECORDING_SERVER_STATUS, but the alarm server actor and the
        /// ALARM category.
        /// </summary>
        [AvailableActors(ActorTypes.ALARM_SERVER)]
        [AvailableStateValues("OFFLINE", "ONLINE", "STARTED", "FAILED_LOGIN")]
        [StateCategory(StateCategories.ALARM)]
        public const string ALARM_SERVER_STATUS = nameof(ALARM_SERVER_STATUS);
        #endregion Alarm Server

        #region Biometric
        /// <summary>
        /// Both the actor and the category are literals, "BIOMETRIC_INTEGRATOR" and "DEVICE". Every
        /// value carries the BIOMETRIC_DEVICE_ prefix.
        /// </summary>
        [AvailableActors("BIOMETRIC_INTEGRATOR")]
        [AvailableStateValues("BIOMETRIC_DEVICE_CONNECTED", "BIOMETRIC_DEVICE_UNCONNECTED", "BIOMETRIC_DEVICE_SYNCERROR", "BIOMETRIC_DEVICE_UNKNOWN")]
        [StateCategory("DEVICE")]
        public const string SUPREMA_DEVICE_STATE = nameof(SUPREMA_DEVICE_STATE);
        #endregion

    }
}
