/*
 * Declares the enumerations and interfaces shared across the access-control server. They cover
 * logged admin activity kinds, authentication and reboot settings, device, door, camera, biometric
 * and credential types, and the card bit formats. The interfaces describe actors, versioned rows,
 * customer details, key generation and alert rules. Several enums are [Flags] sets that callers
 * combine with bitwise OR, and the card format enums carry Description attributes with display
 * text. Most members take implicit values by position, so their numbers depend on declaration
 * order.
 */
namespace ProtectorNet.CommonActors;

using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

/// <summary>
/// Members are numbered by position from 0 (Added) to 58 (ResetPassword). ModifiedChild is pinned
/// to 60, so 59 is unused and the three members after it take 61, 62 and 63. Inserting or
/// reordering a member above the pin shifts every later value, which changes the meaning of any
/// number already stored or compared.
/// </summary>
public enum ActivityType
{
    Added,
    AddedChildToTarget,
    AddedChildToTargetWithTZ,
    AddedTargetToChild,
    Modified,
    ModifiedChildWithTZ,
    Deleted,
    RemovedChildFromTarget,
    ExecutedTarget,
    ApprovedTarget,
    RejectedTarget,
    EnabledParamForTarget,
    DisabledParamForTarget,
    RegeneratedParamForTarget,
    Login,
    LoginFailed,
    ChangedPassword,
    AddedPermToTarget,
    RemovedPermFromTarget,
    OverrideDoorResume,
    OverrideDoorAuto,
    OverrideDoorTimed,
    OverrideUnmanagedDoorResume,
    OverrideUnmanagedDoorAuto,
    OverrideUnmanagedDoorTimed,
    PulseDoor,
    SetCrisisLevel,
    ResumeCrisisLevel,
    Disconnected,
    DisconnectedAll,
    Updated,
    UpdatedAll,
    FirmwareUpdateMode,
    DisengageEmergencyAlarm,
    Resumed,
    UpdatedIO,
    OverrideOutputActivated,
    OverrideOutputDeactivated,
    OverrideOutputToggle,
    ResumeOutputLastState,
    ResumeOutputLastSchedule,
    OverrideInputMonitored,
    OverrideInputNotMonitored,
    OverrideFloorResume,
    OverrideFloorAuto,
    OverrideFloorTimed,
    PurgedNotifications,
    PurgedAdminActivity,
    AcknowledgedAlert,
    TFATOTPAdded,
    TFAFIDOAdded,
    TFARemoved,
    LoginWithTFA,
    LoginWithPasswordReset,
    AdminEnrollment,
    AdminLockoutReset,
    AuthConfigUpdated,
    LoginWithOAuth,
    ResetPassword,
    /// <summary>
    /// The explicit 60 fixes this member and the three that follow, whatever happens above. One new
    /// member before this line would take 59, and a second would take 60 and share its value with
    /// ModifiedChild.
    /// </summary>
    ModifiedChild = 60,
    SoftwareInputOn,
    SoftwareInputOff,
    PurgedSnapshots,
    ExternalDataRequest,
    WifiDevicesDiscovered
}

public enum AdminLogSourceType
{
    Administrator,
    Argos,
}

public enum AuthenticationMethod
{
    Local,
    Ldap,
    ServiceAccount,
    OAuth,
    Network,
    SAttendanceCode,
    Token,
    LDAPAndIDP,
}

/// <summary>
/// Disabled is 0, so default(AutoRebootHoldOffTime) is Disabled.
/// </summary>
public enum AutoRebootHoldOffTime
{
    Disabled,
    TenMinutes,
    TwoHours,
    EightHours,
    OneDay,
}

/// <summary>
/// Each member is a distinct power of two, so a device with several capabilities is stored as their
/// OR. For example, Fingerprint | CardReader is 5, and testing for one capability needs a bitwise
/// AND. None (0) is the empty set.
/// </summary>
[Flags]
public enum BiometricDeviceType
{
    None = 0,
    Fingerprint = 1,
    FaceRecognition = 2,
    CardReader = 4,
    MobileAccess = 8,
    MultiFactor = 16,
    Keypad = 32,
}

/// <summary>
/// Types of supported Biometric integrators.
/// </summary>
public enum BiometricIntegratorType
{
    /// <summary>
    /// Suprema BioStar.
    /// </summary>
    Suprema,
}

