/*
 * Holds the fixed text codes that notification code compares against or stores to name the state a
 * device or subsystem reported. The codes are grouped into regions by their source: action plans,
 * floors, several lock families, panels, readers, doors, generic states, users, the 5 Alarm panel,
 * partitions, zones and server, storage, cameras, analytics, intercoms and biometric devices.
 * Every member is a public const string, so there is no shared state, no set-up and no call order
 * to respect. Several groups reuse the same text, so a code by itself does not say which group it
 * came from; the code's source has to be known as well.
 */
using System;

namespace ProtectorNet.Notifications
{
    /// <summary>
    /// Static, with only const members, so nothing is ever instantiated. Each value is a
    /// compile-time constant, which means it can be used in switch case labels and attribute
    /// arguments. C# also copies the text into every assembly that references it at build time, so
    /// a changed value only reaches those assemblies once they are rebuilt.
    /// </summary>
    public static class StateValues
    {
        /*States*/
         #region Action Plan States

        public const string ACTION_PLAN_STATE_STARTED = "STARTED";
        /// <summary>
        /// STARTED here is the same text as GENERIC_STARTED and ALARM_PANEL_PROGRAMMING_STARTED,
        /// and ERROR below equals GENERIC_ERROR. A single switch can therefore name only one
        /// constant of each pair; naming both is a duplicate case label and does not compile.
        /// </summary>
        public const string ACTION_PLAN_STATE_FAILED = "FAILED";
        public const string ACTION_PLAN_STATE_FINISHED = "FINISHED";
        public const string ACTION_PLAN_STATE_SUCCESS = "SUCCESS";
        public const string ACTION_PLAN_STATE_INFO = "INFO";
        public const string ACTION_PLAN_STATE_DEBUG = "DEBUG";
        public const string ACTION_PLAN_STATE_ERROR = "ERROR";

        #endregion

        // Floor states
        #region Floor States

        public const string FLOOR_STATE_NOT_ALLOWED_WITH_CARD = "NOT_ALLOWED_WITH_CARD";
        /// <summary>
        /// With the entry above, these four codes cover every combination of not allowed or
        /// unlocked, with or without a card; no other group in this class reuses their text.
        /// </summary>
        public const string FLOOR_STATE_NOT_ALLOWED_WITHOUT_CARD = "NOT_ALLOWED_WITHOUT_CARD";
        public const string FLOOR_STATE_UNLOCKED_WITH_CARD = "UNLOCKED_WITH_CARD";
        public const string FLOOR_STATE_UNLOCKED_WITHOUT_CARD = "UNLOCKED_WITHOUT_CARD";

        #endregion

        // Aperio states
        #region Aperio States

        public const string APERIO_STATE_RESET_DOOR_MODE = "RESET_DOOR_MODE";
        /// <summary>
        /// The values in this lock family use wording no other group in this class uses
        /// (BATTERY_LOW, not the zone's LOW_BATTERY), so each one here is unique within the class.
        /// </summary>
        public const string APERIO_STATE_SET_DOOR_MODE_UNLOCK = "SET_DOOR_MODE_UNLOCK";
        public const string APERIO_STATE_WATCHDOG_RESET = "WATCHDOG_RESET";
        public const string APERIO_STATE_DISTURBANCE_CLEARED = "DISTURBANCE_CLEARED";
        public const string APERIO_STATE_DISTURBANCE_DETECTED = "DISTURBANCE_DETECTED";
        public const string APERIO_STATE_BATTERY_OK = "BATTERY_OK";
        public const string APERIO_STATE_BATTERY_LOW = "BATTERY_LOW";
        public const string APERIO_STATE_BATTERY_FLAT = "BATTERY_FLAT";
        /// <summary>
        /// Lock position is one of five values, including LOCK_UNKNOWN; the activator and tamper
        /// families below likewise each have an UNKNOWN member, so consumers can report an
        /// undetermined state rather than guess.
        /// </summary>
        public const string APERIO_STATE_LOCK_JAMMED = "LOCK_JAMMED";
        public const string APERIO_STATE_LOCK_SECURED = "LOCK_SECURED";
        public const string APERIO_STATE_LOCK_LOCKED = "LOCK_LOCKED";
        public const string APERIO_STATE_LOCK_UNLOCKED = "LOCK_UNLOCKED";
        public const string APERIO_STATE_LOCK_UNKNOWN = "LOCK_UNKNOWN";
        public const string APERIO_STATE_ACTIVATOR_ACTIVE = "ACTIVATOR_ACTIVE";
        public const string APERIO_STATE_ACTIVATOR_INACTIVE = "ACTIVATOR_INACTIVE";
        public const string APERIO_STATE_ACTIVATOR_UNKNOWN = "ACTIVATOR_UNKNOWN";
        public const string APERIO_STATE_TAMPER_TRIGGERED = "TAMPER_TRIGGERED";
        public const string APERIO_STATE_TAMPER_UNKNOWN = "TAMPER_UNKNOWN";
        public const string APERIO_STATE_TAMPER_OK = "TAMPER_OK";
        public const string APERIO_STATE_HANDLE_USED = "HANDLE_USED";
        public const string APERIO_STATE_HANDLE_NOT_USED = "HANDLE_NOT_USED";
        /// <summary>
        /// The value carries a family prefix that the constant name lacks, unlike the other codes
        /// in this region.
        /// </summary>
        public const string APERIO_STATE_VERSION = "APERIO_VERSION";

