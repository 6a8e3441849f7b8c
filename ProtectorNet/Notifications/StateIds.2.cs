/*
 * Defines a flat catalogue of state identifiers. Each one is a public const string whose value
 * comes from nameof and so equals its own identifier; for example EXPANDER_STATUS holds
 * "EXPANDER_STATUS". Attributes on each identifier record the actor kinds it applies to, the state
 * value strings it may carry, its category, whether it has the SupportsLiveCamera marker and, for
 * some, a VendorFeature flag. The attributes are declaration metadata that can be read by
 * reflection from the fields; the class itself has no behaviour. Because the values are
 * compile-time constants, referencing assemblies embed the strings when they compile and pick up a
 * change here only after they are rebuilt.
 */
using ProtectorNet.CommonActors;

namespace ProtectorNet.Notifications;

/// <summary>
/// Every member is a const string, so the class holds no state and needs no initialisation order.
/// Renaming a member also changes its string value, since nameof supplies it, and this matters
/// wherever that value has been stored or compared as text.
/// </summary>
public static class StateIds
{
    /// <summary>
    /// Only the PANEL actor is listed. It uses the same OPEN/CLOSED pair as PANEL_COVER, in the
    /// opposite order.
    /// </summary>
    [AvailableActors("PANEL")]
    [AvailableStateValues("OPEN", "CLOSED")]
    [StateCategory("PANEL")]
    public const string EXPANDER_STATUS = nameof(EXPANDER_STATUS);

    /// <summary>
    /// Gated by the ActionControlEngine vendor flag, like READER_APB_STATUS and the two ACTIONPLAN_
    /// identifiers. Unlike most entries it declares actors and a category but no
    /// AvailableStateValues list.
    /// </summary>
    [VendorFeature(VendorFeatureFlags.ActionControlEngine)]
    [AvailableActors("PANEL", "AREA", "USER", "CARD")]
    [StateCategory("ACCESS")]
    public const string USER_AREA_CHANGED = nameof(USER_AREA_CHANGED);

    /// <summary>
    /// Carries only an actor list, with no category, no state values and no live camera marker, so
    /// a reflection lookup of StateCategory on this field finds none.
    /// </summary>
    [AvailableActors("USER", "READER", "CARD")]
    public const string USER_APP_ACTION = nameof(USER_APP_ACTION);
    
    /// <summary>
    /// The fourteen values fall into five families: the LOCK_, ACTIVATOR_, TAMPER_ and HANDLE_
    /// prefixes and the ONLINE/OFFLINE pair. One identifier therefore covers several separate
    /// aspects, and the value rather than the identifier tells them apart.
    /// </summary>
    [AvailableActors("PANEL", "DOOR")]
    [SupportsLiveCamera]
    [StateCategory("APERIO")]
    [AvailableStateValues("LOCK_JAMMED", "LOCK_SECURED", "LOCK_LOCKED", "LOCK_UNLOCKED",
        "ACTIVATOR_ACTIVE", "ACTIVATOR_INACTIVE", "ACTIVATOR_UNKNOWN",
        "TAMPER_TRIGGERED", "TAMPER_OK", "TAMPER_UNKNOWN", "HANDLE_USED", "HANDLE_NOT_USED", "ONLINE", "OFFLINE")]
    public const string APERIO_DOOR_STATE = nameof(APERIO_DOOR_STATE);

    [AvailableActors("PANEL", "DOOR")]
    [AvailableStateValues("RESET_DOOR_MODE", "SET_DOOR_MODE_UNLOCK", "APERIO_VERSION")]
    [StateCategory("APERIO")]
    public const string APERIO_DEBUG_STATUS = nameof(APERIO_DEBUG_STATUS);

