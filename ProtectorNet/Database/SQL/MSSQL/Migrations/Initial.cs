/*
 * The SQL Server Initial migration: creates the tables, keys and indexes of the current model in
 * one step on an empty database (the model snapshot beside it describes the same model). The
 * earlier SQL Server migrations of this folder are changes that model already holds; they stay out.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20261218124201_Initial")]
    public partial class Initial : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.CreateTable(
                name: "AdministratorAuthenticators",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    AuthenticatorId = table.Column<byte[]>(type: "varbinary(max)", nullable: true),
                    PublicKey = table.Column<byte[]>(type: "varbinary(max)", nullable: true),
                    SignatureCounter = table.Column<long>(type: "bigint", nullable: false),
                    CredType = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    RegistrationDate = table.Column<DateTime>(type: "datetime2", nullable: false),
                    Aaguid = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    AdministratorId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AdministratorAuthenticators", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "AlarmServers",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Name = table.Column<string>(type: "nvarchar(255)", maxLength: 255, nullable: true),
                    AlarmType = table.Column<int>(type: "int", nullable: false),
                    TimeZone = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    DeletedOn = table.Column<DateTime>(type: "datetime2", nullable: true),
                    Discriminator = table.Column<string>(type: "nvarchar(21)", maxLength: 21, nullable: false),
                    Secret = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    PublicKey = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    LastConnection = table.Column<DateTime>(type: "datetime2", nullable: true),
                    LastUpdated = table.Column<DateTime>(type: "datetime2", nullable: true),
                    LastLogin = table.Column<DateTime>(type: "datetime2", nullable: true),
                    LastConnectionIP = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    LastFailedLogin = table.Column<DateTime>(type: "datetime2", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AlarmServers", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "AnalyticsEngines",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Name = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Type = table.Column<int>(type: "int", nullable: false),
                    Address = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    DeletedOn = table.Column<DateTime>(type: "datetime2", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AnalyticsEngines", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "APGDSRLockAssignments",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    DeletedOn = table.Column<DateTime>(type: "datetime2", nullable: true),
                    UserTimeZoneId = table.Column<int>(type: "int", nullable: false),
                    AccessPrivilegeGroupId = table.Column<int>(type: "int", nullable: false),
                    DSRAccessPointSerialNumber = table.Column<string>(type: "nvarchar(max)", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_APGDSRLockAssignments", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "Credentials",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Username = table.Column<string>(type: "nvarchar(60)", maxLength: 60, nullable: false),
                    Password = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    PasswordV2 = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Salt = table.Column<int>(type: "int", nullable: true),
                    OAuthProvider = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    LastUpdated = table.Column<DateTime>(type: "datetime2", nullable: true),
                    ExpiresOn = table.Column<DateTime>(type: "datetime2", nullable: true),
                    TOTPHash = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    TOTPLastTimestep = table.Column<long>(type: "bigint", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Credentials", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "Customers",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    AccountNumber = table.Column<string>(type: "nvarchar(30)", maxLength: 30, nullable: true),
                    FKey = table.Column<byte[]>(type: "varbinary(max)", nullable: true),
                    LKey = table.Column<byte[]>(type: "varbinary(max)", nullable: true),
                    DKey = table.Column<byte[]>(type: "varbinary(max)", nullable: true),
                    SKey = table.Column<byte[]>(type: "varbinary(max)", nullable: true),
                    RKey = table.Column<byte[]>(type: "varbinary(max)", nullable: true),
                    ADKey = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    OriginalLicenseStartDate = table.Column<DateTime>(type: "datetime2", nullable: false),
                    Name = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Description = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    SecureManualPin = table.Column<bool>(type: "bit", nullable: false),
                    AllowDuplicatePINs = table.Column<bool>(type: "bit", nullable: false),
                    TimeStamp = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true),
                    DealerName = table.Column<string>(type: "nvarchar(255)", maxLength: 255, nullable: true),
                    DealerPhoneNumber = table.Column<string>(type: "nvarchar(16)", maxLength: 16, nullable: true),
                    DealerEmail = table.Column<string>(type: "nvarchar(255)", maxLength: 255, nullable: true),
                    DealerWebsite = table.Column<string>(type: "nvarchar(255)", maxLength: 255, nullable: true),
                    ServerAddress = table.Column<string>(type: "nvarchar(64)", maxLength: 64, nullable: false),
                    ServerPort = table.Column<int>(type: "int", nullable: false),
                    NotifyDealerOfLicenseExpiry = table.Column<bool>(type: "bit", nullable: false),
                    NotifySystemAdminOfLicenseExpiry = table.Column<bool>(type: "bit", nullable: false),
                    ShowDatabaseSizeBanner = table.Column<bool>(type: "bit", nullable: false),
                    NotifySystemAdminOfDatabaseSize = table.Column<bool>(type: "bit", nullable: false),
                    NotifyDealerOfDatabaseSize = table.Column<bool>(type: "bit", nullable: false),
                    DatabaseNotifyPercent = table.Column<int>(type: "int", nullable: false),
                    DatabaseNotifyFrequency = table.Column<int>(type: "int", nullable: false),
                    LastDatabaseNotify = table.Column<DateTime>(type: "datetime2", nullable: true),
                    PurgeDay = table.Column<int>(type: "int", nullable: true),
                    PurgeTime = table.Column<DateTime>(type: "datetime2", nullable: true),
                    IsPurgeNotificationEnabled = table.Column<bool>(type: "bit", nullable: false),
                    PurgeSetup = table.Column<DateTime>(type: "datetime2", nullable: true),
                    NotificationLimit = table.Column<long>(type: "bigint", nullable: false),
                    NotificationPurgeBatch = table.Column<long>(type: "bigint", nullable: false),
                    StorePurgedNotifications = table.Column<bool>(type: "bit", nullable: false),
                    SnapshotSpaceLimit = table.Column<long>(type: "bigint", nullable: false),
                    UniqueServerId = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    AllowKabaEvo = table.Column<bool>(type: "bit", nullable: false),
                    CredentialNameRequired = table.Column<bool>(type: "bit", nullable: false),
                    ShowUserAudit = table.Column<bool>(type: "bit", nullable: false),
                    PreventRemoteUnlock = table.Column<bool>(type: "bit", nullable: false),
                    DefaultSiteCode = table.Column<int>(type: "int", nullable: true),
                    DefaultCardFormat = table.Column<int>(type: "int", nullable: false),
                    DefaultQRSiteCode = table.Column<int>(type: "int", nullable: true),
                    QRCardNumberMin = table.Column<int>(type: "int", nullable: true),
                    QRCardNumberMax = table.Column<int>(type: "int", nullable: true),
                    QREncoder = table.Column<int>(type: "int", nullable: false),
                    LUL = table.Column<DateTime>(type: "datetime2", nullable: true),
                    LDAPFQDN = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    LDAPForestFQDN = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    LDAPPollingTime = table.Column<int>(type: "int", nullable: false),
                    LDAPAutoGeneratedPinSize = table.Column<int>(type: "int", nullable: false),
                    LDAPGroupRootOU = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    LastLDAPSync = table.Column<DateTime>(type: "datetime2", nullable: true),
                    AKey = table.Column<byte[]>(type: "varbinary(max)", nullable: true),
                    VKey = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    VPKey = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    MCKey = table.Column<byte[]>(type: "varbinary(max)", nullable: true),
                    AUKey = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    WebAddress = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    StidAccessToken = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    DefaultDashboardId = table.Column<int>(type: "int", nullable: false),
                    AllowLDAPAuthentication = table.Column<bool>(type: "bit", nullable: false),
                    AllowLDAPGroupSync = table.Column<bool>(type: "bit", nullable: false),
                    AllowLDAPCustomFieldSync = table.Column<bool>(type: "bit", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Customers", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "DashboardLayouts",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Name = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Description = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    CreatedOn = table.Column<DateTime>(type: "datetime2", nullable: false),
                    IsGlobal = table.Column<bool>(type: "bit", nullable: false),
                    ShowPanelsOnlineWidget = table.Column<bool>(type: "bit", nullable: false, defaultValue: true),
                    DeletedOn = table.Column<DateTime>(type: "datetime2", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_DashboardLayouts", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "DoorFeatureView",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    ParentPanelId = table.Column<int>(type: "int", nullable: false),
                    StatusId = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    DoorContactIndex = table.Column<int>(type: "int", nullable: true),
                    AutoOpenerIndex = table.Column<int>(type: "int", nullable: true),
                    RexIndex = table.Column<int>(type: "int", nullable: true),
                    MotionIndex = table.Column<int>(type: "int", nullable: true),
                    OpenerRTEIndex = table.Column<int>(type: "int", nullable: true),
                    OpenerREXIndex = table.Column<int>(type: "int", nullable: true),
                    MantrapIndex = table.Column<int>(type: "int", nullable: true),
                    ExternalAlarmIndex = table.Column<int>(type: "int", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_DoorFeatureView", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "EntraIDConfigs",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    TenantId = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    ClientId = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    ClientSecret = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    PollingTime = table.Column<int>(type: "int", nullable: false),
                    UserDeltaLink = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    LastSync = table.Column<DateTime>(type: "datetime2", nullable: true),
                    UserMapping = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    SyncErrorMessage = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    ImportProfilePictures = table.Column<bool>(type: "bit", nullable: false),
                    Cloud = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_EntraIDConfigs", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "EntraIDCredentialConfigurations",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    CredentialMethod = table.Column<int>(type: "int", nullable: false),
                    CredentialType = table.Column<int>(type: "int", nullable: false),
                    FixedSiteCode = table.Column<int>(type: "int", nullable: true),
                    SiteCodeField = table.Column<string>(type: "nvarchar(255)", maxLength: 255, nullable: true),
                    CardField = table.Column<string>(type: "nvarchar(255)", maxLength: 255, nullable: true),
                    PinField = table.Column<string>(type: "nvarchar(255)", maxLength: 255, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_EntraIDCredentialConfigurations", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "HealthSettings",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false),
                    Enabled = table.Column<bool>(type: "bit", nullable: false),
                    Interval = table.Column<TimeSpan>(type: "time", nullable: true),
                    WarningActions = table.Column<int>(type: "int", nullable: false),
                    LastWarningNotify = table.Column<DateTime>(type: "datetime2", nullable: true),
                    WarningFrequency = table.Column<int>(type: "int", nullable: false),
                    WarningValue = table.Column<int>(type: "int", nullable: false),
                    CriticalActions = table.Column<int>(type: "int", nullable: false),
                    LastCritcalNotify = table.Column<DateTime>(type: "datetime2", nullable: true),
                    CriticalFrequency = table.Column<int>(type: "int", nullable: false),
                    CriticalValue = table.Column<int>(type: "int", nullable: false),
                    Settings = table.Column<string>(type: "nvarchar(max)", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_HealthSettings", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "HolidayTemplates",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Name = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Template = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Global = table.Column<bool>(type: "bit", nullable: false),
                    AdministratorId = table.Column<int>(type: "int", nullable: true),
                    DeletedOn = table.Column<DateTime>(type: "datetime2", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_HolidayTemplates", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "LocksetIntegrationJobItems",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    LocksetJobId = table.Column<int>(type: "int", nullable: false),
                    LocksetExternalId = table.Column<string>(type: "nvarchar(128)", maxLength: 128, nullable: false),
                    RecordType = table.Column<string>(type: "nvarchar(32)", maxLength: 32, nullable: false),
                    RecordId = table.Column<string>(type: "nvarchar(128)", maxLength: 128, nullable: true),
                    Operation = table.Column<string>(type: "nvarchar(32)", maxLength: 32, nullable: false),
                    SyncMode = table.Column<string>(type: "nvarchar(32)", maxLength: 32, nullable: true),
                    Status = table.Column<string>(type: "nvarchar(32)", maxLength: 32, nullable: false),
                    RetryCount = table.Column<int>(type: "int", nullable: false),
                    ErrorDetail = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ProcessedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                    ConfirmedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                    ExpiresAt = table.Column<DateTime>(type: "datetime2", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_LocksetIntegrationJobItems", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "LocksetIntegrationJobs",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    IntegrationConfigId = table.Column<int>(type: "int", nullable: false),
                    GatewayExternalId = table.Column<string>(type: "nvarchar(128)", maxLength: 128, nullable: true),
                    LocksetExternalId = table.Column<string>(type: "nvarchar(128)", maxLength: 128, nullable: true),
                    Status = table.Column<string>(type: "nvarchar(32)", maxLength: 32, nullable: false),
                    TriggeredAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    StartedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                    FinishedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                    CreatedBy = table.Column<string>(type: "nvarchar(128)", maxLength: 128, nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_LocksetIntegrationJobs", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "LocksetIntegrationPendingConfigures",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    JobId = table.Column<int>(type: "int", nullable: false),
                    JobItemId = table.Column<int>(type: "int", nullable: false),
                    IntegrationConfigId = table.Column<int>(type: "int", nullable: false),
                    LocksetExternalId = table.Column<string>(type: "nvarchar(128)", maxLength: 128, nullable: false),
                    RecordType = table.Column<string>(type: "nvarchar(32)", maxLength: 32, nullable: false),
                    RecordId = table.Column<string>(type: "nvarchar(128)", maxLength: 128, nullable: false),
                    DataHash = table.Column<string>(type: "nvarchar(64)", maxLength: 64, nullable: false),
                    DataJson = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    ExternalId = table.Column<string>(type: "nvarchar(128)", maxLength: 128, nullable: true),
                    SentAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ExpiresAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    LastActivityAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                    LastPercentDone = table.Column<int>(type: "int", nullable: false),
                    ConfirmedAt = table.Column<DateTime>(type: "datetime2", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_LocksetIntegrationPendingConfigures", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "LocksetIntegrationSnapshots",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    LocksetExternalId = table.Column<string>(type: "nvarchar(128)", maxLength: 128, nullable: false),
                    RecordType = table.Column<string>(type: "nvarchar(32)", maxLength: 32, nullable: false),
                    RecordId = table.Column<string>(type: "nvarchar(128)", maxLength: 128, nullable: false),
                    ExternalId = table.Column<string>(type: "nvarchar(128)", maxLength: 128, nullable: true),
                    DataHash = table.Column<string>(type: "nvarchar(64)", maxLength: 64, nullable: false),
                    LastSyncedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "datetime2", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_LocksetIntegrationSnapshots", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "OdysseyDSRLink",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    SourceId = table.Column<int>(type: "int", nullable: false),
                    SourceType = table.Column<int>(type: "int", nullable: false),
                    PanelId = table.Column<int>(type: "int", nullable: false),
                    DSRDestId = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    CardId = table.Column<int>(type: "int", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_OdysseyDSRLink", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "PanelFeaturesView",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    PanelMacAddress = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    TamperSensorEnabled = table.Column<bool>(type: "bit", nullable: false),
                    EmergencyAlarmIndex = table.Column<int>(type: "int", nullable: true),
                    ExternalAlarmIndex = table.Column<int>(type: "int", nullable: true),
                    GlobalBuzzerIndex = table.Column<int>(type: "int", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PanelFeaturesView", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "PasswordResetRequests",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Username = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    RequestedByIP = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    RequestedOn = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ConfirmedByIP = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    ConfirmedOn = table.Column<DateTime>(type: "datetime2", nullable: true),
                    Salt = table.Column<int>(type: "int", nullable: false),
                    ConfirmationCode = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Attempts = table.Column<int>(type: "int", nullable: false),
                    IsValid = table.Column<bool>(type: "bit", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PasswordResetRequests", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "SchlageLockCredentials",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    CredentialString = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    StartTime = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    EndTime = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Role = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    HandicapOpener = table.Column<bool>(type: "bit", nullable: false),
                    LockSerialNumber = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    CredentialScheduleNumber = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    UserId = table.Column<int>(type: "int", nullable: false),
                    CardId = table.Column<int>(type: "int", nullable: false),
                    TimeZoneId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SchlageLockCredentials", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "Tags",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Name = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Category = table.Column<int>(type: "int", nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "datetime2", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Tags", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "TorneTraConfigs",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    UserId = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Secret = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    AccountId = table.Column<int>(type: "int", nullable: false),
                    SiteId = table.Column<int>(type: "int", nullable: false),
                    KeyDataIds = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    ScheduleIds = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    PrivilegeIds = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    SpaceIds = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    KeyHolderIds = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    LastUpdate = table.Column<DateTime>(type: "datetime2", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_TorneTraConfigs", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "UnknownAlarmServers",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    IpAddress = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    PublicKey = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Version = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    OutOfDate = table.Column<bool>(type: "bit", nullable: false),
                    ExistingId = table.Column<int>(type: "int", nullable: true),
                    CreatedOn = table.Column<DateTime>(type: "datetime2", nullable: false),
                    LastUpdated = table.Column<DateTime>(type: "datetime2", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_UnknownAlarmServers", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "UnknownRecordingServers",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    IpAddress = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    PublicKey = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Version = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    OutOfDate = table.Column<bool>(type: "bit", nullable: false),
                    CameraCount = table.Column<int>(type: "int", nullable: false),
                    ExistingId = table.Column<int>(type: "int", nullable: true),
                    CreatedOn = table.Column<DateTime>(type: "datetime2", nullable: false),
                    LastUpdated = table.Column<DateTime>(type: "datetime2", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_UnknownRecordingServers", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "VisitEnrollmentNodes",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Title = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Message = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Type = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_VisitEnrollmentNodes", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "EmailConfigurations",
                columns: table => new
                {
                    CustomerId = table.Column<int>(type: "int", nullable: false),
                    Name = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Username = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Password = table.Column<string>(type: "nvarchar(512)", maxLength: 512, nullable: true),
                    ReplyAddress = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    HostAddress = table.Column<string>(type: "nvarchar(255)", maxLength: 255, nullable: false),
                    HostPort = table.Column<int>(type: "int", nullable: false),
                    EnableSSL = table.Column<bool>(type: "bit", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_EmailConfigurations", x => x.CustomerId);
                    table.ForeignKey(
                        name: "FK_EmailConfigurations_Customers_CustomerId",
                        column: x => x.CustomerId,
                        principalTable: "Customers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "EmailTemplates",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Type = table.Column<int>(type: "int", nullable: false),
                    Name = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    FileName = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    CustomerId = table.Column<int>(type: "int", nullable: false),
                    CurrentSaveId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_EmailTemplates", x => x.Id);
                    table.ForeignKey(
                        name: "FK_EmailTemplates_Customers_CustomerId",
                        column: x => x.CustomerId,
                        principalTable: "Customers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "LDAPCredentialConfigurationItems",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    CredentialMethod = table.Column<int>(type: "int", nullable: false),
                    CredentialType = table.Column<int>(type: "int", nullable: false),
                    FixedSiteCode = table.Column<int>(type: "int", nullable: true),
                    SiteCodeField = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    CardField = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    PinField = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    CustomerId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_LDAPCredentialConfigurationItems", x => x.Id);
                    table.ForeignKey(
                        name: "FK_LDAPCredentialConfigurationItems_Customers_CustomerId",
                        column: x => x.CustomerId,
                        principalTable: "Customers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "LDAPDomainConfigurations",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    DomainFQDN = table.Column<string>(type: "nvarchar(255)", maxLength: 255, nullable: false),
                    ServerFQDN = table.Column<string>(type: "nvarchar(255)", maxLength: 255, nullable: true),
                    ForestFQDN = table.Column<string>(type: "nvarchar(255)", maxLength: 255, nullable: true),
                    GroupRootOU = table.Column<string>(type: "nvarchar(1024)", maxLength: 1024, nullable: true),
                    NetBiosName = table.Column<string>(type: "nvarchar(255)", maxLength: 255, nullable: true),
                    UpnSuffixes = table.Column<string>(type: "nvarchar(1024)", maxLength: 1024, nullable: true),
                    Enabled = table.Column<bool>(type: "bit", nullable: false),
                    IsPrimary = table.Column<bool>(type: "bit", nullable: false),
                    LastSync = table.Column<DateTime>(type: "datetime2", nullable: true),
                    CustomerId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_LDAPDomainConfigurations", x => x.Id);
                    table.ForeignKey(
                        name: "FK_LDAPDomainConfigurations_Customers_CustomerId",
                        column: x => x.CustomerId,
                        principalTable: "Customers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "Partitions",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Name = table.Column<string>(type: "nvarchar(60)", maxLength: 60, nullable: false),
                    Description = table.Column<string>(type: "nvarchar(255)", maxLength: 255, nullable: true),
                    CustomerId = table.Column<int>(type: "int", nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "datetime2", nullable: true),
                    EnableAutoUpdate = table.Column<bool>(type: "bit", nullable: false),
                    AutoUpdateTimer = table.Column<int>(type: "int", nullable: false),
                    CardExpiryTime = table.Column<int>(type: "int", nullable: true),
                    MaxTimeZones = table.Column<int>(type: "int", nullable: false),
                    MaxHolidayGroups = table.Column<int>(type: "int", nullable: false),
                    PendingChanges = table.Column<bool>(type: "bit", nullable: false),
                    MergeAPGConflicts = table.Column<bool>(type: "bit", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Partitions", x => x.Id);
                    table.ForeignKey(
                        name: "FK_Partitions_Customers_CustomerId",
                        column: x => x.CustomerId,
                        principalTable: "Customers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "SecurityGroups",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Name = table.Column<string>(type: "nvarchar(60)", maxLength: 60, nullable: false),
                    Description = table.Column<string>(type: "nvarchar(255)", maxLength: 255, nullable: true),
                    CreatedOn = table.Column<DateTime>(type: "datetime2", nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "datetime2", nullable: true),
                    InclusivePermissionAdd = table.Column<bool>(type: "bit", nullable: false),
                    CustomerId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SecurityGroups", x => x.Id);
                    table.ForeignKey(
                        name: "FK_SecurityGroups_Customers_CustomerId",
                        column: x => x.CustomerId,
                        principalTable: "Customers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "SecurityLevels",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Level = table.Column<int>(type: "int", nullable: false),
                    Disabled = table.Column<bool>(type: "bit", nullable: false),
                    TimeStamp = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true),
                    DoorState = table.Column<int>(type: "int", nullable: false),
                    CustomerId = table.Column<int>(type: "int", nullable: false),
                    Name = table.Column<string>(type: "nvarchar(32)", maxLength: 32, nullable: false),
                    Description = table.Column<string>(type: "nvarchar(255)", maxLength: 255, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SecurityLevels", x => x.Id);
                    table.ForeignKey(
                        name: "FK_SecurityLevels_Customers_CustomerId",
                        column: x => x.CustomerId,
                        principalTable: "Customers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "UserDescriptionFields",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Name = table.Column<string>(type: "nvarchar(60)", maxLength: 60, nullable: false),
                    FormatString = table.Column<string>(type: "nvarchar(128)", maxLength: 128, nullable: true),
                    Mandatory = table.Column<bool>(type: "bit", nullable: false),
                    Type = table.Column<int>(type: "int", nullable: false),
                    SortOrder = table.Column<int>(type: "int", nullable: false),
                    AppearsInMonitoring = table.Column<bool>(type: "bit", nullable: false),
                    AppearsInUsersPage = table.Column<bool>(type: "bit", nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "datetime2", nullable: true),
                    TimeStamp = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true),
                    MappedToLDAPField = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    CustomerId = table.Column<int>(type: "int", nullable: false),
                    PartitionId = table.Column<int>(type: "int", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_UserDescriptionFields", x => x.Id);
                    table.ForeignKey(
                        name: "FK_UserDescriptionFields_Customers_CustomerId",
                        column: x => x.CustomerId,
                        principalTable: "Customers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_UserDescriptionFields_Partitions_PartitionId",
                        column: x => x.PartitionId,
                        principalTable: "Partitions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "Administrators",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    AuthenticationMethod = table.Column<int>(type: "int", nullable: false),
                    FirstName = table.Column<string>(type: "nvarchar(64)", maxLength: 64, nullable: false),
                    LastName = table.Column<string>(type: "nvarchar(64)", maxLength: 64, nullable: false),
                    EmailAddress = table.Column<string>(type: "nvarchar(255)", maxLength: 255, nullable: false),
                    SystemAdmin = table.Column<bool>(type: "bit", nullable: false),
                    PlaySoundOnAlert = table.Column<bool>(type: "bit", nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "datetime2", nullable: true),
                    LastLoginTime = table.Column<DateTime>(type: "datetime2", nullable: true),
                    LoginAttempts = table.Column<int>(type: "int", nullable: true),
                    LastLoginAttempt = table.Column<DateTime>(type: "datetime2", nullable: true),
                    LastUpdated = table.Column<DateTime>(type: "datetime2", nullable: true),
                    ServiceAccountKey = table.Column<byte[]>(type: "varbinary(max)", nullable: true),
                    ServiceAccountVerifier = table.Column<byte[]>(type: "varbinary(max)", nullable: true),
                    ServiceAccountValidTo = table.Column<DateTime>(type: "datetime2", nullable: true),
                    IPWhitelist = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Language = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Timezone = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    DateTimeFormat = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    ShowAIOnDashboard = table.Column<bool>(type: "bit", nullable: false),
                    MilitaryTime = table.Column<bool>(type: "bit", nullable: false),
                    InviteExpiry = table.Column<DateTime>(type: "datetime2", nullable: true),
                    InviteKey = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    PasswordNeverExpires = table.Column<bool>(type: "bit", nullable: false),
                    InclusivePermissionAdd = table.Column<bool>(type: "bit", nullable: false),
                    PushToken = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    DefaultDashboardId = table.Column<int>(type: "int", nullable: true),
                    AuthenticatorId = table.Column<int>(type: "int", nullable: true),
                    CredentialsId = table.Column<int>(type: "int", nullable: true),
                    CustomerId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Administrators", x => x.Id);
                    table.ForeignKey(
                        name: "FK_Administrators_AdministratorAuthenticators_AuthenticatorId",
                        column: x => x.AuthenticatorId,
                        principalTable: "AdministratorAuthenticators",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_Administrators_Credentials_CredentialsId",
                        column: x => x.CredentialsId,
                        principalTable: "Credentials",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_Administrators_Customers_CustomerId",
                        column: x => x.CustomerId,
                        principalTable: "Customers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_Administrators_DashboardLayouts_DefaultDashboardId",
                        column: x => x.DefaultDashboardId,
                        principalTable: "DashboardLayouts",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "DashboardWidgets",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Name = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Type = table.Column<int>(type: "int", nullable: false),
                    X = table.Column<int>(type: "int", nullable: false),
                    Y = table.Column<int>(type: "int", nullable: false),
                    Width = table.Column<int>(type: "int", nullable: false),
                    Height = table.Column<int>(type: "int", nullable: false),
                    Config = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    LayoutId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_DashboardWidgets", x => x.Id);
                    table.ForeignKey(
                        name: "FK_DashboardWidgets_DashboardLayouts_LayoutId",
                        column: x => x.LayoutId,
                        principalTable: "DashboardLayouts",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "VisitEnrollmentFlowBranches",
                columns: table => new
                {
                    NodeId = table.Column<int>(type: "int", nullable: false),
                    NextNodeId = table.Column<int>(type: "int", nullable: false),
                    Flags = table.Column<string>(type: "nvarchar(max)", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_VisitEnrollmentFlowBranches", x => new { x.NodeId, x.NextNodeId });
                    table.ForeignKey(
                        name: "FK_VisitEnrollmentFlowBranches_VisitEnrollmentNodes_NextNodeId",
                        column: x => x.NextNodeId,
                        principalTable: "VisitEnrollmentNodes",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_VisitEnrollmentFlowBranches_VisitEnrollmentNodes_NodeId",
                        column: x => x.NodeId,
                        principalTable: "VisitEnrollmentNodes",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "VisitEnrollmentNodeFields",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Title = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Type = table.Column<int>(type: "int", nullable: false),
                    Required = table.Column<bool>(type: "bit", nullable: false),
                    NodeId = table.Column<int>(type: "int", nullable: true),
                    Options = table.Column<string>(type: "nvarchar(max)", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_VisitEnrollmentNodeFields", x => x.Id);
                    table.ForeignKey(
                        name: "FK_VisitEnrollmentNodeFields_VisitEnrollmentNodes_NodeId",
                        column: x => x.NodeId,
                        principalTable: "VisitEnrollmentNodes",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "Save",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Name = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Subject = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Body = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    EmailTemplateId = table.Column<int>(type: "int", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Save", x => x.Id);
                    table.ForeignKey(
                        name: "FK_Save_EmailTemplates_EmailTemplateId",
                        column: x => x.EmailTemplateId,
                        principalTable: "EmailTemplates",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "AceVariables",
                columns: table => new
                {
                    Key = table.Column<string>(type: "nvarchar(255)", maxLength: 255, nullable: false),
                    PartitionId = table.Column<int>(type: "int", nullable: false),
                    Value = table.Column<string>(type: "nvarchar(1024)", maxLength: 1024, nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AceVariables", x => new { x.Key, x.PartitionId });
                    table.ForeignKey(
                        name: "FK_AceVariables_Partitions_PartitionId",
                        column: x => x.PartitionId,
                        principalTable: "Partitions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "ActionPlans",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    PlanType = table.Column<int>(type: "int", nullable: false),
                    CreatedOn = table.Column<DateTime>(type: "datetime2", nullable: false),
                    Salt = table.Column<int>(type: "int", nullable: false),
                    Description = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Contents = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    HighSecurity = table.Column<bool>(type: "bit", nullable: false),
                    Name = table.Column<string>(type: "nvarchar(120)", maxLength: 120, nullable: false),
                    CustomerId = table.Column<int>(type: "int", nullable: false),
                    PartitionId = table.Column<int>(type: "int", nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "datetime2", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ActionPlans", x => x.Id);
                    table.ForeignKey(
                        name: "FK_ActionPlans_Customers_CustomerId",
                        column: x => x.CustomerId,
                        principalTable: "Customers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_ActionPlans_Partitions_PartitionId",
                        column: x => x.PartitionId,
                        principalTable: "Partitions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "BiometricIntegrators",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Name = table.Column<string>(type: "nvarchar(255)", maxLength: 255, nullable: false),
                    IntegratorType = table.Column<int>(type: "int", nullable: false),
                    TimeZone = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "datetime2", nullable: true),
                    Address = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Username = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Password = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    IntegratorFlags = table.Column<int>(type: "int", nullable: false),
                    UsbAgentAddress = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    PartitionId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_BiometricIntegrators", x => x.Id);
                    table.ForeignKey(
                        name: "FK_BiometricIntegrators_Partitions_PartitionId",
                        column: x => x.PartitionId,
                        principalTable: "Partitions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "CameraIntegrators",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Name = table.Column<string>(type: "nvarchar(255)", maxLength: 255, nullable: false),
                    IntegratorType = table.Column<int>(type: "int", nullable: false),
                    TimeZone = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "datetime2", nullable: true),
                    EnableSnapshotRefresh = table.Column<bool>(type: "bit", nullable: false),
                    SnapshotRefreshInterval = table.Column<int>(type: "int", nullable: false),
                    SnapshotUseNotification = table.Column<bool>(type: "bit", nullable: false),
                    PartitionId = table.Column<int>(type: "int", nullable: false),
                    Discriminator = table.Column<string>(type: "nvarchar(34)", maxLength: 34, nullable: false),
                    Secret = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    PublicKey = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Version = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    LastConnection = table.Column<DateTime>(type: "datetime2", nullable: true),
                    LastUpdated = table.Column<DateTime>(type: "datetime2", nullable: true),
                    LastLogin = table.Column<DateTime>(type: "datetime2", nullable: true),
                    LastConnectionIP = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    LastFailedLogin = table.Column<DateTime>(type: "datetime2", nullable: true),
                    DiscoveryMode = table.Column<int>(type: "int", nullable: true),
                    EnableServerTimeSync = table.Column<bool>(type: "bit", nullable: true),
                    TimeSyncInterval = table.Column<int>(type: "int", nullable: true),
                    Address = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Username = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Password = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    EnableGpuAcceleration = table.Column<bool>(type: "bit", nullable: true),
                    IntegratorFlags = table.Column<int>(type: "int", nullable: true),
                    PlaybackSync = table.Column<int>(type: "int", nullable: true),
                    HTTPSProxy = table.Column<bool>(type: "bit", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CameraIntegrators", x => x.Id);
                    table.ForeignKey(
                        name: "FK_CameraIntegrators_Partitions_PartitionId",
                        column: x => x.PartitionId,
                        principalTable: "Partitions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "DoorTimeZones",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Name = table.Column<string>(type: "nvarchar(60)", maxLength: 60, nullable: false),
                    Description = table.Column<string>(type: "nvarchar(255)", maxLength: 255, nullable: true),
                    TimeStamp = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true),
                    DeletedOn = table.Column<DateTime>(type: "datetime2", nullable: true),
                    PartitionId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_DoorTimeZones", x => x.Id);
                    table.ForeignKey(
                        name: "FK_DoorTimeZones_Partitions_PartitionId",
                        column: x => x.PartitionId,
                        principalTable: "Partitions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "FloorTimeZones",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Name = table.Column<string>(type: "nvarchar(60)", maxLength: 60, nullable: false),
                    Description = table.Column<string>(type: "nvarchar(255)", maxLength: 255, nullable: true),
                    TimeStamp = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true),
                    DeletedOn = table.Column<DateTime>(type: "datetime2", nullable: true),
                    PartitionId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_FloorTimeZones", x => x.Id);
                    table.ForeignKey(
                        name: "FK_FloorTimeZones_Partitions_PartitionId",
                        column: x => x.PartitionId,
                        principalTable: "Partitions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "HealthIssues",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    IssueId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    Type = table.Column<int>(type: "int", nullable: false),
                    Status = table.Column<int>(type: "int", nullable: false),
                    OccurredOn = table.Column<DateTime>(type: "datetime2", nullable: false),
                    Value = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    PartitionId = table.Column<int>(type: "int", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_HealthIssues", x => x.Id);
                    table.ForeignKey(
                        name: "FK_HealthIssues_Partitions_PartitionId",
                        column: x => x.PartitionId,
                        principalTable: "Partitions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "HolidayDoorGroupTimeZones",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Name = table.Column<string>(type: "nvarchar(60)", maxLength: 60, nullable: false),
                    Description = table.Column<string>(type: "nvarchar(255)", maxLength: 255, nullable: true),
                    CustomerIdentifier = table.Column<int>(type: "int", nullable: false),
                    TimeStamp = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true),
                    DeletedOn = table.Column<DateTime>(type: "datetime2", nullable: true),
                    PartitionId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_HolidayDoorGroupTimeZones", x => x.Id);
                    table.ForeignKey(
                        name: "FK_HolidayDoorGroupTimeZones_Partitions_PartitionId",
                        column: x => x.PartitionId,
                        principalTable: "Partitions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "HolidayFloorGroupTimeZones",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Name = table.Column<string>(type: "nvarchar(60)", maxLength: 60, nullable: false),
                    Description = table.Column<string>(type: "nvarchar(255)", maxLength: 255, nullable: true),
                    CustomerIdentifier = table.Column<int>(type: "int", nullable: false),
                    TimeStamp = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true),
                    DeletedOn = table.Column<DateTime>(type: "datetime2", nullable: true),
                    PartitionId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_HolidayFloorGroupTimeZones", x => x.Id);
                    table.ForeignKey(
                        name: "FK_HolidayFloorGroupTimeZones_Partitions_PartitionId",
                        column: x => x.PartitionId,
                        principalTable: "Partitions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "HolidayInputGroupTimeZones",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Name = table.Column<string>(type: "nvarchar(60)", maxLength: 60, nullable: false),
                    Description = table.Column<string>(type: "nvarchar(255)", maxLength: 255, nullable: true),
                    CustomerIdentifier = table.Column<int>(type: "int", nullable: false),
                    TimeStamp = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true),
                    DeletedOn = table.Column<DateTime>(type: "datetime2", nullable: true),
                    PartitionId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_HolidayInputGroupTimeZones", x => x.Id);
                    table.ForeignKey(
                        name: "FK_HolidayInputGroupTimeZones_Partitions_PartitionId",
                        column: x => x.PartitionId,
                        principalTable: "Partitions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "HolidayOutputGroupTimeZones",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Name = table.Column<string>(type: "nvarchar(60)", maxLength: 60, nullable: false),
                    Description = table.Column<string>(type: "nvarchar(255)", maxLength: 255, nullable: true),
                    CustomerIdentifier = table.Column<int>(type: "int", nullable: false),
                    TimeStamp = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true),
                    DeletedOn = table.Column<DateTime>(type: "datetime2", nullable: true),
                    PartitionId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_HolidayOutputGroupTimeZones", x => x.Id);
                    table.ForeignKey(
                        name: "FK_HolidayOutputGroupTimeZones_Partitions_PartitionId",
                        column: x => x.PartitionId,
                        principalTable: "Partitions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "Holidays",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    InitialDate = table.Column<DateTime>(type: "datetime2", nullable: false),
                    Name = table.Column<string>(type: "nvarchar(60)", maxLength: 60, nullable: false),
                    Description = table.Column<string>(type: "nvarchar(255)", maxLength: 255, nullable: true),
                    WillReoccur = table.Column<bool>(type: "bit", nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "datetime2", nullable: true),
                    PresetHolidayType = table.Column<int>(type: "int", nullable: true),
                    CustomerIdentifier = table.Column<int>(type: "int", nullable: false),
                    TimeStamp = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true),
                    PartitionId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Holidays", x => x.Id);
                    table.ForeignKey(
                        name: "FK_Holidays_Partitions_PartitionId",
                        column: x => x.PartitionId,
                        principalTable: "Partitions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "HolidayUserGroupTimeZones",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Name = table.Column<string>(type: "nvarchar(60)", maxLength: 60, nullable: false),
                    Description = table.Column<string>(type: "nvarchar(255)", maxLength: 255, nullable: true),
                    CustomerIdentifier = table.Column<int>(type: "int", nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "datetime2", nullable: true),
                    TimeStamp = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true),
                    PartitionId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_HolidayUserGroupTimeZones", x => x.Id);
                    table.ForeignKey(
                        name: "FK_HolidayUserGroupTimeZones_Partitions_PartitionId",
                        column: x => x.PartitionId,
                        principalTable: "Partitions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "InputTimeZones",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Name = table.Column<string>(type: "nvarchar(60)", maxLength: 60, nullable: false),
                    Description = table.Column<string>(type: "nvarchar(255)", maxLength: 255, nullable: true),
                    TimeStamp = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true),
                    DeletedOn = table.Column<DateTime>(type: "datetime2", nullable: true),
                    PartitionId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_InputTimeZones", x => x.Id);
                    table.ForeignKey(
                        name: "FK_InputTimeZones_Partitions_PartitionId",
                        column: x => x.PartitionId,
                        principalTable: "Partitions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "LiveCameraRules",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    PartitionId = table.Column<int>(type: "int", nullable: false),
                    AdministratorId = table.Column<int>(type: "int", nullable: true),
                    CustomerId = table.Column<int>(type: "int", nullable: false),
                    Type = table.Column<int>(type: "int", nullable: false),
                    Expression = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    NotificationTypes = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    DayOfWeek = table.Column<int>(type: "int", nullable: false),
                    StartTime = table.Column<DateTime>(type: "datetime2", nullable: true),
                    EndTime = table.Column<DateTime>(type: "datetime2", nullable: true),
                    Offset = table.Column<int>(type: "int", nullable: false),
                    PreBuffer = table.Column<int>(type: "int", nullable: false),
                    PostBuffer = table.Column<int>(type: "int", nullable: false),
                    Color = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Icon = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    UseSecondaryProfile = table.Column<bool>(type: "bit", nullable: false),
                    RetentionPeriod = table.Column<int>(type: "int", nullable: true),
                    AllowedDrift = table.Column<int>(type: "int", nullable: true),
                    AnalyticsEngineId = table.Column<int>(type: "int", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_LiveCameraRules", x => x.Id);
                    table.ForeignKey(
                        name: "FK_LiveCameraRules_Partitions_PartitionId",
                        column: x => x.PartitionId,
                        principalTable: "Partitions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "NotificationRules",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    OwnerId = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    DestinationId = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    DestinationSinkId = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Context = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    StartTime = table.Column<DateTime>(type: "datetime2", nullable: true),
                    EndTime = table.Column<DateTime>(type: "datetime2", nullable: true),
                    RetentionPeriod = table.Column<int>(type: "int", nullable: true),
                    DayOfWeek = table.Column<int>(type: "int", nullable: false),
                    Accept = table.Column<bool>(type: "bit", nullable: false),
                    Priority = table.Column<int>(type: "int", nullable: false),
                    Expression = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    SetRequiresAck = table.Column<bool>(type: "bit", nullable: false),
                    NotificationTypes = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    CustomerId = table.Column<int>(type: "int", nullable: false),
                    PartitionId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_NotificationRules", x => x.Id);
                    table.ForeignKey(
                        name: "FK_NotificationRules_Customers_CustomerId",
                        column: x => x.CustomerId,
                        principalTable: "Customers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_NotificationRules_Partitions_PartitionId",
                        column: x => x.PartitionId,
                        principalTable: "Partitions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "OutputTimeZones",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Name = table.Column<string>(type: "nvarchar(60)", maxLength: 60, nullable: false),
                    Description = table.Column<string>(type: "nvarchar(255)", maxLength: 255, nullable: true),
                    TimeStamp = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true),
                    DeletedOn = table.Column<DateTime>(type: "datetime2", nullable: true),
                    PartitionId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_OutputTimeZones", x => x.Id);
                    table.ForeignKey(
                        name: "FK_OutputTimeZones_Partitions_PartitionId",
                        column: x => x.PartitionId,
                        principalTable: "Partitions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "PhotoBadgeImages",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Name = table.Column<string>(type: "nvarchar(60)", maxLength: 60, nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "datetime2", nullable: true),
                    PartitionId = table.Column<int>(type: "int", nullable: false),
                    Src = table.Column<string>(type: "nvarchar(max)", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PhotoBadgeImages", x => x.Id);
                    table.ForeignKey(
                        name: "FK_PhotoBadgeImages_Partitions_PartitionId",
                        column: x => x.PartitionId,
                        principalTable: "Partitions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "PhotoBadgeTemplates",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Name = table.Column<string>(type: "nvarchar(60)", maxLength: 60, nullable: false),
                    Description = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "datetime2", nullable: true),
                    PartitionId = table.Column<int>(type: "int", nullable: false),
                    PartitionName = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    FrontOrBack = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    TemplateImage = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Hash = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Fill = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Portrait = table.Column<bool>(type: "bit", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PhotoBadgeTemplates", x => x.Id);
                    table.ForeignKey(
                        name: "FK_PhotoBadgeTemplates_Partitions_PartitionId",
                        column: x => x.PartitionId,
                        principalTable: "Partitions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "RecordingSchedules",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Name = table.Column<string>(type: "nvarchar(60)", maxLength: 60, nullable: false),
                    Description = table.Column<string>(type: "nvarchar(255)", maxLength: 255, nullable: true),
                    CreatedOn = table.Column<DateTime>(type: "datetime2", nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "datetime2", nullable: true),
                    LastUpdated = table.Column<DateTime>(type: "datetime2", nullable: false),
                    PartitionId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_RecordingSchedules", x => x.Id);
                    table.ForeignKey(
                        name: "FK_RecordingSchedules_Partitions_PartitionId",
                        column: x => x.PartitionId,
                        principalTable: "Partitions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "Rooms",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Name = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Description = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    DeletedOn = table.Column<DateTime>(type: "datetime2", nullable: true),
                    PartitionId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Rooms", x => x.Id);
                    table.ForeignKey(
                        name: "FK_Rooms_Partitions_PartitionId",
                        column: x => x.PartitionId,
                        principalTable: "Partitions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "RuleGroups",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Name = table.Column<string>(type: "nvarchar(60)", maxLength: 60, nullable: false),
                    Description = table.Column<string>(type: "nvarchar(255)", maxLength: 255, nullable: true),
                    DeletedOn = table.Column<DateTime>(type: "datetime2", nullable: true),
                    PartitionId = table.Column<int>(type: "int", nullable: false),
                    CustomerId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_RuleGroups", x => x.Id);
                    table.ForeignKey(
                        name: "FK_RuleGroups_Customers_CustomerId",
                        column: x => x.CustomerId,
                        principalTable: "Customers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_RuleGroups_Partitions_PartitionId",
                        column: x => x.PartitionId,
                        principalTable: "Partitions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "Sites",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Name = table.Column<string>(type: "nvarchar(64)", maxLength: 64, nullable: false),
                    Description = table.Column<string>(type: "nvarchar(255)", maxLength: 255, nullable: true),
                    Priority = table.Column<int>(type: "int", nullable: false),
                    TimeStamp = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true),
                    DeletedOn = table.Column<DateTime>(type: "datetime2", nullable: true),
                    TimeZone = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    OSDPEncryptionCode = table.Column<byte>(type: "tinyint", nullable: false),
                    CustomerId = table.Column<int>(type: "int", nullable: false),
                    PartitionId = table.Column<int>(type: "int", nullable: false),
                    EnableAPBTimeOut = table.Column<bool>(type: "bit", nullable: false),
                    APBTimeOut = table.Column<int>(type: "int", nullable: true),
                    EnableAPB = table.Column<bool>(type: "bit", nullable: false),
                    APBReportUserLocation = table.Column<bool>(type: "bit", nullable: false),
                    APBIgnoreDoorContact = table.Column<bool>(type: "bit", nullable: false),
                    APBSoft = table.Column<bool>(type: "bit", nullable: false),
                    APBExcludeSecurity = table.Column<bool>(type: "bit", nullable: false),
                    APBExcludeSupervisor = table.Column<bool>(type: "bit", nullable: false),
                    ResetAPBDaily = table.Column<bool>(type: "bit", nullable: false),
                    ResetAPBOnHour = table.Column<int>(type: "int", nullable: false),
                    CardFormat26Bit = table.Column<int>(type: "int", nullable: false),
                    CardFormat32Bit = table.Column<int>(type: "int", nullable: false),
                    CardFormat33Bit = table.Column<int>(type: "int", nullable: false),
                    CardFormat34Bit = table.Column<int>(type: "int", nullable: false),
                    CardFormat35Bit = table.Column<int>(type: "int", nullable: false),
                    CardFormat36Bit = table.Column<int>(type: "int", nullable: false),
                    CardFormat37Bit = table.Column<int>(type: "int", nullable: false),
                    CardFormat39Bit = table.Column<int>(type: "int", nullable: false),
                    CardFormat56Bit = table.Column<int>(type: "int", nullable: false),
                    CardFormat75Bit = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Sites", x => x.Id);
                    table.ForeignKey(
                        name: "FK_Sites_Customers_CustomerId",
                        column: x => x.CustomerId,
                        principalTable: "Customers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_Sites_Partitions_PartitionId",
                        column: x => x.PartitionId,
                        principalTable: "Partitions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "StoredNotifications",
                columns: table => new
                {
                    Id = table.Column<long>(type: "bigint", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    UtcTime = table.Column<DateTime>(type: "datetime2", nullable: false),
                    LocalTime = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ExpiresOn = table.Column<DateTime>(type: "datetime2", nullable: true),
                    StoredOn = table.Column<DateTime>(type: "datetime2", nullable: false),
                    RequiresAck = table.Column<bool>(type: "bit", nullable: false),
                    StateType = table.Column<string>(type: "nvarchar(450)", nullable: false),
                    StateVal = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: false),
                    UtcDate = table.Column<DateTime>(type: "datetime2", nullable: false),
                    UniqueId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    CustomerId = table.Column<int>(type: "int", nullable: false),
                    PartitionId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_StoredNotifications", x => x.Id);
                    table.ForeignKey(
                        name: "FK_StoredNotifications_Customers_CustomerId",
                        column: x => x.CustomerId,
                        principalTable: "Customers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_StoredNotifications_Partitions_PartitionId",
                        column: x => x.PartitionId,
                        principalTable: "Partitions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "UserTimeZones",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Name = table.Column<string>(type: "nvarchar(60)", maxLength: 60, nullable: false),
                    Description = table.Column<string>(type: "nvarchar(255)", maxLength: 255, nullable: true),
                    CustomerIdentifier = table.Column<int>(type: "int", nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "datetime2", nullable: true),
                    TimeStamp = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true),
                    PartitionId = table.Column<int>(type: "int", nullable: false),
                    LastUpdated = table.Column<DateTime>(type: "datetime2", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_UserTimeZones", x => x.Id);
                    table.ForeignKey(
                        name: "FK_UserTimeZones_Partitions_PartitionId",
                        column: x => x.PartitionId,
                        principalTable: "Partitions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "VisitEnrollmentFlows",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Title = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    HeadId = table.Column<int>(type: "int", nullable: true),
                    PartitionId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_VisitEnrollmentFlows", x => x.Id);
                    table.ForeignKey(
                        name: "FK_VisitEnrollmentFlows_Partitions_PartitionId",
                        column: x => x.PartitionId,
                        principalTable: "Partitions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_VisitEnrollmentFlows_VisitEnrollmentNodes_HeadId",
                        column: x => x.HeadId,
                        principalTable: "VisitEnrollmentNodes",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "DashboardSecurityGroupAssignment",
                columns: table => new
                {
                    DashboardId = table.Column<int>(type: "int", nullable: false),
                    SecurityGroupId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_DashboardSecurityGroupAssignment", x => new { x.DashboardId, x.SecurityGroupId });
                    table.ForeignKey(
                        name: "FK_DashboardSecurityGroupAssignment_DashboardLayouts_DashboardId",
                        column: x => x.DashboardId,
                        principalTable: "DashboardLayouts",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_DashboardSecurityGroupAssignment_SecurityGroups_SecurityGroupId",
                        column: x => x.SecurityGroupId,
                        principalTable: "SecurityGroups",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "UserDescriptionFieldOptions",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    DescriptionFieldId = table.Column<int>(type: "int", nullable: false),
                    Name = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_UserDescriptionFieldOptions", x => x.Id);
                    table.ForeignKey(
                        name: "FK_UserDescriptionFieldOptions_UserDescriptionFields_DescriptionFieldId",
                        column: x => x.DescriptionFieldId,
                        principalTable: "UserDescriptionFields",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "AdministrativeActivity",
                columns: table => new
                {
                    Id = table.Column<long>(type: "bigint", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    ChangedOn = table.Column<DateTime>(type: "datetime2", nullable: false),
                    IpAddress = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    TargetType = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    TargetId = table.Column<int>(type: "int", nullable: false),
                    TargetName = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    ChildType = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    ChildId = table.Column<int>(type: "int", nullable: true),
                    ChildName = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    ActivityType = table.Column<int>(type: "int", nullable: false),
                    ActivityParams = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Source = table.Column<int>(type: "int", nullable: true),
                    Changes = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    ParentId = table.Column<long>(type: "bigint", nullable: true),
                    CustomerId = table.Column<int>(type: "int", nullable: false),
                    PartitionId = table.Column<int>(type: "int", nullable: true),
                    AdministratorId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AdministrativeActivity", x => x.Id);
                    table.ForeignKey(
                        name: "FK_AdministrativeActivity_AdministrativeActivity_ParentId",
                        column: x => x.ParentId,
                        principalTable: "AdministrativeActivity",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_AdministrativeActivity_Administrators_AdministratorId",
                        column: x => x.AdministratorId,
                        principalTable: "Administrators",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_AdministrativeActivity_Customers_CustomerId",
                        column: x => x.CustomerId,
                        principalTable: "Customers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_AdministrativeActivity_Partitions_PartitionId",
                        column: x => x.PartitionId,
                        principalTable: "Partitions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "AdministratorPartitionPrivileges",
                columns: table => new
                {
                    PartitionId = table.Column<int>(type: "int", nullable: false),
                    AdministratorId = table.Column<int>(type: "int", nullable: false),
                    Permission = table.Column<string>(type: "nvarchar(450)", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AdministratorPartitionPrivileges", x => new { x.PartitionId, x.AdministratorId, x.Permission });
                    table.ForeignKey(
                        name: "FK_AdministratorPartitionPrivileges_Administrators_AdministratorId",
                        column: x => x.AdministratorId,
                        principalTable: "Administrators",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_AdministratorPartitionPrivileges_Partitions_PartitionId",
                        column: x => x.PartitionId,
                        principalTable: "Partitions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "AdministratorPushSubscriptions",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Disabled = table.Column<bool>(type: "bit", nullable: false),
                    Device = table.Column<string>(type: "nvarchar(100)", maxLength: 100, nullable: true),
                    CreatedOn = table.Column<DateTime>(type: "datetime2", nullable: false),
                    Endpoint = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    PublicKey = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Auth = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    AdministratorId = table.Column<int>(type: "int", nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "datetime2", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AdministratorPushSubscriptions", x => x.Id);
                    table.ForeignKey(
                        name: "FK_AdministratorPushSubscriptions_Administrators_AdministratorId",
                        column: x => x.AdministratorId,
                        principalTable: "Administrators",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "CameraMatrixTemplates",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Template = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Global = table.Column<bool>(type: "bit", nullable: false),
                    Name = table.Column<string>(type: "nvarchar(60)", maxLength: 60, nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "datetime2", nullable: true),
                    AdministratorId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CameraMatrixTemplates", x => x.Id);
                    table.ForeignKey(
                        name: "FK_CameraMatrixTemplates_Administrators_AdministratorId",
                        column: x => x.AdministratorId,
                        principalTable: "Administrators",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "DashboardAdminAssignment",
                columns: table => new
                {
                    DashboardId = table.Column<int>(type: "int", nullable: false),
                    AdministratorId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_DashboardAdminAssignment", x => new { x.DashboardId, x.AdministratorId });
                    table.ForeignKey(
                        name: "FK_DashboardAdminAssignment_Administrators_AdministratorId",
                        column: x => x.AdministratorId,
                        principalTable: "Administrators",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_DashboardAdminAssignment_DashboardLayouts_DashboardId",
                        column: x => x.DashboardId,
                        principalTable: "DashboardLayouts",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "NotificationStyles",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    StartTime = table.Column<DateTime>(type: "datetime2", nullable: true),
                    EndTime = table.Column<DateTime>(type: "datetime2", nullable: true),
                    DayOfWeek = table.Column<int>(type: "int", nullable: false),
                    NotificationTypes = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Expression = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Color = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Image = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Sound = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    IsBackgroundColor = table.Column<bool>(type: "bit", nullable: false),
                    CustomerId = table.Column<int>(type: "int", nullable: false),
                    AdministratorId = table.Column<int>(type: "int", nullable: true),
                    PartitionId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_NotificationStyles", x => x.Id);
                    table.ForeignKey(
                        name: "FK_NotificationStyles_Administrators_AdministratorId",
                        column: x => x.AdministratorId,
                        principalTable: "Administrators",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_NotificationStyles_Customers_CustomerId",
                        column: x => x.CustomerId,
                        principalTable: "Customers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_NotificationStyles_Partitions_PartitionId",
                        column: x => x.PartitionId,
                        principalTable: "Partitions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "OTRTemplates",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Template = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Global = table.Column<bool>(type: "bit", nullable: false),
                    OTRType = table.Column<int>(type: "int", nullable: false),
                    Name = table.Column<string>(type: "nvarchar(60)", maxLength: 60, nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "datetime2", nullable: true),
                    AdministratorId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_OTRTemplates", x => x.Id);
                    table.ForeignKey(
                        name: "FK_OTRTemplates_Administrators_AdministratorId",
                        column: x => x.AdministratorId,
                        principalTable: "Administrators",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "Privileges",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Allow = table.Column<bool>(type: "bit", nullable: false),
                    PermissionId = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    AdministratorId = table.Column<int>(type: "int", nullable: true),
                    SecurityGroupId = table.Column<int>(type: "int", nullable: true),
                    PartitionId = table.Column<int>(type: "int", nullable: true),
                    ActorType = table.Column<int>(type: "int", nullable: true),
                    ActorId = table.Column<int>(type: "int", nullable: true),
                    Priority = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Privileges", x => x.Id);
                    table.ForeignKey(
                        name: "FK_Privileges_Administrators_AdministratorId",
                        column: x => x.AdministratorId,
                        principalTable: "Administrators",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_Privileges_Partitions_PartitionId",
                        column: x => x.PartitionId,
                        principalTable: "Partitions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_Privileges_SecurityGroups_SecurityGroupId",
                        column: x => x.SecurityGroupId,
                        principalTable: "SecurityGroups",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "PrivilegeTemplates",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Template = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    AdministratorId = table.Column<int>(type: "int", nullable: false),
                    Name = table.Column<string>(type: "nvarchar(60)", maxLength: 60, nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "datetime2", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PrivilegeTemplates", x => x.Id);
                    table.ForeignKey(
                        name: "FK_PrivilegeTemplates_Administrators_AdministratorId",
                        column: x => x.AdministratorId,
                        principalTable: "Administrators",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "ReportEmailSettings",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Name = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Config = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Disable = table.Column<bool>(type: "bit", nullable: false),
                    TenantId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    AdministratorId = table.Column<int>(type: "int", nullable: false),
                    AttachementType = table.Column<int>(type: "int", nullable: false),
                    ReportTime = table.Column<int>(type: "int", nullable: false),
                    LastEmailSent = table.Column<DateTime>(type: "datetime2", nullable: true),
                    NextDate = table.Column<DateTime>(type: "datetime2", nullable: false),
                    Frequency = table.Column<int>(type: "int", nullable: false),
                    Type = table.Column<int>(type: "int", nullable: false),
                    ReportLength = table.Column<int>(type: "int", nullable: false),
                    MonthDay = table.Column<int>(type: "int", nullable: true),
                    InclusiveCustomDates = table.Column<bool>(type: "bit", nullable: true),
                    OrderBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Timezone = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    IncludeDeleted = table.Column<bool>(type: "bit", nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "datetime2", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ReportEmailSettings", x => x.Id);
                    table.ForeignKey(
                        name: "FK_ReportEmailSettings_Administrators_AdministratorId",
                        column: x => x.AdministratorId,
                        principalTable: "Administrators",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "ReportTemplateSettings",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Name = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    ReportType = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Settings = table.Column<string>(type: "nvarchar(max)", maxLength: 12000, nullable: true),
                    AdministratorId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ReportTemplateSettings", x => x.Id);
                    table.ForeignKey(
                        name: "FK_ReportTemplateSettings_Administrators_AdministratorId",
                        column: x => x.AdministratorId,
                        principalTable: "Administrators",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "SecurityGroupAdministrator",
                columns: table => new
                {
                    AdministratorId = table.Column<int>(type: "int", nullable: false),
                    SecurityGroupId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SecurityGroupAdministrator", x => new { x.AdministratorId, x.SecurityGroupId });
                    table.ForeignKey(
                        name: "FK_SecurityGroupAdministrator_Administrators_AdministratorId",
                        column: x => x.AdministratorId,
                        principalTable: "Administrators",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_SecurityGroupAdministrator_SecurityGroups_SecurityGroupId",
                        column: x => x.SecurityGroupId,
                        principalTable: "SecurityGroups",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "ServiceAccountRequests",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Status = table.Column<int>(type: "int", nullable: false),
                    Name = table.Column<string>(type: "nvarchar(255)", maxLength: 255, nullable: false),
                    Language = table.Column<string>(type: "nvarchar(5)", maxLength: 5, nullable: false),
                    IPAddress = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    CallbackURL = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    RequestedSysAdmin = table.Column<bool>(type: "bit", nullable: false),
                    RequestedPermissionsCSV = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    RequestedOn = table.Column<DateTime>(type: "datetime2", nullable: false),
                    UpdatedOn = table.Column<DateTime>(type: "datetime2", nullable: false),
                    AdministratorId = table.Column<int>(type: "int", nullable: true),
                    CustomerId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ServiceAccountRequests", x => x.Id);
                    table.ForeignKey(
                        name: "FK_ServiceAccountRequests_Administrators_AdministratorId",
                        column: x => x.AdministratorId,
                        principalTable: "Administrators",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_ServiceAccountRequests_Customers_CustomerId",
                        column: x => x.CustomerId,
                        principalTable: "Customers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "Users",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    FirstName = table.Column<string>(type: "nvarchar(60)", maxLength: 60, nullable: false),
                    LastName = table.Column<string>(type: "nvarchar(60)", maxLength: 60, nullable: false),
                    Email = table.Column<string>(type: "nvarchar(60)", maxLength: 60, nullable: true),
                    PathToProfilePicture = table.Column<string>(type: "nvarchar(1024)", maxLength: 1024, nullable: true),
                    PathToProfilePictureThumbnail = table.Column<string>(type: "nvarchar(1024)", maxLength: 1024, nullable: true),
                    StartedOn = table.Column<DateTime>(type: "datetime2", nullable: true),
                    ExpiresOn = table.Column<DateTime>(type: "datetime2", nullable: true),
                    IsMaster = table.Column<bool>(type: "bit", nullable: false),
                    IsSupervisor = table.Column<bool>(type: "bit", nullable: false),
                    IsSecurity = table.Column<bool>(type: "bit", nullable: false),
                    FirstCardInEnabled = table.Column<bool>(type: "bit", nullable: false),
                    HandicapOpener = table.Column<bool>(type: "bit", nullable: false),
                    CanTripleSwipe = table.Column<bool>(type: "bit", nullable: false),
                    CanDisengageEmergencyAlarm = table.Column<bool>(type: "bit", nullable: false),
                    PreventRemoteUnlock = table.Column<bool>(type: "bit", nullable: false),
                    PrivacyOverride = table.Column<bool>(type: "bit", nullable: false),
                    AllowBackgroundBLE = table.Column<bool>(type: "bit", nullable: false),
                    SecurityLevelId = table.Column<int>(type: "int", nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "datetime2", nullable: true),
                    TimeStamp = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true),
                    Disabled = table.Column<bool>(type: "bit", nullable: false),
                    UserSource = table.Column<int>(type: "int", nullable: false),
                    LDAPId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    LastSync = table.Column<DateTime>(type: "datetime2", nullable: true),
                    LDAPPath = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    AlternateId1 = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    AlternateId2 = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Notes = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    PhoneNumber = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    SendDisabled = table.Column<bool>(type: "bit", nullable: false),
                    IsTemporary = table.Column<bool>(type: "bit", nullable: false),
                    EntraId = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    EntraPhotoEtag = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: true),
                    CreatedBy = table.Column<int>(type: "int", nullable: true),
                    CreatedOn = table.Column<DateTime>(type: "datetime2", nullable: true),
                    UpdatedBy = table.Column<int>(type: "int", nullable: true),
                    UpdatedOn = table.Column<DateTime>(type: "datetime2", nullable: true),
                    CustomerId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Users", x => x.Id);
                    table.ForeignKey(
                        name: "FK_Users_Administrators_CreatedBy",
                        column: x => x.CreatedBy,
                        principalTable: "Administrators",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_Users_Administrators_UpdatedBy",
                        column: x => x.UpdatedBy,
                        principalTable: "Administrators",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_Users_Customers_CustomerId",
                        column: x => x.CustomerId,
                        principalTable: "Customers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_Users_SecurityLevels_SecurityLevelId",
                        column: x => x.SecurityLevelId,
                        principalTable: "SecurityLevels",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "UserTemplates",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Template = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Global = table.Column<bool>(type: "bit", nullable: false),
                    Name = table.Column<string>(type: "nvarchar(60)", maxLength: 60, nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "datetime2", nullable: true),
                    AdministratorId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_UserTemplates", x => x.Id);
                    table.ForeignKey(
                        name: "FK_UserTemplates_Administrators_AdministratorId",
                        column: x => x.AdministratorId,
                        principalTable: "Administrators",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "BiometricDevices",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Name = table.Column<string>(type: "nvarchar(255)", maxLength: 255, nullable: false),
                    Description = table.Column<string>(type: "nvarchar(255)", maxLength: 255, nullable: false),
                    Manufacturer = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Model = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    SerialNumber = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    FirmwareVersion = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Enable = table.Column<bool>(type: "bit", nullable: false),
                    CreatedOn = table.Column<DateTime>(type: "datetime2", nullable: false),
                    LastUpdated = table.Column<DateTime>(type: "datetime2", nullable: true),
                    DeletedOn = table.Column<DateTime>(type: "datetime2", nullable: true),
                    BiometricDeviceType = table.Column<int>(type: "int", nullable: false),
                    DeviceId = table.Column<int>(type: "int", nullable: false),
                    SourceId = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    SourceAddr = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    ServerName = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    LastSyncId = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    SyncFailed = table.Column<bool>(type: "bit", nullable: false),
                    LastSynced = table.Column<DateTime>(type: "datetime2", nullable: true),
                    PartitionId = table.Column<int>(type: "int", nullable: false),
                    BiometricIntegratorId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_BiometricDevices", x => x.Id);
                    table.ForeignKey(
                        name: "FK_BiometricDevices_BiometricIntegrators_BiometricIntegratorId",
                        column: x => x.BiometricIntegratorId,
                        principalTable: "BiometricIntegrators",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_BiometricDevices_Partitions_PartitionId",
                        column: x => x.PartitionId,
                        principalTable: "Partitions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "CameraDiscoveryCredential",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Username = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Password = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    RecordingServerId = table.Column<int>(type: "int", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CameraDiscoveryCredential", x => x.Id);
                    table.ForeignKey(
                        name: "FK_CameraDiscoveryCredential_CameraIntegrators_RecordingServerId",
                        column: x => x.RecordingServerId,
                        principalTable: "CameraIntegrators",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "IntercomIntegrations",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Name = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    IntegrationType = table.Column<int>(type: "int", nullable: false),
                    Address = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Username = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Password = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    PrimarySIPId = table.Column<int>(type: "int", nullable: true),
                    CreatedOn = table.Column<DateTime>(type: "datetime2", nullable: false),
                    LastUpdated = table.Column<DateTime>(type: "datetime2", nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "datetime2", nullable: true),
                    RecordingServerId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_IntercomIntegrations", x => x.Id);
                    table.ForeignKey(
                        name: "FK_IntercomIntegrations_CameraIntegrators_RecordingServerId",
                        column: x => x.RecordingServerId,
                        principalTable: "CameraIntegrators",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "RecordingStorage",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Name = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Path = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Type = table.Column<int>(type: "int", nullable: false),
                    ReservedSpace = table.Column<long>(type: "bigint", nullable: false),
                    CreatedOn = table.Column<DateTime>(type: "datetime2", nullable: false),
                    LastUpdated = table.Column<DateTime>(type: "datetime2", nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "datetime2", nullable: true),
                    Disabled = table.Column<bool>(type: "bit", nullable: false),
                    MaxAge = table.Column<long>(type: "bigint", nullable: false),
                    RecordingServerId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_RecordingStorage", x => x.Id);
                    table.ForeignKey(
                        name: "FK_RecordingStorage_CameraIntegrators_RecordingServerId",
                        column: x => x.RecordingServerId,
                        principalTable: "CameraIntegrators",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "SIPService",
                columns: table => new
                {
                    RecordingServerId = table.Column<int>(type: "int", nullable: false),
                    LastUpdated = table.Column<DateTime>(type: "datetime2", nullable: false),
                    Enabled = table.Column<bool>(type: "bit", nullable: false),
                    ExternalAddress = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    BindHost = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    BindPort = table.Column<int>(type: "int", nullable: false),
                    Transport = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    RegisterExpiry = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SIPService", x => x.RecordingServerId);
                    table.ForeignKey(
                        name: "FK_SIPService_CameraIntegrators_RecordingServerId",
                        column: x => x.RecordingServerId,
                        principalTable: "CameraIntegrators",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "DoorTimeSpans",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    StartTime = table.Column<DateTime>(type: "datetime2", nullable: false),
                    StopTime = table.Column<DateTime>(type: "datetime2", nullable: false),
                    TimeSpanLength = table.Column<int>(type: "int", nullable: false),
                    TimeSpanState = table.Column<int>(type: "int", nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "datetime2", nullable: true),
                    DayOfWeek = table.Column<int>(type: "int", nullable: false),
                    TimeZoneId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_DoorTimeSpans", x => x.Id);
                    table.ForeignKey(
                        name: "FK_DoorTimeSpans_DoorTimeZones_TimeZoneId",
                        column: x => x.TimeZoneId,
                        principalTable: "DoorTimeZones",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "FloorTimeSpans",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    StartTime = table.Column<DateTime>(type: "datetime2", nullable: false),
                    StopTime = table.Column<DateTime>(type: "datetime2", nullable: false),
                    TimeSpanLength = table.Column<int>(type: "int", nullable: false),
                    TimeSpanState = table.Column<int>(type: "int", nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "datetime2", nullable: true),
                    DayOfWeek = table.Column<int>(type: "int", nullable: false),
                    TimeZoneId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_FloorTimeSpans", x => x.Id);
                    table.ForeignKey(
                        name: "FK_FloorTimeSpans_FloorTimeZones_TimeZoneId",
                        column: x => x.TimeZoneId,
                        principalTable: "FloorTimeZones",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "HolidayDoorGroups",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Name = table.Column<string>(type: "nvarchar(60)", maxLength: 60, nullable: false),
                    Description = table.Column<string>(type: "nvarchar(255)", maxLength: 255, nullable: true),
                    DeletedOn = table.Column<DateTime>(type: "datetime2", nullable: true),
                    TimeStamp = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true),
                    PartitionId = table.Column<int>(type: "int", nullable: false),
                    HolidayDoorGroupTimeZoneId = table.Column<int>(type: "int", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_HolidayDoorGroups", x => x.Id);
                    table.ForeignKey(
                        name: "FK_HolidayDoorGroups_HolidayDoorGroupTimeZones_HolidayDoorGroupTimeZoneId",
                        column: x => x.HolidayDoorGroupTimeZoneId,
                        principalTable: "HolidayDoorGroupTimeZones",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_HolidayDoorGroups_Partitions_PartitionId",
                        column: x => x.PartitionId,
                        principalTable: "Partitions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "HolidayDoorGroupTimeSpans",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    StartTime = table.Column<DateTime>(type: "datetime2", nullable: false),
                    StopTime = table.Column<DateTime>(type: "datetime2", nullable: false),
                    TimeSpanLength = table.Column<int>(type: "int", nullable: false),
                    TimeSpanState = table.Column<int>(type: "int", nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "datetime2", nullable: true),
                    TimeZoneId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_HolidayDoorGroupTimeSpans", x => x.Id);
                    table.ForeignKey(
                        name: "FK_HolidayDoorGroupTimeSpans_HolidayDoorGroupTimeZones_TimeZoneId",
                        column: x => x.TimeZoneId,
                        principalTable: "HolidayDoorGroupTimeZones",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "HolidayFloorGroups",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Name = table.Column<string>(type: "nvarchar(60)", maxLength: 60, nullable: false),
                    Description = table.Column<string>(type: "nvarchar(255)", maxLength: 255, nullable: true),
                    DeletedOn = table.Column<DateTime>(type: "datetime2", nullable: true),
                    TimeStamp = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true),
                    PartitionId = table.Column<int>(type: "int", nullable: false),
                    HolidayFloorGroupTimeZoneId = table.Column<int>(type: "int", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_HolidayFloorGroups", x => x.Id);
                    table.ForeignKey(
                        name: "FK_HolidayFloorGroups_HolidayFloorGroupTimeZones_HolidayFloorGroupTimeZoneId",
                        column: x => x.HolidayFloorGroupTimeZoneId,
                        principalTable: "HolidayFloorGroupTimeZones",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_HolidayFloorGroups_Partitions_PartitionId",
                        column: x => x.PartitionId,
                        principalTable: "Partitions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "HolidayFloorGroupTimeSpans",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    StartTime = table.Column<DateTime>(type: "datetime2", nullable: false),
                    StopTime = table.Column<DateTime>(type: "datetime2", nullable: false),
                    TimeSpanLength = table.Column<int>(type: "int", nullable: false),
                    TimeSpanState = table.Column<int>(type: "int", nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "datetime2", nullable: true),
                    TimeZoneId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_HolidayFloorGroupTimeSpans", x => x.Id);
                    table.ForeignKey(
                        name: "FK_HolidayFloorGroupTimeSpans_HolidayFloorGroupTimeZones_TimeZoneId",
                        column: x => x.TimeZoneId,
                        principalTable: "HolidayFloorGroupTimeZones",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "HolidayInputGroupTimeSpans",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    StartTime = table.Column<DateTime>(type: "datetime2", nullable: false),
                    StopTime = table.Column<DateTime>(type: "datetime2", nullable: false),
                    TimeSpanLength = table.Column<int>(type: "int", nullable: false),
                    TimeSpanState = table.Column<int>(type: "int", nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "datetime2", nullable: true),
                    TimeZoneId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_HolidayInputGroupTimeSpans", x => x.Id);
                    table.ForeignKey(
                        name: "FK_HolidayInputGroupTimeSpans_HolidayInputGroupTimeZones_TimeZoneId",
                        column: x => x.TimeZoneId,
                        principalTable: "HolidayInputGroupTimeZones",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "HolidayIOGroups",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Name = table.Column<string>(type: "nvarchar(60)", maxLength: 60, nullable: false),
                    Description = table.Column<string>(type: "nvarchar(255)", maxLength: 255, nullable: true),
                    DeletedOn = table.Column<DateTime>(type: "datetime2", nullable: true),
                    TimeStamp = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true),
                    PartitionId = table.Column<int>(type: "int", nullable: false),
                    HolidayInputGroupTimeZoneId = table.Column<int>(type: "int", nullable: true),
                    HolidayOutputGroupTimeZoneId = table.Column<int>(type: "int", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_HolidayIOGroups", x => x.Id);
                    table.ForeignKey(
                        name: "FK_HolidayIOGroups_HolidayInputGroupTimeZones_HolidayInputGroupTimeZoneId",
                        column: x => x.HolidayInputGroupTimeZoneId,
                        principalTable: "HolidayInputGroupTimeZones",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_HolidayIOGroups_HolidayOutputGroupTimeZones_HolidayOutputGroupTimeZoneId",
                        column: x => x.HolidayOutputGroupTimeZoneId,
                        principalTable: "HolidayOutputGroupTimeZones",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_HolidayIOGroups_Partitions_PartitionId",
                        column: x => x.PartitionId,
                        principalTable: "Partitions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "HolidayOutputGroupTimeSpans",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    StartTime = table.Column<DateTime>(type: "datetime2", nullable: false),
                    StopTime = table.Column<DateTime>(type: "datetime2", nullable: false),
                    TimeSpanLength = table.Column<int>(type: "int", nullable: false),
                    TimeSpanState = table.Column<int>(type: "int", nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "datetime2", nullable: true),
                    TimeZoneId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_HolidayOutputGroupTimeSpans", x => x.Id);
                    table.ForeignKey(
                        name: "FK_HolidayOutputGroupTimeSpans_HolidayOutputGroupTimeZones_TimeZoneId",
                        column: x => x.TimeZoneId,
                        principalTable: "HolidayOutputGroupTimeZones",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "HolidayUserGroups",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    CustomerIdentifier = table.Column<int>(type: "int", nullable: false),
                    Name = table.Column<string>(type: "nvarchar(60)", maxLength: 60, nullable: false),
                    Description = table.Column<string>(type: "nvarchar(255)", maxLength: 255, nullable: true),
                    DeletedOn = table.Column<DateTime>(type: "datetime2", nullable: true),
                    TimeStamp = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true),
                    PartitionId = table.Column<int>(type: "int", nullable: false),
                    HolidayUserGroupTimeZoneId = table.Column<int>(type: "int", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_HolidayUserGroups", x => x.Id);
                    table.ForeignKey(
                        name: "FK_HolidayUserGroups_HolidayUserGroupTimeZones_HolidayUserGroupTimeZoneId",
                        column: x => x.HolidayUserGroupTimeZoneId,
                        principalTable: "HolidayUserGroupTimeZones",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_HolidayUserGroups_Partitions_PartitionId",
                        column: x => x.PartitionId,
                        principalTable: "Partitions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "HolidayUserGroupTimeSpans",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    StartTime = table.Column<DateTime>(type: "datetime2", nullable: false),
                    StopTime = table.Column<DateTime>(type: "datetime2", nullable: false),
                    TimeSpanLength = table.Column<int>(type: "int", nullable: false),
                    TimeSpanState = table.Column<int>(type: "int", nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "datetime2", nullable: true),
                    TimeZoneId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_HolidayUserGroupTimeSpans", x => x.Id);
                    table.ForeignKey(
                        name: "FK_HolidayUserGroupTimeSpans_HolidayUserGroupTimeZones_TimeZoneId",
                        column: x => x.TimeZoneId,
                        principalTable: "HolidayUserGroupTimeZones",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "InputTimeSpans",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    StartTime = table.Column<DateTime>(type: "datetime2", nullable: false),
                    StopTime = table.Column<DateTime>(type: "datetime2", nullable: false),
                    TimeSpanLength = table.Column<int>(type: "int", nullable: false),
                    TimeSpanState = table.Column<int>(type: "int", nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "datetime2", nullable: true),
                    DayOfWeek = table.Column<int>(type: "int", nullable: false),
                    TimeZoneId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_InputTimeSpans", x => x.Id);
                    table.ForeignKey(
                        name: "FK_InputTimeSpans_InputTimeZones_TimeZoneId",
                        column: x => x.TimeZoneId,
                        principalTable: "InputTimeZones",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "OutputTimeSpans",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    StartTime = table.Column<DateTime>(type: "datetime2", nullable: false),
                    StopTime = table.Column<DateTime>(type: "datetime2", nullable: false),
                    TimeSpanLength = table.Column<int>(type: "int", nullable: false),
                    TimeSpanState = table.Column<int>(type: "int", nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "datetime2", nullable: true),
                    DayOfWeek = table.Column<int>(type: "int", nullable: false),
                    TimeZoneId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_OutputTimeSpans", x => x.Id);
                    table.ForeignKey(
                        name: "FK_OutputTimeSpans_OutputTimeZones_TimeZoneId",
                        column: x => x.TimeZoneId,
                        principalTable: "OutputTimeZones",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "PhotoBadgeTemplateImage",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    DeletedOn = table.Column<DateTime>(type: "datetime2", nullable: true),
                    PhotoBadgeTemplateId = table.Column<int>(type: "int", nullable: false),
                    Src = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    OffsetLeft = table.Column<double>(type: "float", nullable: false),
                    OffsetTop = table.Column<double>(type: "float", nullable: false),
                    ImgHeight = table.Column<int>(type: "int", nullable: false),
                    ImgWidth = table.Column<int>(type: "int", nullable: false),
                    CanvasHeight = table.Column<double>(type: "float", nullable: false),
                    CanvasWidth = table.Column<double>(type: "float", nullable: false),
                    Background = table.Column<bool>(type: "bit", nullable: false),
                    DynamicImage = table.Column<bool>(type: "bit", nullable: false),
                    Cover = table.Column<bool>(type: "bit", nullable: false),
                    Filter = table.Column<string>(type: "nvarchar(max)", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PhotoBadgeTemplateImage", x => x.Id);
                    table.ForeignKey(
                        name: "FK_PhotoBadgeTemplateImage_PhotoBadgeTemplates_PhotoBadgeTemplateId",
                        column: x => x.PhotoBadgeTemplateId,
                        principalTable: "PhotoBadgeTemplates",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "PhotoBadgeTemplateText",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    DeletedOn = table.Column<DateTime>(type: "datetime2", nullable: true),
                    Value = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    OffsetLeft = table.Column<double>(type: "float", nullable: false),
                    OffsetTop = table.Column<double>(type: "float", nullable: false),
                    FontSize = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    FontFamily = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    FontColor = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    TextDecoration = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    CanvasHeight = table.Column<double>(type: "float", nullable: false),
                    CanvasWidth = table.Column<double>(type: "float", nullable: false),
                    DynamicText = table.Column<bool>(type: "bit", nullable: false),
                    Class = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    PhotoBadgeTemplateId = table.Column<int>(type: "int", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PhotoBadgeTemplateText", x => x.Id);
                    table.ForeignKey(
                        name: "FK_PhotoBadgeTemplateText_PhotoBadgeTemplates_PhotoBadgeTemplateId",
                        column: x => x.PhotoBadgeTemplateId,
                        principalTable: "PhotoBadgeTemplates",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "RecordingTimeSpans",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    StartTime = table.Column<DateTime>(type: "datetime2", nullable: false),
                    StopTime = table.Column<DateTime>(type: "datetime2", nullable: false),
                    TimeSpanLength = table.Column<int>(type: "int", nullable: false),
                    TimeSpanState = table.Column<int>(type: "int", nullable: false),
                    DayOfWeek = table.Column<int>(type: "int", nullable: false),
                    ScheduleId = table.Column<int>(type: "int", nullable: true),
                    TimeZoneId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_RecordingTimeSpans", x => x.Id);
                    table.ForeignKey(
                        name: "FK_RecordingTimeSpans_RecordingSchedules_ScheduleId",
                        column: x => x.ScheduleId,
                        principalTable: "RecordingSchedules",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "Reservations",
                columns: table => new
                {
                    Date = table.Column<DateOnly>(type: "date", nullable: false),
                    RoomId = table.Column<int>(type: "int", nullable: false),
                    Version = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true),
                    _lower = table.Column<decimal>(type: "decimal(20,0)", nullable: false),
                    _upper = table.Column<decimal>(type: "decimal(20,0)", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Reservations", x => new { x.RoomId, x.Date });
                    table.ForeignKey(
                        name: "FK_Reservations_Rooms_RoomId",
                        column: x => x.RoomId,
                        principalTable: "Rooms",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "RuleGroupAdministrators",
                columns: table => new
                {
                    Administrator_Id = table.Column<int>(type: "int", nullable: false),
                    RuleGroup_Id = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_RuleGroupAdministrators", x => new { x.Administrator_Id, x.RuleGroup_Id });
                    table.ForeignKey(
                        name: "FK_RuleGroupAdministrators_Administrators_Administrator_Id",
                        column: x => x.Administrator_Id,
                        principalTable: "Administrators",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_RuleGroupAdministrators_RuleGroups_RuleGroup_Id",
                        column: x => x.RuleGroup_Id,
                        principalTable: "RuleGroups",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "AlarmPanels",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Name = table.Column<string>(type: "nvarchar(60)", maxLength: 60, nullable: false),
                    Type = table.Column<int>(type: "int", nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "datetime2", nullable: true),
                    SiteId = table.Column<int>(type: "int", nullable: false),
                    IntegrationId = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    AlarmServerId = table.Column<int>(type: "int", nullable: true),
                    Discriminator = table.Column<string>(type: "nvarchar(21)", maxLength: 21, nullable: false),
                    IntegrationAccessCode = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    InstallerCode = table.Column<string>(type: "nvarchar(6)", maxLength: 6, nullable: true),
                    MasterCode = table.Column<string>(type: "nvarchar(6)", maxLength: 6, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AlarmPanels", x => x.Id);
                    table.ForeignKey(
                        name: "FK_AlarmPanels_AlarmServers_AlarmServerId",
                        column: x => x.AlarmServerId,
                        principalTable: "AlarmServers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_AlarmPanels_Sites_SiteId",
                        column: x => x.SiteId,
                        principalTable: "Sites",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "Apartments",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Name = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Unit = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Floor = table.Column<int>(type: "int", nullable: false),
                    Config = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    CreatedOn = table.Column<DateTime>(type: "datetime2", nullable: false),
                    LastUpdated = table.Column<DateTime>(type: "datetime2", nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "datetime2", nullable: true),
                    SiteId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Apartments", x => x.Id);
                    table.ForeignKey(
                        name: "FK_Apartments_Sites_SiteId",
                        column: x => x.SiteId,
                        principalTable: "Sites",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "Areas",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Name = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Description = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    AreaNumber = table.Column<int>(type: "int", nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "datetime2", nullable: true),
                    SiteId = table.Column<int>(type: "int", nullable: false),
                    PartitionId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Areas", x => x.Id);
                    table.ForeignKey(
                        name: "FK_Areas_Partitions_PartitionId",
                        column: x => x.PartitionId,
                        principalTable: "Partitions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_Areas_Sites_SiteId",
                        column: x => x.SiteId,
                        principalTable: "Sites",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "LocksetIntegrationConfigs",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Name = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    CustomerId = table.Column<int>(type: "int", nullable: false),
                    SiteId = table.Column<int>(type: "int", nullable: false),
                    PartitionId = table.Column<int>(type: "int", nullable: false),
                    IntegrationKey = table.Column<string>(type: "nvarchar(64)", maxLength: 64, nullable: false),
                    IsEnabled = table.Column<bool>(type: "bit", nullable: false),
                    ConfigJson = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    ExternalSiteId = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "datetime2", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_LocksetIntegrationConfigs", x => x.Id);
                    table.ForeignKey(
                        name: "FK_LocksetIntegrationConfigs_Partitions_PartitionId",
                        column: x => x.PartitionId,
                        principalTable: "Partitions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_LocksetIntegrationConfigs_Sites_SiteId",
                        column: x => x.SiteId,
                        principalTable: "Sites",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "Maps",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Description = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Width = table.Column<int>(type: "int", nullable: false),
                    Height = table.Column<int>(type: "int", nullable: false),
                    Name = table.Column<string>(type: "nvarchar(100)", maxLength: 100, nullable: false),
                    TimeStamp = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true),
                    DeletedOn = table.Column<DateTime>(type: "datetime2", nullable: true),
                    PartitionId = table.Column<int>(type: "int", nullable: false),
                    SiteId = table.Column<int>(type: "int", nullable: true),
                    NorthMapId = table.Column<int>(type: "int", nullable: true),
                    EastMapId = table.Column<int>(type: "int", nullable: true),
                    SouthMapId = table.Column<int>(type: "int", nullable: true),
                    WestMapId = table.Column<int>(type: "int", nullable: true),
                    AboveMapId = table.Column<int>(type: "int", nullable: true),
                    BelowMapId = table.Column<int>(type: "int", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Maps", x => x.Id);
                    table.ForeignKey(
                        name: "FK_Maps_Maps_AboveMapId",
                        column: x => x.AboveMapId,
                        principalTable: "Maps",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_Maps_Maps_BelowMapId",
                        column: x => x.BelowMapId,
                        principalTable: "Maps",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_Maps_Maps_EastMapId",
                        column: x => x.EastMapId,
                        principalTable: "Maps",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_Maps_Maps_NorthMapId",
                        column: x => x.NorthMapId,
                        principalTable: "Maps",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_Maps_Maps_SouthMapId",
                        column: x => x.SouthMapId,
                        principalTable: "Maps",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_Maps_Maps_WestMapId",
                        column: x => x.WestMapId,
                        principalTable: "Maps",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_Maps_Partitions_PartitionId",
                        column: x => x.PartitionId,
                        principalTable: "Partitions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_Maps_Sites_SiteId",
                        column: x => x.SiteId,
                        principalTable: "Sites",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "SchlageEngageSites",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Name = table.Column<string>(type: "nvarchar(60)", maxLength: 60, nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "datetime2", nullable: true),
                    PartitionId = table.Column<int>(type: "int", nullable: false),
                    SiteId = table.Column<int>(type: "int", nullable: false),
                    SiteKey = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Base64SiteKey = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    SerialNumber = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Email = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Password = table.Column<string>(type: "nvarchar(max)", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SchlageEngageSites", x => x.Id);
                    table.ForeignKey(
                        name: "FK_SchlageEngageSites_Partitions_PartitionId",
                        column: x => x.PartitionId,
                        principalTable: "Partitions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_SchlageEngageSites_Sites_SiteId",
                        column: x => x.SiteId,
                        principalTable: "Sites",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "ActionPlanNotifications",
                columns: table => new
                {
                    NotificationId = table.Column<long>(type: "bigint", nullable: false),
                    ActionPlanId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ActionPlanNotifications", x => x.NotificationId);
                    table.ForeignKey(
                        name: "FK_ActionPlanNotifications_ActionPlans_ActionPlanId",
                        column: x => x.ActionPlanId,
                        principalTable: "ActionPlans",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_ActionPlanNotifications_StoredNotifications_NotificationId",
                        column: x => x.NotificationId,
                        principalTable: "StoredNotifications",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "AdministratorNotification",
                columns: table => new
                {
                    NotificationId = table.Column<long>(type: "bigint", nullable: false),
                    AdministratorId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AdministratorNotification", x => x.NotificationId);
                    table.ForeignKey(
                        name: "FK_AdministratorNotification_Administrators_AdministratorId",
                        column: x => x.AdministratorId,
                        principalTable: "Administrators",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_AdministratorNotification_StoredNotifications_NotificationId",
                        column: x => x.NotificationId,
                        principalTable: "StoredNotifications",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "AlarmServerNotification",
                columns: table => new
                {
                    NotificationId = table.Column<long>(type: "bigint", nullable: false),
                    AlarmServerId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AlarmServerNotification", x => x.NotificationId);
                    table.ForeignKey(
                        name: "FK_AlarmServerNotification_AlarmServers_AlarmServerId",
                        column: x => x.AlarmServerId,
                        principalTable: "AlarmServers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_AlarmServerNotification_StoredNotifications_NotificationId",
                        column: x => x.NotificationId,
                        principalTable: "StoredNotifications",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "CameraIntegratorNotification",
                columns: table => new
                {
                    NotificationId = table.Column<long>(type: "bigint", nullable: false),
                    CameraIntegratorId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CameraIntegratorNotification", x => x.NotificationId);
                    table.ForeignKey(
                        name: "FK_CameraIntegratorNotification_CameraIntegrators_CameraIntegratorId",
                        column: x => x.CameraIntegratorId,
                        principalTable: "CameraIntegrators",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_CameraIntegratorNotification_StoredNotifications_NotificationId",
                        column: x => x.NotificationId,
                        principalTable: "StoredNotifications",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "CameraMotionNotification",
                columns: table => new
                {
                    NotificationId = table.Column<long>(type: "bigint", nullable: false),
                    RuleId = table.Column<int>(type: "int", nullable: false),
                    Y0 = table.Column<long>(type: "bigint", nullable: false),
                    Y1 = table.Column<long>(type: "bigint", nullable: false),
                    Y2 = table.Column<long>(type: "bigint", nullable: false),
                    Y3 = table.Column<long>(type: "bigint", nullable: false),
                    Y4 = table.Column<long>(type: "bigint", nullable: false),
                    Y5 = table.Column<long>(type: "bigint", nullable: false),
                    Y6 = table.Column<long>(type: "bigint", nullable: false),
                    Y7 = table.Column<long>(type: "bigint", nullable: false),
                    Y8 = table.Column<long>(type: "bigint", nullable: false),
                    Y9 = table.Column<long>(type: "bigint", nullable: false),
                    Y10 = table.Column<long>(type: "bigint", nullable: false),
                    Y11 = table.Column<long>(type: "bigint", nullable: false),
                    Y12 = table.Column<long>(type: "bigint", nullable: false),
                    Y13 = table.Column<long>(type: "bigint", nullable: false),
                    Y14 = table.Column<long>(type: "bigint", nullable: false),
                    Y15 = table.Column<long>(type: "bigint", nullable: false),
                    Y16 = table.Column<long>(type: "bigint", nullable: false),
                    Y17 = table.Column<long>(type: "bigint", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CameraMotionNotification", x => x.NotificationId);
                    table.ForeignKey(
                        name: "FK_CameraMotionNotification_StoredNotifications_NotificationId",
                        column: x => x.NotificationId,
                        principalTable: "StoredNotifications",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "CameraNotificationAssociations",
                columns: table => new
                {
                    NotificationId = table.Column<long>(type: "bigint", nullable: false),
                    CameraAssociationDevice = table.Column<string>(type: "nvarchar(2048)", maxLength: 2048, nullable: false),
                    CameraAssociationTime = table.Column<string>(type: "nvarchar(512)", maxLength: 512, nullable: true),
                    HasSnapshot = table.Column<bool>(type: "bit", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CameraNotificationAssociations", x => x.NotificationId);
                    table.ForeignKey(
                        name: "FK_CameraNotificationAssociations_StoredNotifications_NotificationId",
                        column: x => x.NotificationId,
                        principalTable: "StoredNotifications",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "MessageNotifications",
                columns: table => new
                {
                    NotificationId = table.Column<long>(type: "bigint", nullable: false),
                    Message = table.Column<string>(type: "nvarchar(1024)", maxLength: 1024, nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_MessageNotifications", x => x.NotificationId);
                    table.ForeignKey(
                        name: "FK_MessageNotifications_StoredNotifications_NotificationId",
                        column: x => x.NotificationId,
                        principalTable: "StoredNotifications",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "EvoSaffireReaderAssignments",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    CredentialId = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    CardId = table.Column<int>(type: "int", nullable: true),
                    KabaDeviceId = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    UserTimeZoneId = table.Column<int>(type: "int", nullable: true),
                    StartedOn = table.Column<DateTime>(type: "datetime2", nullable: true),
                    ExpiresOn = table.Column<DateTime>(type: "datetime2", nullable: true),
                    LastUpdated = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CorrelationId = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    RequestType = table.Column<int>(type: "int", nullable: false),
                    SyncStatus = table.Column<int>(type: "int", nullable: false),
                    RequestedOn = table.Column<DateTime>(type: "datetime2", nullable: true),
                    ConfirmedOn = table.Column<DateTime>(type: "datetime2", nullable: true),
                    PrivacyOverride = table.Column<bool>(type: "bit", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_EvoSaffireReaderAssignments", x => x.Id);
                    table.ForeignKey(
                        name: "FK_EvoSaffireReaderAssignments_UserTimeZones_UserTimeZoneId",
                        column: x => x.UserTimeZoneId,
                        principalTable: "UserTimeZones",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "UserTimeSpans",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    StartTime = table.Column<DateTime>(type: "datetime2", nullable: false),
                    StopTime = table.Column<DateTime>(type: "datetime2", nullable: false),
                    TimeSpanLength = table.Column<int>(type: "int", nullable: false),
                    TimeSpanState = table.Column<int>(type: "int", nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "datetime2", nullable: true),
                    DayOfWeek = table.Column<int>(type: "int", nullable: false),
                    TimeZoneId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_UserTimeSpans", x => x.Id);
                    table.ForeignKey(
                        name: "FK_UserTimeSpans_UserTimeZones_TimeZoneId",
                        column: x => x.TimeZoneId,
                        principalTable: "UserTimeZones",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "Visits",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    PartitionId = table.Column<int>(type: "int", nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "datetime2", nullable: true),
                    Name = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Description = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Date = table.Column<DateOnly>(type: "date", nullable: false),
                    StartTime = table.Column<TimeOnly>(type: "time", nullable: false),
                    Duration = table.Column<int>(type: "int", nullable: false),
                    Duration2 = table.Column<int>(type: "int", nullable: false),
                    TimeZone = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    FlowId = table.Column<int>(type: "int", nullable: true),
                    ReservationRoomId = table.Column<int>(type: "int", nullable: true),
                    CreatorId = table.Column<int>(type: "int", nullable: false),
                    CreatedOn = table.Column<DateTime>(type: "datetime2", nullable: false),
                    Status = table.Column<int>(type: "int", nullable: false),
                    Recurring = table.Column<int>(type: "int", nullable: false),
                    CredentialType = table.Column<int>(type: "int", nullable: false),
                    DayOfWeek = table.Column<int>(type: "int", nullable: false),
                    UtcStartDateOnly = table.Column<DateOnly>(type: "date", nullable: false),
                    UtcStartTimeOnly = table.Column<TimeOnly>(type: "time", nullable: false),
                    UtcEndDateOnly = table.Column<DateOnly>(type: "date", nullable: false),
                    UtcEndTimeOnly = table.Column<TimeOnly>(type: "time", nullable: false),
                    UtcStartTime = table.Column<DateTime>(type: "datetime2", nullable: false),
                    UtcEndTime = table.Column<DateTime>(type: "datetime2", nullable: false),
                    UtcAutoCheckOutTime = table.Column<DateTime>(type: "datetime2", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Visits", x => x.Id);
                    table.ForeignKey(
                        name: "FK_Visits_Administrators_CreatorId",
                        column: x => x.CreatorId,
                        principalTable: "Administrators",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_Visits_Partitions_PartitionId",
                        column: x => x.PartitionId,
                        principalTable: "Partitions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_Visits_Rooms_ReservationRoomId",
                        column: x => x.ReservationRoomId,
                        principalTable: "Rooms",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_Visits_VisitEnrollmentFlows_FlowId",
                        column: x => x.FlowId,
                        principalTable: "VisitEnrollmentFlows",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "ActionPlanTriggers",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    TriggerType = table.Column<int>(type: "int", nullable: false),
                    SiteId = table.Column<int>(type: "int", nullable: true),
                    UserId = table.Column<int>(type: "int", nullable: true),
                    DeviceId = table.Column<int>(type: "int", nullable: true),
                    State = table.Column<int>(type: "int", nullable: false),
                    StartTime = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    EndTime = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    TimeZone = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Days = table.Column<int>(type: "int", nullable: false),
                    ActionPlanId = table.Column<int>(type: "int", nullable: false),
                    AllowedDrift = table.Column<int>(type: "int", nullable: false),
                    Logging = table.Column<int>(type: "int", nullable: false),
                    Disabled = table.Column<bool>(type: "bit", nullable: false),
                    Interval = table.Column<int>(type: "int", nullable: true),
                    WebRoute = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    WebMethod = table.Column<int>(type: "int", nullable: true),
                    WebAllowList = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    WebAuthType = table.Column<int>(type: "int", nullable: true),
                    WebAuthKey = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    WebAuthValue = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Name = table.Column<string>(type: "nvarchar(60)", maxLength: 60, nullable: false),
                    CustomerId = table.Column<int>(type: "int", nullable: false),
                    PartitionId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ActionPlanTriggers", x => x.Id);
                    table.ForeignKey(
                        name: "FK_ActionPlanTriggers_ActionPlans_ActionPlanId",
                        column: x => x.ActionPlanId,
                        principalTable: "ActionPlans",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_ActionPlanTriggers_Customers_CustomerId",
                        column: x => x.CustomerId,
                        principalTable: "Customers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_ActionPlanTriggers_Partitions_PartitionId",
                        column: x => x.PartitionId,
                        principalTable: "Partitions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_ActionPlanTriggers_Sites_SiteId",
                        column: x => x.SiteId,
                        principalTable: "Sites",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_ActionPlanTriggers_Users_UserId",
                        column: x => x.UserId,
                        principalTable: "Users",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "Cards",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Name = table.Column<string>(type: "nvarchar(60)", maxLength: 60, nullable: true),
                    AssignedOn = table.Column<DateTime>(type: "datetime2", nullable: true),
                    UnassignedOn = table.Column<DateTime>(type: "datetime2", nullable: true),
                    SiteCode = table.Column<int>(type: "int", nullable: false),
                    CardNumber = table.Column<int>(type: "int", nullable: false),
                    PinOnly = table.Column<bool>(type: "bit", nullable: false),
                    PinNumber = table.Column<int>(type: "int", nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "datetime2", nullable: true),
                    TimeStamp = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true),
                    Disabled = table.Column<bool>(type: "bit", nullable: false),
                    CardSource = table.Column<int>(type: "int", nullable: false),
                    CredentialType = table.Column<int>(type: "int", nullable: false),
                    CredentialBitString = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    CardType = table.Column<int>(type: "int", nullable: false),
                    StidSiteId = table.Column<long>(type: "bigint", nullable: true),
                    StidCardId = table.Column<long>(type: "bigint", nullable: true),
                    StidType = table.Column<int>(type: "int", nullable: true),
                    CredentialAction = table.Column<int>(type: "int", nullable: false),
                    LastAccessGranted = table.Column<DateTime>(type: "datetime2", nullable: true),
                    LastCardSwiped = table.Column<DateTime>(type: "datetime2", nullable: true),
                    KabaCredentialId = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    TorneTraRegristrationToken = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    LDAPFieldId = table.Column<int>(type: "int", nullable: true),
                    EntraConfigId = table.Column<int>(type: "int", nullable: true),
                    CustomerId = table.Column<int>(type: "int", nullable: false),
                    UserId = table.Column<int>(type: "int", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Cards", x => x.Id);
                    table.ForeignKey(
                        name: "FK_Cards_Customers_CustomerId",
                        column: x => x.CustomerId,
                        principalTable: "Customers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_Cards_EntraIDCredentialConfigurations_EntraConfigId",
                        column: x => x.EntraConfigId,
                        principalTable: "EntraIDCredentialConfigurations",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_Cards_LDAPCredentialConfigurationItems_LDAPFieldId",
                        column: x => x.LDAPFieldId,
                        principalTable: "LDAPCredentialConfigurationItems",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_Cards_Users_UserId",
                        column: x => x.UserId,
                        principalTable: "Users",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "LDAPConflicts",
                columns: table => new
                {
                    Id = table.Column<long>(type: "bigint", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    ConflictType = table.Column<int>(type: "int", nullable: false),
                    UserId = table.Column<int>(type: "int", nullable: false),
                    ReaderId = table.Column<int>(type: "int", nullable: true),
                    ReaderName = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    FloorId = table.Column<int>(type: "int", nullable: true),
                    FloorName = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    SiteCode = table.Column<int>(type: "int", nullable: true),
                    CardNumber = table.Column<int>(type: "int", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_LDAPConflicts", x => x.Id);
                    table.ForeignKey(
                        name: "FK_LDAPConflicts_Users_UserId",
                        column: x => x.UserId,
                        principalTable: "Users",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "TagUser",
                columns: table => new
                {
                    TagsId = table.Column<int>(type: "int", nullable: false),
                    UsersId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_TagUser", x => new { x.TagsId, x.UsersId });
                    table.ForeignKey(
                        name: "FK_TagUser_Tags_TagsId",
                        column: x => x.TagsId,
                        principalTable: "Tags",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_TagUser_Users_UsersId",
                        column: x => x.UsersId,
                        principalTable: "Users",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "UserDescriptionFieldValues",
                columns: table => new
                {
                    DescriptionFieldId = table.Column<int>(type: "int", nullable: false),
                    UserId = table.Column<int>(type: "int", nullable: false),
                    Value = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_UserDescriptionFieldValues", x => new { x.DescriptionFieldId, x.UserId });
                    table.ForeignKey(
                        name: "FK_UserDescriptionFieldValues_UserDescriptionFields_DescriptionFieldId",
                        column: x => x.DescriptionFieldId,
                        principalTable: "UserDescriptionFields",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_UserDescriptionFieldValues_Users_UserId",
                        column: x => x.UserId,
                        principalTable: "Users",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "UserNotifications",
                columns: table => new
                {
                    NotificationId = table.Column<long>(type: "bigint", nullable: false),
                    UserId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_UserNotifications", x => x.NotificationId);
                    table.ForeignKey(
                        name: "FK_UserNotifications_StoredNotifications_NotificationId",
                        column: x => x.NotificationId,
                        principalTable: "StoredNotifications",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_UserNotifications_Users_UserId",
                        column: x => x.UserId,
                        principalTable: "Users",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "UserPartitions",
                columns: table => new
                {
                    User_Id = table.Column<int>(type: "int", nullable: false),
                    Partition_Id = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_UserPartitions", x => new { x.User_Id, x.Partition_Id });
                    table.ForeignKey(
                        name: "FK_UserPartitions_Partitions_Partition_Id",
                        column: x => x.Partition_Id,
                        principalTable: "Partitions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_UserPartitions_Users_User_Id",
                        column: x => x.User_Id,
                        principalTable: "Users",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "Intercoms",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Name = table.Column<string>(type: "nvarchar(60)", maxLength: 60, nullable: false),
                    Description = table.Column<string>(type: "nvarchar(255)", maxLength: 255, nullable: true),
                    InterfaceType = table.Column<int>(type: "int", nullable: false),
                    Model = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    FirmwareVersion = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    MacAddress = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    SerialNumber = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Config = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    CreatedOn = table.Column<DateTime>(type: "datetime2", nullable: false),
                    LastUpdated = table.Column<DateTime>(type: "datetime2", nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "datetime2", nullable: true),
                    Extension = table.Column<int>(type: "int", nullable: false),
                    Secret = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    SiteId = table.Column<int>(type: "int", nullable: false),
                    IntercomIntegrationId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Intercoms", x => x.Id);
                    table.ForeignKey(
                        name: "FK_Intercoms_IntercomIntegrations_IntercomIntegrationId",
                        column: x => x.IntercomIntegrationId,
                        principalTable: "IntercomIntegrations",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_Intercoms_Sites_SiteId",
                        column: x => x.SiteId,
                        principalTable: "Sites",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "RecordingStorageNotification",
                columns: table => new
                {
                    NotificationId = table.Column<long>(type: "bigint", nullable: false),
                    RecordingStorageId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_RecordingStorageNotification", x => x.NotificationId);
                    table.ForeignKey(
                        name: "FK_RecordingStorageNotification_RecordingStorage_RecordingStorageId",
                        column: x => x.RecordingStorageId,
                        principalTable: "RecordingStorage",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_RecordingStorageNotification_StoredNotifications_NotificationId",
                        column: x => x.NotificationId,
                        principalTable: "StoredNotifications",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "SIPHost",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Address = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Transport = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Port = table.Column<int>(type: "int", nullable: false),
                    Username = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Password = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    CallerId = table.Column<string>(type: "nvarchar(64)", maxLength: 64, nullable: true),
                    Register = table.Column<bool>(type: "bit", nullable: false),
                    SIPServiceRecordingServerId = table.Column<int>(type: "int", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SIPHost", x => x.Id);
                    table.ForeignKey(
                        name: "FK_SIPHost_SIPService_SIPServiceRecordingServerId",
                        column: x => x.SIPServiceRecordingServerId,
                        principalTable: "SIPService",
                        principalColumn: "RecordingServerId",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "HolidayDoorGroupAssignments",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    TimeZoneId = table.Column<int>(type: "int", nullable: false),
                    DoorGroupId = table.Column<int>(type: "int", nullable: false),
                    HolidayId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_HolidayDoorGroupAssignments", x => x.Id);
                    table.ForeignKey(
                        name: "FK_HolidayDoorGroupAssignments_HolidayDoorGroupTimeZones_TimeZoneId",
                        column: x => x.TimeZoneId,
                        principalTable: "HolidayDoorGroupTimeZones",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_HolidayDoorGroupAssignments_HolidayDoorGroups_DoorGroupId",
                        column: x => x.DoorGroupId,
                        principalTable: "HolidayDoorGroups",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_HolidayDoorGroupAssignments_Holidays_HolidayId",
                        column: x => x.HolidayId,
                        principalTable: "Holidays",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "HolidayFloorGroupAssignments",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    TimeZoneId = table.Column<int>(type: "int", nullable: false),
                    FloorGroupId = table.Column<int>(type: "int", nullable: false),
                    HolidayId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_HolidayFloorGroupAssignments", x => x.Id);
                    table.ForeignKey(
                        name: "FK_HolidayFloorGroupAssignments_HolidayFloorGroupTimeZones_TimeZoneId",
                        column: x => x.TimeZoneId,
                        principalTable: "HolidayFloorGroupTimeZones",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_HolidayFloorGroupAssignments_HolidayFloorGroups_FloorGroupId",
                        column: x => x.FloorGroupId,
                        principalTable: "HolidayFloorGroups",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_HolidayFloorGroupAssignments_Holidays_HolidayId",
                        column: x => x.HolidayId,
                        principalTable: "Holidays",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "HolidayIOGroupAssignments",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    InputTimeZoneId = table.Column<int>(type: "int", nullable: true),
                    OutputTimeZoneId = table.Column<int>(type: "int", nullable: true),
                    DeviceGroupId = table.Column<int>(type: "int", nullable: false),
                    HolidayId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_HolidayIOGroupAssignments", x => x.Id);
                    table.ForeignKey(
                        name: "FK_HolidayIOGroupAssignments_HolidayIOGroups_DeviceGroupId",
                        column: x => x.DeviceGroupId,
                        principalTable: "HolidayIOGroups",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_HolidayIOGroupAssignments_HolidayInputGroupTimeZones_InputTimeZoneId",
                        column: x => x.InputTimeZoneId,
                        principalTable: "HolidayInputGroupTimeZones",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_HolidayIOGroupAssignments_HolidayOutputGroupTimeZones_OutputTimeZoneId",
                        column: x => x.OutputTimeZoneId,
                        principalTable: "HolidayOutputGroupTimeZones",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_HolidayIOGroupAssignments_Holidays_HolidayId",
                        column: x => x.HolidayId,
                        principalTable: "Holidays",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "AccessPrivilegeGroups",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    GroupSource = table.Column<int>(type: "int", nullable: false),
                    LDAPId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    LDAPPath = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    LastSync = table.Column<DateTime>(type: "datetime2", nullable: true),
                    StartedOn = table.Column<DateTime>(type: "datetime2", nullable: true),
                    ExpiresOn = table.Column<DateTime>(type: "datetime2", nullable: true),
                    LastEditedOn = table.Column<DateTime>(type: "datetime2", nullable: false),
                    EntraID = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    EntraDeltaLink = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    LastEntraSync = table.Column<DateTime>(type: "datetime2", nullable: false),
                    Disabled = table.Column<bool>(type: "bit", nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "datetime2", nullable: true),
                    PartitionId = table.Column<int>(type: "int", nullable: false),
                    HolidayTimeZoneGroupId = table.Column<int>(type: "int", nullable: false),
                    Name = table.Column<string>(type: "nvarchar(60)", maxLength: 60, nullable: false),
                    Description = table.Column<string>(type: "nvarchar(255)", maxLength: 255, nullable: true),
                    TimeStamp = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AccessPrivilegeGroups", x => x.Id);
                    table.ForeignKey(
                        name: "FK_AccessPrivilegeGroups_HolidayUserGroups_HolidayTimeZoneGroupId",
                        column: x => x.HolidayTimeZoneGroupId,
                        principalTable: "HolidayUserGroups",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_AccessPrivilegeGroups_Partitions_PartitionId",
                        column: x => x.PartitionId,
                        principalTable: "Partitions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "HolidayUserGroupAssignments",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    TimeZoneId = table.Column<int>(type: "int", nullable: false),
                    UserGroupId = table.Column<int>(type: "int", nullable: false),
                    HolidayId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_HolidayUserGroupAssignments", x => x.Id);
                    table.ForeignKey(
                        name: "FK_HolidayUserGroupAssignments_HolidayUserGroupTimeZones_TimeZoneId",
                        column: x => x.TimeZoneId,
                        principalTable: "HolidayUserGroupTimeZones",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_HolidayUserGroupAssignments_HolidayUserGroups_UserGroupId",
                        column: x => x.UserGroupId,
                        principalTable: "HolidayUserGroups",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_HolidayUserGroupAssignments_Holidays_HolidayId",
                        column: x => x.HolidayId,
                        principalTable: "Holidays",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "AlarmAccessCodes",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Name = table.Column<string>(type: "nvarchar(60)", maxLength: 60, nullable: false),
                    Value = table.Column<string>(type: "nvarchar(6)", maxLength: 6, nullable: false),
                    AccessCodeLength = table.Column<int>(type: "int", nullable: false),
                    SystemIndex = table.Column<int>(type: "int", nullable: false),
                    LastSynced = table.Column<DateTime>(type: "datetime2", nullable: false),
                    Attributes = table.Column<int>(type: "int", nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "datetime2", nullable: true),
                    AlarmPanelId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AlarmAccessCodes", x => x.Id);
                    table.ForeignKey(
                        name: "FK_AlarmAccessCodes_AlarmPanels_AlarmPanelId",
                        column: x => x.AlarmPanelId,
                        principalTable: "AlarmPanels",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "AlarmPanelNotification",
                columns: table => new
                {
                    NotificationId = table.Column<long>(type: "bigint", nullable: false),
                    AlarmPanelId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AlarmPanelNotification", x => x.NotificationId);
                    table.ForeignKey(
                        name: "FK_AlarmPanelNotification_AlarmPanels_AlarmPanelId",
                        column: x => x.AlarmPanelId,
                        principalTable: "AlarmPanels",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_AlarmPanelNotification_StoredNotifications_NotificationId",
                        column: x => x.NotificationId,
                        principalTable: "StoredNotifications",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "AlarmPartitions",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Name = table.Column<string>(type: "nvarchar(60)", maxLength: 60, nullable: false),
                    SystemIndex = table.Column<int>(type: "int", nullable: false),
                    LastSynced = table.Column<DateTime>(type: "datetime2", nullable: false),
                    Enable = table.Column<bool>(type: "bit", nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "datetime2", nullable: true),
                    AlarmPanelId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AlarmPartitions", x => x.Id);
                    table.ForeignKey(
                        name: "FK_AlarmPartitions_AlarmPanels_AlarmPanelId",
                        column: x => x.AlarmPanelId,
                        principalTable: "AlarmPanels",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "AlarmZones",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Name = table.Column<string>(type: "nvarchar(60)", maxLength: 60, nullable: false),
                    SystemIndex = table.Column<int>(type: "int", nullable: false),
                    BypassEnable = table.Column<bool>(type: "bit", nullable: false),
                    ChimeFunctionEnable = table.Column<bool>(type: "bit", nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "datetime2", nullable: true),
                    AlarmPanelId = table.Column<int>(type: "int", nullable: false),
                    LastSynced = table.Column<DateTime>(type: "datetime2", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AlarmZones", x => x.Id);
                    table.ForeignKey(
                        name: "FK_AlarmZones_AlarmPanels_AlarmPanelId",
                        column: x => x.AlarmPanelId,
                        principalTable: "AlarmPanels",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "ApartmentNotification",
                columns: table => new
                {
                    NotificationId = table.Column<long>(type: "bigint", nullable: false),
                    ApartmentId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ApartmentNotification", x => x.NotificationId);
                    table.ForeignKey(
                        name: "FK_ApartmentNotification_Apartments_ApartmentId",
                        column: x => x.ApartmentId,
                        principalTable: "Apartments",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_ApartmentNotification_StoredNotifications_NotificationId",
                        column: x => x.NotificationId,
                        principalTable: "StoredNotifications",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "ApartmentUser",
                columns: table => new
                {
                    UserId = table.Column<int>(type: "int", nullable: false),
                    ApartmentId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ApartmentUser", x => new { x.ApartmentId, x.UserId });
                    table.ForeignKey(
                        name: "FK_ApartmentUser_Apartments_ApartmentId",
                        column: x => x.ApartmentId,
                        principalTable: "Apartments",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_ApartmentUser_Users_UserId",
                        column: x => x.UserId,
                        principalTable: "Users",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "CallLogs",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    State = table.Column<int>(type: "int", nullable: false),
                    Extension = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    CallTime = table.Column<DateTime>(type: "datetime2", nullable: false),
                    AnswerTime = table.Column<DateTime>(type: "datetime2", nullable: true),
                    Duration = table.Column<int>(type: "int", nullable: true),
                    SourceType = table.Column<int>(type: "int", nullable: false),
                    SourceId = table.Column<int>(type: "int", nullable: false),
                    DestinationType = table.Column<int>(type: "int", nullable: true),
                    DestinationId = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    ApartmentId = table.Column<int>(type: "int", nullable: true),
                    RecordingServerId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CallLogs", x => x.Id);
                    table.ForeignKey(
                        name: "FK_CallLogs_Apartments_ApartmentId",
                        column: x => x.ApartmentId,
                        principalTable: "Apartments",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_CallLogs_CameraIntegrators_RecordingServerId",
                        column: x => x.RecordingServerId,
                        principalTable: "CameraIntegrators",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "APBUserPositions",
                columns: table => new
                {
                    UserId = table.Column<int>(type: "int", nullable: false),
                    SiteId = table.Column<int>(type: "int", nullable: false),
                    AreaId = table.Column<int>(type: "int", nullable: true),
                    UpdatedOn = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ExpiresOn = table.Column<DateTime>(type: "datetime2", nullable: true),
                    AreaNumber = table.Column<int>(type: "int", nullable: true),
                    CustomerId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_APBUserPositions", x => new { x.UserId, x.SiteId });
                    table.ForeignKey(
                        name: "FK_APBUserPositions_Areas_AreaId",
                        column: x => x.AreaId,
                        principalTable: "Areas",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_APBUserPositions_Customers_CustomerId",
                        column: x => x.CustomerId,
                        principalTable: "Customers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_APBUserPositions_Sites_SiteId",
                        column: x => x.SiteId,
                        principalTable: "Sites",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_APBUserPositions_Users_UserId",
                        column: x => x.UserId,
                        principalTable: "Users",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "AreaNotifications",
                columns: table => new
                {
                    NotificationId = table.Column<long>(type: "bigint", nullable: false),
                    AreaId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AreaNotifications", x => x.NotificationId);
                    table.ForeignKey(
                        name: "FK_AreaNotifications_Areas_AreaId",
                        column: x => x.AreaId,
                        principalTable: "Areas",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_AreaNotifications_StoredNotifications_NotificationId",
                        column: x => x.NotificationId,
                        principalTable: "StoredNotifications",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "HardwarePanels",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Installed = table.Column<bool>(type: "bit", nullable: false),
                    Name = table.Column<string>(type: "nvarchar(60)", maxLength: 60, nullable: false),
                    OverrideServerAddress = table.Column<string>(type: "nvarchar(64)", maxLength: 64, nullable: true),
                    Description = table.Column<string>(type: "nvarchar(255)", maxLength: 255, nullable: true),
                    LcdBackLightDuty = table.Column<int>(type: "int", nullable: false),
                    LcdBackLightOnTime = table.Column<int>(type: "int", nullable: false),
                    TamperSensorEnabled = table.Column<bool>(type: "bit", nullable: false),
                    TamperSensorSensitivity = table.Column<int>(type: "int", nullable: false),
                    IntegratedMotionEnabled = table.Column<bool>(type: "bit", nullable: false),
                    LcdBackLightMode = table.Column<byte>(type: "tinyint", nullable: false),
                    ConnectionMode = table.Column<byte>(type: "tinyint", nullable: false),
                    RunningMode = table.Column<byte>(type: "tinyint", nullable: false),
                    HTTPServerMode = table.Column<byte>(type: "tinyint", nullable: false),
                    PanelIPAddress = table.Column<string>(type: "nvarchar(15)", maxLength: 15, nullable: true),
                    PanelSubnetMask = table.Column<string>(type: "nvarchar(15)", maxLength: 15, nullable: true),
                    GatewayIPAddress = table.Column<string>(type: "nvarchar(15)", maxLength: 15, nullable: true),
                    DnsIPAddress = table.Column<string>(type: "nvarchar(15)", maxLength: 15, nullable: true),
                    PanelMacAddress = table.Column<string>(type: "nvarchar(16)", maxLength: 16, nullable: false),
                    AutoFirmwareUpdate = table.Column<bool>(type: "bit", nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "datetime2", nullable: true),
                    AesFlag = table.Column<byte>(type: "tinyint", nullable: false),
                    AesKey = table.Column<string>(type: "nvarchar(32)", maxLength: 32, nullable: true),
                    PanelPassword = table.Column<int>(type: "int", nullable: false),
                    TimeStamp = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true),
                    PanelModel = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    WifiSSID = table.Column<string>(type: "nvarchar(32)", maxLength: 32, nullable: true),
                    WifiPassphrase = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    WifiDisablePowerSaving = table.Column<bool>(type: "bit", nullable: false),
                    WifiHiddenSSID = table.Column<bool>(type: "bit", nullable: false),
                    WifiNetworkType = table.Column<byte>(type: "tinyint", nullable: false),
                    WifiSecurityType = table.Column<byte>(type: "tinyint", nullable: false),
                    LastFirmwareVersion = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    LastConnectDate = table.Column<DateTime>(type: "datetime2", nullable: true),
                    FirmwareOutOfDate = table.Column<bool>(type: "bit", nullable: false),
                    OverrideSitesCardFormats = table.Column<bool>(type: "bit", nullable: false),
                    CardFormat26Bit = table.Column<int>(type: "int", nullable: false),
                    CardFormat32Bit = table.Column<int>(type: "int", nullable: false),
                    CardFormat33Bit = table.Column<int>(type: "int", nullable: false),
                    CardFormat34Bit = table.Column<int>(type: "int", nullable: false),
                    CardFormat35Bit = table.Column<int>(type: "int", nullable: false),
                    CardFormat36Bit = table.Column<int>(type: "int", nullable: false),
                    CardFormat37Bit = table.Column<int>(type: "int", nullable: false),
                    CardFormat39Bit = table.Column<int>(type: "int", nullable: false),
                    CardFormat56Bit = table.Column<int>(type: "int", nullable: false),
                    CardFormat75Bit = table.Column<int>(type: "int", nullable: false),
                    LastKnownIPAddress = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    SuppressUnknownCardFormatEvents = table.Column<bool>(type: "bit", nullable: false),
                    SuppressInvalidCardFormatEvents = table.Column<bool>(type: "bit", nullable: false),
                    ContinuousHeldOpenBuzzer = table.Column<bool>(type: "bit", nullable: false),
                    FamilyType = table.Column<int>(type: "int", nullable: false),
                    UpdatePriority = table.Column<int>(type: "int", nullable: false),
                    UninstalledNotify = table.Column<bool>(type: "bit", nullable: false),
                    RemapSiteCode0 = table.Column<bool>(type: "bit", nullable: false),
                    CustomerId = table.Column<int>(type: "int", nullable: false),
                    PartitionId = table.Column<int>(type: "int", nullable: false),
                    SiteId = table.Column<int>(type: "int", nullable: false),
                    NumberOfIO8Expanders = table.Column<int>(type: "int", nullable: false),
                    Expander1 = table.Column<int>(type: "int", nullable: false),
                    Expander2 = table.Column<int>(type: "int", nullable: false),
                    Expander3 = table.Column<int>(type: "int", nullable: false),
                    Expander4 = table.Column<int>(type: "int", nullable: false),
                    Expander5 = table.Column<int>(type: "int", nullable: false),
                    Expander6 = table.Column<int>(type: "int", nullable: false),
                    Expander7 = table.Column<int>(type: "int", nullable: false),
                    Expander8 = table.Column<int>(type: "int", nullable: false),
                    IgnoreSiteCode = table.Column<bool>(type: "bit", nullable: false),
                    Discriminator = table.Column<string>(type: "nvarchar(34)", maxLength: 34, nullable: false),
                    DSRAddress = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    DSRPort = table.Column<int>(type: "int", nullable: true),
                    ShowEvents = table.Column<bool>(type: "bit", nullable: true),
                    IsHttp = table.Column<bool>(type: "bit", nullable: true),
                    MotionTotalSampling = table.Column<short>(type: "smallint", nullable: true),
                    MotionOnDetections = table.Column<short>(type: "smallint", nullable: true),
                    MotionOffDetections = table.Column<short>(type: "smallint", nullable: true),
                    MotionMinimumHoldTime = table.Column<short>(type: "smallint", nullable: true),
                    ForcedOpenBuzzerAdditionalTime = table.Column<short>(type: "smallint", nullable: true),
                    ForcedOpenBlockingTimeAfterDoorClosed = table.Column<short>(type: "smallint", nullable: true),
                    OSDPCode = table.Column<int>(type: "int", nullable: true),
                    IntegrationConfigId = table.Column<int>(type: "int", nullable: true),
                    ExternalDeviceId = table.Column<string>(type: "nvarchar(128)", maxLength: 128, nullable: true),
                    ExternalKey = table.Column<string>(type: "nvarchar(128)", maxLength: 128, nullable: true),
                    IntegrationDataJson = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    DeviceReference = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    SerialNumberShort = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    SerialNumberLong = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    SiteReference = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    EngageTimestamp = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    EdgeDeviceType = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    RelockDelay = table.Column<int>(type: "int", nullable: true),
                    DoorPropDelay = table.Column<int>(type: "int", nullable: true),
                    ADADelay = table.Column<int>(type: "int", nullable: true),
                    DPSAuditEnable = table.Column<bool>(type: "bit", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_HardwarePanels", x => x.Id);
                    table.ForeignKey(
                        name: "FK_HardwarePanels_Customers_CustomerId",
                        column: x => x.CustomerId,
                        principalTable: "Customers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_HardwarePanels_LocksetIntegrationConfigs_IntegrationConfigId",
                        column: x => x.IntegrationConfigId,
                        principalTable: "LocksetIntegrationConfigs",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_HardwarePanels_Partitions_PartitionId",
                        column: x => x.PartitionId,
                        principalTable: "Partitions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_HardwarePanels_Sites_SiteId",
                        column: x => x.SiteId,
                        principalTable: "Sites",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "LocksetIntegrationDevices",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    IntegrationConfigId = table.Column<int>(type: "int", nullable: false),
                    EntityType = table.Column<string>(type: "nvarchar(32)", maxLength: 32, nullable: false),
                    ExternalEntityId = table.Column<string>(type: "nvarchar(128)", maxLength: 128, nullable: false),
                    ExternalKey = table.Column<string>(type: "nvarchar(128)", maxLength: 128, nullable: true),
                    ParentExternalEntityId = table.Column<string>(type: "nvarchar(128)", maxLength: 128, nullable: true),
                    DisplayName = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: true),
                    Status = table.Column<string>(type: "nvarchar(32)", maxLength: 32, nullable: false),
                    VendorSyncStatus = table.Column<int>(type: "int", nullable: false),
                    LastSeenAt = table.Column<DateTimeOffset>(type: "datetimeoffset", nullable: true),
                    MissingSince = table.Column<DateTimeOffset>(type: "datetimeoffset", nullable: true),
                    PayloadJson = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "datetime2", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_LocksetIntegrationDevices", x => x.Id);
                    table.ForeignKey(
                        name: "FK_LocksetIntegrationDevices_LocksetIntegrationConfigs_IntegrationConfigId",
                        column: x => x.IntegrationConfigId,
                        principalTable: "LocksetIntegrationConfigs",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "SchlageDevices",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    DeletedOn = table.Column<DateTime>(type: "datetime2", nullable: true),
                    Name = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    DeviceReference = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    DeviceType = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    SerialNumberShort = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    SerialNumberLong = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    SiteReference = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    GatewaySerialNumber = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    GatewayName = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Timestamp = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    LinkId = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    DoorTimeZoneId = table.Column<int>(type: "int", nullable: false),
                    HolidayGroupId = table.Column<int>(type: "int", nullable: false),
                    SchlageEngageSiteId = table.Column<int>(type: "int", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SchlageDevices", x => x.Id);
                    table.ForeignKey(
                        name: "FK_SchlageDevices_SchlageEngageSites_SchlageEngageSiteId",
                        column: x => x.SchlageEngageSiteId,
                        principalTable: "SchlageEngageSites",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "ReservationVisit",
                columns: table => new
                {
                    VisitsId = table.Column<int>(type: "int", nullable: false),
                    ReservationsRoomId = table.Column<int>(type: "int", nullable: false),
                    ReservationsDate = table.Column<DateOnly>(type: "date", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ReservationVisit", x => new { x.VisitsId, x.ReservationsRoomId, x.ReservationsDate });
                    table.ForeignKey(
                        name: "FK_ReservationVisit_Reservations_ReservationsRoomId_ReservationsDate",
                        columns: x => new { x.ReservationsRoomId, x.ReservationsDate },
                        principalTable: "Reservations",
                        principalColumns: new[] { "RoomId", "Date" },
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_ReservationVisit_Visits_VisitsId",
                        column: x => x.VisitsId,
                        principalTable: "Visits",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "TempAPGUsers",
                columns: table => new
                {
                    APGId = table.Column<int>(type: "int", nullable: false),
                    UserId = table.Column<int>(type: "int", nullable: false),
                    VisitId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_TempAPGUsers", x => new { x.APGId, x.UserId, x.VisitId });
                    table.ForeignKey(
                        name: "FK_TempAPGUsers_Visits_VisitId",
                        column: x => x.VisitId,
                        principalTable: "Visits",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "VisitAttendees",
                columns: table => new
                {
                    UserId = table.Column<int>(type: "int", nullable: false),
                    VisitId = table.Column<int>(type: "int", nullable: false),
                    CardId = table.Column<int>(type: "int", nullable: true),
                    CheckInKey = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    CheckOutKey = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    CheckInStatus = table.Column<int>(type: "int", nullable: false),
                    CheckInTime = table.Column<DateTime>(type: "datetime2", nullable: true),
                    CheckOutTime = table.Column<DateTime>(type: "datetime2", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_VisitAttendees", x => new { x.VisitId, x.UserId });
                    table.ForeignKey(
                        name: "FK_VisitAttendees_Users_UserId",
                        column: x => x.UserId,
                        principalTable: "Users",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_VisitAttendees_Visits_VisitId",
                        column: x => x.VisitId,
                        principalTable: "Visits",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "VisitHosts",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    VisitId = table.Column<int>(type: "int", nullable: false),
                    UserId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_VisitHosts", x => x.Id);
                    table.ForeignKey(
                        name: "FK_VisitHosts_Users_UserId",
                        column: x => x.UserId,
                        principalTable: "Users",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_VisitHosts_Visits_VisitId",
                        column: x => x.VisitId,
                        principalTable: "Visits",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "VisitReservation",
                columns: table => new
                {
                    VisitId = table.Column<int>(type: "int", nullable: false),
                    Date = table.Column<DateOnly>(type: "date", nullable: false),
                    ReservationRoomId = table.Column<int>(type: "int", nullable: true),
                    ReservationDate = table.Column<DateOnly>(type: "date", nullable: true),
                    _lower = table.Column<decimal>(type: "decimal(20,0)", nullable: false),
                    _upper = table.Column<decimal>(type: "decimal(20,0)", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_VisitReservation", x => new { x.VisitId, x.Date });
                    table.ForeignKey(
                        name: "FK_VisitReservation_Reservations_ReservationRoomId_ReservationDate",
                        columns: x => new { x.ReservationRoomId, x.ReservationDate },
                        principalTable: "Reservations",
                        principalColumns: new[] { "RoomId", "Date" },
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_VisitReservation_Visits_VisitId",
                        column: x => x.VisitId,
                        principalTable: "Visits",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "CardNotifications",
                columns: table => new
                {
                    NotificationId = table.Column<long>(type: "bigint", nullable: false),
                    CardId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CardNotifications", x => x.NotificationId);
                    table.ForeignKey(
                        name: "FK_CardNotifications_Cards_CardId",
                        column: x => x.CardId,
                        principalTable: "Cards",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_CardNotifications_StoredNotifications_NotificationId",
                        column: x => x.NotificationId,
                        principalTable: "StoredNotifications",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "MobileCredentials",
                columns: table => new
                {
                    CardId = table.Column<int>(type: "int", nullable: false),
                    RegistrationKey = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    RegistrationExpiry = table.Column<DateTime>(type: "datetime2", nullable: true),
                    RefreshTokenId = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    LastRefreshGeneration = table.Column<DateTime>(type: "datetime2", nullable: true),
                    AccessTokenId = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    LastAccessGeneration = table.Column<DateTime>(type: "datetime2", nullable: true),
                    DeviceId = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    HasVisitorAccessLink = table.Column<bool>(type: "bit", nullable: false),
                    VisitorPassMaxDuration = table.Column<float>(type: "real", nullable: true),
                    DeviceType = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Language = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    CreatedOn = table.Column<DateTime>(type: "datetime2", nullable: false),
                    WaveBLECredentialPayLoad = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    WaveBLEDeviceId = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    PushToken = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    VoipToken = table.Column<string>(type: "nvarchar(max)", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_MobileCredentials", x => x.CardId);
                    table.ForeignKey(
                        name: "FK_MobileCredentials_Cards_CardId",
                        column: x => x.CardId,
                        principalTable: "Cards",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "SupremaCredentials",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    CredentialType = table.Column<int>(type: "int", nullable: false),
                    BioStarUserId = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    BioStarCardId = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    BiometricIntegratorId = table.Column<int>(type: "int", nullable: false),
                    userId = table.Column<int>(type: "int", nullable: true),
                    CardId = table.Column<int>(type: "int", nullable: true),
                    CreatedOn = table.Column<DateTime>(type: "datetime2", nullable: false),
                    IsProfilePhoto = table.Column<bool>(type: "bit", nullable: false),
                    UpdatedOn = table.Column<DateTime>(type: "datetime2", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SupremaCredentials", x => x.Id);
                    table.ForeignKey(
                        name: "FK_SupremaCredentials_BiometricIntegrators_BiometricIntegratorId",
                        column: x => x.BiometricIntegratorId,
                        principalTable: "BiometricIntegrators",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_SupremaCredentials_Cards_CardId",
                        column: x => x.CardId,
                        principalTable: "Cards",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_SupremaCredentials_Users_userId",
                        column: x => x.userId,
                        principalTable: "Users",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "ForwardLists",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    CreatedOn = table.Column<DateTime>(type: "datetime2", nullable: false),
                    LastUpdated = table.Column<DateTime>(type: "datetime2", nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "datetime2", nullable: true),
                    Extension = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    ForwardStrategy = table.Column<int>(type: "int", nullable: false),
                    RingDuration = table.Column<int>(type: "int", nullable: false),
                    PartitionId = table.Column<int>(type: "int", nullable: false),
                    IntercomId = table.Column<int>(type: "int", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ForwardLists", x => x.Id);
                    table.ForeignKey(
                        name: "FK_ForwardLists_Intercoms_IntercomId",
                        column: x => x.IntercomId,
                        principalTable: "Intercoms",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_ForwardLists_Partitions_PartitionId",
                        column: x => x.PartitionId,
                        principalTable: "Partitions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "IntercomNotification",
                columns: table => new
                {
                    NotificationId = table.Column<long>(type: "bigint", nullable: false),
                    IntercomId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_IntercomNotification", x => x.NotificationId);
                    table.ForeignKey(
                        name: "FK_IntercomNotification_Intercoms_IntercomId",
                        column: x => x.IntercomId,
                        principalTable: "Intercoms",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_IntercomNotification_StoredNotifications_NotificationId",
                        column: x => x.NotificationId,
                        principalTable: "StoredNotifications",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "AccessPrivilegeGroupTag",
                columns: table => new
                {
                    ApgsId = table.Column<int>(type: "int", nullable: false),
                    TagsId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AccessPrivilegeGroupTag", x => new { x.ApgsId, x.TagsId });
                    table.ForeignKey(
                        name: "FK_AccessPrivilegeGroupTag_AccessPrivilegeGroups_ApgsId",
                        column: x => x.ApgsId,
                        principalTable: "AccessPrivilegeGroups",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_AccessPrivilegeGroupTag_Tags_TagsId",
                        column: x => x.TagsId,
                        principalTable: "Tags",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "AccessPrivilegeGroupUsers",
                columns: table => new
                {
                    User_Id = table.Column<int>(type: "int", nullable: false),
                    AccessPrivilegeGroup_Id = table.Column<int>(type: "int", nullable: false),
                    IgnoreSending = table.Column<bool>(type: "bit", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AccessPrivilegeGroupUsers", x => new { x.User_Id, x.AccessPrivilegeGroup_Id });
                    table.ForeignKey(
                        name: "FK_AccessPrivilegeGroupUsers_AccessPrivilegeGroups_AccessPrivilegeGroup_Id",
                        column: x => x.AccessPrivilegeGroup_Id,
                        principalTable: "AccessPrivilegeGroups",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_AccessPrivilegeGroupUsers_Users_User_Id",
                        column: x => x.User_Id,
                        principalTable: "Users",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "APGEngageLockAssignments",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    DeletedOn = table.Column<DateTime>(type: "datetime2", nullable: true),
                    UserTimeZoneId = table.Column<int>(type: "int", nullable: false),
                    AccessPrivilegeGroupId = table.Column<int>(type: "int", nullable: false),
                    EngageLockSerialNumberShort = table.Column<string>(type: "nvarchar(max)", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_APGEngageLockAssignments", x => x.Id);
                    table.ForeignKey(
                        name: "FK_APGEngageLockAssignments_AccessPrivilegeGroups_AccessPrivilegeGroupId",
                        column: x => x.AccessPrivilegeGroupId,
                        principalTable: "AccessPrivilegeGroups",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "APGLocksetAssignment",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    AccessPrivilegeGroupId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_APGLocksetAssignment", x => x.Id);
                    table.ForeignKey(
                        name: "FK_APGLocksetAssignment_AccessPrivilegeGroups_AccessPrivilegeGroupId",
                        column: x => x.AccessPrivilegeGroupId,
                        principalTable: "AccessPrivilegeGroups",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "RoomAPGs",
                columns: table => new
                {
                    RoomId = table.Column<int>(type: "int", nullable: false),
                    AccessPrivilegeId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_RoomAPGs", x => new { x.RoomId, x.AccessPrivilegeId });
                    table.ForeignKey(
                        name: "FK_RoomAPGs_AccessPrivilegeGroups_AccessPrivilegeId",
                        column: x => x.AccessPrivilegeId,
                        principalTable: "AccessPrivilegeGroups",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_RoomAPGs_Rooms_RoomId",
                        column: x => x.RoomId,
                        principalTable: "Rooms",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "VisitAPGs",
                columns: table => new
                {
                    VisitId = table.Column<int>(type: "int", nullable: false),
                    AccessPrivilegeGroupId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_VisitAPGs", x => new { x.VisitId, x.AccessPrivilegeGroupId });
                    table.ForeignKey(
                        name: "FK_VisitAPGs_AccessPrivilegeGroups_AccessPrivilegeGroupId",
                        column: x => x.AccessPrivilegeGroupId,
                        principalTable: "AccessPrivilegeGroups",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_VisitAPGs_Visits_VisitId",
                        column: x => x.VisitId,
                        principalTable: "Visits",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "AlarmPartitionNotification",
                columns: table => new
                {
                    NotificationId = table.Column<long>(type: "bigint", nullable: false),
                    AlarmPartitionId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AlarmPartitionNotification", x => x.NotificationId);
                    table.ForeignKey(
                        name: "FK_AlarmPartitionNotification_AlarmPartitions_AlarmPartitionId",
                        column: x => x.AlarmPartitionId,
                        principalTable: "AlarmPartitions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_AlarmPartitionNotification_StoredNotifications_NotificationId",
                        column: x => x.NotificationId,
                        principalTable: "StoredNotifications",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "PartitionAccessCode",
                columns: table => new
                {
                    AlarmPartitionId = table.Column<int>(type: "int", nullable: false),
                    AlarmAccessCodeId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PartitionAccessCode", x => new { x.AlarmPartitionId, x.AlarmAccessCodeId });
                    table.ForeignKey(
                        name: "FK_PartitionAccessCode_AlarmAccessCodes_AlarmAccessCodeId",
                        column: x => x.AlarmAccessCodeId,
                        principalTable: "AlarmAccessCodes",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_PartitionAccessCode_AlarmPartitions_AlarmPartitionId",
                        column: x => x.AlarmPartitionId,
                        principalTable: "AlarmPartitions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "AlarmZoneNotification",
                columns: table => new
                {
                    NotificationId = table.Column<long>(type: "bigint", nullable: false),
                    AlarmZoneId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AlarmZoneNotification", x => x.NotificationId);
                    table.ForeignKey(
                        name: "FK_AlarmZoneNotification_AlarmZones_AlarmZoneId",
                        column: x => x.AlarmZoneId,
                        principalTable: "AlarmZones",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_AlarmZoneNotification_StoredNotifications_NotificationId",
                        column: x => x.NotificationId,
                        principalTable: "StoredNotifications",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "PartitionZone",
                columns: table => new
                {
                    AlarmPartitionId = table.Column<int>(type: "int", nullable: false),
                    AlarmZoneId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PartitionZone", x => new { x.AlarmPartitionId, x.AlarmZoneId });
                    table.ForeignKey(
                        name: "FK_PartitionZone_AlarmPartitions_AlarmPartitionId",
                        column: x => x.AlarmPartitionId,
                        principalTable: "AlarmPartitions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_PartitionZone_AlarmZones_AlarmZoneId",
                        column: x => x.AlarmZoneId,
                        principalTable: "AlarmZones",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "CallNotification",
                columns: table => new
                {
                    NotificationId = table.Column<long>(type: "bigint", nullable: false),
                    CallId = table.Column<Guid>(type: "uniqueidentifier", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CallNotification", x => x.NotificationId);
                    table.ForeignKey(
                        name: "FK_CallNotification_CallLogs_CallId",
                        column: x => x.CallId,
                        principalTable: "CallLogs",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_CallNotification_StoredNotifications_NotificationId",
                        column: x => x.NotificationId,
                        principalTable: "StoredNotifications",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "CardMapping",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    MappingFlag = table.Column<int>(type: "int", nullable: false),
                    NumOfBits = table.Column<int>(type: "int", nullable: false),
                    SiteCodeIn = table.Column<long>(type: "bigint", nullable: false),
                    SiteCodeOut = table.Column<int>(type: "int", nullable: false),
                    CardNumberIn = table.Column<long>(type: "bigint", nullable: false),
                    CardNumberOut = table.Column<long>(type: "bigint", nullable: false),
                    SortOrder = table.Column<int>(type: "int", nullable: false),
                    SiteId = table.Column<int>(type: "int", nullable: true),
                    PanelId = table.Column<int>(type: "int", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CardMapping", x => x.Id);
                    table.ForeignKey(
                        name: "FK_CardMapping_HardwarePanels_PanelId",
                        column: x => x.PanelId,
                        principalTable: "HardwarePanels",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_CardMapping_Sites_SiteId",
                        column: x => x.SiteId,
                        principalTable: "Sites",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "CustomCardFormat",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    NumOfBits = table.Column<int>(type: "int", nullable: false),
                    FixedSiteCode = table.Column<int>(type: "int", nullable: false),
                    SiteCodeStart = table.Column<int>(type: "int", nullable: false),
                    SiteCodeLength = table.Column<int>(type: "int", nullable: false),
                    CardNumberStart = table.Column<int>(type: "int", nullable: false),
                    CardNumberLength = table.Column<int>(type: "int", nullable: false),
                    SiteId = table.Column<int>(type: "int", nullable: true),
                    PanelId = table.Column<int>(type: "int", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CustomCardFormat", x => x.Id);
                    table.ForeignKey(
                        name: "FK_CustomCardFormat_HardwarePanels_PanelId",
                        column: x => x.PanelId,
                        principalTable: "HardwarePanels",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_CustomCardFormat_Sites_SiteId",
                        column: x => x.SiteId,
                        principalTable: "Sites",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "PanelActions",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    ParentPanelId = table.Column<int>(type: "int", nullable: false),
                    ActionType = table.Column<short>(type: "smallint", nullable: false),
                    Condition = table.Column<byte>(type: "tinyint", nullable: false),
                    Target = table.Column<int>(type: "int", nullable: true),
                    Param1 = table.Column<int>(type: "int", nullable: true),
                    Param2 = table.Column<int>(type: "int", nullable: true),
                    ConditionTarget = table.Column<int>(type: "int", nullable: true),
                    LinkedActionIndex = table.Column<int>(type: "int", nullable: true),
                    ActionStartReport = table.Column<bool>(type: "bit", nullable: false),
                    ActionFinishReport = table.Column<bool>(type: "bit", nullable: false),
                    ActionOnly = table.Column<bool>(type: "bit", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PanelActions", x => x.Id);
                    table.ForeignKey(
                        name: "FK_PanelActions_HardwarePanels_ParentPanelId",
                        column: x => x.ParentPanelId,
                        principalTable: "HardwarePanels",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "PanelNotifications",
                columns: table => new
                {
                    NotificationId = table.Column<long>(type: "bigint", nullable: false),
                    PanelId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PanelNotifications", x => x.NotificationId);
                    table.ForeignKey(
                        name: "FK_PanelNotifications_HardwarePanels_PanelId",
                        column: x => x.PanelId,
                        principalTable: "HardwarePanels",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_PanelNotifications_StoredNotifications_NotificationId",
                        column: x => x.NotificationId,
                        principalTable: "StoredNotifications",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "PanelRelayConfigurations",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    DefaultRelayUsage = table.Column<byte>(type: "tinyint", nullable: false),
                    RelayUsage = table.Column<byte>(type: "tinyint", nullable: false),
                    IsNormallyClosed = table.Column<bool>(type: "bit", nullable: false),
                    IndexOnPanel = table.Column<int>(type: "int", nullable: false),
                    DoorIndex = table.Column<int>(type: "int", nullable: false),
                    Name = table.Column<string>(type: "nvarchar(128)", maxLength: 128, nullable: false),
                    DoNotReportEvents = table.Column<bool>(type: "bit", nullable: false),
                    GlobalExternalBuzzer = table.Column<bool>(type: "bit", nullable: false),
                    GlobalExternalBuzzerDisableHeldOpen = table.Column<bool>(type: "bit", nullable: false),
                    ParentPanelId = table.Column<int>(type: "int", nullable: false),
                    CustomerId = table.Column<int>(type: "int", nullable: false),
                    ResetValue = table.Column<bool>(type: "bit", nullable: true),
                    Protected = table.Column<bool>(type: "bit", nullable: true),
                    Virtual = table.Column<bool>(type: "bit", nullable: false),
                    TimeZoneId = table.Column<int>(type: "int", nullable: true),
                    HolidayGroupId = table.Column<int>(type: "int", nullable: true),
                    Target = table.Column<int>(type: "int", nullable: true),
                    Discriminator = table.Column<string>(type: "nvarchar(34)", maxLength: 34, nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PanelRelayConfigurations", x => x.Id);
                    table.ForeignKey(
                        name: "FK_PanelRelayConfigurations_Customers_CustomerId",
                        column: x => x.CustomerId,
                        principalTable: "Customers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_PanelRelayConfigurations_HardwarePanels_ParentPanelId",
                        column: x => x.ParentPanelId,
                        principalTable: "HardwarePanels",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_PanelRelayConfigurations_OutputTimeZones_TimeZoneId",
                        column: x => x.TimeZoneId,
                        principalTable: "OutputTimeZones",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_PanelRelayConfigurations_HolidayIOGroups_HolidayGroupId",
                        column: x => x.HolidayGroupId,
                        principalTable: "HolidayIOGroups",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "LocksetIntegrationDeviceLinks",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    IntegrationDeviceId = table.Column<int>(type: "int", nullable: false),
                    LocalEntityType = table.Column<string>(type: "nvarchar(32)", maxLength: 32, nullable: false),
                    LocalEntityId = table.Column<int>(type: "int", nullable: false),
                    LinkedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    UnlinkedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                    DeletedOn = table.Column<DateTime>(type: "datetime2", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_LocksetIntegrationDeviceLinks", x => x.Id);
                    table.ForeignKey(
                        name: "FK_LocksetIntegrationDeviceLinks_LocksetIntegrationDevices_IntegrationDeviceId",
                        column: x => x.IntegrationDeviceId,
                        principalTable: "LocksetIntegrationDevices",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "ApartmentAssignment",
                columns: table => new
                {
                    ApartmentId = table.Column<int>(type: "int", nullable: false),
                    IntercomId = table.Column<int>(type: "int", nullable: false),
                    ThirdPartyId = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    ForwardListId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ApartmentAssignment", x => new { x.ApartmentId, x.IntercomId });
                    table.ForeignKey(
                        name: "FK_ApartmentAssignment_Apartments_ApartmentId",
                        column: x => x.ApartmentId,
                        principalTable: "Apartments",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_ApartmentAssignment_ForwardLists_ForwardListId",
                        column: x => x.ForwardListId,
                        principalTable: "ForwardLists",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_ApartmentAssignment_Intercoms_IntercomId",
                        column: x => x.IntercomId,
                        principalTable: "Intercoms",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "ForwardListNumber",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Sequence = table.Column<int>(type: "int", nullable: false),
                    Number = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    RingDuration = table.Column<int>(type: "int", nullable: false),
                    ForwardListId = table.Column<int>(type: "int", nullable: false),
                    UserId = table.Column<int>(type: "int", nullable: true),
                    AdministratorId = table.Column<int>(type: "int", nullable: true),
                    SecurityGroupId = table.Column<int>(type: "int", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ForwardListNumber", x => x.Id);
                    table.ForeignKey(
                        name: "FK_ForwardListNumber_Administrators_AdministratorId",
                        column: x => x.AdministratorId,
                        principalTable: "Administrators",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_ForwardListNumber_ForwardLists_ForwardListId",
                        column: x => x.ForwardListId,
                        principalTable: "ForwardLists",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_ForwardListNumber_SecurityGroups_SecurityGroupId",
                        column: x => x.SecurityGroupId,
                        principalTable: "SecurityGroups",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_ForwardListNumber_Users_UserId",
                        column: x => x.UserId,
                        principalTable: "Users",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "IntercomInput",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Index = table.Column<int>(type: "int", nullable: false),
                    IntercomId = table.Column<int>(type: "int", nullable: false),
                    ForwardListId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_IntercomInput", x => x.Id);
                    table.ForeignKey(
                        name: "FK_IntercomInput_ForwardLists_ForwardListId",
                        column: x => x.ForwardListId,
                        principalTable: "ForwardLists",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_IntercomInput_Intercoms_IntercomId",
                        column: x => x.IntercomId,
                        principalTable: "Intercoms",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "PanelInputConfigurations",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    InputUsage = table.Column<int>(type: "int", nullable: false),
                    IsSupervised = table.Column<bool>(type: "bit", nullable: false),
                    IsInverted = table.Column<bool>(type: "bit", nullable: false),
                    DoNotReportEvents = table.Column<bool>(type: "bit", nullable: false),
                    IndexOnPanel = table.Column<int>(type: "int", nullable: false),
                    Name = table.Column<string>(type: "nvarchar(128)", maxLength: 128, nullable: false),
                    DoorIndex = table.Column<int>(type: "int", nullable: true),
                    DetectionTime = table.Column<int>(type: "int", nullable: true),
                    Delay = table.Column<int>(type: "int", nullable: true),
                    Duration = table.Column<int>(type: "int", nullable: true),
                    ReportStart = table.Column<bool>(type: "bit", nullable: true),
                    ReportEnd = table.Column<bool>(type: "bit", nullable: true),
                    LinkedIOIndex = table.Column<int>(type: "int", nullable: true),
                    SoftwareInput = table.Column<bool>(type: "bit", nullable: false),
                    SoftwareInputInitValue = table.Column<bool>(type: "bit", nullable: false),
                    UseLinkedInput = table.Column<bool>(type: "bit", nullable: false),
                    UseLinkedRelay = table.Column<bool>(type: "bit", nullable: false),
                    Virtual = table.Column<bool>(type: "bit", nullable: false),
                    TimeZoneId = table.Column<int>(type: "int", nullable: true),
                    HolidayGroupId = table.Column<int>(type: "int", nullable: true),
                    ParentPanelId = table.Column<int>(type: "int", nullable: false),
                    CustomerId = table.Column<int>(type: "int", nullable: false),
                    OnActionId = table.Column<int>(type: "int", nullable: true),
                    OffActionId = table.Column<int>(type: "int", nullable: true),
                    Discriminator = table.Column<string>(type: "nvarchar(34)", maxLength: 34, nullable: false),
                    InputActionCode = table.Column<int>(type: "int", nullable: true),
                    TargetedOutputs = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    UnconditionalPulse = table.Column<bool>(type: "bit", nullable: true),
                    InputTarget = table.Column<int>(type: "int", nullable: true),
                    DefaultInputUsage = table.Column<int>(type: "int", nullable: true),
                    InputAction2StartDelay = table.Column<byte>(type: "tinyint", nullable: true),
                    InputAction2Code = table.Column<byte>(type: "tinyint", nullable: true),
                    InputAction2Target = table.Column<int>(type: "int", nullable: true),
                    InputActionCondition = table.Column<int>(type: "int", nullable: true),
                    ActionType = table.Column<short>(type: "smallint", nullable: true),
                    Condition = table.Column<byte>(type: "tinyint", nullable: true),
                    Target = table.Column<int>(type: "int", nullable: true),
                    Param1 = table.Column<int>(type: "int", nullable: true),
                    Param2 = table.Column<int>(type: "int", nullable: true),
                    ConditionTarget = table.Column<int>(type: "int", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PanelInputConfigurations", x => x.Id);
                    table.ForeignKey(
                        name: "FK_PanelInputConfigurations_Customers_CustomerId",
                        column: x => x.CustomerId,
                        principalTable: "Customers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_PanelInputConfigurations_HardwarePanels_ParentPanelId",
                        column: x => x.ParentPanelId,
                        principalTable: "HardwarePanels",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_PanelInputConfigurations_HolidayIOGroups_HolidayGroupId",
                        column: x => x.HolidayGroupId,
                        principalTable: "HolidayIOGroups",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_PanelInputConfigurations_InputTimeZones_TimeZoneId",
                        column: x => x.TimeZoneId,
                        principalTable: "InputTimeZones",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_PanelInputConfigurations_PanelActions_OffActionId",
                        column: x => x.OffActionId,
                        principalTable: "PanelActions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_PanelInputConfigurations_PanelActions_OnActionId",
                        column: x => x.OnActionId,
                        principalTable: "PanelActions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "Readers",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Name = table.Column<string>(type: "nvarchar(60)", maxLength: 60, nullable: false),
                    Description = table.Column<string>(type: "nvarchar(255)", maxLength: 255, nullable: true),
                    KeyPadInterval = table.Column<int>(type: "int", nullable: false),
                    BackToBackInterferenceInterval = table.Column<int>(type: "int", nullable: false),
                    BitField = table.Column<int>(type: "int", nullable: false),
                    IndexOnPanel = table.Column<int>(type: "int", nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "datetime2", nullable: true),
                    ReaderActionId = table.Column<int>(type: "int", nullable: true),
                    ReaderTSAction0Id = table.Column<int>(type: "int", nullable: true),
                    ReaderTSAction1Id = table.Column<int>(type: "int", nullable: true),
                    ReaderTSAction2Id = table.Column<int>(type: "int", nullable: true),
                    ReaderTSAction3Id = table.Column<int>(type: "int", nullable: true),
                    ReaderTSAction4Id = table.Column<int>(type: "int", nullable: true),
                    SpecialActionCode0 = table.Column<byte>(type: "tinyint", nullable: false),
                    SpecialActionCode1 = table.Column<byte>(type: "tinyint", nullable: false),
                    SpecialActionCode2 = table.Column<byte>(type: "tinyint", nullable: false),
                    SpecialActionCode3 = table.Column<byte>(type: "tinyint", nullable: false),
                    SpecialActionCode4 = table.Column<byte>(type: "tinyint", nullable: false),
                    TimeStamp = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true),
                    TripleSwipeEnabled = table.Column<bool>(type: "bit", nullable: false),
                    KeypadEnabled = table.Column<bool>(type: "bit", nullable: false),
                    BackToBackFilterEnabled = table.Column<bool>(type: "bit", nullable: false),
                    SameCardFilterInterval = table.Column<int>(type: "int", nullable: false),
                    ReaderInputInterval = table.Column<int>(type: "int", nullable: false),
                    UserActionDisable = table.Column<bool>(type: "bit", nullable: false),
                    ReaderActionValidUserOnly = table.Column<bool>(type: "bit", nullable: false),
                    BlockKeypadAfter5Attempts = table.Column<bool>(type: "bit", nullable: false),
                    OSDPAddress = table.Column<int>(type: "int", nullable: true),
                    OSDPEncryptedDataOnly = table.Column<bool>(type: "bit", nullable: false),
                    SamplingMode = table.Column<int>(type: "int", nullable: false),
                    POEReaderAction = table.Column<int>(type: "int", nullable: false),
                    ParentPanelId = table.Column<int>(type: "int", nullable: false),
                    CustomerId = table.Column<int>(type: "int", nullable: false),
                    BiometricIntegratorId = table.Column<int>(type: "int", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Readers", x => x.Id);
                    table.ForeignKey(
                        name: "FK_Readers_BiometricIntegrators_BiometricIntegratorId",
                        column: x => x.BiometricIntegratorId,
                        principalTable: "BiometricIntegrators",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_Readers_Customers_CustomerId",
                        column: x => x.CustomerId,
                        principalTable: "Customers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_Readers_HardwarePanels_ParentPanelId",
                        column: x => x.ParentPanelId,
                        principalTable: "HardwarePanels",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_Readers_PanelActions_ReaderActionId",
                        column: x => x.ReaderActionId,
                        principalTable: "PanelActions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_Readers_PanelActions_ReaderTSAction0Id",
                        column: x => x.ReaderTSAction0Id,
                        principalTable: "PanelActions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_Readers_PanelActions_ReaderTSAction1Id",
                        column: x => x.ReaderTSAction1Id,
                        principalTable: "PanelActions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_Readers_PanelActions_ReaderTSAction2Id",
                        column: x => x.ReaderTSAction2Id,
                        principalTable: "PanelActions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_Readers_PanelActions_ReaderTSAction3Id",
                        column: x => x.ReaderTSAction3Id,
                        principalTable: "PanelActions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_Readers_PanelActions_ReaderTSAction4Id",
                        column: x => x.ReaderTSAction4Id,
                        principalTable: "PanelActions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "OutputNotifications",
                columns: table => new
                {
                    NotificationId = table.Column<long>(type: "bigint", nullable: false),
                    OutputId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_OutputNotifications", x => x.NotificationId);
                    table.ForeignKey(
                        name: "FK_OutputNotifications_PanelRelayConfigurations_OutputId",
                        column: x => x.OutputId,
                        principalTable: "PanelRelayConfigurations",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_OutputNotifications_StoredNotifications_NotificationId",
                        column: x => x.NotificationId,
                        principalTable: "StoredNotifications",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "InputNotifications",
                columns: table => new
                {
                    NotificationId = table.Column<long>(type: "bigint", nullable: false),
                    InputId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_InputNotifications", x => x.NotificationId);
                    table.ForeignKey(
                        name: "FK_InputNotifications_PanelInputConfigurations_InputId",
                        column: x => x.InputId,
                        principalTable: "PanelInputConfigurations",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_InputNotifications_StoredNotifications_NotificationId",
                        column: x => x.NotificationId,
                        principalTable: "StoredNotifications",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "APGReaderAssignments",
                columns: table => new
                {
                    UserTimeZoneId = table.Column<int>(type: "int", nullable: false),
                    AccessPrivilegeGroupId = table.Column<int>(type: "int", nullable: false),
                    ReaderId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_APGReaderAssignments", x => new { x.UserTimeZoneId, x.AccessPrivilegeGroupId, x.ReaderId });
                    table.ForeignKey(
                        name: "FK_APGReaderAssignments_AccessPrivilegeGroups_AccessPrivilegeGroupId",
                        column: x => x.AccessPrivilegeGroupId,
                        principalTable: "AccessPrivilegeGroups",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_APGReaderAssignments_Readers_ReaderId",
                        column: x => x.ReaderId,
                        principalTable: "Readers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_APGReaderAssignments_UserTimeZones_UserTimeZoneId",
                        column: x => x.UserTimeZoneId,
                        principalTable: "UserTimeZones",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "Doors",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Name = table.Column<string>(type: "nvarchar(60)", maxLength: 60, nullable: false),
                    Description = table.Column<string>(type: "nvarchar(255)", maxLength: 255, nullable: true),
                    Priority = table.Column<int>(type: "int", nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "datetime2", nullable: true),
                    TimeStamp = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true),
                    IndexOnPanel = table.Column<int>(type: "int", nullable: true),
                    DisableForcedOpen = table.Column<bool>(type: "bit", nullable: true),
                    DisableHeldOpen = table.Column<bool>(type: "bit", nullable: true),
                    DisableForcedOpenBuzzer = table.Column<bool>(type: "bit", nullable: true),
                    DisableForcedOpenBuzzerStoppedByDoorClose = table.Column<bool>(type: "bit", nullable: true),
                    DisableHeldOpenBuzzer = table.Column<bool>(type: "bit", nullable: true),
                    DisableHeldOpenBuzzerStoppedByDoorClose = table.Column<bool>(type: "bit", nullable: true),
                    DisableUnlockByMotion = table.Column<bool>(type: "bit", nullable: true),
                    DisableLockAfterDoorOpen = table.Column<bool>(type: "bit", nullable: true),
                    AllowedHeldOpenTime = table.Column<int>(type: "int", nullable: true),
                    UnlockDelay = table.Column<int>(type: "int", nullable: true),
                    UnlockTime = table.Column<int>(type: "int", nullable: true),
                    RexTimeout = table.Column<int>(type: "int", nullable: true),
                    KeepDoorUnlockedWhileInputActive = table.Column<int>(type: "int", nullable: true),
                    DoNotUnlockInput = table.Column<int>(type: "int", nullable: true),
                    DoNotUnlockInputOutsideRequestOnly = table.Column<bool>(type: "bit", nullable: true),
                    DoNotUnlockInputWhenOff = table.Column<bool>(type: "bit", nullable: true),
                    KeepUnlockedInputWhenOff = table.Column<bool>(type: "bit", nullable: true),
                    UseGlobalBuzzer = table.Column<bool>(type: "bit", nullable: true),
                    DisableVisitorPass = table.Column<bool>(type: "bit", nullable: true),
                    InsideReaderId = table.Column<int>(type: "int", nullable: true),
                    OutsideReaderId = table.Column<int>(type: "int", nullable: true),
                    CameraIntegratorId = table.Column<int>(type: "int", nullable: true),
                    ParentPanelId = table.Column<int>(type: "int", nullable: false),
                    CustomerId = table.Column<int>(type: "int", nullable: false),
                    AlarmPartitionId = table.Column<int>(type: "int", nullable: true),
                    Discriminator = table.Column<string>(type: "nvarchar(34)", maxLength: 34, nullable: false),
                    EnableAPB = table.Column<bool>(type: "bit", nullable: true),
                    APBReportUserLocation = table.Column<bool>(type: "bit", nullable: true),
                    OverrideSiteAPBSettings = table.Column<bool>(type: "bit", nullable: true),
                    APBIgnoreDoorContact = table.Column<bool>(type: "bit", nullable: true),
                    APBSoft = table.Column<bool>(type: "bit", nullable: true),
                    APBExcludeSecurity = table.Column<bool>(type: "bit", nullable: true),
                    APBExcludeSupervisor = table.Column<bool>(type: "bit", nullable: true),
                    HandicapUnlockTime = table.Column<int>(type: "int", nullable: true),
                    DualCredentialFirstCardMustBeSupervisor = table.Column<bool>(type: "bit", nullable: true),
                    PlaySoundOnDoorOpen = table.Column<bool>(type: "bit", nullable: true),
                    ComplyWithAlarmControl = table.Column<bool>(type: "bit", nullable: true),
                    AperioAddress = table.Column<byte>(type: "tinyint", nullable: true),
                    HandicapOpenerExists = table.Column<bool>(type: "bit", nullable: true),
                    AutoOpenerNotOpenedWithCard = table.Column<bool>(type: "bit", nullable: true),
                    DoNotUnlockIfPairedDoorOpen = table.Column<bool>(type: "bit", nullable: true),
                    AutoOpenerOpenWithRex = table.Column<bool>(type: "bit", nullable: true),
                    AutoOpenerOpenWithMotion = table.Column<bool>(type: "bit", nullable: true),
                    DoNotUnlockOnEmergencyAlarm = table.Column<bool>(type: "bit", nullable: true),
                    HandicapUnlockDelay = table.Column<int>(type: "int", nullable: true),
                    EnableAPBTimeOut = table.Column<bool>(type: "bit", nullable: true),
                    APBTimeOut = table.Column<int>(type: "int", nullable: true),
                    SmartPowerControl = table.Column<bool>(type: "bit", nullable: true),
                    REXUnlockTime = table.Column<int>(type: "int", nullable: true),
                    SuppressMotionOnDoorOpen = table.Column<bool>(type: "bit", nullable: true),
                    EnableHeldOpenInPublicMode = table.Column<bool>(type: "bit", nullable: true),
                    DisableHeldOpenPreWarning = table.Column<bool>(type: "bit", nullable: true),
                    HeldOpenBuzzerTime = table.Column<int>(type: "int", nullable: true),
                    HeldOpenPublicBuzzerTime = table.Column<int>(type: "int", nullable: true),
                    HolidayTimeZoneGroupId = table.Column<int>(type: "int", nullable: true),
                    DoorTimeZoneId = table.Column<int>(type: "int", nullable: true),
                    InsideAreaId = table.Column<int>(type: "int", nullable: true),
                    OutsideAreaId = table.Column<int>(type: "int", nullable: true),
                    SecurityLevelId = table.Column<int>(type: "int", nullable: true),
                    SerialNumber = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    AccessPointType = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    AccesPointId = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Online = table.Column<bool>(type: "bit", nullable: true),
                    ShowEvents = table.Column<bool>(type: "bit", nullable: true),
                    Confirmed = table.Column<bool>(type: "bit", nullable: true),
                    SyncStatus = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    LastSeen = table.Column<DateTime>(type: "datetime2", nullable: true),
                    TimeOfLastCommunicationError = table.Column<DateTime>(type: "datetime2", nullable: true),
                    FirmwareVersion = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    FirmwareVersionInProgress = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    IsFirmwareTampered = table.Column<bool>(type: "bit", nullable: true),
                    Tampered = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    BatteryLevel = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    BatteryStatus = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    DcVoltage = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    AccessPointDescription = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    LockState = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    DoorState = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    RadioFirmwareVersion = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    NetworkSSID = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    NetWorkSecurityType = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    ReloadReason = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    ReloadTime = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    ExtendedUnlockTime = table.Column<int>(type: "int", nullable: true),
                    ParentDSRID = table.Column<int>(type: "int", nullable: true),
                    AssaDSRId = table.Column<int>(type: "int", nullable: true),
                    KabaEvoDeviceId = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    KeyCodeEnabled = table.Column<bool>(type: "bit", nullable: true),
                    Volume = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    OneTouchRelock = table.Column<bool>(type: "bit", nullable: true),
                    AutoRelockTime = table.Column<int>(type: "int", nullable: true),
                    AutoRelockEnabled = table.Column<bool>(type: "bit", nullable: true),
                    IntegrationConfigId = table.Column<int>(type: "int", nullable: true),
                    ExternalDeviceId = table.Column<string>(type: "nvarchar(128)", maxLength: 128, nullable: true),
                    ExternalKey = table.Column<string>(type: "nvarchar(128)", maxLength: 128, nullable: true),
                    ParentExternalDeviceId = table.Column<string>(type: "nvarchar(128)", maxLength: 128, nullable: true),
                    IntegrationDataJson = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    MasterCredentialId = table.Column<int>(type: "int", nullable: true),
                    DeviceReference = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    DeviceType = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    SerialNumberShort = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    SerialNumberLong = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    SiteReference = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    GatewaySerialNumber = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    GatewayName = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    LinkId = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    SchlageGatewayId = table.Column<int>(type: "int", nullable: true),
                    OperateTime = table.Column<int>(type: "int", nullable: true),
                    ExtendedOperateTime = table.Column<int>(type: "int", nullable: true),
                    InputId = table.Column<int>(type: "int", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Doors", x => x.Id);
                    table.ForeignKey(
                        name: "FK_Doors_AlarmPartitions_AlarmPartitionId",
                        column: x => x.AlarmPartitionId,
                        principalTable: "AlarmPartitions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_Doors_Areas_InsideAreaId",
                        column: x => x.InsideAreaId,
                        principalTable: "Areas",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_Doors_Areas_OutsideAreaId",
                        column: x => x.OutsideAreaId,
                        principalTable: "Areas",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_Doors_CameraIntegrators_CameraIntegratorId",
                        column: x => x.CameraIntegratorId,
                        principalTable: "CameraIntegrators",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_Doors_Cards_MasterCredentialId",
                        column: x => x.MasterCredentialId,
                        principalTable: "Cards",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_Doors_Customers_CustomerId",
                        column: x => x.CustomerId,
                        principalTable: "Customers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_Doors_DoorTimeZones_DoorTimeZoneId",
                        column: x => x.DoorTimeZoneId,
                        principalTable: "DoorTimeZones",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_Doors_HardwarePanels_AssaDSRId",
                        column: x => x.AssaDSRId,
                        principalTable: "HardwarePanels",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_Doors_HardwarePanels_ParentDSRID",
                        column: x => x.ParentDSRID,
                        principalTable: "HardwarePanels",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_Doors_HardwarePanels_ParentPanelId",
                        column: x => x.ParentPanelId,
                        principalTable: "HardwarePanels",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_Doors_HardwarePanels_SchlageGatewayId",
                        column: x => x.SchlageGatewayId,
                        principalTable: "HardwarePanels",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_Doors_HolidayDoorGroups_HolidayTimeZoneGroupId",
                        column: x => x.HolidayTimeZoneGroupId,
                        principalTable: "HolidayDoorGroups",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_Doors_LocksetIntegrationConfigs_IntegrationConfigId",
                        column: x => x.IntegrationConfigId,
                        principalTable: "LocksetIntegrationConfigs",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_Doors_PanelInputConfigurations_InputId",
                        column: x => x.InputId,
                        principalTable: "PanelInputConfigurations",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_Doors_Readers_InsideReaderId",
                        column: x => x.InsideReaderId,
                        principalTable: "Readers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_Doors_Readers_OutsideReaderId",
                        column: x => x.OutsideReaderId,
                        principalTable: "Readers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_Doors_SecurityLevels_SecurityLevelId",
                        column: x => x.SecurityLevelId,
                        principalTable: "SecurityLevels",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "Elevators",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Name = table.Column<string>(type: "nvarchar(60)", maxLength: 60, nullable: false),
                    Description = table.Column<string>(type: "nvarchar(255)", maxLength: 255, nullable: true),
                    DeletedOn = table.Column<DateTime>(type: "datetime2", nullable: true),
                    TimeStamp = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true),
                    InputsInverted = table.Column<bool>(type: "bit", nullable: false),
                    OutputsNormallyClosed = table.Column<bool>(type: "bit", nullable: false),
                    CameraIntegratorId = table.Column<int>(type: "int", nullable: true),
                    ParentPanelId = table.Column<int>(type: "int", nullable: false),
                    CustomerId = table.Column<int>(type: "int", nullable: false),
                    ButtonSensing = table.Column<bool>(type: "bit", nullable: false),
                    BritishFloorNumbering = table.Column<bool>(type: "bit", nullable: false),
                    ReaderId = table.Column<int>(type: "int", nullable: true),
                    RelayPulseTime = table.Column<int>(type: "int", nullable: false),
                    InputWaitTime = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Elevators", x => x.Id);
                    table.ForeignKey(
                        name: "FK_Elevators_CameraIntegrators_CameraIntegratorId",
                        column: x => x.CameraIntegratorId,
                        principalTable: "CameraIntegrators",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_Elevators_Customers_CustomerId",
                        column: x => x.CustomerId,
                        principalTable: "Customers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_Elevators_HardwarePanels_ParentPanelId",
                        column: x => x.ParentPanelId,
                        principalTable: "HardwarePanels",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_Elevators_Readers_ReaderId",
                        column: x => x.ReaderId,
                        principalTable: "Readers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "ReaderNotifications",
                columns: table => new
                {
                    NotificationId = table.Column<long>(type: "bigint", nullable: false),
                    ReaderId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ReaderNotifications", x => x.NotificationId);
                    table.ForeignKey(
                        name: "FK_ReaderNotifications_Readers_ReaderId",
                        column: x => x.ReaderId,
                        principalTable: "Readers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_ReaderNotifications_StoredNotifications_NotificationId",
                        column: x => x.NotificationId,
                        principalTable: "StoredNotifications",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "UserReaderPanelActions",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    UserId = table.Column<int>(type: "int", nullable: false),
                    ReaderId = table.Column<int>(type: "int", nullable: false),
                    PanelActionId = table.Column<int>(type: "int", nullable: false),
                    POEAction = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_UserReaderPanelActions", x => x.Id);
                    table.ForeignKey(
                        name: "FK_UserReaderPanelActions_PanelActions_PanelActionId",
                        column: x => x.PanelActionId,
                        principalTable: "PanelActions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_UserReaderPanelActions_Readers_ReaderId",
                        column: x => x.ReaderId,
                        principalTable: "Readers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_UserReaderPanelActions_Users_UserId",
                        column: x => x.UserId,
                        principalTable: "Users",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "VisitorAccessLink",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    StartedOn = table.Column<DateTime>(type: "datetime2", nullable: true),
                    ExpiresOn = table.Column<DateTime>(type: "datetime2", nullable: true),
                    NumOfUses = table.Column<int>(type: "int", nullable: false),
                    Identifier = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    CreatedOn = table.Column<DateTime>(type: "datetime2", nullable: true),
                    Disabled = table.Column<bool>(type: "bit", nullable: false),
                    MobileCredentialId = table.Column<int>(type: "int", nullable: false),
                    ReaderId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_VisitorAccessLink", x => x.Id);
                    table.ForeignKey(
                        name: "FK_VisitorAccessLink_MobileCredentials_MobileCredentialId",
                        column: x => x.MobileCredentialId,
                        principalTable: "MobileCredentials",
                        principalColumn: "CardId",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_VisitorAccessLink_Readers_ReaderId",
                        column: x => x.ReaderId,
                        principalTable: "Readers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "DoorBaseTag",
                columns: table => new
                {
                    DoorsId = table.Column<int>(type: "int", nullable: false),
                    TagsId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_DoorBaseTag", x => new { x.DoorsId, x.TagsId });
                    table.ForeignKey(
                        name: "FK_DoorBaseTag_Doors_DoorsId",
                        column: x => x.DoorsId,
                        principalTable: "Doors",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_DoorBaseTag_Tags_TagsId",
                        column: x => x.TagsId,
                        principalTable: "Tags",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "DoorDSRAccessPoints",
                columns: table => new
                {
                    DSR_Id = table.Column<int>(type: "int", nullable: false),
                    AccessPoint_Id = table.Column<int>(type: "int", nullable: false),
                    DSRAccessPointId = table.Column<int>(type: "int", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_DoorDSRAccessPoints", x => new { x.DSR_Id, x.AccessPoint_Id });
                    table.ForeignKey(
                        name: "FK_DoorDSRAccessPoints_Doors_DSRAccessPointId",
                        column: x => x.DSRAccessPointId,
                        principalTable: "Doors",
                        principalColumn: "Id");
                    table.ForeignKey(
                        name: "FK_DoorDSRAccessPoints_HardwarePanels_DSR_Id",
                        column: x => x.DSR_Id,
                        principalTable: "HardwarePanels",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "DoorNotifications",
                columns: table => new
                {
                    NotificationId = table.Column<long>(type: "bigint", nullable: false),
                    DoorId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_DoorNotifications", x => x.NotificationId);
                    table.ForeignKey(
                        name: "FK_DoorNotifications_Doors_DoorId",
                        column: x => x.DoorId,
                        principalTable: "Doors",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_DoorNotifications_StoredNotifications_NotificationId",
                        column: x => x.NotificationId,
                        principalTable: "StoredNotifications",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "DoorOneTimeRunTimeZones",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    PartitionId = table.Column<int>(type: "int", nullable: false),
                    Name = table.Column<string>(type: "nvarchar(60)", maxLength: 60, nullable: false),
                    Description = table.Column<string>(type: "nvarchar(255)", maxLength: 255, nullable: true),
                    TimeStamp = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true),
                    StartTime = table.Column<DateTime>(type: "datetime2", nullable: false),
                    StopTime = table.Column<DateTime>(type: "datetime2", nullable: false),
                    TimeSpanState = table.Column<int>(type: "int", nullable: false),
                    GroupId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    DoorId = table.Column<int>(type: "int", nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "datetime2", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_DoorOneTimeRunTimeZones", x => x.Id);
                    table.ForeignKey(
                        name: "FK_DoorOneTimeRunTimeZones_Doors_DoorId",
                        column: x => x.DoorId,
                        principalTable: "Doors",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_DoorOneTimeRunTimeZones_Partitions_PartitionId",
                        column: x => x.PartitionId,
                        principalTable: "Partitions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "IntercomDoorAssociation",
                columns: table => new
                {
                    IntercomId = table.Column<int>(type: "int", nullable: false),
                    DoorId = table.Column<int>(type: "int", nullable: false),
                    DTMFCode = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    UnlockDelay = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_IntercomDoorAssociation", x => new { x.IntercomId, x.DoorId });
                    table.ForeignKey(
                        name: "FK_IntercomDoorAssociation_Doors_DoorId",
                        column: x => x.DoorId,
                        principalTable: "Doors",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_IntercomDoorAssociation_Intercoms_IntercomId",
                        column: x => x.IntercomId,
                        principalTable: "Intercoms",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "SchlageLockDbUpdates",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    CreatedOn = table.Column<DateTime>(type: "datetime2", nullable: false),
                    SentOn = table.Column<DateTime>(type: "datetime2", nullable: true),
                    CompletedOn = table.Column<DateTime>(type: "datetime2", nullable: true),
                    State = table.Column<int>(type: "int", nullable: false),
                    Contents = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    ScheduleMap = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    CredentialCount = table.Column<int>(type: "int", nullable: false),
                    AddCount = table.Column<int>(type: "int", nullable: false),
                    UpdateCount = table.Column<int>(type: "int", nullable: false),
                    DeleteCount = table.Column<int>(type: "int", nullable: false),
                    LockId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SchlageLockDbUpdates", x => x.Id);
                    table.ForeignKey(
                        name: "FK_SchlageLockDbUpdates_Doors_LockId",
                        column: x => x.LockId,
                        principalTable: "Doors",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "AlertRules",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    StartTime = table.Column<DateTime>(type: "datetime2", nullable: true),
                    EndTime = table.Column<DateTime>(type: "datetime2", nullable: true),
                    DayOfWeek = table.Column<int>(type: "int", nullable: false),
                    Priority = table.Column<int>(type: "int", nullable: false),
                    NotificationTypes = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Message = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    ExpiryTime = table.Column<int>(type: "int", nullable: true),
                    EmailRecipients = table.Column<bool>(type: "bit", nullable: false),
                    NotificationValues = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    AlertPriority = table.Column<int>(type: "int", nullable: false),
                    RequiresMessage = table.Column<bool>(type: "bit", nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "datetime2", nullable: true),
                    CustomerId = table.Column<int>(type: "int", nullable: false),
                    PartitionId = table.Column<int>(type: "int", nullable: false),
                    PanelId = table.Column<int>(type: "int", nullable: true),
                    DoorId = table.Column<int>(type: "int", nullable: true),
                    ReaderId = table.Column<int>(type: "int", nullable: true),
                    ElevatorId = table.Column<int>(type: "int", nullable: true),
                    AreaId = table.Column<int>(type: "int", nullable: true),
                    InputId = table.Column<int>(type: "int", nullable: true),
                    OutputId = table.Column<int>(type: "int", nullable: true),
                    UserId = table.Column<int>(type: "int", nullable: true),
                    ActionPlanId = table.Column<int>(type: "int", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AlertRules", x => x.Id);
                    table.ForeignKey(
                        name: "FK_AlertRules_ActionPlans_ActionPlanId",
                        column: x => x.ActionPlanId,
                        principalTable: "ActionPlans",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_AlertRules_Areas_AreaId",
                        column: x => x.AreaId,
                        principalTable: "Areas",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_AlertRules_Customers_CustomerId",
                        column: x => x.CustomerId,
                        principalTable: "Customers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_AlertRules_Doors_DoorId",
                        column: x => x.DoorId,
                        principalTable: "Doors",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_AlertRules_Elevators_ElevatorId",
                        column: x => x.ElevatorId,
                        principalTable: "Elevators",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_AlertRules_HardwarePanels_PanelId",
                        column: x => x.PanelId,
                        principalTable: "HardwarePanels",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_AlertRules_PanelInputConfigurations_InputId",
                        column: x => x.InputId,
                        principalTable: "PanelInputConfigurations",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_AlertRules_PanelRelayConfigurations_OutputId",
                        column: x => x.OutputId,
                        principalTable: "PanelRelayConfigurations",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_AlertRules_Partitions_PartitionId",
                        column: x => x.PartitionId,
                        principalTable: "Partitions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_AlertRules_Readers_ReaderId",
                        column: x => x.ReaderId,
                        principalTable: "Readers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_AlertRules_Users_UserId",
                        column: x => x.UserId,
                        principalTable: "Users",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "ElevatorNotifications",
                columns: table => new
                {
                    NotificationId = table.Column<long>(type: "bigint", nullable: false),
                    ElevatorId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ElevatorNotifications", x => x.NotificationId);
                    table.ForeignKey(
                        name: "FK_ElevatorNotifications_Elevators_ElevatorId",
                        column: x => x.ElevatorId,
                        principalTable: "Elevators",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_ElevatorNotifications_StoredNotifications_NotificationId",
                        column: x => x.NotificationId,
                        principalTable: "StoredNotifications",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "Floors",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Name = table.Column<string>(type: "nvarchar(60)", maxLength: 60, nullable: false),
                    Description = table.Column<string>(type: "nvarchar(255)", maxLength: 255, nullable: true),
                    FloorNumber = table.Column<int>(type: "int", nullable: false),
                    Disabled = table.Column<bool>(type: "bit", nullable: false),
                    RelayIndex = table.Column<int>(type: "int", nullable: false),
                    ExpanderIndex = table.Column<int>(type: "int", nullable: false),
                    HolidayTimeZoneGroupId = table.Column<int>(type: "int", nullable: false),
                    FloorTimeZoneId = table.Column<int>(type: "int", nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "datetime2", nullable: true),
                    TimeStamp = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true),
                    ParentlId = table.Column<int>(type: "int", nullable: false),
                    CustomerId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Floors", x => x.Id);
                    table.ForeignKey(
                        name: "FK_Floors_Customers_CustomerId",
                        column: x => x.CustomerId,
                        principalTable: "Customers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_Floors_Elevators_ParentlId",
                        column: x => x.ParentlId,
                        principalTable: "Elevators",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_Floors_FloorTimeZones_FloorTimeZoneId",
                        column: x => x.FloorTimeZoneId,
                        principalTable: "FloorTimeZones",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_Floors_HolidayFloorGroups_HolidayTimeZoneGroupId",
                        column: x => x.HolidayTimeZoneGroupId,
                        principalTable: "HolidayFloorGroups",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "IntercomElevatorAssociation",
                columns: table => new
                {
                    IntercomId = table.Column<int>(type: "int", nullable: false),
                    ElevatorId = table.Column<int>(type: "int", nullable: false),
                    DTMFCode = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    UnlockDelay = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_IntercomElevatorAssociation", x => new { x.IntercomId, x.ElevatorId });
                    table.ForeignKey(
                        name: "FK_IntercomElevatorAssociation_Elevators_ElevatorId",
                        column: x => x.ElevatorId,
                        principalTable: "Elevators",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_IntercomElevatorAssociation_Intercoms_IntercomId",
                        column: x => x.IntercomId,
                        principalTable: "Intercoms",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "AlertNotifications",
                columns: table => new
                {
                    NotificationId = table.Column<long>(type: "bigint", nullable: false),
                    ExpiresOn = table.Column<DateTime>(type: "datetime2", nullable: true),
                    Specifications = table.Column<string>(type: "nvarchar(4)", maxLength: 4, nullable: false),
                    AlertRuleId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AlertNotifications", x => x.NotificationId);
                    table.ForeignKey(
                        name: "FK_AlertNotifications_AlertRules_AlertRuleId",
                        column: x => x.AlertRuleId,
                        principalTable: "AlertRules",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_AlertNotifications_StoredNotifications_NotificationId",
                        column: x => x.NotificationId,
                        principalTable: "StoredNotifications",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "AlertRuleRequirements",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    AlertRuleId = table.Column<int>(type: "int", nullable: false),
                    AdministratorId = table.Column<int>(type: "int", nullable: true),
                    RuleGroupId = table.Column<int>(type: "int", nullable: true),
                    Permission = table.Column<string>(type: "nvarchar(50)", maxLength: 50, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AlertRuleRequirements", x => x.Id);
                    table.ForeignKey(
                        name: "FK_AlertRuleRequirements_Administrators_AdministratorId",
                        column: x => x.AdministratorId,
                        principalTable: "Administrators",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_AlertRuleRequirements_AlertRules_AlertRuleId",
                        column: x => x.AlertRuleId,
                        principalTable: "AlertRules",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_AlertRuleRequirements_RuleGroups_RuleGroupId",
                        column: x => x.RuleGroupId,
                        principalTable: "RuleGroups",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "APGFloorAssignments",
                columns: table => new
                {
                    UserTimeZoneId = table.Column<int>(type: "int", nullable: false),
                    AccessPrivilegeGroupId = table.Column<int>(type: "int", nullable: false),
                    FloorId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_APGFloorAssignments", x => new { x.UserTimeZoneId, x.AccessPrivilegeGroupId, x.FloorId });
                    table.ForeignKey(
                        name: "FK_APGFloorAssignments_AccessPrivilegeGroups_AccessPrivilegeGroupId",
                        column: x => x.AccessPrivilegeGroupId,
                        principalTable: "AccessPrivilegeGroups",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_APGFloorAssignments_Floors_FloorId",
                        column: x => x.FloorId,
                        principalTable: "Floors",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_APGFloorAssignments_UserTimeZones_UserTimeZoneId",
                        column: x => x.UserTimeZoneId,
                        principalTable: "UserTimeZones",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "FloorNotifications",
                columns: table => new
                {
                    NotificationId = table.Column<long>(type: "bigint", nullable: false),
                    FloorId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_FloorNotifications", x => x.NotificationId);
                    table.ForeignKey(
                        name: "FK_FloorNotifications_Floors_FloorId",
                        column: x => x.FloorId,
                        principalTable: "Floors",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_FloorNotifications_StoredNotifications_NotificationId",
                        column: x => x.NotificationId,
                        principalTable: "StoredNotifications",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "FloorOneTimeRunTimeZones",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    PartitionId = table.Column<int>(type: "int", nullable: false),
                    Name = table.Column<string>(type: "nvarchar(60)", maxLength: 60, nullable: false),
                    Description = table.Column<string>(type: "nvarchar(255)", maxLength: 255, nullable: true),
                    TimeStamp = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: true),
                    StartTime = table.Column<DateTime>(type: "datetime2", nullable: false),
                    StopTime = table.Column<DateTime>(type: "datetime2", nullable: false),
                    TimeSpanState = table.Column<int>(type: "int", nullable: false),
                    GroupId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    DeletedOn = table.Column<DateTime>(type: "datetime2", nullable: true),
                    FloorId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_FloorOneTimeRunTimeZones", x => x.Id);
                    table.ForeignKey(
                        name: "FK_FloorOneTimeRunTimeZones_Floors_FloorId",
                        column: x => x.FloorId,
                        principalTable: "Floors",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_FloorOneTimeRunTimeZones_Partitions_PartitionId",
                        column: x => x.PartitionId,
                        principalTable: "Partitions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "AlertAcknowledgements",
                columns: table => new
                {
                    AdministratorId = table.Column<int>(type: "int", nullable: false),
                    AlertNotificationId = table.Column<long>(type: "bigint", nullable: false),
                    AcknowledgedOn = table.Column<DateTime>(type: "datetime2", nullable: false),
                    Message = table.Column<string>(type: "nvarchar(255)", maxLength: 255, nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AlertAcknowledgements", x => new { x.AlertNotificationId, x.AdministratorId });
                    table.ForeignKey(
                        name: "FK_AlertAcknowledgements_Administrators_AdministratorId",
                        column: x => x.AdministratorId,
                        principalTable: "Administrators",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_AlertAcknowledgements_AlertNotifications_AlertNotificationId",
                        column: x => x.AlertNotificationId,
                        principalTable: "AlertNotifications",
                        principalColumn: "NotificationId",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "AlertRequirements",
                columns: table => new
                {
                    Id = table.Column<long>(type: "bigint", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    AlertNotificationId = table.Column<long>(type: "bigint", nullable: false),
                    AdministratorId = table.Column<int>(type: "int", nullable: true),
                    RuleGroupId = table.Column<int>(type: "int", nullable: true),
                    AdministratorPermission = table.Column<string>(type: "nvarchar(50)", maxLength: 50, nullable: true),
                    Priority = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AlertRequirements", x => x.Id);
                    table.ForeignKey(
                        name: "FK_AlertRequirements_Administrators_AdministratorId",
                        column: x => x.AdministratorId,
                        principalTable: "Administrators",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_AlertRequirements_AlertNotifications_AlertNotificationId",
                        column: x => x.AlertNotificationId,
                        principalTable: "AlertNotifications",
                        principalColumn: "NotificationId",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_AlertRequirements_RuleGroups_RuleGroupId",
                        column: x => x.RuleGroupId,
                        principalTable: "RuleGroups",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "CameraAnalytics",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Name = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Token = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    CreatedOn = table.Column<DateTime>(type: "datetime2", nullable: false),
                    LastUpdated = table.Column<DateTime>(type: "datetime2", nullable: false),
                    SupportedModules = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    CameraId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CameraAnalytics", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "CameraCellMotionDetector",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Sensitivity = table.Column<int>(type: "int", nullable: false),
                    Info_Columns = table.Column<int>(type: "int", nullable: true),
                    Info_Rows = table.Column<int>(type: "int", nullable: true),
                    Info_XScale = table.Column<float>(type: "real", nullable: true),
                    Info_YScale = table.Column<float>(type: "real", nullable: true),
                    Info_XTranslate = table.Column<int>(type: "int", nullable: true),
                    Info_YTranslate = table.Column<int>(type: "int", nullable: true),
                    AnalyticsId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CameraCellMotionDetector", x => x.Id);
                    table.ForeignKey(
                        name: "FK_CameraCellMotionDetector_CameraAnalytics_AnalyticsId",
                        column: x => x.AnalyticsId,
                        principalTable: "CameraAnalytics",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "CameraAssociations",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    IsPrimary = table.Column<bool>(type: "bit", nullable: false),
                    CameraId = table.Column<int>(type: "int", nullable: false),
                    DoorId = table.Column<int>(type: "int", nullable: true),
                    MonitoredDoorId = table.Column<int>(type: "int", nullable: true),
                    ElevatorId = table.Column<int>(type: "int", nullable: true),
                    CameraPreset = table.Column<string>(type: "nvarchar(max)", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CameraAssociations", x => x.Id);
                    table.ForeignKey(
                        name: "FK_CameraAssociations_Doors_DoorId",
                        column: x => x.DoorId,
                        principalTable: "Doors",
                        principalColumn: "Id");
                    table.ForeignKey(
                        name: "FK_CameraAssociations_Doors_MonitoredDoorId",
                        column: x => x.MonitoredDoorId,
                        principalTable: "Doors",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_CameraAssociations_Elevators_ElevatorId",
                        column: x => x.ElevatorId,
                        principalTable: "Elevators",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "CameraAudioEncoderConfiguration",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Name = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Token = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    AudioEncoderConfigOptions = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Codec = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Bitrate = table.Column<int>(type: "int", nullable: false),
                    SampleRate = table.Column<int>(type: "int", nullable: false),
                    CreatedOn = table.Column<DateTime>(type: "datetime2", nullable: false),
                    LastUpdated = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CameraId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CameraAudioEncoderConfiguration", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "CameraCellMotionDetectorRule",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Name = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    CameraProfileId = table.Column<int>(type: "int", nullable: true),
                    AnalyticsId = table.Column<int>(type: "int", nullable: true),
                    Discriminator = table.Column<string>(type: "nvarchar(34)", maxLength: 34, nullable: false),
                    MinCount = table.Column<int>(type: "int", nullable: true),
                    AlarmOnDelay = table.Column<int>(type: "int", nullable: true),
                    AlarmOffDelay = table.Column<int>(type: "int", nullable: true),
                    ActiveCells = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    CameraCellMotionDetectorId = table.Column<int>(type: "int", nullable: true),
                    Color = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Regions = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    VectorThreshold = table.Column<int>(type: "int", nullable: true),
                    VectorDetections = table.Column<int>(type: "int", nullable: true),
                    OnDetections = table.Column<int>(type: "int", nullable: true),
                    OffDetections = table.Column<int>(type: "int", nullable: true),
                    TotalFrames = table.Column<int>(type: "int", nullable: true),
                    MinDetectionLength = table.Column<int>(type: "int", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CameraCellMotionDetectorRule", x => x.Id);
                    table.ForeignKey(
                        name: "FK_CameraCellMotionDetectorRule_CameraAnalytics_AnalyticsId",
                        column: x => x.AnalyticsId,
                        principalTable: "CameraAnalytics",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_CameraCellMotionDetectorRule_CameraCellMotionDetector_CameraCellMotionDetectorId",
                        column: x => x.CameraCellMotionDetectorId,
                        principalTable: "CameraCellMotionDetector",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "CameraNotification",
                columns: table => new
                {
                    NotificationId = table.Column<long>(type: "bigint", nullable: false),
                    CameraId = table.Column<int>(type: "int", nullable: false),
                    HasSnapshot = table.Column<bool>(type: "bit", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CameraNotification", x => x.NotificationId);
                    table.ForeignKey(
                        name: "FK_CameraNotification_StoredNotifications_NotificationId",
                        column: x => x.NotificationId,
                        principalTable: "StoredNotifications",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "CameraPreset",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    SourceId = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Name = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    CameraId = table.Column<int>(type: "int", nullable: false),
                    CameraProfileId = table.Column<int>(type: "int", nullable: true),
                    CreatedOn = table.Column<DateTime>(type: "datetime2", nullable: false),
                    LastUpdated = table.Column<DateTime>(type: "datetime2", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CameraPreset", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "CameraProfile",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Name = table.Column<string>(type: "nvarchar(255)", maxLength: 255, nullable: false),
                    Enable = table.Column<bool>(type: "bit", nullable: false),
                    Token = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    CreatedOn = table.Column<DateTime>(type: "datetime2", nullable: false),
                    LastUpdated = table.Column<DateTime>(type: "datetime2", nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "datetime2", nullable: true),
                    BufferRecordings = table.Column<bool>(type: "bit", nullable: false),
                    PreBufferDuration = table.Column<int>(type: "int", nullable: false),
                    PreMotionDuration = table.Column<int>(type: "int", nullable: false),
                    PostMotionDuration = table.Column<int>(type: "int", nullable: false),
                    TransportProtocol = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    VideoSourceToken = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    VideoSourceConfigurationToken = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    PTZToken = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    AnalyticsToken = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    VideoEncoderConfigurationToken = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    AudioSourceToken = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    AudioEncoderConfigurationToken = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    VideoSourceConfigurationId = table.Column<int>(type: "int", nullable: true),
                    VideoEncoderConfigurationId = table.Column<int>(type: "int", nullable: true),
                    AudioEncoderConfigurationId = table.Column<int>(type: "int", nullable: true),
                    AnalyticsId = table.Column<int>(type: "int", nullable: true),
                    CameraId = table.Column<int>(type: "int", nullable: false),
                    ScheduleId = table.Column<int>(type: "int", nullable: true),
                    MotionEngine = table.Column<int>(type: "int", nullable: false),
                    CameraVideoSourceId = table.Column<int>(type: "int", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CameraProfile", x => x.Id);
                    table.ForeignKey(
                        name: "FK_CameraProfile_CameraAnalytics_AnalyticsId",
                        column: x => x.AnalyticsId,
                        principalTable: "CameraAnalytics",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_CameraProfile_CameraAudioEncoderConfiguration_AudioEncoderConfigurationId",
                        column: x => x.AudioEncoderConfigurationId,
                        principalTable: "CameraAudioEncoderConfiguration",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_CameraProfile_RecordingSchedules_ScheduleId",
                        column: x => x.ScheduleId,
                        principalTable: "RecordingSchedules",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "CameraProfileNotification",
                columns: table => new
                {
                    NotificationId = table.Column<long>(type: "bigint", nullable: false),
                    CameraProfileId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CameraProfileNotification", x => x.NotificationId);
                    table.ForeignKey(
                        name: "FK_CameraProfileNotification_CameraProfile_CameraProfileId",
                        column: x => x.CameraProfileId,
                        principalTable: "CameraProfile",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_CameraProfileNotification_StoredNotifications_NotificationId",
                        column: x => x.NotificationId,
                        principalTable: "StoredNotifications",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "Cameras",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Name = table.Column<string>(type: "nvarchar(255)", maxLength: 255, nullable: false),
                    Description = table.Column<string>(type: "nvarchar(255)", maxLength: 255, nullable: true),
                    Manufacturer = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Model = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    SerialNumber = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    FirmwareVersion = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Enable = table.Column<bool>(type: "bit", nullable: false),
                    CreatedOn = table.Column<DateTime>(type: "datetime2", nullable: false),
                    LastUpdated = table.Column<DateTime>(type: "datetime2", nullable: true),
                    Abilities = table.Column<int>(type: "int", nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "datetime2", nullable: true),
                    PartitionId = table.Column<int>(type: "int", nullable: false),
                    CameraIntegratorId = table.Column<int>(type: "int", nullable: false),
                    Discriminator = table.Column<string>(type: "nvarchar(21)", maxLength: 21, nullable: false),
                    IpAddress = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Username = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Password = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Capabilities = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    SupportPTZ = table.Column<bool>(type: "bit", nullable: true),
                    HardDelete = table.Column<bool>(type: "bit", nullable: true),
                    ParentCameraId = table.Column<int>(type: "int", nullable: true),
                    PrimaryProfileId = table.Column<int>(type: "int", nullable: true),
                    SecondaryProfileId = table.Column<int>(type: "int", nullable: true),
                    SourceId = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    SourceAddr = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Data = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    ServerName = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    LastSyncId = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    SyncFailed = table.Column<bool>(type: "bit", nullable: true),
                    LastSynced = table.Column<DateTime>(type: "datetime2", nullable: true),
                    CameraState = table.Column<int>(type: "int", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Cameras", x => x.Id);
                    table.ForeignKey(
                        name: "FK_Cameras_CameraIntegrators_CameraIntegratorId",
                        column: x => x.CameraIntegratorId,
                        principalTable: "CameraIntegrators",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_Cameras_CameraProfile_PrimaryProfileId",
                        column: x => x.PrimaryProfileId,
                        principalTable: "CameraProfile",
                        principalColumn: "Id");
                    table.ForeignKey(
                        name: "FK_Cameras_CameraProfile_SecondaryProfileId",
                        column: x => x.SecondaryProfileId,
                        principalTable: "CameraProfile",
                        principalColumn: "Id");
                    table.ForeignKey(
                        name: "FK_Cameras_Cameras_ParentCameraId",
                        column: x => x.ParentCameraId,
                        principalTable: "Cameras",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_Cameras_Partitions_PartitionId",
                        column: x => x.PartitionId,
                        principalTable: "Partitions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "CameraSnapshots",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Size = table.Column<int>(type: "int", nullable: false),
                    Time = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ExpiresOn = table.Column<DateTime>(type: "datetime2", nullable: true),
                    NotificationId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    CameraId = table.Column<int>(type: "int", nullable: true),
                    CameraProfileId = table.Column<int>(type: "int", nullable: true),
                    IntercomId = table.Column<int>(type: "int", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CameraSnapshots", x => x.Id);
                    table.ForeignKey(
                        name: "FK_CameraSnapshots_CameraProfile_CameraProfileId",
                        column: x => x.CameraProfileId,
                        principalTable: "CameraProfile",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_CameraSnapshots_Cameras_CameraId",
                        column: x => x.CameraId,
                        principalTable: "Cameras",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_CameraSnapshots_Intercoms_IntercomId",
                        column: x => x.IntercomId,
                        principalTable: "Intercoms",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "CameraVideoEncoderConfiguration",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Name = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Token = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    VideoEncoderOptions = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    CreatedOn = table.Column<DateTime>(type: "datetime2", nullable: false),
                    LastUpdated = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CameraId = table.Column<int>(type: "int", nullable: false),
                    Codec = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Profile = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    ResolutionWidth = table.Column<int>(type: "int", nullable: false),
                    ResolutionHeight = table.Column<int>(type: "int", nullable: false),
                    Quality = table.Column<float>(type: "real", nullable: false),
                    GuaranteedFrameRate = table.Column<bool>(type: "bit", nullable: false),
                    ConstantBitRate = table.Column<bool>(type: "bit", nullable: false),
                    FrameRateLimit = table.Column<int>(type: "int", nullable: false),
                    GovLength = table.Column<int>(type: "int", nullable: false),
                    BitrateLimit = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CameraVideoEncoderConfiguration", x => x.Id);
                    table.ForeignKey(
                        name: "FK_CameraVideoEncoderConfiguration_Cameras_CameraId",
                        column: x => x.CameraId,
                        principalTable: "Cameras",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "CameraVideoSource",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Name = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Token = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Framerate = table.Column<float>(type: "real", nullable: false),
                    ResolutionWidth = table.Column<int>(type: "int", nullable: false),
                    ResolutionHeight = table.Column<int>(type: "int", nullable: false),
                    VideoSourceOptions = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    CreatedOn = table.Column<DateTime>(type: "datetime2", nullable: false),
                    LastUpdated = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CameraId = table.Column<int>(type: "int", nullable: false),
                    Exposure_Mode = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Exposure_Priority = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Exposure_MinExposureTime = table.Column<float>(type: "real", nullable: true),
                    Exposure_MaxExposureTime = table.Column<float>(type: "real", nullable: true),
                    Exposure_MinGain = table.Column<float>(type: "real", nullable: true),
                    Exposure_MaxGain = table.Column<float>(type: "real", nullable: true),
                    Exposure_MinIris = table.Column<float>(type: "real", nullable: true),
                    Exposure_MaxIris = table.Column<float>(type: "real", nullable: true),
                    Exposure_ExposureTime = table.Column<float>(type: "real", nullable: true),
                    Exposure_Gain = table.Column<float>(type: "real", nullable: true),
                    Exposure_Iris = table.Column<float>(type: "real", nullable: true),
                    Focus_AutoFocusMode = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Focus_DefaultSpeed = table.Column<float>(type: "real", nullable: true),
                    Focus_NearLimit = table.Column<float>(type: "real", nullable: true),
                    Focus_FarLimit = table.Column<float>(type: "real", nullable: true),
                    Brightness = table.Column<float>(type: "real", nullable: false),
                    Sharpness = table.Column<float>(type: "real", nullable: false),
                    Contrast = table.Column<float>(type: "real", nullable: false),
                    ColorSaturation = table.Column<float>(type: "real", nullable: false),
                    BacklightCompensationMode = table.Column<bool>(type: "bit", nullable: false),
                    BacklightCompensationLevel = table.Column<float>(type: "real", nullable: false),
                    IrCutFilter = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    WideDynamicRangeMode = table.Column<bool>(type: "bit", nullable: false),
                    WideDynamicRangeLevel = table.Column<float>(type: "real", nullable: false),
                    WhiteBalanceMode = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    WhiteBalanceCrGain = table.Column<float>(type: "real", nullable: false),
                    WhiteBalanceCbGain = table.Column<float>(type: "real", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CameraVideoSource", x => x.Id);
                    table.ForeignKey(
                        name: "FK_CameraVideoSource_Cameras_CameraId",
                        column: x => x.CameraId,
                        principalTable: "Cameras",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "MapObjects",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    X = table.Column<int>(type: "int", nullable: false),
                    Y = table.Column<int>(type: "int", nullable: false),
                    Z = table.Column<int>(type: "int", nullable: false),
                    Type = table.Column<int>(type: "int", nullable: false),
                    Data = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    MapId = table.Column<int>(type: "int", nullable: false),
                    DoorId = table.Column<int>(type: "int", nullable: true),
                    FloorId = table.Column<int>(type: "int", nullable: true),
                    CameraId = table.Column<int>(type: "int", nullable: true),
                    InputId = table.Column<int>(type: "int", nullable: true),
                    OutputId = table.Column<int>(type: "int", nullable: true),
                    AreaId = table.Column<int>(type: "int", nullable: true),
                    IntercomId = table.Column<int>(type: "int", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_MapObjects", x => x.Id);
                    table.ForeignKey(
                        name: "FK_MapObjects_Areas_AreaId",
                        column: x => x.AreaId,
                        principalTable: "Areas",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_MapObjects_Cameras_CameraId",
                        column: x => x.CameraId,
                        principalTable: "Cameras",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_MapObjects_Doors_DoorId",
                        column: x => x.DoorId,
                        principalTable: "Doors",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_MapObjects_Floors_FloorId",
                        column: x => x.FloorId,
                        principalTable: "Floors",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_MapObjects_Intercoms_IntercomId",
                        column: x => x.IntercomId,
                        principalTable: "Intercoms",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_MapObjects_Maps_MapId",
                        column: x => x.MapId,
                        principalTable: "Maps",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_MapObjects_PanelInputConfigurations_InputId",
                        column: x => x.InputId,
                        principalTable: "PanelInputConfigurations",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_MapObjects_PanelRelayConfigurations_OutputId",
                        column: x => x.OutputId,
                        principalTable: "PanelRelayConfigurations",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "CameraSnapshotMetadata",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Type = table.Column<int>(type: "int", nullable: false),
                    Label = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Left = table.Column<double>(type: "float", nullable: false),
                    Top = table.Column<double>(type: "float", nullable: false),
                    Width = table.Column<double>(type: "float", nullable: false),
                    Height = table.Column<double>(type: "float", nullable: false),
                    Confidence = table.Column<double>(type: "float", nullable: false),
                    SnapshotId = table.Column<int>(type: "int", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CameraSnapshotMetadata", x => x.Id);
                    table.ForeignKey(
                        name: "FK_CameraSnapshotMetadata_CameraSnapshots_SnapshotId",
                        column: x => x.SnapshotId,
                        principalTable: "CameraSnapshots",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "CameraVideoSourceConfiguration",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Name = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Token = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    SourceToken = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    CreatedOn = table.Column<DateTime>(type: "datetime2", nullable: false),
                    LastUpdated = table.Column<DateTime>(type: "datetime2", nullable: false),
                    X = table.Column<int>(type: "int", nullable: false),
                    Y = table.Column<int>(type: "int", nullable: false),
                    Width = table.Column<int>(type: "int", nullable: false),
                    Height = table.Column<int>(type: "int", nullable: false),
                    RotateMode = table.Column<int>(type: "int", nullable: false),
                    RotateDegrees = table.Column<int>(type: "int", nullable: false),
                    VideoSourceConfigOptions = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    VideoSourceId = table.Column<int>(type: "int", nullable: false),
                    CameraId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CameraVideoSourceConfiguration", x => x.Id);
                    table.ForeignKey(
                        name: "FK_CameraVideoSourceConfiguration_CameraVideoSource_VideoSourceId",
                        column: x => x.VideoSourceId,
                        principalTable: "CameraVideoSource",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_CameraVideoSourceConfiguration_Cameras_CameraId",
                        column: x => x.CameraId,
                        principalTable: "Cameras",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateIndex(
                name: "IX_AccessPrivilegeGroups_HolidayTimeZoneGroupId",
                table: "AccessPrivilegeGroups",
                column: "HolidayTimeZoneGroupId");

            migrationBuilder.CreateIndex(
                name: "IX_AccessPrivilegeGroups_PartitionId",
                table: "AccessPrivilegeGroups",
                column: "PartitionId");

            migrationBuilder.CreateIndex(
                name: "IX_AccessPrivilegeGroupTag_TagsId",
                table: "AccessPrivilegeGroupTag",
                column: "TagsId");

            migrationBuilder.CreateIndex(
                name: "IX_AccessPrivilegeGroupUsers_AccessPrivilegeGroup_Id",
                table: "AccessPrivilegeGroupUsers",
                column: "AccessPrivilegeGroup_Id");

            migrationBuilder.CreateIndex(
                name: "IX_AceVariables_PartitionId",
                table: "AceVariables",
                column: "PartitionId");

            migrationBuilder.CreateIndex(
                name: "IX_ActionPlanNotifications_ActionPlanId",
                table: "ActionPlanNotifications",
                column: "ActionPlanId");

            migrationBuilder.CreateIndex(
                name: "IX_ActionPlans_CustomerId",
                table: "ActionPlans",
                column: "CustomerId");

            migrationBuilder.CreateIndex(
                name: "IX_ActionPlans_PartitionId",
                table: "ActionPlans",
                column: "PartitionId");

            migrationBuilder.CreateIndex(
                name: "IX_ActionPlanTriggers_ActionPlanId",
                table: "ActionPlanTriggers",
                column: "ActionPlanId");

            migrationBuilder.CreateIndex(
                name: "IX_ActionPlanTriggers_CustomerId",
                table: "ActionPlanTriggers",
                column: "CustomerId");

            migrationBuilder.CreateIndex(
                name: "IX_ActionPlanTriggers_PartitionId",
                table: "ActionPlanTriggers",
                column: "PartitionId");

            migrationBuilder.CreateIndex(
                name: "IX_ActionPlanTriggers_SiteId",
                table: "ActionPlanTriggers",
                column: "SiteId");

            migrationBuilder.CreateIndex(
                name: "IX_ActionPlanTriggers_UserId",
                table: "ActionPlanTriggers",
                column: "UserId");

            migrationBuilder.CreateIndex(
                name: "IX_AdministrativeActivity_AdministratorId",
                table: "AdministrativeActivity",
                column: "AdministratorId");

            migrationBuilder.CreateIndex(
                name: "IX_AdministrativeActivity_CustomerId",
                table: "AdministrativeActivity",
                column: "CustomerId");

            migrationBuilder.CreateIndex(
                name: "IX_AdministrativeActivity_ParentId",
                table: "AdministrativeActivity",
                column: "ParentId");

            migrationBuilder.CreateIndex(
                name: "IX_AdministrativeActivity_PartitionId",
                table: "AdministrativeActivity",
                column: "PartitionId");

            migrationBuilder.CreateIndex(
                name: "IX_AdministratorNotification_AdministratorId",
                table: "AdministratorNotification",
                column: "AdministratorId");

            migrationBuilder.CreateIndex(
                name: "IX_AdministratorPartitionPrivileges_AdministratorId",
                table: "AdministratorPartitionPrivileges",
                column: "AdministratorId");

            migrationBuilder.CreateIndex(
                name: "IX_AdministratorPushSubscriptions_AdministratorId",
                table: "AdministratorPushSubscriptions",
                column: "AdministratorId");

            migrationBuilder.CreateIndex(
                name: "IX_Administrators_AuthenticatorId",
                table: "Administrators",
                column: "AuthenticatorId",
                unique: true,
                filter: "[AuthenticatorId] IS NOT NULL");

            migrationBuilder.CreateIndex(
                name: "IX_Administrators_CredentialsId",
                table: "Administrators",
                column: "CredentialsId");

            migrationBuilder.CreateIndex(
                name: "IX_Administrators_CustomerId",
                table: "Administrators",
                column: "CustomerId");

            migrationBuilder.CreateIndex(
                name: "IX_Administrators_DefaultDashboardId",
                table: "Administrators",
                column: "DefaultDashboardId");

            migrationBuilder.CreateIndex(
                name: "IX_AlarmAccessCodes_AlarmPanelId",
                table: "AlarmAccessCodes",
                column: "AlarmPanelId");

            migrationBuilder.CreateIndex(
                name: "IX_AlarmPanelNotification_AlarmPanelId",
                table: "AlarmPanelNotification",
                column: "AlarmPanelId");

            migrationBuilder.CreateIndex(
                name: "IX_AlarmPanels_AlarmServerId",
                table: "AlarmPanels",
                column: "AlarmServerId");

            migrationBuilder.CreateIndex(
                name: "IX_AlarmPanels_SiteId",
                table: "AlarmPanels",
                column: "SiteId");

            migrationBuilder.CreateIndex(
                name: "IX_AlarmPartitionNotification_AlarmPartitionId",
                table: "AlarmPartitionNotification",
                column: "AlarmPartitionId");

            migrationBuilder.CreateIndex(
                name: "IX_AlarmPartitions_AlarmPanelId",
                table: "AlarmPartitions",
                column: "AlarmPanelId");

            migrationBuilder.CreateIndex(
                name: "IX_AlarmServerNotification_AlarmServerId",
                table: "AlarmServerNotification",
                column: "AlarmServerId");

            migrationBuilder.CreateIndex(
                name: "IX_AlarmZoneNotification_AlarmZoneId",
                table: "AlarmZoneNotification",
                column: "AlarmZoneId");

            migrationBuilder.CreateIndex(
                name: "IX_AlarmZones_AlarmPanelId",
                table: "AlarmZones",
                column: "AlarmPanelId");

            migrationBuilder.CreateIndex(
                name: "IX_AlertAcknowledgements_AdministratorId",
                table: "AlertAcknowledgements",
                column: "AdministratorId");

            migrationBuilder.CreateIndex(
                name: "IX_AlertNotifications_AlertRuleId",
                table: "AlertNotifications",
                column: "AlertRuleId");

            migrationBuilder.CreateIndex(
                name: "IX_AlertRequirements_AdministratorId",
                table: "AlertRequirements",
                column: "AdministratorId");

            migrationBuilder.CreateIndex(
                name: "IX_AlertRequirements_AlertNotificationId",
                table: "AlertRequirements",
                column: "AlertNotificationId");

            migrationBuilder.CreateIndex(
                name: "IX_AlertRequirements_RuleGroupId",
                table: "AlertRequirements",
                column: "RuleGroupId");

            migrationBuilder.CreateIndex(
                name: "IX_AlertRuleRequirements_AdministratorId",
                table: "AlertRuleRequirements",
                column: "AdministratorId");

            migrationBuilder.CreateIndex(
                name: "IX_AlertRuleRequirements_AlertRuleId",
                table: "AlertRuleRequirements",
                column: "AlertRuleId");

            migrationBuilder.CreateIndex(
                name: "IX_AlertRuleRequirements_RuleGroupId",
                table: "AlertRuleRequirements",
                column: "RuleGroupId");

            migrationBuilder.CreateIndex(
                name: "IX_AlertRules_ActionPlanId",
                table: "AlertRules",
                column: "ActionPlanId");

            migrationBuilder.CreateIndex(
                name: "IX_AlertRules_AreaId",
                table: "AlertRules",
                column: "AreaId");

            migrationBuilder.CreateIndex(
                name: "IX_AlertRules_CustomerId",
                table: "AlertRules",
                column: "CustomerId");

            migrationBuilder.CreateIndex(
                name: "IX_AlertRules_DoorId",
                table: "AlertRules",
                column: "DoorId");

            migrationBuilder.CreateIndex(
                name: "IX_AlertRules_ElevatorId",
                table: "AlertRules",
                column: "ElevatorId");

            migrationBuilder.CreateIndex(
                name: "IX_AlertRules_InputId",
                table: "AlertRules",
                column: "InputId");

            migrationBuilder.CreateIndex(
                name: "IX_AlertRules_OutputId",
                table: "AlertRules",
                column: "OutputId");

            migrationBuilder.CreateIndex(
                name: "IX_AlertRules_PanelId",
                table: "AlertRules",
                column: "PanelId");

            migrationBuilder.CreateIndex(
                name: "IX_AlertRules_PartitionId",
                table: "AlertRules",
                column: "PartitionId");

            migrationBuilder.CreateIndex(
                name: "IX_AlertRules_ReaderId",
                table: "AlertRules",
                column: "ReaderId");

            migrationBuilder.CreateIndex(
                name: "IX_AlertRules_UserId",
                table: "AlertRules",
                column: "UserId");

            migrationBuilder.CreateIndex(
                name: "IX_ApartmentAssignment_ForwardListId",
                table: "ApartmentAssignment",
                column: "ForwardListId");

            migrationBuilder.CreateIndex(
                name: "IX_ApartmentAssignment_IntercomId",
                table: "ApartmentAssignment",
                column: "IntercomId");

            migrationBuilder.CreateIndex(
                name: "IX_ApartmentNotification_ApartmentId",
                table: "ApartmentNotification",
                column: "ApartmentId");

            migrationBuilder.CreateIndex(
                name: "IX_Apartments_SiteId",
                table: "Apartments",
                column: "SiteId");

            migrationBuilder.CreateIndex(
                name: "IX_ApartmentUser_UserId",
                table: "ApartmentUser",
                column: "UserId");

            migrationBuilder.CreateIndex(
                name: "IX_APBUserPositions_AreaId",
                table: "APBUserPositions",
                column: "AreaId");

            migrationBuilder.CreateIndex(
                name: "IX_APBUserPositions_CustomerId",
                table: "APBUserPositions",
                column: "CustomerId");

            migrationBuilder.CreateIndex(
                name: "IX_APBUserPositions_SiteId",
                table: "APBUserPositions",
                column: "SiteId");

            migrationBuilder.CreateIndex(
                name: "IX_APGEngageLockAssignments_AccessPrivilegeGroupId",
                table: "APGEngageLockAssignments",
                column: "AccessPrivilegeGroupId");

            migrationBuilder.CreateIndex(
                name: "IX_APGFloorAssignments_AccessPrivilegeGroupId",
                table: "APGFloorAssignments",
                column: "AccessPrivilegeGroupId");

            migrationBuilder.CreateIndex(
                name: "IX_APGFloorAssignments_FloorId",
                table: "APGFloorAssignments",
                column: "FloorId");

            migrationBuilder.CreateIndex(
                name: "IX_APGLocksetAssignment_AccessPrivilegeGroupId",
                table: "APGLocksetAssignment",
                column: "AccessPrivilegeGroupId");

            migrationBuilder.CreateIndex(
                name: "IX_APGReaderAssignments_AccessPrivilegeGroupId",
                table: "APGReaderAssignments",
                column: "AccessPrivilegeGroupId");

            migrationBuilder.CreateIndex(
                name: "IX_APGReaderAssignments_ReaderId",
                table: "APGReaderAssignments",
                column: "ReaderId");

            migrationBuilder.CreateIndex(
                name: "IX_AreaNotifications_AreaId",
                table: "AreaNotifications",
                column: "AreaId");

            migrationBuilder.CreateIndex(
                name: "IX_Areas_PartitionId",
                table: "Areas",
                column: "PartitionId");

            migrationBuilder.CreateIndex(
                name: "IX_Areas_SiteId",
                table: "Areas",
                column: "SiteId");

            migrationBuilder.CreateIndex(
                name: "IX_BiometricDevices_BiometricIntegratorId",
                table: "BiometricDevices",
                column: "BiometricIntegratorId");

            migrationBuilder.CreateIndex(
                name: "IX_BiometricDevices_PartitionId",
                table: "BiometricDevices",
                column: "PartitionId");

            migrationBuilder.CreateIndex(
                name: "IX_BiometricIntegrators_PartitionId",
                table: "BiometricIntegrators",
                column: "PartitionId");

            migrationBuilder.CreateIndex(
                name: "IX_CallLogs_ApartmentId",
                table: "CallLogs",
                column: "ApartmentId");

            migrationBuilder.CreateIndex(
                name: "IX_CallLogs_RecordingServerId",
                table: "CallLogs",
                column: "RecordingServerId");

            migrationBuilder.CreateIndex(
                name: "IX_CallNotification_CallId",
                table: "CallNotification",
                column: "CallId");

            migrationBuilder.CreateIndex(
                name: "IX_CameraAnalytics_CameraId",
                table: "CameraAnalytics",
                column: "CameraId");

            migrationBuilder.CreateIndex(
                name: "IX_CameraAssociations_CameraId",
                table: "CameraAssociations",
                column: "CameraId");

            migrationBuilder.CreateIndex(
                name: "IX_CameraAssociations_DoorId",
                table: "CameraAssociations",
                column: "DoorId");

            migrationBuilder.CreateIndex(
                name: "IX_CameraAssociations_ElevatorId",
                table: "CameraAssociations",
                column: "ElevatorId");

            migrationBuilder.CreateIndex(
                name: "IX_CameraAssociations_MonitoredDoorId",
                table: "CameraAssociations",
                column: "MonitoredDoorId");

            migrationBuilder.CreateIndex(
                name: "IX_CameraAudioEncoderConfiguration_CameraId",
                table: "CameraAudioEncoderConfiguration",
                column: "CameraId");

            migrationBuilder.CreateIndex(
                name: "IX_CameraCellMotionDetector_AnalyticsId",
                table: "CameraCellMotionDetector",
                column: "AnalyticsId",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_CameraCellMotionDetectorRule_AnalyticsId",
                table: "CameraCellMotionDetectorRule",
                column: "AnalyticsId");

            migrationBuilder.CreateIndex(
                name: "IX_CameraCellMotionDetectorRule_CameraCellMotionDetectorId",
                table: "CameraCellMotionDetectorRule",
                column: "CameraCellMotionDetectorId");

            migrationBuilder.CreateIndex(
                name: "IX_CameraCellMotionDetectorRule_CameraProfileId",
                table: "CameraCellMotionDetectorRule",
                column: "CameraProfileId");

            migrationBuilder.CreateIndex(
                name: "IX_CameraDiscoveryCredential_RecordingServerId",
                table: "CameraDiscoveryCredential",
                column: "RecordingServerId");

            migrationBuilder.CreateIndex(
                name: "IX_CameraIntegratorNotification_CameraIntegratorId",
                table: "CameraIntegratorNotification",
                column: "CameraIntegratorId");

            migrationBuilder.CreateIndex(
                name: "IX_CameraIntegrators_PartitionId",
                table: "CameraIntegrators",
                column: "PartitionId");

            migrationBuilder.CreateIndex(
                name: "IX_CameraMatrixTemplates_AdministratorId",
                table: "CameraMatrixTemplates",
                column: "AdministratorId");

            migrationBuilder.CreateIndex(
                name: "IX_CameraNotification_CameraId",
                table: "CameraNotification",
                column: "CameraId");

            migrationBuilder.CreateIndex(
                name: "IX_CameraPreset_CameraId",
                table: "CameraPreset",
                column: "CameraId");

            migrationBuilder.CreateIndex(
                name: "IX_CameraPreset_CameraProfileId",
                table: "CameraPreset",
                column: "CameraProfileId");

            migrationBuilder.CreateIndex(
                name: "IX_CameraProfile_AnalyticsId",
                table: "CameraProfile",
                column: "AnalyticsId");

            migrationBuilder.CreateIndex(
                name: "IX_CameraProfile_AudioEncoderConfigurationId",
                table: "CameraProfile",
                column: "AudioEncoderConfigurationId");

            migrationBuilder.CreateIndex(
                name: "IX_CameraProfile_CameraId",
                table: "CameraProfile",
                column: "CameraId");

            migrationBuilder.CreateIndex(
                name: "IX_CameraProfile_CameraVideoSourceId",
                table: "CameraProfile",
                column: "CameraVideoSourceId");

            migrationBuilder.CreateIndex(
                name: "IX_CameraProfile_ScheduleId",
                table: "CameraProfile",
                column: "ScheduleId");

            migrationBuilder.CreateIndex(
                name: "IX_CameraProfile_VideoEncoderConfigurationId",
                table: "CameraProfile",
                column: "VideoEncoderConfigurationId");

            migrationBuilder.CreateIndex(
                name: "IX_CameraProfile_VideoSourceConfigurationId",
                table: "CameraProfile",
                column: "VideoSourceConfigurationId");

            migrationBuilder.CreateIndex(
                name: "IX_CameraProfileNotification_CameraProfileId",
                table: "CameraProfileNotification",
                column: "CameraProfileId");

            migrationBuilder.CreateIndex(
                name: "IX_Cameras_CameraIntegratorId",
                table: "Cameras",
                column: "CameraIntegratorId");

            migrationBuilder.CreateIndex(
                name: "IX_Cameras_ParentCameraId",
                table: "Cameras",
                column: "ParentCameraId");

            migrationBuilder.CreateIndex(
                name: "IX_Cameras_PartitionId",
                table: "Cameras",
                column: "PartitionId");

            migrationBuilder.CreateIndex(
                name: "IX_Cameras_PrimaryProfileId",
                table: "Cameras",
                column: "PrimaryProfileId");

            migrationBuilder.CreateIndex(
                name: "IX_Cameras_SecondaryProfileId",
                table: "Cameras",
                column: "SecondaryProfileId");

            migrationBuilder.CreateIndex(
                name: "IX_CameraSnapshotMetadata_SnapshotId",
                table: "CameraSnapshotMetadata",
                column: "SnapshotId");

            migrationBuilder.CreateIndex(
                name: "IX_CameraSnapshots_CameraId",
                table: "CameraSnapshots",
                column: "CameraId");

            migrationBuilder.CreateIndex(
                name: "IX_CameraSnapshots_CameraProfileId",
                table: "CameraSnapshots",
                column: "CameraProfileId");

            migrationBuilder.CreateIndex(
                name: "IX_CameraSnapshots_IntercomId",
                table: "CameraSnapshots",
                column: "IntercomId");

            migrationBuilder.CreateIndex(
                name: "IX_CameraVideoEncoderConfiguration_CameraId",
                table: "CameraVideoEncoderConfiguration",
                column: "CameraId");

            migrationBuilder.CreateIndex(
                name: "IX_CameraVideoSource_CameraId",
                table: "CameraVideoSource",
                column: "CameraId");

            migrationBuilder.CreateIndex(
                name: "IX_CameraVideoSourceConfiguration_CameraId",
                table: "CameraVideoSourceConfiguration",
                column: "CameraId");

            migrationBuilder.CreateIndex(
                name: "IX_CameraVideoSourceConfiguration_VideoSourceId",
                table: "CameraVideoSourceConfiguration",
                column: "VideoSourceId");

            migrationBuilder.CreateIndex(
                name: "IX_CardMapping_PanelId",
                table: "CardMapping",
                column: "PanelId");

            migrationBuilder.CreateIndex(
                name: "IX_CardMapping_SiteId",
                table: "CardMapping",
                column: "SiteId");

            migrationBuilder.CreateIndex(
                name: "IX_CardNotifications_CardId",
                table: "CardNotifications",
                column: "CardId");

            migrationBuilder.CreateIndex(
                name: "IX_Cards_CustomerId",
                table: "Cards",
                column: "CustomerId");

            migrationBuilder.CreateIndex(
                name: "IX_Cards_EntraConfigId",
                table: "Cards",
                column: "EntraConfigId");

            migrationBuilder.CreateIndex(
                name: "IX_Cards_LDAPFieldId",
                table: "Cards",
                column: "LDAPFieldId");

            migrationBuilder.CreateIndex(
                name: "IX_Cards_UserId",
                table: "Cards",
                column: "UserId");

            migrationBuilder.CreateIndex(
                name: "IX_CustomCardFormat_PanelId",
                table: "CustomCardFormat",
                column: "PanelId");

            migrationBuilder.CreateIndex(
                name: "IX_CustomCardFormat_SiteId",
                table: "CustomCardFormat",
                column: "SiteId",
                unique: true,
                filter: "[SiteId] IS NOT NULL");

            migrationBuilder.CreateIndex(
                name: "IX_DashboardAdminAssignment_AdministratorId",
                table: "DashboardAdminAssignment",
                column: "AdministratorId");

            migrationBuilder.CreateIndex(
                name: "IX_DashboardSecurityGroupAssignment_SecurityGroupId",
                table: "DashboardSecurityGroupAssignment",
                column: "SecurityGroupId");

            migrationBuilder.CreateIndex(
                name: "IX_DashboardWidgets_LayoutId",
                table: "DashboardWidgets",
                column: "LayoutId");

            migrationBuilder.CreateIndex(
                name: "IX_DoorBaseTag_TagsId",
                table: "DoorBaseTag",
                column: "TagsId");

            migrationBuilder.CreateIndex(
                name: "IX_DoorDSRAccessPoints_DSRAccessPointId",
                table: "DoorDSRAccessPoints",
                column: "DSRAccessPointId");

            migrationBuilder.CreateIndex(
                name: "IX_DoorNotifications_DoorId",
                table: "DoorNotifications",
                column: "DoorId");

            migrationBuilder.CreateIndex(
                name: "IX_DoorOneTimeRunTimeZones_DoorId",
                table: "DoorOneTimeRunTimeZones",
                column: "DoorId");

            migrationBuilder.CreateIndex(
                name: "IX_DoorOneTimeRunTimeZones_PartitionId",
                table: "DoorOneTimeRunTimeZones",
                column: "PartitionId");

            migrationBuilder.CreateIndex(
                name: "IX_Doors_AlarmPartitionId",
                table: "Doors",
                column: "AlarmPartitionId");

            migrationBuilder.CreateIndex(
                name: "IX_Doors_AssaDSRId",
                table: "Doors",
                column: "AssaDSRId");

            migrationBuilder.CreateIndex(
                name: "IX_Doors_CameraIntegratorId",
                table: "Doors",
                column: "CameraIntegratorId");

            migrationBuilder.CreateIndex(
                name: "IX_Doors_CustomerId",
                table: "Doors",
                column: "CustomerId");

            migrationBuilder.CreateIndex(
                name: "IX_Doors_DoorTimeZoneId",
                table: "Doors",
                column: "DoorTimeZoneId");

            migrationBuilder.CreateIndex(
                name: "IX_Doors_HolidayTimeZoneGroupId",
                table: "Doors",
                column: "HolidayTimeZoneGroupId");

            migrationBuilder.CreateIndex(
                name: "IX_Doors_InputId",
                table: "Doors",
                column: "InputId");

            migrationBuilder.CreateIndex(
                name: "IX_Doors_InsideAreaId",
                table: "Doors",
                column: "InsideAreaId");

            migrationBuilder.CreateIndex(
                name: "IX_Doors_InsideReaderId",
                table: "Doors",
                column: "InsideReaderId",
                unique: true,
                filter: "[InsideReaderId] IS NOT NULL");

            migrationBuilder.CreateIndex(
                name: "IX_Doors_IntegrationConfigId",
                table: "Doors",
                column: "IntegrationConfigId");

            migrationBuilder.CreateIndex(
                name: "IX_Doors_MasterCredentialId",
                table: "Doors",
                column: "MasterCredentialId");

            migrationBuilder.CreateIndex(
                name: "IX_Doors_OutsideAreaId",
                table: "Doors",
                column: "OutsideAreaId");

            migrationBuilder.CreateIndex(
                name: "IX_Doors_OutsideReaderId",
                table: "Doors",
                column: "OutsideReaderId",
                unique: true,
                filter: "[OutsideReaderId] IS NOT NULL");

            migrationBuilder.CreateIndex(
                name: "IX_Doors_ParentDSRID",
                table: "Doors",
                column: "ParentDSRID");

            migrationBuilder.CreateIndex(
                name: "IX_Doors_ParentPanelId",
                table: "Doors",
                column: "ParentPanelId");

            migrationBuilder.CreateIndex(
                name: "IX_Doors_SchlageGatewayId",
                table: "Doors",
                column: "SchlageGatewayId");

            migrationBuilder.CreateIndex(
                name: "IX_Doors_SecurityLevelId",
                table: "Doors",
                column: "SecurityLevelId");

            migrationBuilder.CreateIndex(
                name: "IX_DoorTimeSpans_TimeZoneId",
                table: "DoorTimeSpans",
                column: "TimeZoneId");

            migrationBuilder.CreateIndex(
                name: "IX_DoorTimeZones_PartitionId",
                table: "DoorTimeZones",
                column: "PartitionId");

            migrationBuilder.CreateIndex(
                name: "IX_ElevatorNotifications_ElevatorId",
                table: "ElevatorNotifications",
                column: "ElevatorId");

            migrationBuilder.CreateIndex(
                name: "IX_Elevators_CameraIntegratorId",
                table: "Elevators",
                column: "CameraIntegratorId");

            migrationBuilder.CreateIndex(
                name: "IX_Elevators_CustomerId",
                table: "Elevators",
                column: "CustomerId");

            migrationBuilder.CreateIndex(
                name: "IX_Elevators_ParentPanelId",
                table: "Elevators",
                column: "ParentPanelId");

            migrationBuilder.CreateIndex(
                name: "IX_Elevators_ReaderId",
                table: "Elevators",
                column: "ReaderId",
                unique: true,
                filter: "[ReaderId] IS NOT NULL");

            migrationBuilder.CreateIndex(
                name: "IX_EmailTemplates_CustomerId",
                table: "EmailTemplates",
                column: "CustomerId");

            migrationBuilder.CreateIndex(
                name: "IX_EvoSaffireReaderAssignments_UserTimeZoneId",
                table: "EvoSaffireReaderAssignments",
                column: "UserTimeZoneId");

            migrationBuilder.CreateIndex(
                name: "IX_FloorNotifications_FloorId",
                table: "FloorNotifications",
                column: "FloorId");

            migrationBuilder.CreateIndex(
                name: "IX_FloorOneTimeRunTimeZones_FloorId",
                table: "FloorOneTimeRunTimeZones",
                column: "FloorId");

            migrationBuilder.CreateIndex(
                name: "IX_FloorOneTimeRunTimeZones_PartitionId",
                table: "FloorOneTimeRunTimeZones",
                column: "PartitionId");

            migrationBuilder.CreateIndex(
                name: "IX_Floors_CustomerId",
                table: "Floors",
                column: "CustomerId");

            migrationBuilder.CreateIndex(
                name: "IX_Floors_FloorTimeZoneId",
                table: "Floors",
                column: "FloorTimeZoneId");

            migrationBuilder.CreateIndex(
                name: "IX_Floors_HolidayTimeZoneGroupId",
                table: "Floors",
                column: "HolidayTimeZoneGroupId");

            migrationBuilder.CreateIndex(
                name: "IX_Floors_ParentlId",
                table: "Floors",
                column: "ParentlId");

            migrationBuilder.CreateIndex(
                name: "IX_FloorTimeSpans_TimeZoneId",
                table: "FloorTimeSpans",
                column: "TimeZoneId");

            migrationBuilder.CreateIndex(
                name: "IX_FloorTimeZones_PartitionId",
                table: "FloorTimeZones",
                column: "PartitionId");

            migrationBuilder.CreateIndex(
                name: "IX_ForwardListNumber_AdministratorId",
                table: "ForwardListNumber",
                column: "AdministratorId");

            migrationBuilder.CreateIndex(
                name: "IX_ForwardListNumber_ForwardListId",
                table: "ForwardListNumber",
                column: "ForwardListId");

            migrationBuilder.CreateIndex(
                name: "IX_ForwardListNumber_SecurityGroupId",
                table: "ForwardListNumber",
                column: "SecurityGroupId");

            migrationBuilder.CreateIndex(
                name: "IX_ForwardListNumber_UserId",
                table: "ForwardListNumber",
                column: "UserId");

            migrationBuilder.CreateIndex(
                name: "IX_ForwardLists_IntercomId",
                table: "ForwardLists",
                column: "IntercomId");

            migrationBuilder.CreateIndex(
                name: "IX_ForwardLists_PartitionId",
                table: "ForwardLists",
                column: "PartitionId");

            migrationBuilder.CreateIndex(
                name: "IX_HardwarePanels_CustomerId",
                table: "HardwarePanels",
                column: "CustomerId");

            migrationBuilder.CreateIndex(
                name: "IX_HardwarePanels_IntegrationConfigId",
                table: "HardwarePanels",
                column: "IntegrationConfigId");

            migrationBuilder.CreateIndex(
                name: "IX_HardwarePanels_PartitionId",
                table: "HardwarePanels",
                column: "PartitionId");

            migrationBuilder.CreateIndex(
                name: "IX_HardwarePanels_SiteId",
                table: "HardwarePanels",
                column: "SiteId");

            migrationBuilder.CreateIndex(
                name: "IX_HealthIssues_PartitionId",
                table: "HealthIssues",
                column: "PartitionId");

            migrationBuilder.CreateIndex(
                name: "IX_HolidayDoorGroupAssignments_DoorGroupId",
                table: "HolidayDoorGroupAssignments",
                column: "DoorGroupId");

            migrationBuilder.CreateIndex(
                name: "IX_HolidayDoorGroupAssignments_HolidayId",
                table: "HolidayDoorGroupAssignments",
                column: "HolidayId");

            migrationBuilder.CreateIndex(
                name: "IX_HolidayDoorGroupAssignments_TimeZoneId",
                table: "HolidayDoorGroupAssignments",
                column: "TimeZoneId");

            migrationBuilder.CreateIndex(
                name: "IX_HolidayDoorGroups_HolidayDoorGroupTimeZoneId",
                table: "HolidayDoorGroups",
                column: "HolidayDoorGroupTimeZoneId");

            migrationBuilder.CreateIndex(
                name: "IX_HolidayDoorGroups_PartitionId",
                table: "HolidayDoorGroups",
                column: "PartitionId");

            migrationBuilder.CreateIndex(
                name: "IX_HolidayDoorGroupTimeSpans_TimeZoneId",
                table: "HolidayDoorGroupTimeSpans",
                column: "TimeZoneId");

            migrationBuilder.CreateIndex(
                name: "IX_HolidayDoorGroupTimeZones_PartitionId",
                table: "HolidayDoorGroupTimeZones",
                column: "PartitionId");

            migrationBuilder.CreateIndex(
                name: "IX_HolidayFloorGroupAssignments_FloorGroupId",
                table: "HolidayFloorGroupAssignments",
                column: "FloorGroupId");

            migrationBuilder.CreateIndex(
                name: "IX_HolidayFloorGroupAssignments_HolidayId",
                table: "HolidayFloorGroupAssignments",
                column: "HolidayId");

            migrationBuilder.CreateIndex(
                name: "IX_HolidayFloorGroupAssignments_TimeZoneId",
                table: "HolidayFloorGroupAssignments",
                column: "TimeZoneId");

            migrationBuilder.CreateIndex(
                name: "IX_HolidayFloorGroups_HolidayFloorGroupTimeZoneId",
                table: "HolidayFloorGroups",
                column: "HolidayFloorGroupTimeZoneId");

            migrationBuilder.CreateIndex(
                name: "IX_HolidayFloorGroups_PartitionId",
                table: "HolidayFloorGroups",
                column: "PartitionId");

            migrationBuilder.CreateIndex(
                name: "IX_HolidayFloorGroupTimeSpans_TimeZoneId",
                table: "HolidayFloorGroupTimeSpans",
                column: "TimeZoneId");

            migrationBuilder.CreateIndex(
                name: "IX_HolidayFloorGroupTimeZones_PartitionId",
                table: "HolidayFloorGroupTimeZones",
                column: "PartitionId");

            migrationBuilder.CreateIndex(
                name: "IX_HolidayInputGroupTimeSpans_TimeZoneId",
                table: "HolidayInputGroupTimeSpans",
                column: "TimeZoneId");

            migrationBuilder.CreateIndex(
                name: "IX_HolidayInputGroupTimeZones_PartitionId",
                table: "HolidayInputGroupTimeZones",
                column: "PartitionId");

            migrationBuilder.CreateIndex(
                name: "IX_HolidayIOGroupAssignments_DeviceGroupId",
                table: "HolidayIOGroupAssignments",
                column: "DeviceGroupId");

            migrationBuilder.CreateIndex(
                name: "IX_HolidayIOGroupAssignments_HolidayId",
                table: "HolidayIOGroupAssignments",
                column: "HolidayId");

            migrationBuilder.CreateIndex(
                name: "IX_HolidayIOGroupAssignments_InputTimeZoneId",
                table: "HolidayIOGroupAssignments",
                column: "InputTimeZoneId");

            migrationBuilder.CreateIndex(
                name: "IX_HolidayIOGroupAssignments_OutputTimeZoneId",
                table: "HolidayIOGroupAssignments",
                column: "OutputTimeZoneId");

            migrationBuilder.CreateIndex(
                name: "IX_HolidayIOGroups_HolidayInputGroupTimeZoneId",
                table: "HolidayIOGroups",
                column: "HolidayInputGroupTimeZoneId");

            migrationBuilder.CreateIndex(
                name: "IX_HolidayIOGroups_HolidayOutputGroupTimeZoneId",
                table: "HolidayIOGroups",
                column: "HolidayOutputGroupTimeZoneId");

            migrationBuilder.CreateIndex(
                name: "IX_HolidayIOGroups_PartitionId",
                table: "HolidayIOGroups",
                column: "PartitionId");

            migrationBuilder.CreateIndex(
                name: "IX_HolidayOutputGroupTimeSpans_TimeZoneId",
                table: "HolidayOutputGroupTimeSpans",
                column: "TimeZoneId");

            migrationBuilder.CreateIndex(
                name: "IX_HolidayOutputGroupTimeZones_PartitionId",
                table: "HolidayOutputGroupTimeZones",
                column: "PartitionId");

            migrationBuilder.CreateIndex(
                name: "IX_Holidays_PartitionId",
                table: "Holidays",
                column: "PartitionId");

            migrationBuilder.CreateIndex(
                name: "IX_HolidayUserGroupAssignments_HolidayId",
                table: "HolidayUserGroupAssignments",
                column: "HolidayId");

            migrationBuilder.CreateIndex(
                name: "IX_HolidayUserGroupAssignments_TimeZoneId",
                table: "HolidayUserGroupAssignments",
                column: "TimeZoneId");

            migrationBuilder.CreateIndex(
                name: "IX_HolidayUserGroupAssignments_UserGroupId",
                table: "HolidayUserGroupAssignments",
                column: "UserGroupId");

            migrationBuilder.CreateIndex(
                name: "IX_HolidayUserGroups_HolidayUserGroupTimeZoneId",
                table: "HolidayUserGroups",
                column: "HolidayUserGroupTimeZoneId");

            migrationBuilder.CreateIndex(
                name: "IX_HolidayUserGroups_PartitionId",
                table: "HolidayUserGroups",
                column: "PartitionId");

            migrationBuilder.CreateIndex(
                name: "IX_HolidayUserGroupTimeSpans_TimeZoneId",
                table: "HolidayUserGroupTimeSpans",
                column: "TimeZoneId");

            migrationBuilder.CreateIndex(
                name: "IX_HolidayUserGroupTimeZones_PartitionId",
                table: "HolidayUserGroupTimeZones",
                column: "PartitionId");

            migrationBuilder.CreateIndex(
                name: "IX_InputNotifications_InputId",
                table: "InputNotifications",
                column: "InputId");

            migrationBuilder.CreateIndex(
                name: "IX_InputTimeSpans_TimeZoneId",
                table: "InputTimeSpans",
                column: "TimeZoneId");

            migrationBuilder.CreateIndex(
                name: "IX_InputTimeZones_PartitionId",
                table: "InputTimeZones",
                column: "PartitionId");

            migrationBuilder.CreateIndex(
                name: "IX_IntercomDoorAssociation_DoorId",
                table: "IntercomDoorAssociation",
                column: "DoorId");

            migrationBuilder.CreateIndex(
                name: "IX_IntercomElevatorAssociation_ElevatorId",
                table: "IntercomElevatorAssociation",
                column: "ElevatorId");

            migrationBuilder.CreateIndex(
                name: "IX_IntercomInput_ForwardListId",
                table: "IntercomInput",
                column: "ForwardListId");

            migrationBuilder.CreateIndex(
                name: "IX_IntercomInput_IntercomId",
                table: "IntercomInput",
                column: "IntercomId");

            migrationBuilder.CreateIndex(
                name: "IX_IntercomIntegrations_RecordingServerId",
                table: "IntercomIntegrations",
                column: "RecordingServerId");

            migrationBuilder.CreateIndex(
                name: "IX_IntercomNotification_IntercomId",
                table: "IntercomNotification",
                column: "IntercomId");

            migrationBuilder.CreateIndex(
                name: "IX_Intercoms_IntercomIntegrationId",
                table: "Intercoms",
                column: "IntercomIntegrationId");

            migrationBuilder.CreateIndex(
                name: "IX_Intercoms_SiteId",
                table: "Intercoms",
                column: "SiteId");

            migrationBuilder.CreateIndex(
                name: "IX_LDAPConflicts_UserId",
                table: "LDAPConflicts",
                column: "UserId");

            migrationBuilder.CreateIndex(
                name: "IX_LDAPCredentialConfigurationItems_CustomerId",
                table: "LDAPCredentialConfigurationItems",
                column: "CustomerId");

            migrationBuilder.CreateIndex(
                name: "IX_LDAPDomainConfigurations_CustomerId",
                table: "LDAPDomainConfigurations",
                column: "CustomerId");

            migrationBuilder.CreateIndex(
                name: "IX_LiveCameraRules_PartitionId",
                table: "LiveCameraRules",
                column: "PartitionId");

            migrationBuilder.CreateIndex(
                name: "IX_LocksetIntegrationConfigs_PartitionId",
                table: "LocksetIntegrationConfigs",
                column: "PartitionId");

            migrationBuilder.CreateIndex(
                name: "IX_LocksetIntegrationConfigs_SiteId",
                table: "LocksetIntegrationConfigs",
                column: "SiteId");

            migrationBuilder.CreateIndex(
                name: "IX_LocksetIntegrationDeviceLinks_IntegrationDeviceId",
                table: "LocksetIntegrationDeviceLinks",
                column: "IntegrationDeviceId");

            migrationBuilder.CreateIndex(
                name: "IX_LocksetIntegrationDevices_IntegrationConfigId",
                table: "LocksetIntegrationDevices",
                column: "IntegrationConfigId");

            migrationBuilder.CreateIndex(
                name: "IX_MapObjects_AreaId",
                table: "MapObjects",
                column: "AreaId");

            migrationBuilder.CreateIndex(
                name: "IX_MapObjects_CameraId",
                table: "MapObjects",
                column: "CameraId");

            migrationBuilder.CreateIndex(
                name: "IX_MapObjects_DoorId",
                table: "MapObjects",
                column: "DoorId");

            migrationBuilder.CreateIndex(
                name: "IX_MapObjects_FloorId",
                table: "MapObjects",
                column: "FloorId");

            migrationBuilder.CreateIndex(
                name: "IX_MapObjects_InputId",
                table: "MapObjects",
                column: "InputId");

            migrationBuilder.CreateIndex(
                name: "IX_MapObjects_IntercomId",
                table: "MapObjects",
                column: "IntercomId");

            migrationBuilder.CreateIndex(
                name: "IX_MapObjects_MapId",
                table: "MapObjects",
                column: "MapId");

            migrationBuilder.CreateIndex(
                name: "IX_MapObjects_OutputId",
                table: "MapObjects",
                column: "OutputId");

            migrationBuilder.CreateIndex(
                name: "IX_Maps_AboveMapId",
                table: "Maps",
                column: "AboveMapId");

            migrationBuilder.CreateIndex(
                name: "IX_Maps_BelowMapId",
                table: "Maps",
                column: "BelowMapId");

            migrationBuilder.CreateIndex(
                name: "IX_Maps_EastMapId",
                table: "Maps",
                column: "EastMapId");

            migrationBuilder.CreateIndex(
                name: "IX_Maps_NorthMapId",
                table: "Maps",
                column: "NorthMapId");

            migrationBuilder.CreateIndex(
                name: "IX_Maps_PartitionId",
                table: "Maps",
                column: "PartitionId");

            migrationBuilder.CreateIndex(
                name: "IX_Maps_SiteId",
                table: "Maps",
                column: "SiteId");

            migrationBuilder.CreateIndex(
                name: "IX_Maps_SouthMapId",
                table: "Maps",
                column: "SouthMapId");

            migrationBuilder.CreateIndex(
                name: "IX_Maps_WestMapId",
                table: "Maps",
                column: "WestMapId");

            migrationBuilder.CreateIndex(
                name: "IX_NotificationRules_CustomerId",
                table: "NotificationRules",
                column: "CustomerId");

            migrationBuilder.CreateIndex(
                name: "IX_NotificationRules_PartitionId",
                table: "NotificationRules",
                column: "PartitionId");

            migrationBuilder.CreateIndex(
                name: "IX_NotificationStyles_AdministratorId",
                table: "NotificationStyles",
                column: "AdministratorId");

            migrationBuilder.CreateIndex(
                name: "IX_NotificationStyles_CustomerId",
                table: "NotificationStyles",
                column: "CustomerId");

            migrationBuilder.CreateIndex(
                name: "IX_NotificationStyles_PartitionId",
                table: "NotificationStyles",
                column: "PartitionId");

            migrationBuilder.CreateIndex(
                name: "IX_OTRTemplates_AdministratorId",
                table: "OTRTemplates",
                column: "AdministratorId");

            migrationBuilder.CreateIndex(
                name: "IX_OutputNotifications_OutputId",
                table: "OutputNotifications",
                column: "OutputId");

            migrationBuilder.CreateIndex(
                name: "IX_OutputTimeSpans_TimeZoneId",
                table: "OutputTimeSpans",
                column: "TimeZoneId");

            migrationBuilder.CreateIndex(
                name: "IX_OutputTimeZones_PartitionId",
                table: "OutputTimeZones",
                column: "PartitionId");

            migrationBuilder.CreateIndex(
                name: "IX_PanelActions_ParentPanelId",
                table: "PanelActions",
                column: "ParentPanelId");

            migrationBuilder.CreateIndex(
                name: "IX_PanelInputConfigurations_CustomerId",
                table: "PanelInputConfigurations",
                column: "CustomerId");

            migrationBuilder.CreateIndex(
                name: "IX_PanelInputConfigurations_HolidayGroupId",
                table: "PanelInputConfigurations",
                column: "HolidayGroupId");

            migrationBuilder.CreateIndex(
                name: "IX_PanelInputConfigurations_OffActionId",
                table: "PanelInputConfigurations",
                column: "OffActionId");

            migrationBuilder.CreateIndex(
                name: "IX_PanelInputConfigurations_OnActionId",
                table: "PanelInputConfigurations",
                column: "OnActionId");

            migrationBuilder.CreateIndex(
                name: "IX_PanelInputConfigurations_ParentPanelId",
                table: "PanelInputConfigurations",
                column: "ParentPanelId");

            migrationBuilder.CreateIndex(
                name: "IX_PanelInputConfigurations_TimeZoneId",
                table: "PanelInputConfigurations",
                column: "TimeZoneId");

            migrationBuilder.CreateIndex(
                name: "IX_PanelNotifications_PanelId",
                table: "PanelNotifications",
                column: "PanelId");

            migrationBuilder.CreateIndex(
                name: "IX_PanelRelayConfigurations_CustomerId",
                table: "PanelRelayConfigurations",
                column: "CustomerId");

            migrationBuilder.CreateIndex(
                name: "IX_PanelRelayConfigurations_ParentPanelId",
                table: "PanelRelayConfigurations",
                column: "ParentPanelId");

            migrationBuilder.CreateIndex(
                name: "IX_PanelRelayConfigurations_TimeZoneId",
                table: "PanelRelayConfigurations",
                column: "TimeZoneId");

            migrationBuilder.CreateIndex(
                name: "IX_PanelRelayConfigurations_HolidayGroupId",
                table: "PanelRelayConfigurations",
                column: "HolidayGroupId");

            migrationBuilder.CreateIndex(
                name: "IX_PartitionAccessCode_AlarmAccessCodeId",
                table: "PartitionAccessCode",
                column: "AlarmAccessCodeId");

            migrationBuilder.CreateIndex(
                name: "IX_Partitions_CustomerId",
                table: "Partitions",
                column: "CustomerId");

            migrationBuilder.CreateIndex(
                name: "IX_PartitionZone_AlarmZoneId",
                table: "PartitionZone",
                column: "AlarmZoneId");

            migrationBuilder.CreateIndex(
                name: "IX_PhotoBadgeImages_PartitionId",
                table: "PhotoBadgeImages",
                column: "PartitionId");

            migrationBuilder.CreateIndex(
                name: "IX_PhotoBadgeTemplateImage_PhotoBadgeTemplateId",
                table: "PhotoBadgeTemplateImage",
                column: "PhotoBadgeTemplateId");

            migrationBuilder.CreateIndex(
                name: "IX_PhotoBadgeTemplates_PartitionId",
                table: "PhotoBadgeTemplates",
                column: "PartitionId");

            migrationBuilder.CreateIndex(
                name: "IX_PhotoBadgeTemplateText_PhotoBadgeTemplateId",
                table: "PhotoBadgeTemplateText",
                column: "PhotoBadgeTemplateId");

            migrationBuilder.CreateIndex(
                name: "IX_Privileges_AdministratorId",
                table: "Privileges",
                column: "AdministratorId");

            migrationBuilder.CreateIndex(
                name: "IX_Privileges_PartitionId",
                table: "Privileges",
                column: "PartitionId");

            migrationBuilder.CreateIndex(
                name: "IX_Privileges_SecurityGroupId",
                table: "Privileges",
                column: "SecurityGroupId");

            migrationBuilder.CreateIndex(
                name: "IX_PrivilegeTemplates_AdministratorId",
                table: "PrivilegeTemplates",
                column: "AdministratorId");

            migrationBuilder.CreateIndex(
                name: "IX_ReaderNotifications_ReaderId",
                table: "ReaderNotifications",
                column: "ReaderId");

            migrationBuilder.CreateIndex(
                name: "IX_Readers_BiometricIntegratorId",
                table: "Readers",
                column: "BiometricIntegratorId");

            migrationBuilder.CreateIndex(
                name: "IX_Readers_CustomerId",
                table: "Readers",
                column: "CustomerId");

            migrationBuilder.CreateIndex(
                name: "IX_Readers_ParentPanelId",
                table: "Readers",
                column: "ParentPanelId");

            migrationBuilder.CreateIndex(
                name: "IX_Readers_ReaderActionId",
                table: "Readers",
                column: "ReaderActionId");

            migrationBuilder.CreateIndex(
                name: "IX_Readers_ReaderTSAction0Id",
                table: "Readers",
                column: "ReaderTSAction0Id");

            migrationBuilder.CreateIndex(
                name: "IX_Readers_ReaderTSAction1Id",
                table: "Readers",
                column: "ReaderTSAction1Id");

            migrationBuilder.CreateIndex(
                name: "IX_Readers_ReaderTSAction2Id",
                table: "Readers",
                column: "ReaderTSAction2Id");

            migrationBuilder.CreateIndex(
                name: "IX_Readers_ReaderTSAction3Id",
                table: "Readers",
                column: "ReaderTSAction3Id");

            migrationBuilder.CreateIndex(
                name: "IX_Readers_ReaderTSAction4Id",
                table: "Readers",
                column: "ReaderTSAction4Id");

            migrationBuilder.CreateIndex(
                name: "IX_RecordingSchedules_PartitionId",
                table: "RecordingSchedules",
                column: "PartitionId");

            migrationBuilder.CreateIndex(
                name: "IX_RecordingStorage_RecordingServerId",
                table: "RecordingStorage",
                column: "RecordingServerId");

            migrationBuilder.CreateIndex(
                name: "IX_RecordingStorageNotification_RecordingStorageId",
                table: "RecordingStorageNotification",
                column: "RecordingStorageId");

            migrationBuilder.CreateIndex(
                name: "IX_RecordingTimeSpans_ScheduleId",
                table: "RecordingTimeSpans",
                column: "ScheduleId");

            migrationBuilder.CreateIndex(
                name: "IX_ReportEmailSettings_AdministratorId",
                table: "ReportEmailSettings",
                column: "AdministratorId");

            migrationBuilder.CreateIndex(
                name: "IX_ReportTemplateSettings_AdministratorId",
                table: "ReportTemplateSettings",
                column: "AdministratorId");

            migrationBuilder.CreateIndex(
                name: "IX_ReservationVisit_ReservationsRoomId_ReservationsDate",
                table: "ReservationVisit",
                columns: new[] { "ReservationsRoomId", "ReservationsDate" });

            migrationBuilder.CreateIndex(
                name: "IX_RoomAPGs_AccessPrivilegeId",
                table: "RoomAPGs",
                column: "AccessPrivilegeId");

            migrationBuilder.CreateIndex(
                name: "IX_Rooms_PartitionId",
                table: "Rooms",
                column: "PartitionId");

            migrationBuilder.CreateIndex(
                name: "IX_RuleGroupAdministrators_RuleGroup_Id",
                table: "RuleGroupAdministrators",
                column: "RuleGroup_Id");

            migrationBuilder.CreateIndex(
                name: "IX_RuleGroups_CustomerId",
                table: "RuleGroups",
                column: "CustomerId");

            migrationBuilder.CreateIndex(
                name: "IX_RuleGroups_PartitionId",
                table: "RuleGroups",
                column: "PartitionId");

            migrationBuilder.CreateIndex(
                name: "IX_Save_EmailTemplateId",
                table: "Save",
                column: "EmailTemplateId");

            migrationBuilder.CreateIndex(
                name: "IX_SchlageDevices_SchlageEngageSiteId",
                table: "SchlageDevices",
                column: "SchlageEngageSiteId");

            migrationBuilder.CreateIndex(
                name: "IX_SchlageEngageSites_PartitionId",
                table: "SchlageEngageSites",
                column: "PartitionId");

            migrationBuilder.CreateIndex(
                name: "IX_SchlageEngageSites_SiteId",
                table: "SchlageEngageSites",
                column: "SiteId");

            migrationBuilder.CreateIndex(
                name: "IX_SchlageLockDbUpdates_LockId",
                table: "SchlageLockDbUpdates",
                column: "LockId");

            migrationBuilder.CreateIndex(
                name: "IX_SecurityGroupAdministrator_SecurityGroupId",
                table: "SecurityGroupAdministrator",
                column: "SecurityGroupId");

            migrationBuilder.CreateIndex(
                name: "IX_SecurityGroups_CustomerId",
                table: "SecurityGroups",
                column: "CustomerId");

            migrationBuilder.CreateIndex(
                name: "IX_SecurityLevels_CustomerId",
                table: "SecurityLevels",
                column: "CustomerId");

            migrationBuilder.CreateIndex(
                name: "IX_ServiceAccountRequests_AdministratorId",
                table: "ServiceAccountRequests",
                column: "AdministratorId");

            migrationBuilder.CreateIndex(
                name: "IX_ServiceAccountRequests_CustomerId",
                table: "ServiceAccountRequests",
                column: "CustomerId");

            migrationBuilder.CreateIndex(
                name: "IX_SIPHost_SIPServiceRecordingServerId",
                table: "SIPHost",
                column: "SIPServiceRecordingServerId");

            migrationBuilder.CreateIndex(
                name: "IX_Sites_CustomerId",
                table: "Sites",
                column: "CustomerId");

            migrationBuilder.CreateIndex(
                name: "IX_Sites_PartitionId",
                table: "Sites",
                column: "PartitionId");

            migrationBuilder.CreateIndex(
                name: "IX_StoredNotifications_CustomerId",
                table: "StoredNotifications",
                column: "CustomerId");

            migrationBuilder.CreateIndex(
                name: "IX_StoredNotifications_PartitionId",
                table: "StoredNotifications",
                column: "PartitionId");

            migrationBuilder.CreateIndex(
                name: "IX_StoredNotifications_StateType",
                table: "StoredNotifications",
                column: "StateType");

            migrationBuilder.CreateIndex(
                name: "IX_StoredNotifications_UtcDate",
                table: "StoredNotifications",
                column: "UtcDate");

            migrationBuilder.CreateIndex(
                name: "IX_SupremaCredentials_BiometricIntegratorId",
                table: "SupremaCredentials",
                column: "BiometricIntegratorId");

            migrationBuilder.CreateIndex(
                name: "IX_SupremaCredentials_CardId",
                table: "SupremaCredentials",
                column: "CardId");

            migrationBuilder.CreateIndex(
                name: "IX_SupremaCredentials_userId",
                table: "SupremaCredentials",
                column: "userId");

            migrationBuilder.CreateIndex(
                name: "IX_TagUser_UsersId",
                table: "TagUser",
                column: "UsersId");

            migrationBuilder.CreateIndex(
                name: "IX_TempAPGUsers_VisitId",
                table: "TempAPGUsers",
                column: "VisitId");

            migrationBuilder.CreateIndex(
                name: "IX_UserDescriptionFieldOptions_DescriptionFieldId",
                table: "UserDescriptionFieldOptions",
                column: "DescriptionFieldId");

            migrationBuilder.CreateIndex(
                name: "IX_UserDescriptionFields_CustomerId",
                table: "UserDescriptionFields",
                column: "CustomerId");

            migrationBuilder.CreateIndex(
                name: "IX_UserDescriptionFields_PartitionId",
                table: "UserDescriptionFields",
                column: "PartitionId");

            migrationBuilder.CreateIndex(
                name: "IX_UserDescriptionFieldValues_UserId",
                table: "UserDescriptionFieldValues",
                column: "UserId");

            migrationBuilder.CreateIndex(
                name: "IX_UserNotifications_UserId",
                table: "UserNotifications",
                column: "UserId");

            migrationBuilder.CreateIndex(
                name: "IX_UserPartitions_Partition_Id",
                table: "UserPartitions",
                column: "Partition_Id");

            migrationBuilder.CreateIndex(
                name: "IX_UserReaderPanelActions_PanelActionId",
                table: "UserReaderPanelActions",
                column: "PanelActionId");

            migrationBuilder.CreateIndex(
                name: "IX_UserReaderPanelActions_ReaderId",
                table: "UserReaderPanelActions",
                column: "ReaderId");

            migrationBuilder.CreateIndex(
                name: "IX_UserReaderPanelActions_UserId",
                table: "UserReaderPanelActions",
                column: "UserId");

            migrationBuilder.CreateIndex(
                name: "IX_Users_CreatedBy",
                table: "Users",
                column: "CreatedBy");

            migrationBuilder.CreateIndex(
                name: "IX_Users_CustomerId",
                table: "Users",
                column: "CustomerId");

            migrationBuilder.CreateIndex(
                name: "IX_Users_SecurityLevelId",
                table: "Users",
                column: "SecurityLevelId");

            migrationBuilder.CreateIndex(
                name: "IX_Users_UpdatedBy",
                table: "Users",
                column: "UpdatedBy");

            migrationBuilder.CreateIndex(
                name: "IX_UserTemplates_AdministratorId",
                table: "UserTemplates",
                column: "AdministratorId");

            migrationBuilder.CreateIndex(
                name: "IX_UserTimeSpans_TimeZoneId",
                table: "UserTimeSpans",
                column: "TimeZoneId");

            migrationBuilder.CreateIndex(
                name: "IX_UserTimeZones_PartitionId",
                table: "UserTimeZones",
                column: "PartitionId");

            migrationBuilder.CreateIndex(
                name: "IX_VisitAPGs_AccessPrivilegeGroupId",
                table: "VisitAPGs",
                column: "AccessPrivilegeGroupId");

            migrationBuilder.CreateIndex(
                name: "IX_VisitAttendees_UserId",
                table: "VisitAttendees",
                column: "UserId");

            migrationBuilder.CreateIndex(
                name: "IX_VisitEnrollmentFlowBranches_NextNodeId",
                table: "VisitEnrollmentFlowBranches",
                column: "NextNodeId");

            migrationBuilder.CreateIndex(
                name: "IX_VisitEnrollmentFlows_HeadId",
                table: "VisitEnrollmentFlows",
                column: "HeadId");

            migrationBuilder.CreateIndex(
                name: "IX_VisitEnrollmentFlows_PartitionId",
                table: "VisitEnrollmentFlows",
                column: "PartitionId");

            migrationBuilder.CreateIndex(
                name: "IX_VisitEnrollmentNodeFields_NodeId",
                table: "VisitEnrollmentNodeFields",
                column: "NodeId");

            migrationBuilder.CreateIndex(
                name: "IX_VisitHosts_UserId",
                table: "VisitHosts",
                column: "UserId");

            migrationBuilder.CreateIndex(
                name: "IX_VisitHosts_VisitId",
                table: "VisitHosts",
                column: "VisitId");

            migrationBuilder.CreateIndex(
                name: "IX_VisitorAccessLink_MobileCredentialId",
                table: "VisitorAccessLink",
                column: "MobileCredentialId");

            migrationBuilder.CreateIndex(
                name: "IX_VisitorAccessLink_ReaderId",
                table: "VisitorAccessLink",
                column: "ReaderId");

            migrationBuilder.CreateIndex(
                name: "IX_VisitReservation_ReservationRoomId_ReservationDate",
                table: "VisitReservation",
                columns: new[] { "ReservationRoomId", "ReservationDate" });

            migrationBuilder.CreateIndex(
                name: "IX_Visits_CreatorId",
                table: "Visits",
                column: "CreatorId");

            migrationBuilder.CreateIndex(
                name: "IX_Visits_FlowId",
                table: "Visits",
                column: "FlowId");

            migrationBuilder.CreateIndex(
                name: "IX_Visits_PartitionId",
                table: "Visits",
                column: "PartitionId");

            migrationBuilder.CreateIndex(
                name: "IX_Visits_ReservationRoomId",
                table: "Visits",
                column: "ReservationRoomId");

            migrationBuilder.AddForeignKey(
                name: "FK_CameraAnalytics_Cameras_CameraId",
                table: "CameraAnalytics",
                column: "CameraId",
                principalTable: "Cameras",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            migrationBuilder.AddForeignKey(
                name: "FK_CameraAssociations_Cameras_CameraId",
                table: "CameraAssociations",
                column: "CameraId",
                principalTable: "Cameras",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            migrationBuilder.AddForeignKey(
                name: "FK_CameraAudioEncoderConfiguration_Cameras_CameraId",
                table: "CameraAudioEncoderConfiguration",
                column: "CameraId",
                principalTable: "Cameras",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            migrationBuilder.AddForeignKey(
                name: "FK_CameraCellMotionDetectorRule_CameraProfile_CameraProfileId",
                table: "CameraCellMotionDetectorRule",
                column: "CameraProfileId",
                principalTable: "CameraProfile",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            migrationBuilder.AddForeignKey(
                name: "FK_CameraNotification_Cameras_CameraId",
                table: "CameraNotification",
                column: "CameraId",
                principalTable: "Cameras",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            migrationBuilder.AddForeignKey(
                name: "FK_CameraPreset_CameraProfile_CameraProfileId",
                table: "CameraPreset",
                column: "CameraProfileId",
                principalTable: "CameraProfile",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            migrationBuilder.AddForeignKey(
                name: "FK_CameraPreset_Cameras_CameraId",
                table: "CameraPreset",
                column: "CameraId",
                principalTable: "Cameras",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            migrationBuilder.AddForeignKey(
                name: "FK_CameraProfile_CameraVideoEncoderConfiguration_VideoEncoderConfigurationId",
                table: "CameraProfile",
                column: "VideoEncoderConfigurationId",
                principalTable: "CameraVideoEncoderConfiguration",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            migrationBuilder.AddForeignKey(
                name: "FK_CameraProfile_CameraVideoSourceConfiguration_VideoSourceConfigurationId",
                table: "CameraProfile",
                column: "VideoSourceConfigurationId",
                principalTable: "CameraVideoSourceConfiguration",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            migrationBuilder.AddForeignKey(
                name: "FK_CameraProfile_CameraVideoSource_CameraVideoSourceId",
                table: "CameraProfile",
                column: "CameraVideoSourceId",
                principalTable: "CameraVideoSource",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            migrationBuilder.AddForeignKey(
                name: "FK_CameraProfile_Cameras_CameraId",
                table: "CameraProfile",
                column: "CameraId",
                principalTable: "Cameras",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            // As 023's SnapshotProfileNotRequired drops it: a snapshot of a camera with no profile (the camera sink's profile 0
            // for the cameras of other video systems) keeps no key to CameraProfile.
            migrationBuilder.DropForeignKey("FK_CameraSnapshots_CameraProfile_CameraProfileId", "CameraSnapshots");

            // The StatusDevices view the model maps StatusDevice to (/api/Status/Panels): the panels
            // (category 2, Panel) and alarm panels (category 11, AlarmPanel) of sites and partitions
            // not deleted, with their partition and site.
            migrationBuilder.Sql(@"CREATE VIEW ""StatusDevices"" AS
SELECT p.""Id"", 2 AS ""Category"", p.""Name"", p.""Description"", p.""PanelModel"" AS ""Type"", p.""PartitionId"", pa.""Name"" AS ""PartitionName"", p.""SiteId"", s.""Name"" AS ""SiteName"", p.""PanelMacAddress"" AS ""Identifier""
FROM ""HardwarePanels"" p JOIN ""Sites"" s ON s.""Id"" = p.""SiteId"" JOIN ""Partitions"" pa ON pa.""Id"" = p.""PartitionId""
WHERE p.""DeletedOn"" IS NULL AND s.""DeletedOn"" IS NULL AND pa.""DeletedOn"" IS NULL
UNION ALL
SELECT a.""Id"", 11, a.""Name"", NULL, CAST(a.""Type"" AS nvarchar(max)), s.""PartitionId"", pa.""Name"", a.""SiteId"", s.""Name"", a.""IntegrationId""
FROM ""AlarmPanels"" a JOIN ""Sites"" s ON s.""Id"" = a.""SiteId"" JOIN ""Partitions"" pa ON pa.""Id"" = s.""PartitionId""
WHERE a.""DeletedOn"" IS NULL AND s.""DeletedOn"" IS NULL AND pa.""DeletedOn"" IS NULL");

            // The report views the model maps ReportEntryDeleted and ReportEntry to (the activity reports of 012's
            // ReportHelpers.BuildQuery): each stored notification with the id and name of each actor it links to,
            // its message, camera motion values, and the DeletedOn of its partition and actors. ReportDeleted holds
            // them all (IncludeDeletedRecords); Report only those whose partition and actors are not deleted.
            migrationBuilder.Sql(@"CREATE VIEW ""ReportDeleted"" AS
SELECT n.""Id"", n.""UtcTime"", n.""LocalTime"", n.""UtcDate"", n.""ExpiresOn"", n.""StoredOn"", n.""RequiresAck"", n.""StateType"", n.""StateVal"", n.""UniqueId"", n.""CustomerId"", n.""PartitionId"", apl.""ActionPlanId"" AS ""ActionPlanId"", ap.""Name"" AS ""ActionPlanName"", adl.""AdministratorId"" AS ""AdministratorId"", ad.""FirstName"" AS ""AdministratorFirstName"", ad.""LastName"" AS ""AdministratorLastName"", alpl.""AlarmPanelId"" AS ""AlarmPanelId"", alp.""Name"" AS ""AlarmPanelName"", apal.""AlarmPartitionId"" AS ""AlarmPartitionId"", apa.""Name"" AS ""AlarmPartitionName"", azl.""AlarmZoneId"" AS ""AlarmZoneId"", az.""Name"" AS ""AlarmZoneName"", aptl.""ApartmentId"" AS ""ApartmentId"", apt.""Name"" AS ""ApartmentName"", arl.""AreaId"" AS ""AreaId"", ar.""Name"" AS ""AreaName"", caml.""CameraId"" AS ""CameraId"", cam.""Name"" AS ""CameraName"", cna.""CameraAssociationDevice"", cna.""HasSnapshot"" AS ""CameraHasSnapshot"", cpl.""CameraProfileId"" AS ""CameraProfileId"", cp.""Name"" AS ""CameraProfileName"", cil.""CameraIntegratorId"" AS ""CameraIntegratorId"", ci.""Name"" AS ""CameraIntegratorName"", cal.""CardId"" AS ""CardId"", ca.""Name"" AS ""CardName"", ca.""CredentialType"", ca.""SiteCode"" AS ""CardSiteCode"", ca.""CardNumber"", dl.""DoorId"" AS ""DoorId"", d.""Name"" AS ""DoorName"", el.""ElevatorId"" AS ""ElevatorId"", e.""Name"" AS ""ElevatorName"", fl.""FloorId"" AS ""FloorId"", f.""Name"" AS ""FloorName"", il.""InputId"" AS ""InputId"", i.""Name"" AS ""InputName"", icl.""IntercomId"" AS ""IntercomId"", ic.""Name"" AS ""IntercomName"", m.""Message"", ol.""OutputId"" AS ""OutputId"", o.""Name"" AS ""OutputName"", pl.""PanelId"" AS ""PanelId"", p.""Name"" AS ""PanelName"", rl.""ReaderId"" AS ""ReaderId"", r.""Name"" AS ""ReaderName"", rsl.""RecordingStorageId"" AS ""RecordingStorageId"", rs.""Name"" AS ""RecordingStorageName"", ul.""UserId"" AS ""UserId"", u.""FirstName"" AS ""UserFirstName"", u.""LastName"" AS ""UserLastName"", mo.""Y0"" AS ""MotionY0"", mo.""Y1"" AS ""MotionY1"", mo.""Y2"" AS ""MotionY2"", mo.""Y3"" AS ""MotionY3"", mo.""Y4"" AS ""MotionY4"", mo.""Y5"" AS ""MotionY5"", mo.""Y6"" AS ""MotionY6"", mo.""Y7"" AS ""MotionY7"", mo.""Y8"" AS ""MotionY8"", mo.""Y9"" AS ""MotionY9"", mo.""Y10"" AS ""MotionY10"", mo.""Y11"" AS ""MotionY11"", mo.""Y12"" AS ""MotionY12"", mo.""Y13"" AS ""MotionY13"", mo.""Y14"" AS ""MotionY14"", mo.""Y15"" AS ""MotionY15"", mo.""Y16"" AS ""MotionY16"", mo.""Y17"" AS ""MotionY17"", pa.""DeletedOn"" AS ""PartitionDeletedOn"", ap.""DeletedOn"" AS ""ActionPlanDeletedOn"", ad.""DeletedOn"" AS ""AdministratorDeletedOn"", apa.""DeletedOn"" AS ""AlarmPartitionDeletedOn"", az.""DeletedOn"" AS ""AlarmZoneDeletedOn"", apt.""DeletedOn"" AS ""ApartmentDeletedOn"", ar.""DeletedOn"" AS ""AreaDeletedOn"", ca.""DeletedOn"" AS ""CardDeletedOn"", d.""DeletedOn"" AS ""DoorDeletedOn"", e.""DeletedOn"" AS ""ElevatorDeletedOn"", f.""DeletedOn"" AS ""FloorDeletedOn"", ic.""DeletedOn"" AS ""IntercomDeletedOn"", p.""DeletedOn"" AS ""PanelDeletedOn"", r.""DeletedOn"" AS ""ReaderDeletedOn"", u.""DeletedOn"" AS ""UserDeletedOn""
FROM ""StoredNotifications"" n JOIN ""Partitions"" pa ON pa.""Id"" = n.""PartitionId""
LEFT JOIN ""ActionPlanNotifications"" apl ON apl.""NotificationId"" = n.""Id"" LEFT JOIN ""ActionPlans"" ap ON ap.""Id"" = apl.""ActionPlanId""
LEFT JOIN ""AdministratorNotification"" adl ON adl.""NotificationId"" = n.""Id"" LEFT JOIN ""Administrators"" ad ON ad.""Id"" = adl.""AdministratorId""
LEFT JOIN ""AlarmPanelNotification"" alpl ON alpl.""NotificationId"" = n.""Id"" LEFT JOIN ""AlarmPanels"" alp ON alp.""Id"" = alpl.""AlarmPanelId""
LEFT JOIN ""AlarmPartitionNotification"" apal ON apal.""NotificationId"" = n.""Id"" LEFT JOIN ""AlarmPartitions"" apa ON apa.""Id"" = apal.""AlarmPartitionId""
LEFT JOIN ""AlarmZoneNotification"" azl ON azl.""NotificationId"" = n.""Id"" LEFT JOIN ""AlarmZones"" az ON az.""Id"" = azl.""AlarmZoneId""
LEFT JOIN ""ApartmentNotification"" aptl ON aptl.""NotificationId"" = n.""Id"" LEFT JOIN ""Apartments"" apt ON apt.""Id"" = aptl.""ApartmentId""
LEFT JOIN ""AreaNotifications"" arl ON arl.""NotificationId"" = n.""Id"" LEFT JOIN ""Areas"" ar ON ar.""Id"" = arl.""AreaId""
LEFT JOIN ""CameraNotification"" caml ON caml.""NotificationId"" = n.""Id"" LEFT JOIN ""Cameras"" cam ON cam.""Id"" = caml.""CameraId""
LEFT JOIN ""CameraNotificationAssociations"" cna ON cna.""NotificationId"" = n.""Id""
LEFT JOIN ""CameraProfileNotification"" cpl ON cpl.""NotificationId"" = n.""Id"" LEFT JOIN ""CameraProfile"" cp ON cp.""Id"" = cpl.""CameraProfileId""
LEFT JOIN ""CameraIntegratorNotification"" cil ON cil.""NotificationId"" = n.""Id"" LEFT JOIN ""CameraIntegrators"" ci ON ci.""Id"" = cil.""CameraIntegratorId""
LEFT JOIN ""CardNotifications"" cal ON cal.""NotificationId"" = n.""Id"" LEFT JOIN ""Cards"" ca ON ca.""Id"" = cal.""CardId""
LEFT JOIN ""DoorNotifications"" dl ON dl.""NotificationId"" = n.""Id"" LEFT JOIN ""Doors"" d ON d.""Id"" = dl.""DoorId""
LEFT JOIN ""ElevatorNotifications"" el ON el.""NotificationId"" = n.""Id"" LEFT JOIN ""Elevators"" e ON e.""Id"" = el.""ElevatorId""
LEFT JOIN ""FloorNotifications"" fl ON fl.""NotificationId"" = n.""Id"" LEFT JOIN ""Floors"" f ON f.""Id"" = fl.""FloorId""
LEFT JOIN ""InputNotifications"" il ON il.""NotificationId"" = n.""Id"" LEFT JOIN ""PanelInputConfigurations"" i ON i.""Id"" = il.""InputId""
LEFT JOIN ""IntercomNotification"" icl ON icl.""NotificationId"" = n.""Id"" LEFT JOIN ""Intercoms"" ic ON ic.""Id"" = icl.""IntercomId""
LEFT JOIN ""MessageNotifications"" m ON m.""NotificationId"" = n.""Id""
LEFT JOIN ""OutputNotifications"" ol ON ol.""NotificationId"" = n.""Id"" LEFT JOIN ""PanelRelayConfigurations"" o ON o.""Id"" = ol.""OutputId""
LEFT JOIN ""PanelNotifications"" pl ON pl.""NotificationId"" = n.""Id"" LEFT JOIN ""HardwarePanels"" p ON p.""Id"" = pl.""PanelId""
LEFT JOIN ""ReaderNotifications"" rl ON rl.""NotificationId"" = n.""Id"" LEFT JOIN ""Readers"" r ON r.""Id"" = rl.""ReaderId""
LEFT JOIN ""RecordingStorageNotification"" rsl ON rsl.""NotificationId"" = n.""Id"" LEFT JOIN ""RecordingStorage"" rs ON rs.""Id"" = rsl.""RecordingStorageId""
LEFT JOIN ""UserNotifications"" ul ON ul.""NotificationId"" = n.""Id"" LEFT JOIN ""Users"" u ON u.""Id"" = ul.""UserId""
LEFT JOIN ""CameraMotionNotification"" mo ON mo.""NotificationId"" = n.""Id""");
            migrationBuilder.Sql(@"CREATE VIEW ""Report"" AS
SELECT * FROM ""ReportDeleted""
WHERE ""PartitionDeletedOn"" IS NULL AND ""ActionPlanDeletedOn"" IS NULL AND ""AdministratorDeletedOn"" IS NULL AND ""AlarmPartitionDeletedOn"" IS NULL AND ""AlarmZoneDeletedOn"" IS NULL AND ""ApartmentDeletedOn"" IS NULL AND ""AreaDeletedOn"" IS NULL AND ""CardDeletedOn"" IS NULL AND ""DoorDeletedOn"" IS NULL AND ""ElevatorDeletedOn"" IS NULL AND ""FloorDeletedOn"" IS NULL AND ""IntercomDeletedOn"" IS NULL AND ""PanelDeletedOn"" IS NULL AND ""ReaderDeletedOn"" IS NULL AND ""UserDeletedOn"" IS NULL");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.Sql(@"DROP VIEW ""StatusDevices""");
            migrationBuilder.Sql(@"DROP VIEW ""Report""");
            migrationBuilder.Sql(@"DROP VIEW ""ReportDeleted""");

            migrationBuilder.DropForeignKey(
                name: "FK_CameraIntegrators_Partitions_PartitionId",
                table: "CameraIntegrators");

            migrationBuilder.DropForeignKey(
                name: "FK_Cameras_Partitions_PartitionId",
                table: "Cameras");

            migrationBuilder.DropForeignKey(
                name: "FK_RecordingSchedules_Partitions_PartitionId",
                table: "RecordingSchedules");

            migrationBuilder.DropForeignKey(
                name: "FK_Cameras_CameraIntegrators_CameraIntegratorId",
                table: "Cameras");

            migrationBuilder.DropForeignKey(
                name: "FK_CameraAnalytics_Cameras_CameraId",
                table: "CameraAnalytics");

            migrationBuilder.DropForeignKey(
                name: "FK_CameraAudioEncoderConfiguration_Cameras_CameraId",
                table: "CameraAudioEncoderConfiguration");

            migrationBuilder.DropForeignKey(
                name: "FK_CameraProfile_Cameras_CameraId",
                table: "CameraProfile");

            migrationBuilder.DropForeignKey(
                name: "FK_CameraVideoEncoderConfiguration_Cameras_CameraId",
                table: "CameraVideoEncoderConfiguration");

            migrationBuilder.DropForeignKey(
                name: "FK_CameraVideoSource_Cameras_CameraId",
                table: "CameraVideoSource");

            migrationBuilder.DropForeignKey(
                name: "FK_CameraVideoSourceConfiguration_Cameras_CameraId",
                table: "CameraVideoSourceConfiguration");

            migrationBuilder.DropTable(
                name: "AccessPrivilegeGroupTag");

            migrationBuilder.DropTable(
                name: "AccessPrivilegeGroupUsers");

            migrationBuilder.DropTable(
                name: "AceVariables");

            migrationBuilder.DropTable(
                name: "ActionPlanNotifications");

            migrationBuilder.DropTable(
                name: "ActionPlanTriggers");

            migrationBuilder.DropTable(
                name: "AdministrativeActivity");

            migrationBuilder.DropTable(
                name: "AdministratorNotification");

            migrationBuilder.DropTable(
                name: "AdministratorPartitionPrivileges");

            migrationBuilder.DropTable(
                name: "AdministratorPushSubscriptions");

            migrationBuilder.DropTable(
                name: "AlarmPanelNotification");

            migrationBuilder.DropTable(
                name: "AlarmPartitionNotification");

            migrationBuilder.DropTable(
                name: "AlarmServerNotification");

            migrationBuilder.DropTable(
                name: "AlarmZoneNotification");

            migrationBuilder.DropTable(
                name: "AlertAcknowledgements");

            migrationBuilder.DropTable(
                name: "AlertRequirements");

            migrationBuilder.DropTable(
                name: "AlertRuleRequirements");

            migrationBuilder.DropTable(
                name: "AnalyticsEngines");

            migrationBuilder.DropTable(
                name: "ApartmentAssignment");

            migrationBuilder.DropTable(
                name: "ApartmentNotification");

            migrationBuilder.DropTable(
                name: "ApartmentUser");

            migrationBuilder.DropTable(
                name: "APBUserPositions");

            migrationBuilder.DropTable(
                name: "APGDSRLockAssignments");

            migrationBuilder.DropTable(
                name: "APGEngageLockAssignments");

            migrationBuilder.DropTable(
                name: "APGFloorAssignments");

            migrationBuilder.DropTable(
                name: "APGLocksetAssignment");

            migrationBuilder.DropTable(
                name: "APGReaderAssignments");

            migrationBuilder.DropTable(
                name: "AreaNotifications");

            migrationBuilder.DropTable(
                name: "BiometricDevices");

            migrationBuilder.DropTable(
                name: "CallNotification");

            migrationBuilder.DropTable(
                name: "CameraAssociations");

            migrationBuilder.DropTable(
                name: "CameraCellMotionDetectorRule");

            migrationBuilder.DropTable(
                name: "CameraDiscoveryCredential");

            migrationBuilder.DropTable(
                name: "CameraIntegratorNotification");

            migrationBuilder.DropTable(
                name: "CameraMatrixTemplates");

            migrationBuilder.DropTable(
                name: "CameraMotionNotification");

            migrationBuilder.DropTable(
                name: "CameraNotification");

            migrationBuilder.DropTable(
                name: "CameraNotificationAssociations");

            migrationBuilder.DropTable(
                name: "CameraPreset");

            migrationBuilder.DropTable(
                name: "CameraProfileNotification");

            migrationBuilder.DropTable(
                name: "CameraSnapshotMetadata");

            migrationBuilder.DropTable(
                name: "CardMapping");

            migrationBuilder.DropTable(
                name: "CardNotifications");

            migrationBuilder.DropTable(
                name: "CustomCardFormat");

            migrationBuilder.DropTable(
                name: "DashboardAdminAssignment");

            migrationBuilder.DropTable(
                name: "DashboardSecurityGroupAssignment");

            migrationBuilder.DropTable(
                name: "DashboardWidgets");

            migrationBuilder.DropTable(
                name: "DoorBaseTag");

            migrationBuilder.DropTable(
                name: "DoorDSRAccessPoints");

            migrationBuilder.DropTable(
                name: "DoorFeatureView");

            migrationBuilder.DropTable(
                name: "DoorNotifications");

            migrationBuilder.DropTable(
                name: "DoorOneTimeRunTimeZones");

            migrationBuilder.DropTable(
                name: "DoorTimeSpans");

            migrationBuilder.DropTable(
                name: "ElevatorNotifications");

            migrationBuilder.DropTable(
                name: "EmailConfigurations");

            migrationBuilder.DropTable(
                name: "EntraIDConfigs");

            migrationBuilder.DropTable(
                name: "EvoSaffireReaderAssignments");

            migrationBuilder.DropTable(
                name: "FloorNotifications");

            migrationBuilder.DropTable(
                name: "FloorOneTimeRunTimeZones");

            migrationBuilder.DropTable(
                name: "FloorTimeSpans");

            migrationBuilder.DropTable(
                name: "ForwardListNumber");

            migrationBuilder.DropTable(
                name: "HealthIssues");

            migrationBuilder.DropTable(
                name: "HealthSettings");

            migrationBuilder.DropTable(
                name: "HolidayDoorGroupAssignments");

            migrationBuilder.DropTable(
                name: "HolidayDoorGroupTimeSpans");

            migrationBuilder.DropTable(
                name: "HolidayFloorGroupAssignments");

            migrationBuilder.DropTable(
                name: "HolidayFloorGroupTimeSpans");

            migrationBuilder.DropTable(
                name: "HolidayInputGroupTimeSpans");

            migrationBuilder.DropTable(
                name: "HolidayIOGroupAssignments");

            migrationBuilder.DropTable(
                name: "HolidayOutputGroupTimeSpans");

            migrationBuilder.DropTable(
                name: "HolidayTemplates");

            migrationBuilder.DropTable(
                name: "HolidayUserGroupAssignments");

            migrationBuilder.DropTable(
                name: "HolidayUserGroupTimeSpans");

            migrationBuilder.DropTable(
                name: "InputNotifications");

            migrationBuilder.DropTable(
                name: "InputTimeSpans");

            migrationBuilder.DropTable(
                name: "IntercomDoorAssociation");

            migrationBuilder.DropTable(
                name: "IntercomElevatorAssociation");

            migrationBuilder.DropTable(
                name: "IntercomInput");

            migrationBuilder.DropTable(
                name: "IntercomNotification");

            migrationBuilder.DropTable(
                name: "LDAPConflicts");

            migrationBuilder.DropTable(
                name: "LDAPDomainConfigurations");

            migrationBuilder.DropTable(
                name: "LiveCameraRules");

            migrationBuilder.DropTable(
                name: "LocksetIntegrationDeviceLinks");

            migrationBuilder.DropTable(
                name: "LocksetIntegrationJobItems");

            migrationBuilder.DropTable(
                name: "LocksetIntegrationJobs");

            migrationBuilder.DropTable(
                name: "LocksetIntegrationPendingConfigures");

            migrationBuilder.DropTable(
                name: "LocksetIntegrationSnapshots");

            migrationBuilder.DropTable(
                name: "MapObjects");

            migrationBuilder.DropTable(
                name: "MessageNotifications");

            migrationBuilder.DropTable(
                name: "NotificationRules");

            migrationBuilder.DropTable(
                name: "NotificationStyles");

            migrationBuilder.DropTable(
                name: "OdysseyDSRLink");

            migrationBuilder.DropTable(
                name: "OTRTemplates");

            migrationBuilder.DropTable(
                name: "OutputNotifications");

            migrationBuilder.DropTable(
                name: "OutputTimeSpans");

            migrationBuilder.DropTable(
                name: "PanelFeaturesView");

            migrationBuilder.DropTable(
                name: "PanelNotifications");

            migrationBuilder.DropTable(
                name: "PartitionAccessCode");

            migrationBuilder.DropTable(
                name: "PartitionZone");

            migrationBuilder.DropTable(
                name: "PasswordResetRequests");

            migrationBuilder.DropTable(
                name: "PhotoBadgeImages");

            migrationBuilder.DropTable(
                name: "PhotoBadgeTemplateImage");

            migrationBuilder.DropTable(
                name: "PhotoBadgeTemplateText");

            migrationBuilder.DropTable(
                name: "Privileges");

            migrationBuilder.DropTable(
                name: "PrivilegeTemplates");

            migrationBuilder.DropTable(
                name: "ReaderNotifications");

            migrationBuilder.DropTable(
                name: "RecordingStorageNotification");

            migrationBuilder.DropTable(
                name: "RecordingTimeSpans");

            migrationBuilder.DropTable(
                name: "ReportEmailSettings");

            migrationBuilder.DropTable(
                name: "ReportTemplateSettings");

            migrationBuilder.DropTable(
                name: "ReservationVisit");

            migrationBuilder.DropTable(
                name: "RoomAPGs");

            migrationBuilder.DropTable(
                name: "RuleGroupAdministrators");

            migrationBuilder.DropTable(
                name: "Save");

            migrationBuilder.DropTable(
                name: "SchlageDevices");

            migrationBuilder.DropTable(
                name: "SchlageLockCredentials");

            migrationBuilder.DropTable(
                name: "SchlageLockDbUpdates");

            migrationBuilder.DropTable(
                name: "SecurityGroupAdministrator");

            migrationBuilder.DropTable(
                name: "ServiceAccountRequests");

            migrationBuilder.DropTable(
                name: "SIPHost");

            migrationBuilder.DropTable(
                name: "SupremaCredentials");

            migrationBuilder.DropTable(
                name: "TagUser");

            migrationBuilder.DropTable(
                name: "TempAPGUsers");

            migrationBuilder.DropTable(
                name: "TorneTraConfigs");

            migrationBuilder.DropTable(
                name: "UnknownAlarmServers");

            migrationBuilder.DropTable(
                name: "UnknownRecordingServers");

            migrationBuilder.DropTable(
                name: "UserDescriptionFieldOptions");

            migrationBuilder.DropTable(
                name: "UserDescriptionFieldValues");

            migrationBuilder.DropTable(
                name: "UserNotifications");

            migrationBuilder.DropTable(
                name: "UserPartitions");

            migrationBuilder.DropTable(
                name: "UserReaderPanelActions");

            migrationBuilder.DropTable(
                name: "UserTemplates");

            migrationBuilder.DropTable(
                name: "UserTimeSpans");

            migrationBuilder.DropTable(
                name: "VisitAPGs");

            migrationBuilder.DropTable(
                name: "VisitAttendees");

            migrationBuilder.DropTable(
                name: "VisitEnrollmentFlowBranches");

            migrationBuilder.DropTable(
                name: "VisitEnrollmentNodeFields");

            migrationBuilder.DropTable(
                name: "VisitHosts");

            migrationBuilder.DropTable(
                name: "VisitorAccessLink");

            migrationBuilder.DropTable(
                name: "VisitReservation");

            migrationBuilder.DropTable(
                name: "AlertNotifications");

            migrationBuilder.DropTable(
                name: "CallLogs");

            migrationBuilder.DropTable(
                name: "CameraCellMotionDetector");

            migrationBuilder.DropTable(
                name: "CameraSnapshots");

            migrationBuilder.DropTable(
                name: "Holidays");

            migrationBuilder.DropTable(
                name: "ForwardLists");

            migrationBuilder.DropTable(
                name: "LocksetIntegrationDevices");

            migrationBuilder.DropTable(
                name: "Floors");

            migrationBuilder.DropTable(
                name: "Maps");

            migrationBuilder.DropTable(
                name: "AlarmAccessCodes");

            migrationBuilder.DropTable(
                name: "AlarmZones");

            migrationBuilder.DropTable(
                name: "PhotoBadgeTemplates");

            migrationBuilder.DropTable(
                name: "RecordingStorage");

            migrationBuilder.DropTable(
                name: "RuleGroups");

            migrationBuilder.DropTable(
                name: "EmailTemplates");

            migrationBuilder.DropTable(
                name: "SchlageEngageSites");

            migrationBuilder.DropTable(
                name: "SecurityGroups");

            migrationBuilder.DropTable(
                name: "SIPService");

            migrationBuilder.DropTable(
                name: "Tags");

            migrationBuilder.DropTable(
                name: "UserDescriptionFields");

            migrationBuilder.DropTable(
                name: "UserTimeZones");

            migrationBuilder.DropTable(
                name: "AccessPrivilegeGroups");

            migrationBuilder.DropTable(
                name: "MobileCredentials");

            migrationBuilder.DropTable(
                name: "Reservations");

            migrationBuilder.DropTable(
                name: "Visits");

            migrationBuilder.DropTable(
                name: "AlertRules");

            migrationBuilder.DropTable(
                name: "StoredNotifications");

            migrationBuilder.DropTable(
                name: "Apartments");

            migrationBuilder.DropTable(
                name: "Intercoms");

            migrationBuilder.DropTable(
                name: "FloorTimeZones");

            migrationBuilder.DropTable(
                name: "HolidayFloorGroups");

            migrationBuilder.DropTable(
                name: "HolidayUserGroups");

            migrationBuilder.DropTable(
                name: "Rooms");

            migrationBuilder.DropTable(
                name: "VisitEnrollmentFlows");

            migrationBuilder.DropTable(
                name: "ActionPlans");

            migrationBuilder.DropTable(
                name: "Doors");

            migrationBuilder.DropTable(
                name: "Elevators");

            migrationBuilder.DropTable(
                name: "PanelRelayConfigurations");

            migrationBuilder.DropTable(
                name: "IntercomIntegrations");

            migrationBuilder.DropTable(
                name: "HolidayFloorGroupTimeZones");

            migrationBuilder.DropTable(
                name: "HolidayUserGroupTimeZones");

            migrationBuilder.DropTable(
                name: "VisitEnrollmentNodes");

            migrationBuilder.DropTable(
                name: "AlarmPartitions");

            migrationBuilder.DropTable(
                name: "Areas");

            migrationBuilder.DropTable(
                name: "Cards");

            migrationBuilder.DropTable(
                name: "DoorTimeZones");

            migrationBuilder.DropTable(
                name: "HolidayDoorGroups");

            migrationBuilder.DropTable(
                name: "PanelInputConfigurations");

            migrationBuilder.DropTable(
                name: "Readers");

            migrationBuilder.DropTable(
                name: "OutputTimeZones");

            migrationBuilder.DropTable(
                name: "AlarmPanels");

            migrationBuilder.DropTable(
                name: "EntraIDCredentialConfigurations");

            migrationBuilder.DropTable(
                name: "LDAPCredentialConfigurationItems");

            migrationBuilder.DropTable(
                name: "Users");

            migrationBuilder.DropTable(
                name: "HolidayDoorGroupTimeZones");

            migrationBuilder.DropTable(
                name: "HolidayIOGroups");

            migrationBuilder.DropTable(
                name: "InputTimeZones");

            migrationBuilder.DropTable(
                name: "BiometricIntegrators");

            migrationBuilder.DropTable(
                name: "PanelActions");

            migrationBuilder.DropTable(
                name: "AlarmServers");

            migrationBuilder.DropTable(
                name: "Administrators");

            migrationBuilder.DropTable(
                name: "SecurityLevels");

            migrationBuilder.DropTable(
                name: "HolidayInputGroupTimeZones");

            migrationBuilder.DropTable(
                name: "HolidayOutputGroupTimeZones");

            migrationBuilder.DropTable(
                name: "HardwarePanels");

            migrationBuilder.DropTable(
                name: "AdministratorAuthenticators");

            migrationBuilder.DropTable(
                name: "Credentials");

            migrationBuilder.DropTable(
                name: "DashboardLayouts");

            migrationBuilder.DropTable(
                name: "LocksetIntegrationConfigs");

            migrationBuilder.DropTable(
                name: "Sites");

            migrationBuilder.DropTable(
                name: "Partitions");

            migrationBuilder.DropTable(
                name: "Customers");

            migrationBuilder.DropTable(
                name: "CameraIntegrators");

            migrationBuilder.DropTable(
                name: "Cameras");

            migrationBuilder.DropTable(
                name: "CameraProfile");

            migrationBuilder.DropTable(
                name: "CameraAnalytics");

            migrationBuilder.DropTable(
                name: "CameraAudioEncoderConfiguration");

            migrationBuilder.DropTable(
                name: "CameraVideoEncoderConfiguration");

            migrationBuilder.DropTable(
                name: "CameraVideoSourceConfiguration");

            migrationBuilder.DropTable(
                name: "RecordingSchedules");

            migrationBuilder.DropTable(
                name: "CameraVideoSource");
        }
    }
}