        #endregion

        // Panel states
        #region Panel States

        public const string PANEL_STATE_FIRMWARE_UPDATE_MODE_COMPLETE = "FIRMWARE_UPDATE_MODE_COMPLETE";
        /// <summary>
        /// FIRMWARE_UPDATE_MODE is a prefix of FIRMWARE_UPDATE_MODE_COMPLETE, so a StartsWith or
        /// Contains test for it also matches the completed state; only whole-value comparison
        /// separates the two.
        /// </summary>
        public const string PANEL_STATE_FIRMWARE_UPDATE_MODE = "FIRMWARE_UPDATE_MODE";
        public const string PANEL_STATE_FIRMWARE_UPDATE_FAILED = "FIRMWARE_UPDATE_FAILED";
        public const string PANEL_STATE_BATTERY_INFO = "BATTERY_INFO";
        public const string PANEL_STATE_POWER_STATUS = "POWER_STATUS";
        public const string PANEL_STATE_BATTERY_STATUS = "BATTERY_STATUS";
        public const string PANEL_STATE_DEBUG_ACTIVATED = "DEBUG_ACTIVATED";
        public const string PANEL_STATE_DEBUG_DEACTIVATED = "DEBUG_DEACTIVATED";
        public const string PANEL_STATE_USER_HTZ_MODE = "USER_HTZ_MODE";
        public const string PANEL_STATE_USER_TZ_MODE = "USER_TZ_MODE";
        public const string PANEL_STATE_USER_TZ_INDEX = "USER_TZ_INDEX";
        public const string PANEL_STATE_USER_HG = "USER_HG";
        public const string PANEL_STATE_COMMAND_REFUSED = "COMMAND_REFUSED";
        /// <summary>
        /// Unlike the other panel codes, the value itself starts with PANEL_, and the constant name
        /// has no STATE_ part.
        /// </summary>
        public const string PANEL_DATABASE_MISMATCH = "PANEL_DATABASE_MISMATCH";
        /// <summary>
        /// Same text as GENERIC_RESTARTED, so either constant compares equal to a RESTARTED code.
        /// </summary>
        public const string PANEL_STATE_RESTARTED = "RESTARTED";

        #endregion

        // Reader states
        #region Reader States