    /// <summary>
    /// ONLINE and OFFLINE are listed here and under APERIO_DOOR_STATE, so those value strings alone
    /// do not show which of the two identifiers they came with.
    /// </summary>
    [AvailableActors("PANEL", "DOOR")]
    [AvailableStateValues("RESTARTED","WATCHDOG_RESET","DISTURBANCE_CLEARED","DISTURBANCE_DETECTED","BATTERY_OK","BATTERY_LOW","BATTERY_FLAT", "ONLINE", "OFFLINE")]
    [StateCategory("APERIO")]
    public const string APERIO_DEVICE_STATE = nameof(APERIO_DEVICE_STATE);

    /// <summary>
    /// Every value repeats the identifier's own prefix. Unlike the APERIO identifiers, which have a
    /// category of their own, this one and the two below sit in the shared DOOR category.
    /// </summary>
    [AvailableActors("PANEL", "DOOR")]
    [SupportsLiveCamera]
    [AvailableStateValues("SCHLAGE_LOCK_LINKED", "SCHLAGE_LOCK_UNLINKED",
        "SCHLAGE_LOCK_MAGNETIC_TAMPER", "SCHLAGE_LOCK_BLUEETOOTH_TAMPER",
        "SCHLAGE_LOCK_CORRUPTED_DATABASE", "SCHLAGE_LOCK_UPDATED_DATABASE",
        "SCHLAGE_LOCK_DEADBOLT_EXTENDED", "SCHLAGE_LOCK_DEADBOLT_RETRACTED",
        "SCHLAGE_LOCK_LOST_CONNECTION", "SCHLAGE_LOCK_COMISSIONED")]
    [StateCategory("DOOR")]
    public const string SCHLAGE_LOCK_STATE = nameof(SCHLAGE_LOCK_STATE);

    [AvailableActors("DOOR", "PANEL")]
    [AvailableStateValues("SCHLAGE_LOCK_LOW_BATTERY", "SCHLAGE_LOCK_CRIT_BATTERY", "SCHLAGE_LOCK_BATTERY_RESET")]
    [StateCategory("DOOR")]
    public const string SCHLAGE_LOCK_BATTERY_STATUS = nameof(SCHLAGE_LOCK_BATTERY_STATUS);

    /// <summary>
    /// The two values separate an overrun at the lock from one at the gateway under a single
    /// identifier.
    /// </summary>
    [AvailableActors("DOOR", "PANEL")]
    [AvailableStateValues("SCHLAGE_LOCK_BUFFER_OVERUN", "SCHLAGE_GATEWAY_BUFFER_OVERUN")]
    [StateCategory("DOOR")]
    public const string SCHLAGE_BUFFER_OVERRUN = nameof(SCHLAGE_BUFFER_OVERRUN);

    /// <summary>
    /// ON, OFF, NOTCONNECTED and SHORT form the four-value set shared by nine input-style
    /// identifiers: this one, DOOR_MOTION, INPUT_STATE, DOOR_CONTACT_INPUT_STATE, both AUTOOPENER_
    /// inputs, EXTERNAL_ALARM_INPUT_STATE, MAN_TRAP_INPUT_STATE and FLOOR_BUTTON.
    /// </summary>
    [AvailableActors("PANEL", "DOOR")]
    [AvailableStateValues("ON", "OFF", "NOTCONNECTED", "SHORT")]
    [SupportsLiveCamera]
    [StateCategory("DOOR_DEVICE")]
    public const string DOOR_EXITBUTTON = nameof(DOOR_EXITBUTTON);

    /// <summary>
    /// Reports door conditions such as HELD_OPEN and FORCED_OPEN under DOOR.
    /// DOOR_CONTACT_INPUT_STATE further down uses the four-value input set under DOOR_DEVICE
    /// instead.
    /// </summary>
    [AvailableActors("PANEL", "DOOR")]
    [AvailableStateValues("CLOSED", "OPEN", "HELD_OPEN", "FORCED_OPEN",
        "UNLOCKED_BY_REX")]
    [SupportsLiveCamera]
    [StateCategory("DOOR")]
    public const string DOOR_CONTACT_STATE = nameof(DOOR_CONTACT_STATE);


