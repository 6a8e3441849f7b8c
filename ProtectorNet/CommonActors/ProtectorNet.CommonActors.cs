/*
 * Declares the shared enumerations for credentials, map objects, OEM partners, panels,
 * permissions, reports, server identity, features and visits. Several members carry a Description
 * attribute from System.ComponentModel, which supplies display text that can differ from the
 * member name; for example, MonitoredDoor is shown as Monitored Door. Most enums number their
 * members explicitly from 0, so each member's integer value is fixed by its declaration and not by
 * its position.
 */
using System.ComponentModel;

namespace ProtectorNet.CommonActors;


public enum LDAPCredentialMethod
{
    [Description("Import From Single Field")] ImportSingleField = 0,
    [Description("Import Card with Fixed Site Code")] FixedSiteCode = 1,
    [Description("Import From Individual Fields")] ImportMultipleField = 2,
}

public enum LDAPCredentialType
{
    Card = 0,
    Pin = 1
}

public enum MapObjectType
{
    [Description("Door")] Door = 0,
    [Description("Floor")] Floor = 1,
    [Description("Camera")] Camera = 2,
    [Description("Input")] Input = 3,
    [Description("Output")] Output = 4,
    [Description("Area")] Area = 5,
    [Description("Monitored Door")] MonitoredDoor = 6,
    [Description("Unmanaged Door")] UnmanagedDoor = 7,
    [Description("SchlageLockset")] SchlageLockset = 8,
    [Description("EvoSaffireLockset")] EvoSaffireLockset = 9,
    [Description("Intercom")] Intercom = 10,
    [Description("LocksetIntegrationDoor")] LocksetIntegrationDoor = 11,
}

/// <summary>
/// Backed by a byte, so values run from 0 to 255. Unspecified takes 255, which leaves 3 to 254 free
/// for further partners.
/// </summary>
public enum OEMPartner : byte
{
    CyvonixControls = 0,
    Valnebex = 1,
    Valbeto = 2,
    VPI = 3,
    Unspecified = byte.MaxValue,
}

public enum OTRTemplateType
{
    [Description("Door")] DOOR = 0,
    [Description("Floor")] FLOOR = 1
}

/// <summary>
/// Other is set to byte.MaxValue, 255, even though the enum is int-backed, so casting any member to
/// byte keeps its value.
/// </summary>
public enum ObjectSource
{
    Local = 0,
    LDAP = 1,
    Visitor = 2,
    EntraId = 3,
    Partition = 4,
    Other = byte.MaxValue,
}

public enum OffOn
{
    Off = 0,
    On = 1
}

public enum PanelClassification
{
    Door = 0,
    Elevator = 1,
    InputOutput = 2,
    EngageGateway = 3,
    EvoSaffire = 4,
    IntegrationGateway = 5,
}

/// <summary>
/// Members are numbered without gaps, from User at 0 to ForwardList at 50.
/// </summary>
public enum PermissionActor
{
    User = 0,
    AccessPrivilegeGroup = 1,
    Partition = 2,
    Site = 3,
    Door = 4,
    Elevator = 5,
    Floor = 6,
    Panel = 7,
    Input = 8,
    Output = 9,
    Holiday = 10,
    DoorTimeZone = 11,
    FloorTimeZone = 12,
    DoorOneTimeRun = 13,
    FloorOneTimeRun = 14,
    DoorHolidayGroup = 15,
    DoorHolidayTimeZone = 16,
    FloorHolidayGroup = 17,
    FloorHolidayTimeZone = 18,
    UserHolidayGroup = 19,
    UserHolidayTimeZone = 20,
    UserTimeZone = 21,
    InputTimeZone = 22,
    OutputTimeZone = 23,
    DeviceHolidayGroup = 24,
    InputHolidayTimeZone = 25,
    OutputHolidayTimeZone = 26,
    ActionPlan = 27,
    ActionTrigger = 28,
    CameraIntegrator = 29,
    Camera = 30,
    Map = 31,
    Administrator = 32,
    SecurityGroup = 33,
    CustomField = 34,
    AlarmPartition = 35,
    AlarmPanel = 36,
    Dashboard = 37,
    CardTemplate = 38,
    CardTemplateImage = 39,
    RecordingSchedule = 40,
    EngageSite = 41,
    DSRSite = 42,
    DSRAccessPoint = 43,
    Visit = 44,
    Room = 45,
    AlarmServer = 46,
    BiometricIntegrator = 47,
    Intercom = 48,
    Apartment = 49,
    ForwardList = 50
}

public enum PermissionCategory
{
    User = 0,
    Holidays = 1,
    Scheduling = 2,
    Reporting = 3,
    System = 4,
    Notifications = 5,
    Devices = 6,
    OverrideDoor = 7,
    Special = 8,
    Global = 9,
    CardTemplates = 10
}