        public const string READER_STATE_USER_TRIGGERED_ACTION = "USER_TRIGGERED_ACTION";
        public const string READER_STATE_USER_ACTION_DENIED = "USER_ACTION_DENIED";
        public const string READER_STATE_ACTION_EXECUTED = "ACTION_EXECUTED";
        public const string READER_STATE_UNKNOWN_CARD_FORMAT = "UNKNOWN_CARD_FORMAT";
        public const string READER_STATE_LOCKED_CARD_FORMAT = "LOCKED_CARD_FORMAT";
        public const string READER_STATE_WRONG_TZ = "WRONG_TZ";
        public const string READER_STATE_NO_PRIVILEGE = "NO_PRIVILEGE";
        public const string READER_STATE_FIRST_CARD_IN_ACTIVATED = "FIRST_CARD_IN_ACTIVATED";
        /// <summary>
        /// TRIPLE_SWIPE_ACTIVATED is a prefix of TRIPLE_SWIPE_ACTIVATED_BY_USER, so prefix tests
        /// cannot tell the two apart.
        /// </summary>
        public const string READER_STATE_TRIPLE_SWIPE_ACTIVATED = "TRIPLE_SWIPE_ACTIVATED";
        public const string READER_STATE_TRIPLE_SWIPE_ACTIVATED_BY_USER = "TRIPLE_SWIPE_ACTIVATED_BY_USER";
        public const string READER_STATE_UAPM_SWIPE_ACTIVATED_BY_USER = "UAPM_SWIPE_ACTIVATED_BY_USER";
        public const string READER_STATE_WRONG_SECURITY_LEVEL = "WRONG_SECURITY_LEVEL";
        public const string READER_STATE_CARD_INVALID = "CARD_INVALID";
        public const string READER_STATE_ACCESS_GRANTED = "ACCESS_GRANTED";
        /// <summary>
        /// The value is just MASTER, not the constant name, so the text must be used as written.
        /// </summary>
        public const string READER_STATE_ACCESS_GRANTED_MASTER = "MASTER";
        public const string READER_STATE_KEYPAD_BLOCKED = "KEYPAD_BLOCKED";
        public const string READER_STATE_INCORRECT_PIN = "INCORRECT_PIN";
        /// <summary>
        /// The value is MAN_TRAP; the ENFORCED part of the name does not appear in it.
        /// </summary>
        public const string READER_STATE_MAN_TRAP_ENFORCED = "MAN_TRAP";
        public const string READER_STATE_INVALID_START_WORK_DATE = "INVALID_START_WORK_DATE";
        public const string READER_STATE_INVALID_LAST_WORK_DATE = "INVALID_LAST_WORK_DATE";
        public const string READER_STATE_PIN_EXPECTED = "PIN_EXPECTED";
        public const string READER_STATE_PIN_VALID = "PIN_VALID";
        /// <summary>
        /// Both APB codes end in _ALLOWED, so an EndsWith("_ALLOWED") check matches the NOT_ALLOWED
        /// case too.
        /// </summary>
        public const string READER_STATE_APB_VIOLATED_ALLOWED = "APB_VIOLATED_ALLOWED";
        public const string READER_STATE_APB_VIOLATED_NOT_ALLOWED = "APB_VIOLATED_NOT_ALLOWED";
        /// <summary>
        /// Reader tamper uses TAMPER_NORMAL and TAMPER_TAMPERED, which differ from the lock
        /// family's TAMPER_OK and TAMPER_TRIGGERED and from the zone's bare TAMPER. A check written
        /// for one group does not match another group's codes.
        /// </summary>
        public const string READER_STATE_TAMPER_NORMAL = "TAMPER_NORMAL";
        public const string READER_STATE_TAMPER_TAMPERED = "TAMPER_TAMPERED";
        /// <summary>
        /// SECURE is a prefix of SECURE_FAIL, so prefix matching would treat a failed secure
        /// connection as secure.
        /// </summary>
        public const string READER_STATE_CONNECTION_SECURE = "SECURE";
        public const string READER_STATE_CONNECTION_SECURE_FAIL = "SECURE_FAIL";
        /// <summary>
        /// NOT_ENCRYPTED is a prefix of NOT_ENCRYPTED_KEYPAD; compare whole values.
        /// </summary>
        public const string READER_STATE_NOT_ENCRYPTED = "NOT_ENCRYPTED";
        public const string READER_STATE_NOT_ENCRYPTED_KEYPAD = "NOT_ENCRYPTED_KEYPAD";
        public const string READER_STATE_NORMAL_EXPECTED_BUT_SECURE = "NORMAL_EXPECTED_BUT_SECURE";
        public const string READER_STATE_SECURE_EXPECTED_BUT_NORMAL = "SECURE_EXPECTED_BUT_NORMAL";
        /// <summary>
        /// The value is READER_LOCKDOWN, which is distinct from the door code
        /// DOOR_IS_IN_LOCKDOWN_MODE below.
        /// </summary>
        public const string READER_STATE_LOCKDOWN = "READER_LOCKDOWN";
        public const string READER_STATE_USER_DISABLED = "USER_DISABLED";
        public const string READER_STATE_DOOR_CHANGED_FROM_CARDANDPIN = "DOOR_CHANGED_FROM_CARDANDPIN";
        public const string READER_STATE_USER_TZ_NOT_ALLOWED = "USER_TZ_NOT_ALLOWED";
        public const string READER_STATE_DOOR_IS_IN_PIN_MODE = "DOOR_IS_IN_PIN_MODE";
        public const string READER_STATE_DOOR_IS_IN_CARD_MODE = "DOOR_IS_IN_CARD_MODE";
        public const string READER_STATE_DOOR_IS_IN_DUAL_CARD_MODE = "DOOR_IS_IN_DUAL_CARD_MODE";
        public const string READER_STATE_DOOR_IS_IN_CARDANDPIN_MODE = "DOOR_IS_IN_CARDANDPIN_MODE";
        public const string READER_STATE_READER_IS_KEYPAD_ONLY = "READER_IS_KEYPAD_ONLY";
        public const string READER_STATE_USER_DOOR_FLAG_DISABLED = "USER_DOOR_FLAG_DISABLED";
        public const string READER_STATE_USER_ELEVATOR_FLAG_DISABLED = "USER_ELEVATOR_FLAG_DISABLED";
        public const string READER_STATE_DOOR_IS_IN_EXTERNAL_ALARM = "DOOR_IS_IN_EXTERNAL_ALARM";
        public const string READER_STATE_DOOR_IS_IN_LOCKDOWN_MODE = "DOOR_IS_IN_LOCKDOWN_MODE";
        public const string READER_STATE_DOOR_IS_IN_DUALCARD_NOT_SUPERVISOR = "DOOR_IS_IN_DUALCARD_NOT_SUPERVISOR";
        public const string READER_STATE_DUAL_CARD_DUPLICATE = "DUAL_CARD_DUPLICATE";
        public const string READER_STATE_TRIPLE_SWIPE_UNAVAILABLE = "TRIPLE_SWIPE_UNAVAILABLE";
        public const string READER_STATE_READER_DISABLED = "READER_DISABLED";