    /// <summary>
    /// UNLOCKED_BY_REX is listed here and under DOOR_CONTACT_STATE, so that value string is valid
    /// for both identifiers.
    /// </summary>
    [AvailableActors("PANEL", "DOOR")]
    [AvailableStateValues("UNLOCKED", "LOCKED", "UNLOCKED_BY_REX",
        "UNLOCKED_BY_INTERIOR_PUSH_BUTTON")]
    [SupportsLiveCamera]
    [StateCategory("DOOR")]
    public const string DOOR_LOCK_STATE = nameof(DOOR_LOCK_STATE);

    /// <summary>
    /// Shares the AUTO_OPENER category with AUTOOPENER_ENTER_INPUT_STATE and
    /// AUTOOPENER_EXIT_INPUT_STATE, but uses ACTIVATED/DEACTIVATED rather than the input set.
    /// </summary>
    [AvailableActors("PANEL", "DOOR")]
    [AvailableStateValues("ACTIVATED", "DEACTIVATED")]
    [SupportsLiveCamera]
    [StateCategory("AUTO_OPENER")]
    public const string DOOR_AUTOOPENER = nameof(DOOR_AUTOOPENER);

    /// <summary>
    /// SCHEDULE, HOLIDAY and OTR match FLOOR_TZ_STATE exactly. INPUT_TZ_STATE lists only SCHEDULE
    /// and HOLIDAY, and OUTPUT_TZ_STATE replaces OTR with ACTION.
    /// </summary>
    [AvailableActors("PANEL", "DOOR")]
    [AvailableStateValues("SCHEDULE", "HOLIDAY", "OTR")]
    [SupportsLiveCamera]
    [StateCategory("DOOR")]
    public const string DOOR_TZ_STATE = nameof(DOOR_TZ_STATE);

    /// <summary>
    /// These four values are identical to those of FLOOR_OVERRIDE_STATE.
    /// </summary>
    [AvailableActors("PANEL", "DOOR")]
    [AvailableStateValues("AUTO", "MANUAL", "TIME", "RESUMED")]
    [SupportsLiveCamera]
    [StateCategory("DOOR")]
    public const string DOOR_OVERRIDE_STATE = nameof(DOOR_OVERRIDE_STATE);

    /// <summary>
    /// Declared with no attributes at all, like DOOR_STATE, INPUT_DEBUG, OUTPUT_DEBUG and
    /// FLOOR_DEBUG, so reflection finds no actors, values or category for any of these five.
    /// READER_DEBUG and PANEL_DEBUG, by contrast, carry full attributes.
    /// </summary>
    public const string DOOR_DEBUG = nameof(DOOR_DEBUG);

    [AvailableActors("PANEL", "DOOR")]
    [AvailableStateValues("ON", "OFF", "NOTCONNECTED", "SHORT")]
    [SupportsLiveCamera]
    [StateCategory("DOOR_DEVICE")]
    public const string DOOR_MOTION = nameof(DOOR_MOTION);

    /// <summary>
    /// Has actors, a category and the live camera marker but no AvailableStateValues list, so its
    /// possible values are not enumerated here.
    /// </summary>
    [AvailableActors("PANEL", "DOOR")]
    [SupportsLiveCamera]
    [StateCategory("DOOR")]
    public const string DOOR_SECURITY_LEVEL = nameof(DOOR_SECURITY_LEVEL);

    /// <summary>
    /// No attributes, unlike the more specific DOOR_ identifiers around it.
    /// </summary>
    public const string DOOR_STATE = nameof(DOOR_STATE);

    /// <summary>
    /// Paired with INPUT_TZ_STATE below. Both are limited to the PANEL and INPUT actors and the IO
    /// category.
    /// </summary>
    [AvailableActors("PANEL", "INPUT")]
    [AvailableStateValues("ON", "OFF", "NOTCONNECTED", "SHORT")]
    [StateCategory("IO")]
    public const string INPUT_STATE = nameof(INPUT_STATE);