/// <summary>
/// Types of supported Camera integrators.
/// </summary>
public enum CameraIntegratorType
{
    /// <summary>
    /// Valnebex Industry Inc. ValnebexNet.
    /// </summary>
    ValnebexNet,

    /// <summary>
    /// Milestone Systems A/S XProtect.
    /// </summary>
    Milestone,

    /// <summary>
    /// ExacqVision from Exacq Technologies.
    /// </summary>
    ExacqVision,

    /// <summary>
    /// DW Spectrum from Digital Watchdog.
    /// </summary>
    DWSpectrum,

    /// <summary>
    /// Tiandi Software Valerus/VisioNetwork.
    /// </summary>
    Valerus,

    /// <summary>
    /// Hikvision.
    /// </summary>
    Hikvision,

    HikvisionDVR,

    Cyvonix,
    Hanwha
}

/// <summary>
/// Each CardFormatNBit enum lists the formats of one bit length, and its Description attribute
/// supplies the display text. Members without a Description have no display text attached.
/// </summary>
public enum CardFormat26Bit
{
    [Description("HID 26bit (Industry Standard)")]
    HIDStandard,
}

public enum CardFormat32Bit
{
    [Description("Kantech")]
    Kantech,

    [Description("CSN")]
    CSN,

    [Description("CSN Type 2")]
    CSNType2,

    [Description("Tyco")]
    Tyco,
}

public enum CardFormat33Bit
{
    [Description("DSX")]
    DSX,
}

public enum CardFormat34Bit
{
    [Description("HID Standard")]
    HID,

    [Description("HID C10001")]
    HIDC10001,

    [Description("HID 0009P")]
    HID0009P,

    [Description("Honeywell FS42")]
    HoneywellFS42,

    [Description("HID N10002")]
    HIDN10002,
}

public enum CardFormat35Bit
{
    [Description("XceedID")]
    XceedID,
}

public enum CardFormat36Bit
{
    [Description("Keyscan Indala")]
    KeyscanIndala,
    [Description("Verex G-Prox")]
    VerexGProx,
    Continental,
    [Description("Kantech HID Prox 2")]
    KantechHIDProx2,
    [Description("Wavelynx")]
    Wavelynx,
}

public enum CardFormat37Bit
{
    [Description("XceedID")]
    XceedID,

    [Description("Fairways")]
    Fairways,

    [Description("Indala")]
    Indala,

    [Description("Honeywell")]
    Honeywell,

    Interlogix,

    H10302_FS001,

    Interlogix_Xceed,
}

public enum CardFormat39Bit
{
    [Description("Kantech XSF")]
    KantechXSF,
}

public enum CardFormat50Bit
{
    [Description("NORLETO")]
    NORLETO,
}

public enum CardFormat56Bit
{
    [Description("HID U100018")]
    HID,

    [Description("HC Key Wavelynx")]
    Wavelynx,
}

public enum CardFormat75Bit
{
    [Description("Common Access Card")]
    CAC,
}

/// <summary>
/// A flat list of every card format across all bit lengths, and each card format class returns one
/// member from its Type property. For example, the 40-bit class returns Standard and the 36-bit
/// class returns KeyscanIndala. Values are positional, so adding a member anywhere but the end
/// renumbers the ones after it.
/// </summary>
public enum CardType
{
    [Description("HID 26bit (Industry Standard)")]
    HIDStandard,

    [Description("Cyvonix 40 Bit")]
    Standard,

    [Description("HID Standard")]
    HID,
    [Description("HID C10001")]
    HIDC10001,
    [Description("HID 0009P")]
    HID0009P,
    [Description("Honeywell FS42")]
    HoneywellFS42,
    [Description("Kantech")]
    Kantech,
    [Description("CSN")]
    CSN,
    [Description("CSN Type 2")]
    CSNType2,
    [Description("DSX")]
    DSX,
    [Description("XceedID35")]
    XceedID35,
    [Description("Keyscan Indala")]
    KeyscanIndala,
    [Description("Verex G-Prox")]
    VerexGProx,
    [Description("Continental")]
    Continental,
    [Description("XceedID37")]
    XceedID37,
    [Description("Fairways")]
    Fairways,
    [Description("Indala")]
    Indala,
    [Description("Honeywell")]
    Honeywell,
    Interlogix,
    H10302_FS001,
    [Description("Kantech XSF")]
    KantechXSF,
    [Description("NORLETO")]
    NORLETO,
    [Description("Common Access Card")]
    CAC,
    [Description("Dormakaba")]
    Dormakaba,
    [Description("Tyco")]
    Tyco,
    [Description("Valnebex 42 Bit")]
    Valnebex,
    XceedID,
    GenericBit37,
    GenericBit35,
    BQBit34,
    Wiegand75,
    [Description("Credential ID Mobile")]
    CredentialID_Mobile,
    PublicId,
}