        #endregion

        // Door states
        #region Door States

        public const string DOOR_DEBUG_REX_DENIED = "REX_DENIED";
        public const string DOOR_STATE_HELD_OPEN = "HELD_OPEN";
        /// <summary>
        /// FORCED_OPEN is a prefix of FORCED_OPEN_ENDED, so a StartsWith or Contains test on
        /// FORCED_OPEN also matches FORCED_OPEN_ENDED.
        /// </summary>
        public const string DOOR_STATE_FORCED_OPEN = "FORCED_OPEN";
        public const string DOOR_STATE_OPEN_WITH_MOTION = "OPEN_WITH_MOTION";
        public const string DOOR_STATE_FORCED_OPEN_ENDED = "FORCED_OPEN_ENDED";
        /// <summary>
        /// The five unlock-cause codes all begin with UNLOCKED_BY_; only the full text says which
        /// cause applied.
        /// </summary>
        public const string DOOR_LOCK_STATE_UNLOCKED_BY_MOTION = "UNLOCKED_BY_MOTION";
        public const string DOOR_LOCK_STATE_UNLOCKED_BY_FCI = "UNLOCKED_BY_FCI";
        public const string DOOR_LOCK_STATE_UNLOCKED_BY_REX = "UNLOCKED_BY_REX";
        /// <summary>
        /// The value spells out INTERIOR_PUSH_BUTTON, while the constant name uses IPB.
        /// </summary>
        public const string DOOR_LOCK_STATE_UNLOCKED_BY_IPB = "UNLOCKED_BY_INTERIOR_PUSH_BUTTON";
        public const string DOOR_LOCK_STATE_UNLOCKED_BY_KEY = "UNLOCKED_BY_KEY";

        #endregion

        // ASSALock states
        #region ASSALock States

        public const string ASSA_LOCK_LOW_BATTERY = "ASSA_LOCK_LOW_BATTERY";
        /// <summary>
        /// Both values begin with the family prefix, so neither can collide with the generic or
        /// zone battery codes.
        /// </summary>
        public const string ASSA_LOCK_DEPLETED_BATTERY = "ASSA_LOCK_DEPLETED_BATTERY";

        #endregion

        // SchlageLock states
        #region SchlageLock States