    [AvailableActors("PANEL", "INPUT")]
    [AvailableStateValues("SCHEDULE", "HOLIDAY")]
    [StateCategory("IO")]
    public const string INPUT_TZ_STATE = nameof(INPUT_TZ_STATE);

    public const string INPUT_DEBUG = nameof(INPUT_DEBUG);

    
    /// <summary>
    /// Neither fire alarm identifier lists state values. EXTERNAL_ALARM_INPUT_STATE, in the same
    /// ALARM category, uses the four-value input set.
    /// </summary>
    [AvailableActors("PANEL")]
    [StateCategory("ALARM")]
    public const string FIRE_ALARM_INPUT_STATE = nameof(FIRE_ALARM_INPUT_STATE);

    [AvailableActors("PANEL")]
    [StateCategory("ALARM")]
    public const string FIRE_ALARM_STATUS = nameof(FIRE_ALARM_STATUS);

    [AvailableActors("PANEL", "DOOR")]
    [AvailableStateValues("ON", "OFF", "NOTCONNECTED", "SHORT")]
    [StateCategory("DOOR_DEVICE")]
    public const string DOOR_CONTACT_INPUT_STATE = nameof(DOOR_CONTACT_INPUT_STATE);
    
    [AvailableActors("PANEL", "DOOR")]
    [AvailableStateValues("ON", "OFF", "NOTCONNECTED", "SHORT")]
    [StateCategory("AUTO_OPENER")]
    public const string AUTOOPENER_ENTER_INPUT_STATE = nameof(AUTOOPENER_ENTER_INPUT_STATE);

    [AvailableActors("PANEL", "DOOR")]
    [AvailableStateValues("ON", "OFF", "NOTCONNECTED", "SHORT")]
    [StateCategory("AUTO_OPENER")]
    public const string AUTOOPENER_EXIT_INPUT_STATE = nameof(AUTOOPENER_EXIT_INPUT_STATE);

    [AvailableActors("PANEL")]
    [AvailableStateValues("ON", "OFF", "NOTCONNECTED", "SHORT")]
    [StateCategory("ALARM")]
    public const string EXTERNAL_ALARM_INPUT_STATE = nameof(EXTERNAL_ALARM_INPUT_STATE);

    [AvailableActors("PANEL", "DOOR")]
    [AvailableStateValues("ON", "OFF", "NOTCONNECTED", "SHORT")]
    [StateCategory("DOOR_DEVICE")]
    public const string MAN_TRAP_INPUT_STATE = nameof(MAN_TRAP_INPUT_STATE);

    /// <summary>
    /// Only ON and OFF are listed, without the NOTCONNECTED and SHORT values that the input
    /// identifiers carry.
    /// </summary>
    [AvailableActors("PANEL", "OUTPUT")]
    [AvailableStateValues("ON", "OFF")]
    [StateCategory("IO")]
    public const string OUTPUT_STATE = nameof(OUTPUT_STATE);

    [AvailableActors("PANEL", "OUTPUT")]
    [AvailableStateValues("SCHEDULE", "HOLIDAY", "ACTION")]
    [StateCategory("IO")]
    public const string OUTPUT_TZ_STATE = nameof(OUTPUT_TZ_STATE);

    public const string OUTPUT_DEBUG = nameof(OUTPUT_DEBUG);

    /// <summary>
    /// The four values are the combinations of locked or unlocked with and without a card (2 × 2).
    /// Together with the next three FLOOR_ entries this carries the Elevators flag; FLOOR_DEBUG
    /// does not.
    /// </summary>
    [VendorFeature(VendorFeatureFlags.Elevators)]
    [AvailableActors("PANEL", "ELEVATOR", "FLOOR", "USER", "CARD")]
    [AvailableStateValues("NOT_ALLOWED_WITHOUT_CARD", "NOT_ALLOWED_WITH_CARD", "UNLOCKED_WITHOUT_CARD",
        "UNLOCKED_WITH_CARD")]
    [SupportsLiveCamera]
    [StateCategory("ELEVATOR")]
    public const string FLOOR_LOCK_STATE = nameof(FLOOR_LOCK_STATE);