public enum PermissionScope
{
    Global = 0,
    Partition = 1,
    Actor = 2,
}

public enum QREncoder
{
    STID = 0,
    Suprema = 1,
}

public enum Recurrence
{
    None = 0,
    Daily = 1,
    Weekly = 2
}

public enum ReportAttachementType
{
    Csv = 0,
    Html = 1,
    Pdf = 2,
}

public enum ReportEmailFrequency
{
    Daily = 0,
    Weekly = 1,
    BiWeekly = 2,
    Monthly = 3,
    Yearly = 4,
}

public enum ReportLength
{
    Yesterday = 0,
    Today = 1,
    LastXDays = 2,
    LastWeek = 3,
    LastTwoWeeks = 4,
    LastMonth = 5
}

public enum ReportType
{
    Notification = 0,
    AdminLog = 1,
    DoorActivity = 2,
    UserActivity = 3,
    FloorActivity = 4,
    ElevatorActivity = 5,
    InputsActivity = 6,
    OutputsActivity = 7,
    ActionPlansActivity = 8,
    AlarmActivity = 9,
    CameraActivity = 10,
    Muster = 11,
    AlertHistory = 12,
    HealthHistory = 13,
    UserTimeTracking = 14
}

/// <summary>
/// Byte-backed like OEMPartner and holds just two values: 0 for InternalAuthentication and 1 for
/// ActiveDirectory.
/// </summary>
public enum ServerAuthenticationMethod : byte
{
    InternalAuthentication = 0,
    ActiveDirectory = 1
}

public enum ServerIdentityType
{
    CPU = 0,
    HD = 1,
    MAC = 2,
    Elite = 3,
    Premier = 4,
    Core = 5
}

/// <summary>
/// Marked Flags, but TALSATEC is 0 and carries no bit of its own, so ODYSSEY is the only bit and TALSATEC |
/// ODYSSEY equals ODYSSEY.
/// </summary>
[Flags]
public enum SoftwareType
{
    TALSATEC = 0,
    ODYSSEY = 1
}

/// <summary>
/// Has a single member, whose Description names a 40-bit format while the member itself is called
/// Standard.
/// </summary>
public enum StandardSystemFormat
{
    [Description("Cyvonix 40 Bit")] Standard = 0
}

public enum ToggleState
{
    Activate = 0,
    Deactivate = 1,
    Toggle = 2
}

public enum UserDescriptionType
{
    [Description("String")] String = 0,
    [Description("Checkbox")] Checkbox = 1,
    [Description("Dropdown")] Dropdown = 2,
    [Description("Date")] Date = 3
}

/// <summary>
/// Each member is a distinct power of two, from 2^0 to 2^20, so a build's features combine with OR;
/// for example, ActionControlEngine | Cameras | Maps is 7. No member is 0, so a build with no
/// features holds an unnamed value.
/// </summary>
[Flags]
public enum VendorFeatureFlags : long
{
    ActionControlEngine = 1,
    Cameras = 2,
    Maps = 4,
    LDAP = 8,
    AntiPassback = 16,
    EmailNotifications = 32,
    WebPush = 64,
    Elevators = 128,
    UnmanagedDoors = 256,
    MonitoredDoors = 512,
    Update = 1024,
    MultiTenant = 2048,
    ProfilePictures = 4096,
    RENBELIX = 8192,
    RecordingServer = 16384,
    EntraId = 32768,
    Online = 65536,
    Analytics = 131072,
    OpenAI = 262144,
    Intercom = 524288,
    EPlex = 1048576,
    AreaAccounting = 2097152,
    DSMIntegration = 4194304,
    PurposeAccounting = 8388608,
    WaCashlessVend = 16777216,
    AlarmPriorityCalls = 33554432,
    AlarmContactExpire = 67108864,
    DownloadDbUpgrade = 134217728,
    AlarmPriorityESCMode = 268435456,
    ReportServerAPI = 536870912,
    ActivityPlannerAPI = 1073741824,
    GeneralSecurity = 2147483648,
    UnifySASSSync2024 = 4294967296,
    UnlimitedInputReports = 8589934592,
    MusterReport = 17179869184,
    DataExchangeOverHostedLoopTiled = 34359738368,
    TagBasedAccess = 68719476736,
    VOF_CALRANEX_1_0_1_0 = 137438953472,
}

public enum VisitEnrollmentFlowFieldType
{
    CheckBox = 0,
    Dropdown = 1,
    TextArea = 2
}

public enum VisitStatus
{
    Requested = 0,
    Approved = 1,
    Denied = 2,
    Cancelled = 3,
    Completed = 4
}

public enum VisitType
{
    PreCheckIn = 0,
    AtCheckIn = 1,
    PostCheckIn = 2
}