        public const string SCHLAGE_LOCK_LINKED = "SCHLAGE_LOCK_LINKED";
        /// <summary>
        /// Every value here begins with SCHLAGE_, and all but the gateway code continue with LOCK_.
        /// </summary>
        public const string SCHLAGE_LOCK_UNLINKED = "SCHLAGE_LOCK_UNLINKED";
        public const string SCHLAGE_LOCK_MAGNETIC_TAMPER = "SCHLAGE_LOCK_MAGNETIC_TAMPER";
        public const string SCHLAGE_LOCK_BLUEETOOTH_TAMPER = "SCHLAGE_LOCK_BLUEETOOTH_TAMPER";
        public const string SCHLAGE_LOCK_CORRUPTED_DATABASE = "SCHLAGE_LOCK_CORRUPTED_DATABASE";
        public const string SCHLAGE_LOCK_UPDATED_DATABASE = "SCHLAGE_LOCK_UPDATED_DATABASE";
        public const string SCHLAGE_LOCK_LOW_BATTERY = "SCHLAGE_LOCK_LOW_BATTERY";
        public const string SCHLAGE_LOCK_CRIT_BATTERY = "SCHLAGE_LOCK_CRIT_BATTERY";
        public const string SCHLAGE_LOCK_BATTERY_RESET = "SCHLAGE_LOCK_BATTERY_RESET";
        /// <summary>
        /// Starts with SCHLAGE_GATEWAY_, not SCHLAGE_LOCK_, so a SCHLAGE_LOCK_ prefix test skips
        /// it.
        /// </summary>
        public const string SCHLAGE_GATEWAY_BUFFER_OVERUN = "SCHLAGE_GATEWAY_BUFFER_OVERUN";
        public const string SCHLAGE_LOCK_BUFFER_OVERUN = "SCHLAGE_LOCK_BUFFER_OVERUN";
        public const string SCHLAGE_LOCK_DEADBOLT_EXTENDED = "SCHLAGE_LOCK_DEADBOLT_EXTENDED";
        public const string SCHLAGE_LOCK_DEADBOLT_RETRACTED = "SCHLAGE_LOCK_DEADBOLT_RETRACTED";
        public const string SCHLAGE_LOCK_COMISSIONED = "SCHLAGE_LOCK_COMISSIONED";
        public const string SCHLAGE_LOCK_LOST_CONNECTION = "SCHLAGE_LOCK_LOST_CONNECTION";

        #endregion

        // Generic states
        #region Generic States

        public const string GENERIC_RESUMED = "RESUMED";
        public const string GENERIC_MANUAL = "MANUAL";
        public const string GENERIC_AUTO = "AUTO";
        public const string GENERIC_HOLIDAY = "HOLIDAY";
        public const string GENERIC_OTR = "OTR";
        public const string GENERIC_SCHEDULE = "SCHEDULE";
        /// <summary>
        /// OPEN and CLOSED are also the values of ALARM_ZONE_OPEN and ALARM_ZONE_CLOSED.
        /// </summary>
        public const string GENERIC_OPEN = "OPEN";
        public const string GENERIC_CLOSED = "CLOSED";
        /// <summary>
        /// ONLINE and OFFLINE equal ALARM_PANEL_ONLINE/OFFLINE and ALARM_SERVER_ONLINE/OFFLINE. The
        /// text alone cannot show whether a generic device, the alarm panel or the alarm server
        /// changed.
        /// </summary>
        public const string GENERIC_ONLINE = "ONLINE";
        public const string GENERIC_OFFLINE = "OFFLINE";
        /// <summary>
        /// Equal to PANEL_STATE_RESTARTED.
        /// </summary>
        public const string GENERIC_RESTARTED = "RESTARTED";
        public const string GENERIC_TIME = "TIME";
        /// <summary>
        /// Equal to ACTION_PLAN_STATE_STARTED and ALARM_PANEL_PROGRAMMING_STARTED.
        /// </summary>
        public const string GENERIC_STARTED = "STARTED";
        public const string GENERIC_COLD = "COLD";
        public const string GENERIC_WARM = "WARM";
        public const string GENERIC_ACTIVATED = "ACTIVATED";
        public const string GENERIC_DEACTIVATED = "DEACTIVATED";
        /// <summary>
        /// LOCKED is a substring of UNLOCKED, so Contains("LOCKED") or EndsWith("LOCKED") matches
        /// both; compare whole values.
        /// </summary>
        public const string GENERIC_UNLOCKED = "UNLOCKED";
        public const string GENERIC_LOCKED = "LOCKED";
        /// <summary>
        /// ON is a prefix of ONLINE, and OFF is a prefix of OFFLINE, so prefix matching mixes power
        /// and connection states.
        /// </summary>
        public const string GENERIC_ON = "ON";
        public const string GENERIC_OFF = "OFF";
        public const string GENERIC_NOTCONNECTED = "NOTCONNECTED";
        public const string GENERIC_SHORT = "SHORT";
        public const string GENERIC_ACTION = "ACTION";
        /// <summary>
        /// Same text as ACTION_PLAN_STATE_ERROR.
        /// </summary>
        public const string GENERIC_ERROR = "ERROR";
        /// <summary>
        /// The value is UNKNOWN_EVENT, which differs from every other UNKNOWN code in the class
        /// (LOCK_UNKNOWN, BIOMETRIC_DEVICE_UNKNOWN and the rest), so only this exact text matches.
        /// </summary>
        public const string GENERIC_UNKNOWN = "UNKNOWN_EVENT";