    [VendorFeature(VendorFeatureFlags.Elevators)]
    [AvailableActors("PANEL", "ELEVATOR", "FLOOR")]
    [AvailableStateValues("SCHEDULE", "HOLIDAY", "OTR")]
    [StateCategory("ELEVATOR")]
    public const string FLOOR_TZ_STATE = nameof(FLOOR_TZ_STATE);

    [VendorFeature(VendorFeatureFlags.Elevators)]
    [AvailableActors("PANEL", "ELEVATOR", "FLOOR")]
    [AvailableStateValues("AUTO", "MANUAL", "TIME", "RESUMED")]
    [SupportsLiveCamera]
    [StateCategory("ELEVATOR")]
    public const string FLOOR_OVERRIDE_STATE = nameof(FLOOR_OVERRIDE_STATE);

    public const string FLOOR_DEBUG = nameof(FLOOR_DEBUG);

    [VendorFeature(VendorFeatureFlags.Elevators)]
    [AvailableActors("PANEL", "ELEVATOR", "FLOOR")]
    [AvailableStateValues("ON", "OFF", "NOTCONNECTED", "SHORT")]
    [SupportsLiveCamera]
    [StateCategory("ELEVATOR")]
    public const string FLOOR_BUTTON = nameof(FLOOR_BUTTON);

    /// <summary>
    /// Lists no state values, unlike the other PANEL_ identifiers with a category.
    /// </summary>
    [AvailableActors("PANEL")]
    [StateCategory("PANEL")]
    public const string PANEL_BATTERY_STATE = nameof(PANEL_BATTERY_STATE);

    /// <summary>
    /// Its first three values, OFFLINE, ONLINE and STARTED, match ALARM_PANEL_STATUS in the same
    /// order. The three firmware values exist only here.
    /// </summary>
    [AvailableActors("PANEL")]
    [AvailableStateValues("OFFLINE", "ONLINE", "STARTED", "FIRMWARE_UPDATE_FAILED", "FIRMWARE_UPDATE_MODE", "FIRMWARE_UPDATE_MODE_COMPLETE")]
    [StateCategory("PANEL")]
    public const string PANEL_STATUS = nameof(PANEL_STATUS);

    [AvailableActors("PANEL")]
    [AvailableStateValues("DEBUG_ACTIVATED", "DEBUG_DEACTIVATED", "BATTERY_INFO",
    "USER_HTZ_MODE", "USER_HG", "USER_TZ_MODE", "USER_TZ_INDEX")]
    [StateCategory("PANEL")]
    public const string PANEL_DEBUG = nameof(PANEL_DEBUG);

    [AvailableActors("PANEL")]
    [AvailableStateValues("CLOSED", "OPEN")]
    [StateCategory("PANEL")]
    public const string PANEL_COVER = nameof(PANEL_COVER);

    /// <summary>
    /// PANEL_ERROR and PANEL_UNKNOWN each allow only UNKNOWN_EVENT, so the identifier is what
    /// separates them.
    /// </summary>
    [AvailableActors("PANEL")]
    [AvailableStateValues("UNKNOWN_EVENT")]
    [StateCategory("PANEL")]
    public const string PANEL_ERROR = nameof(PANEL_ERROR);

    [AvailableActors("PANEL")]
    [AvailableStateValues("UNKNOWN_EVENT")]
    [StateCategory("PANEL")]
    public const string PANEL_UNKNOWN = nameof(PANEL_UNKNOWN);