public enum CredentialType
{
    PinOnly,
    CardAndPin,
    STIDGreen,
    MobileCredential,
    QRCode,
    StidCredential,
    KabaCredential,
    TorneTraCredential,
    KabaMobileCredential,
    BiometricCredential,
    WLMobileCredential,
    Csn,
    Calipsio,
}

public enum CheckInStatus
{
    NotYet,
    CheckIn,
    CheckOut
}

/// <summary>
/// Each day sits at bit (int)System.DayOfWeek, Sunday 0 to Saturday 6, so 1 &lt;&lt;
/// (int)date.DayOfWeek yields its flag. Monday | Friday is 2 | 32 = 34, and all seven days together
/// are 127. All is 0, the value with no bit set, so a bitwise test of any single day against All is
/// false.
/// </summary>
[Flags]
public enum DayOfWeekMultiSelection
{
    All = 0,
    Sunday = (1 << 0),
    Monday = (1 << 1),
    Tuesday = (1 << 2),
    Wednesday = (1 << 3),
    Thursday = (1 << 4),
    Friday = (1 << 5),
    Saturday = (1 << 6),
}

public enum DeviceType
{
    CommunicationServer,
    DoorPanel,
    Reader,
    Door,
    System
}

/// <summary>
/// Managed, Monitored and Unmanaged are single bits, and All (7) is their union. The later values
/// are not single bits: 5 equals Managed | Unmanaged, 6 equals Monitored | Unmanaged, 9 equals 8 |
/// Managed and 10 equals 8 | Monitored. A bitwise test such as HasFlag(Managed) therefore also
/// matches 5 and 9, and only an equality comparison tells those types apart from the combination.
/// </summary>
[Flags]
public enum DoorType
{
    Unknown = 0,
    Managed = 1,
    Monitored = 2,
    Unmanaged = 4,
    SchlageLock = 5,
    AssaLock = 6,
    All = Managed | Monitored | Unmanaged,
    EvoSaffire = 8,
    TorneTra = 9,
    LocksetIntegration = 10,
    PhysicalItem = 16,
    LockupItem = 32,
}

/// <summary>
/// The enum is backed by byte, so values must stay within 0–255. Unknown takes the top value 255,
/// and the numbers skip 3 and 11 to 16. Where present, the Description attribute holds a firmware
/// image file name ending in .prbin; members without one have no file name attached.
/// </summary>
public enum FirmwareDeviceType : byte
{
    [Description("78e0baa3-f819-43ae-9442.prbin")]
    ODM = 00,
    ODM_WIFI = 01,
    [Description("320264d4-1d11-49ff-94d2.prbin")]
    TDM = 02,
    [Description("750b75c9-5e22-490c-bb5f.prbin")]
    APERIO2 = 04,
    [Description("4739b0e9-b350-407f-bb8b.prbin")]
    APERIO4 = 05,
    [Description("c2f4b77a-6d24-433a-acf7.prbin")]
    APERIO8 = 06,
    [Description("5a2df022-ff34-4f05-b193.prbin")]
    ELEVATOR64 = 07,
    [Description("d7cbee34-f853-458f-b00d.prbin")]
    IO64 = 08,
    [Description("35ade8b5-9027-4cbb-b2d7.prbin")]
    PRSMaster = 09,
    [Description("1aa07b46-1a10-4f52-9994.prbin")]
    PRSMasterOSDP = 10,
    [Description("bootUpdaterOdm.prbin")]
    BootUpdater = 17,
    [Description("bootOdm.prbin")]
    BootODM = 18,
    [Description("bootUpdaterPrs.prbin")]
    BootUpdaterPRS = 19,
    [Description("bootPrs.prbin")]
    BootPRS = 20,
    EngageGateway = 21,
    EvoSaffire = 22,
    LocksetIntegration = 23,
    A1000 = 24,
    C610 = 25,
    DLSnapP10_P30_P50 = 26,
    DLSnapP20 = 27,
    Snap_B50 = 28,
    Snap_CX = 29,
    Snap_C1 = 30,
    Unknown = 0xFF,
}