        #endregion


        // User states
        #region User States
        public const string USER_CREATED_VISITOR_PASS = "CREATED_VISITOR_PASS";
        /// <summary>
        /// Both visitor-pass codes end in VISITOR_PASS, so suffix tests match both.
        /// </summary>
        public const string USER_CREATED_UNLIMITED_VISITOR_PASS = "CREATED_UNLIMITED_VISITOR_PASS";
        #endregion

        // 5 Alarm States

        #region 5 Alarm Panel States

        public const string ALARM_PANEL_ONLINE = "ONLINE";
        /// <summary>
        /// OFFLINE here equals GENERIC_OFFLINE and ALARM_SERVER_OFFLINE.
        /// </summary>
        public const string ALARM_PANEL_OFFLINE = "OFFLINE";
        /// <summary>
        /// These three values drop the ERROR part of their names.
        /// </summary>
        public const string ALARM_PANEL_MASTER_CODE_ERROR = "MASTERCODE";
        public const string ALARM_PANEL_INTEGRATION_ID_ERROR = "INTEGRATIONID";
        /// <summary>
        /// ACCESSCODE is also the value of ALARM_PANEL_ACCESSCODE, so this panel error and that
        /// programming code cannot be told apart by text.
        /// </summary>
        public const string ALARM_PANEL_ACCESS_CODE_ERROR = "ACCESSCODE";

        #endregion

        #region 5 Alarm Programming States

        /// <summary>
        /// STARTED is shared with GENERIC_STARTED and ACTION_PLAN_STATE_STARTED; ENDED below has no
        /// twin in this class.
        /// </summary>
        public const string ALARM_PANEL_PROGRAMMING_STARTED = "STARTED";
        public const string ALARM_PANEL_PROGRAMMING_ENDED = "ENDED";
        public const string ALARM_PANEL_ACCESSCODE = "ACCESSCODE";
        public const string ALARM_PANEL_BYPASS = "BYPASS";
        public const string ALARM_PANEL_INSTALLER = "INSTALLER";
        public const string ALARM_PANEL_USERFUNCTION = "USERFUNCTION";
        public const string ALARM_PANEL_DEVICE_OR_MODULE = "DEVICE_OR_MODULE";
        public const string ALARM_PANEL_REMOTE_INTERACTIVE = "REMOTE_INTERACTIVE";
        public const string ALARM_PANEL_REMOTE_DLS = "REMOTE_DLS";
        public const string ALARM_PANEL_REMOTE_CONNECT24 = "REMOTE_CONNECT24";
        public const string ALARM_PANEL_LOCAL_SITE = "LOCAL_SITE";

        #endregion

        #region 5 Alarm Partition States

        /// <summary>
        /// STAY_ARMED is a prefix of STAY_ARMED_WITH_NO_ENTRY_DELAY, and AWAY_ARMED is a prefix of
        /// AWAY_ARMED_WITH_NO_ENTRY_DELAY, so an armed-mode test by prefix also catches the
        /// no-delay variants.
        /// </summary>
        public const string ALARM_PARTITION_STAY_ARMED = "STAY_ARMED";
        public const string ALARM_PARTITION_AWAY_ARMED = "AWAY_ARMED";
        public const string ALARM_PARTITION_STAY_ARMED_WITH_NO_ENTRY_DELAY = "STAY_ARMED_WITH_NO_ENTRY_DELAY";
        public const string ALARM_PARTITION_AWAY_ARMED_WITH_NO_ENTRY_DELAY = "AWAY_ARMED_WITH_NO_ENTRY_DELAY";
        public const string ALARM_PARTITION_NIGHT_MODE_ARMED = "NIGHT_MODE_ARMED";
        public const string ALARM_PARTITION_DISARMED = "DISARMED";
        /// <summary>
        /// The value is TROUBLEPRESENT, and it is a suffix of NO_TROUBLEPRESENT, so EndsWith or
        /// Contains on it also matches the no-trouble state.
        /// </summary>
        public const string ALARM_PARTITION_IN_TROUBLE = "TROUBLEPRESENT";
        public const string ALARM_PARTITION_NO_TROUBLE = "NO_TROUBLEPRESENT";
        /// <summary>
        /// READY is a suffix of NOT_READY; compare whole values.
        /// </summary>
        public const string ALARM_PARTITION_READY = "READY";
        public const string ALARM_PARTITION_NOT_READY = "NOT_READY";
        public const string ALARM_PARTITION_CHIME_ENABLE = "CHIME_ENABLE";
        public const string ALARM_PARTITION_CHIME_DISABLE = "CHIME_DISABLE";
        public const string ALARM_PARTITION_CHIME_TOGGLE = "CHIME_TOGGLE";
        /// <summary>
        /// IN_ALARM and NO_ALARM are shared with ALARM_ZONE_IN_ALARM and ALARM_ZONE_NO_ALARM, so
        /// the source decides whether a partition or a zone is meant.
        /// </summary>
        public const string ALARM_PARTITION_IN_ALARM = "IN_ALARM";
        public const string ALARM_PARTITION_NO_ALARM = "NO_ALARM";