    /// <summary>
    /// Denial reasons travel as the value, and grants use READER_ACCESS_GRANTED below.
    /// INVALID_START_WORK_DATE and INVALID_LAST_WORK_DATE also appear under READER_DEBUG.
    /// </summary>
    [AvailableActors("PANEL", "DOOR", "READER", "USER", "CARD")]
    [AvailableStateValues("NO_PRIVILEGE", "WRONG_TZ", "CARD_INVALID",
        "INVALID_START_WORK_DATE", "INVALID_LAST_WORK_DATE",
        "INCORRECT_PIN",  "WRONG_SECURITY_LEVEL", "MAN_TRAP")]
    [SupportsLiveCamera]
    [StateCategory("ACCESS")]
    public const string READER_ACCESS_DENIED = nameof(READER_ACCESS_DENIED);

    /// <summary>
    /// The actor list and category match READER_ACCESS_DENIED, so the two identifiers differ only
    /// in their value sets.
    /// </summary>
    [AvailableActors("PANEL", "DOOR", "READER", "USER", "CARD")]
    [AvailableStateValues("ACCESS_GRANTED", "MASTER",
        "PIN_VALID", "FIRST_CARD_IN_ACTIVATED")]
    [SupportsLiveCamera]
    [StateCategory("ACCESS")]
    public const string READER_ACCESS_GRANTED = nameof(READER_ACCESS_GRANTED);

    /// <summary>
    /// The two values distinguish whether TRIPLE_SWIPE_ACTIVATED carries the _BY_USER suffix.
    /// </summary>
    [AvailableActors("PANEL", "DOOR", "READER", "USER", "CARD")]
    [AvailableStateValues("TRIPLE_SWIPE_ACTIVATED", "TRIPLE_SWIPE_ACTIVATED_BY_USER")]
    [SupportsLiveCamera]
    [StateCategory("READER")]
    public const string READER_TRIPLE_SWIPE = nameof(READER_TRIPLE_SWIPE);

    [AvailableActors("PANEL", "DOOR", "READER")]
    [AvailableStateValues("INVALID_START_WORK_DATE", "INVALID_LAST_WORK_DATE")]
    [StateCategory("READER")]
    public const string READER_DEBUG = nameof(READER_DEBUG);

    [AvailableActors("PANEL", "DOOR", "READER")]
    [AvailableStateValues("UNKNOWN_CARD_FORMAT", "LOCKED_CARD_FORMAT")]
    [SupportsLiveCamera]
    [StateCategory("READER")]
    public const string READER_CREDENTIAL_ERROR = nameof(READER_CREDENTIAL_ERROR);

    /// <summary>
    /// Both values are violations and differ only in whether they were allowed. The
    /// ActionControlEngine flag is set here but not on the other reader identifiers.
    /// </summary>
    [VendorFeature(VendorFeatureFlags.ActionControlEngine)]
    [AvailableActors("PANEL", "DOOR", "READER", "USER", "CARD")]
    [AvailableStateValues("APB_VIOLATED_ALLOWED", "APB_VIOLATED_NOT_ALLOWED")]
    [SupportsLiveCamera]
    [StateCategory("ACCESS")]
    public const string READER_APB_STATUS = nameof(READER_APB_STATUS);

    [AvailableActors("PANEL", "DOOR", "READER", "USER", "CARD")]
    [AvailableStateValues("ACTION_EXECUTED", "USER_TRIGGERED_ACTION", "USER_ACTION_DENIED")]
    [SupportsLiveCamera]
    [StateCategory("READER")]
    public const string READER_ACTION = nameof(READER_ACTION);

    /// <summary>
    /// Holds ten values in several families, namely keypad, connectivity, secure, tamper and
    /// encryption, under one identifier.
    /// </summary>
    [AvailableActors("PANEL", "DOOR", "READER")]
    [AvailableStateValues("KEYPAD_BLOCKED", "PIN_EXPECTED", "ONLINE", "OFFLINE", 
        "SECURE", "SECURE_FAIL", "TAMPER_NORMAL", "TAMPER_TAMPERED",
        "NOT_ENCRYPTED", "NOT_ENCRYPTED_KEYPAD")]
    [SupportsLiveCamera]
    [StateCategory("READER")]
    public const string READER_STATUS = nameof(READER_STATUS);