public interface IActor
{
    int Id { get; }
    string Name { get; }
}

public interface IKeygenParameters
{
    /// <summary>
    /// Key assigned to each Network Identity that represents an actor on the communication servers.
    /// Each generated key should be assigned to one of these network identities.
    /// ORDER_PRS is used by the actual PRS, and COMMS (0) is used by this communication server.
    /// </summary>
    int[][] OrderMap { get; }

    /// <summary>
    /// table used to get the type of key for which to encrypt or decrypt data. This is also the
    /// order the keys are generated
    /// </summary>
    char[] CharacterMap { get; }

    /// <summary>
    /// Gets the random order key.
    /// </summary>
    /// <param name="identity">Determines which identifier to get a key for from the matching identifier type.</param>
    /// <returns></returns>
    byte GetRandomOrderKey(ServerIdentity identity);

    /// <summary>
    /// Gets the type of the identifier.
    /// </summary>
    /// <param name="orderKey">The order key.</param>
    /// <returns></returns>
    ServerIdentityType GetIdentifierType(string orderKey);

}

/// <summary>
/// The Timestamp and ConcurrencyCheck attributes mark TimeStamp as a row-version value that takes
/// part in optimistic concurrency checks. A persistence layer that honors these annotations rejects
/// an update whose stored TimeStamp has changed since the row was read.
/// </summary>
public interface IAmVersioned
{
    [Timestamp, ConcurrencyCheck]
    byte[] TimeStamp { get; set; }
}

public interface ICustomerInfo
{
    string Name { get; }
    string DealerPhoneNumber { get; }
    string DealerEmail { get; }
    string DealerName { get; }
    string DealerWebsite { get; }
    string ServerAddress { get; }
}

public interface IDisplayable
{
    int Id { get; set; }
    string Name { get; set; }
    string Description { get; set; }
}

/// <summary>
/// Table that will indicate which notifications/alerts which will be dispatched when
/// an SmEvent (defined in firmware) is triggered on a door or panel.
/// </summary>
public interface IAlertRule
{
    string RuleId { get; }

    System.DateTime? StartTime { get; }

    System.DateTime? EndTime { get; }

    /// <summary>
    /// Default to all 7 days
    /// </summary>
    DayOfWeekMultiSelection DayOfWeek { get; }

    /// <summary>
    /// Priority will most likely indicate its placement in Argos' display.
    /// </summary>
    int Priority { get; }

    List<string> NotificationTypes { get; }

    List<string> NotificationValues { get; }

    /// <summary>
    /// Message will be a custom message to indicate the rule is working as defined.
    /// </summary>
    string Message { get; }

    //* Fields below are no longer actively used in the Protector+ server.

    /// <summary>
    /// Until removed, this notification will be displayed for this amount of time.
    /// NULL, will infer no removal. Defaults to 10 minutes.
    /// </summary>
    System.TimeSpan? ExpiryTime { get; }

    /// <summary>
    /// If Email is set to true, the system will dispatch Email notifications using having the ProtectorNet.Alerts.&lt;RULE_ID&gt;.Recipients application setting String Array.
    /// </summary>
    bool EmailRecipients { get; }

    /// <summary>
    /// Alert Priority Options for Red, Yellow, or Orange Alert priorities.
    /// </summary>
    int AlertPriority { get; }

    public IEnumerable<IAlertRuleRequirement> Requirements { get; }
}

public interface IAlertRuleRequirement
{
    /// <summary>
    /// Parent Alert Rule ID this requirement depends on.
    /// </summary>
    int AlertRuleId { get; }
    /// <summary>
    /// If RuleGroupID is not set, this rule will be applied for every administrator, and the group rule does not matter.
    /// 
    /// To only set the rule for certain administrators, provide the AdministratorID.
    /// 
    /// When both are set, the AdministratorID cannot belong to the RuleGroupID.
    /// </summary>
    int? RuleGroupId { get; }
    /// <summary>
    /// Security permission required to receive alerts.
    /// </summary>
    string Permission { get; }

    int? AdministratorId { get; }
    int Priority { get; }
}