        #endregion

        #region 5 Alarm Zone States

        /// <summary>
        /// BYPASSED is a suffix of NOT_BYPASSED.
        /// </summary>
        public const string ALARM_ZONE_BYPASSED = "BYPASSED";
        public const string ALARM_ZONE_NOT_BYPASSED = "NOT_BYPASSED";
        public const string ALARM_ZONE_LOW_BATTERY = "LOW_BATTERY";
        /// <summary>
        /// The value is CHARGED, without the BATTERY part of the name.
        /// </summary>
        public const string ALARM_ZONE_BATTERY_CHARGED = "CHARGED";
        public const string ALARM_ZONE_FAULT = "FAULT";
        public const string ALARM_ZONE_NO_FAULT = "NO_FAULT";
        /// <summary>
        /// TAMPER is also the value of ANALYTICS_TAMPER.
        /// </summary>
        public const string ALARM_ZONE_TAMPER = "TAMPER";
        public const string ALARM_ZONE_NO_TAMPER = "NO_TAMPER";
        /// <summary>
        /// OPEN and CLOSED equal GENERIC_OPEN and GENERIC_CLOSED.
        /// </summary>
        public const string ALARM_ZONE_OPEN = "OPEN";
        public const string ALARM_ZONE_CLOSED = "CLOSED";
        /// <summary>
        /// Equal to the partition codes of the same names.
        /// </summary>
        public const string ALARM_ZONE_IN_ALARM = "IN_ALARM";
        public const string ALARM_ZONE_NO_ALARM = "NO_ALARM";

        #endregion

        #region 5 Alarm Server

        /// <summary>
        /// A third pair of ONLINE and OFFLINE codes, beside the generic and alarm panel pairs, with
        /// the same text.
        /// </summary>
        public const string ALARM_SERVER_ONLINE = "ONLINE";
        public const string ALARM_SERVER_OFFLINE = "OFFLINE";

        #endregion

        // Server situations
        #region Server States

        public const string SERVER_FAILED_LOGIN = "FAILED_LOGIN";
        public const string SERVER_INVALID_VERSION = "INVALID_VERSION";

        #endregion

        // Database writing situation
        #region Database States

        public const string DATABASE_WRITE_FAILED = "DATABASE_WRITE_FAILED";

        #endregion

        #region Storage States

        /// <summary>
        /// These storage codes have no family prefix in their text, so they rely on the source to
        /// give them meaning.
        /// </summary>
        public const string STORAGE_NOT_FOUND = "NOT_FOUND";
        public const string STORAGE_FULL = "FULL";
        public const string STORAGE_WRITE_ERROR = "WRITE_ERROR";

        #endregion

        #region Camera States