    /// <summary>
    /// The only actor listed is ACTIONPLAN, with no PANEL. This identifier and ACTIONPLAN_MESSAGE
    /// form the whole ACE category.
    /// </summary>
    [VendorFeature(VendorFeatureFlags.ActionControlEngine)]
    [AvailableActors("ACTIONPLAN")]
    [AvailableStateValues("STARTED", "FAILED", "FINISHED")]
    [StateCategory("ACE")]
    public const string ACTIONPLAN_STATE = nameof(ACTIONPLAN_STATE);

    [VendorFeature(VendorFeatureFlags.ActionControlEngine)]
    [AvailableActors("ACTIONPLAN")]
    [AvailableStateValues("INFO", "SUCCESS", "ERROR", "DEBUG")]
    [StateCategory("ACE")]
    public const string ACTIONPLAN_MESSAGE = nameof(ACTIONPLAN_MESSAGE);

    /// <summary>
    /// ALARM_PANEL is a separate actor name from PANEL, so the alarm-panel identifiers from here to
    /// the end never list PANEL.
    /// </summary>
    [AvailableActors("ALARM_PANEL")]
    [AvailableStateValues("OFFLINE", "ONLINE", "STARTED")]
    [StateCategory("ALARM")]
    public const string ALARM_PANEL_STATUS = nameof(ALARM_PANEL_STATUS);

    /// <summary>
    /// Lists MASTERCODE, INTEGRATIONID and ACCESSCODE. ACCESSCODE also appears under
    /// ALARM_PANEL_PROGRAMMING_MODE.
    /// </summary>
    [AvailableActors("ALARM_PANEL")]
    [AvailableStateValues("MASTERCODE", "INTEGRATIONID", "ACCESSCODE")]
    [StateCategory("ALARM")]
    public const string ALARM_PANEL_ERROR = nameof(ALARM_PANEL_ERROR);

    /// <summary>
    /// STARTED/ENDED bracket a programming session. The mode and source identifiers that follow
    /// list their own values separately.
    /// </summary>
    [AvailableActors("ALARM_PANEL")]
    [AvailableStateValues("STARTED", "ENDED")]
    [StateCategory("ALARM")]
    public const string ALARM_PANEL_PROGRAMMING_STATE = nameof(ALARM_PANEL_PROGRAMMING_STATE);

    [AvailableActors("ALARM_PANEL")]
    [AvailableStateValues("ACCESSCODE", "BYPASS", "INSTALLER", "USERFUNCTION", "DEVICE_OR_MODULE")]
    [StateCategory("ALARM")]
    public const string ALARM_PANEL_PROGRAMMING_MODE = nameof(ALARM_PANEL_PROGRAMMING_MODE);

    [AvailableActors("ALARM_PANEL")]
    [AvailableStateValues("REMOTE_CONNECT24", "REMOTE_DLS", "REMOTE_INTERACTIVE", "LOCAL_SITE")]
    [StateCategory("ALARM")]
    public const string ALARM_PANEL_PROGRAMMING_SOURCE = nameof(ALARM_PANEL_PROGRAMMING_SOURCE);
    
    /// <summary>
    /// Partition identifiers list ALARM_PANEL and ALARM_PARTITION, and the zone identifiers below
    /// add ALARM_ZONE. The actor lists widen from panel to partition to zone.
    /// </summary>
    [AvailableActors("ALARM_PANEL", "ALARM_PARTITION")]
    [AvailableStateValues("STAY_ARMED", "AWAY_ARMED", "STAY_ARMED_WITH_NO_ENTRY_DELAY", 
                            "AWAY_ARMED_WITH_NO_ENTRY_DELAY", "NIGHT_MODE_ARMED", "DISARMED")]
    [StateCategory("ALARM")]
    public const string ALARM_PARTITION_ARM_STATE = nameof(ALARM_PARTITION_ARM_STATE);

    /// <summary>
    /// IN_ALARM/NO_ALARM is the same pair used by ALARM_ZONE_ALARM_STATE at zone level.
    /// </summary>
    [AvailableActors("ALARM_PANEL", "ALARM_PARTITION")]
    [AvailableStateValues("IN_ALARM", "NO_ALARM")]
    [StateCategory("ALARM")]
    public const string ALARM_PARTITION_ALARM_STATE = nameof(ALARM_PARTITION_ALARM_STATE);

    [AvailableActors("ALARM_PANEL", "ALARM_PARTITION")]
    [AvailableStateValues("READY", "NOT_READY")]
    [StateCategory("ALARM")]
    public const string ALARM_PARTITION_READY_STATE = nameof(ALARM_PARTITION_READY_STATE);

    [AvailableActors("ALARM_PANEL", "ALARM_PARTITION")]
    [AvailableStateValues("TROUBLEPRESENT", "NO_TROUBLEPRESENT")]
    [StateCategory("ALARM")]
    public const string ALARM_PARTITION_TROUBLE_STATE = nameof(ALARM_PARTITION_TROUBLE_STATE);

    /// <summary>
    /// Each of the six zone identifiers from here to the end carries exactly two values and the
    /// same three-actor list.
    /// </summary>
    [AvailableActors("ALARM_PANEL", "ALARM_PARTITION", "ALARM_ZONE")]
    [AvailableStateValues("BYPASSED", "NOT_BYPASSED")]
    [StateCategory("ALARM")]
    public const string ALARM_ZONE_BYPASS_STATE = nameof(ALARM_ZONE_BYPASS_STATE);

    [AvailableActors("ALARM_PANEL", "ALARM_PARTITION", "ALARM_ZONE")]
    [AvailableStateValues("OPEN", "CLOSED")]
    [StateCategory("ALARM")]
    public const string ALARM_ZONE_OPEN_CLOSED_STATE = nameof(ALARM_ZONE_OPEN_CLOSED_STATE);

    /// <summary>
    /// Unlike its neighbours, the second value here is not a NO_ or NOT_ form of the first:
    /// LOW_BATTERY pairs with CHARGED.
    /// </summary>
    [AvailableActors("ALARM_PANEL", "ALARM_PARTITION", "ALARM_ZONE")]
    [AvailableStateValues("LOW_BATTERY", "CHARGED")]
    [StateCategory("ALARM")]
    public const string ALARM_ZONE_BATTERY_STATE = nameof(ALARM_ZONE_BATTERY_STATE);

    [AvailableActors("ALARM_PANEL", "ALARM_PARTITION", "ALARM_ZONE")]
    [AvailableStateValues("FAULT", "NO_FAULT")]
    [StateCategory("ALARM")]
    public const string ALARM_ZONE_FAULT_STATE = nameof(ALARM_ZONE_FAULT_STATE);

    [AvailableActors("ALARM_PANEL", "ALARM_PARTITION", "ALARM_ZONE")]
    [AvailableStateValues("TAMPER", "NO_TAMPER")]
    [StateCategory("ALARM")]
    public const string ALARM_ZONE_TAMPER_STATE = nameof(ALARM_ZONE_TAMPER_STATE);

    /// <summary>
    /// Last of the zone identifiers. It repeats the partition-level IN_ALARM/NO_ALARM pair.
    /// </summary>
    [AvailableActors("ALARM_PANEL", "ALARM_PARTITION", "ALARM_ZONE")]
    [AvailableStateValues("IN_ALARM", "NO_ALARM")]
    [StateCategory("ALARM")]
    public const string ALARM_ZONE_ALARM_STATE = nameof(ALARM_ZONE_ALARM_STATE);
}