        public const string CAMERA_UNAUTHORIZED = "UNAUTHORIZED";
        public const string CAMERA_IDLE = "IDLE";
        public const string CAMERA_RECORDING = "RECORDING";
        public const string CAMERA_SERIAL_CHANGED = "SERIAL_CHANGED";
        public const string CAMERA_NO_STORAGE_AVAILABLE = "NO_STORAGE_AVAILABLE";
        public const string CAMERA_FILE_CREATION_FAILED = "FILE_CREATION_FAILED";
        public const string CAMERA_SOAP_ERROR = "SOAP_ERROR";
        public const string CAMERA_VALIDATION_ERROR = "VALIDATION_ERROR";
        /// <summary>
        /// The profile codes drop PROFILE from their values; for example,
        /// CAMERA_PROFILE_SIGNAL_LOSS is just SIGNAL_LOSS.
        /// </summary>
        public const string CAMERA_PROFILE_UNSUPPORTED_VIDEO_CODEC = "UNSUPPORTED_VIDEO_CODEC";
        public const string CAMERA_PROFILE_NO_DATA_RECEIVED = "NO_DATA_RECEIVED";
        public const string CAMERA_PROFILE_INVALID_TRANSPORT_PROTOCOL = "INVALID_TRANSPORT_PROTOCOL";
        /// <summary>
        /// SIGNAL_LOSS and SIGNAL_RESTORED form a pair that reports loss and return of the same
        /// signal.
        /// </summary>
        public const string CAMERA_PROFILE_SIGNAL_LOSS = "SIGNAL_LOSS";
        public const string CAMERA_PROFILE_SIGNAL_RESTORED = "SIGNAL_RESTORED";

        #endregion

        #region Analytics States

        public const string ANALYTICS_CELL_MOTION = "CELL_MOTION";
        /// <summary>
        /// Same text as ALARM_ZONE_TAMPER.
        /// </summary>
        public const string ANALYTICS_TAMPER = "TAMPER";
        public const string ANALYTICS_LINE_CROSSED = "LINE_CROSSED";
        public const string ANALYTICS_INSIDE_FIELD = "INSIDE_FIELD";
        public const string ANALYTICS_FACE_DETECTION = "FACE_DETECTION";
        public const string ANALYTICS_FACE_RECOGNITION = "FACE_RECOGNITION";
        public const string ANALYTICS_TEMPERATURE = "TEMPERATURE";
        public const string ANALYTICS_FIRE_ALARM = "FIRE_ALARM";
        public const string ANALYTICS_AUDIO_DETECTED = "AUDIO_DETECTED";
        public const string ANALYTICS_OBJECT_REMOVED = "OBJECT_REMOVED";
        public const string ANALYTICS_OBJECT_WRONG_DIRECTION = "OBJECT_WRONG_DIRECTION";
        public const string ANALYTICS_OBJECT_LEFT = "OBJECT_LEFT";
        public const string ANALYTICS_CROWDED = "CROWDED";
        public const string ANALYTICS_LOITERING = "LOITERING";
        public const string ANALYTICS_OBJECT_ENTERED = "OBJECT_ENTERED";
        /// <summary>
        /// The three image-quality codes share the IMAGE_ prefix, so a prefix test catches all of
        /// them.
        /// </summary>
        public const string ANALYTICS_IMAGE_DARK = "IMAGE_DARK";
        public const string ANALYTICS_IMAGE_BLURRY = "IMAGE_BLURRY";
        public const string ANALYTICS_IMAGE_BRIGHT = "IMAGE_BRIGHT";

        #endregion

        #region Camera Network States

        /// <summary>
        /// Both network codes begin with IP_, and neither value appears elsewhere in the class.
        /// </summary>
        public const string CAMERA_NETWORK_ERROR_IP_CONFLICT = "IP_CONFLICT";
        public const string CAMERA_NETWORK_ERROR_IP_BLOCKED = "IP_BLOCKED";

        #endregion

        #region Intercom States

        /// <summary>
        /// Single-word values; none of them repeats another value in this class.
        /// </summary>
        public const string INTERCOM_PHONE = "PHONE";
        public const string INTERCOM_USER = "USER";
        public const string INTERCOM_ADMIN = "ADMIN";

        #endregion

        #region Biometric Device States

        /// <summary>
        /// Every value begins with BIOMETRIC_DEVICE_; UNCONNECTED ends with CONNECTED, so an
        /// EndsWith("CONNECTED") test matches both connection states.
        /// </summary>
        public const string BIOMETRIC_DEVICE_CONNECTED = "BIOMETRIC_DEVICE_CONNECTED";
        public const string BIOMETRIC_DEVICE_UNCONNECTED = "BIOMETRIC_DEVICE_UNCONNECTED";
        public const string BIOMETRIC_DEVICE_SYNCERROR = "BIOMETRIC_DEVICE_SYNCERROR";
        public const string BIOMETRIC_DEVICE_UNKNOWN = "BIOMETRIC_DEVICE_UNKNOWN";
        #endregion

    }
}
