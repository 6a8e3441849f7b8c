/*
 * The Up of Initial: creates the tables, keys and indexes of the current model in one step on an
 * empty database (the model snapshot beside it describes the same model).
 */
using System;
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#nullable disable

namespace ProtectorNet.Database.SQL.Postgres.Migrations
{
    public partial class Initial
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.AlterDatabase()
                .Annotation("Npgsql:PostgresExtension:hstore", ",,");

            migrationBuilder.CreateTable(
                name: "AdministratorAuthenticators",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    AuthenticatorId = table.Column<byte[]>(type: "bytea", nullable: true),
                    PublicKey = table.Column<byte[]>(type: "bytea", nullable: true),
                    SignatureCounter = table.Column<long>(type: "bigint", nullable: false),
                    CredType = table.Column<string>(type: "text", nullable: true),
                    RegistrationDate = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    Aaguid = table.Column<Guid>(type: "uuid", nullable: false),
                    AdministratorId = table.Column<int>(type: "integer", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AdministratorAuthenticators", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "AlarmServers",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Name = table.Column<string>(type: "character varying(255)", maxLength: 255, nullable: true),
                    AlarmType = table.Column<int>(type: "integer", nullable: false),
                    TimeZone = table.Column<string>(type: "text", nullable: true),
                    DeletedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    Discriminator = table.Column<string>(type: "character varying(21)", maxLength: 21, nullable: false),
                    Secret = table.Column<string>(type: "text", nullable: true),
                    PublicKey = table.Column<string>(type: "text", nullable: true),
                    LastConnection = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    LastUpdated = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    LastLogin = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    LastConnectionIP = table.Column<string>(type: "text", nullable: true),
                    LastFailedLogin = table.Column<DateTime>(type: "timestamp without time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AlarmServers", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "AnalyticsEngines",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Name = table.Column<string>(type: "text", nullable: true),
                    Type = table.Column<int>(type: "integer", nullable: false),
                    Address = table.Column<string>(type: "text", nullable: true),
                    DeletedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AnalyticsEngines", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "APGDSRLockAssignments",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    DeletedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    UserTimeZoneId = table.Column<int>(type: "integer", nullable: false),
                    AccessPrivilegeGroupId = table.Column<int>(type: "integer", nullable: false),
                    DSRAccessPointSerialNumber = table.Column<string>(type: "text", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_APGDSRLockAssignments", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "Credentials",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Username = table.Column<string>(type: "character varying(60)", maxLength: 60, nullable: false),
                    Password = table.Column<string>(type: "text", nullable: true),
                    PasswordV2 = table.Column<string>(type: "text", nullable: true),
                    Salt = table.Column<int>(type: "integer", nullable: true),
                    OAuthProvider = table.Column<string>(type: "text", nullable: true),
                    LastUpdated = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    ExpiresOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    TOTPHash = table.Column<string>(type: "text", nullable: true),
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    AccountNumber = table.Column<string>(type: "character varying(30)", maxLength: 30, nullable: true),
                    FKey = table.Column<byte[]>(type: "bytea", nullable: true),
                    LKey = table.Column<byte[]>(type: "bytea", nullable: true),
                    DKey = table.Column<byte[]>(type: "bytea", nullable: true),
                    SKey = table.Column<byte[]>(type: "bytea", nullable: true),
                    RKey = table.Column<byte[]>(type: "bytea", nullable: true),
                    ADKey = table.Column<string>(type: "text", nullable: true),
                    OriginalLicenseStartDate = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    Name = table.Column<string>(type: "text", nullable: false),
                    Description = table.Column<string>(type: "text", nullable: true),
                    SecureManualPin = table.Column<bool>(type: "boolean", nullable: false),
                    AllowDuplicatePINs = table.Column<bool>(type: "boolean", nullable: false),
                    TimeStamp = table.Column<byte[]>(type: "bytea", rowVersion: true, nullable: true),
                    DealerName = table.Column<string>(type: "character varying(255)", maxLength: 255, nullable: true),
                    DealerPhoneNumber = table.Column<string>(type: "character varying(16)", maxLength: 16, nullable: true),
                    DealerEmail = table.Column<string>(type: "character varying(255)", maxLength: 255, nullable: true),
                    DealerWebsite = table.Column<string>(type: "character varying(255)", maxLength: 255, nullable: true),
                    ServerAddress = table.Column<string>(type: "character varying(64)", maxLength: 64, nullable: false),
                    ServerPort = table.Column<int>(type: "integer", nullable: false),
                    NotifyDealerOfLicenseExpiry = table.Column<bool>(type: "boolean", nullable: false),
                    NotifySystemAdminOfLicenseExpiry = table.Column<bool>(type: "boolean", nullable: false),
                    ShowDatabaseSizeBanner = table.Column<bool>(type: "boolean", nullable: false),
                    NotifySystemAdminOfDatabaseSize = table.Column<bool>(type: "boolean", nullable: false),
                    NotifyDealerOfDatabaseSize = table.Column<bool>(type: "boolean", nullable: false),
                    DatabaseNotifyPercent = table.Column<int>(type: "integer", nullable: false),
                    DatabaseNotifyFrequency = table.Column<int>(type: "integer", nullable: false),
                    LastDatabaseNotify = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    PurgeDay = table.Column<int>(type: "integer", nullable: true),
                    PurgeTime = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    IsPurgeNotificationEnabled = table.Column<bool>(type: "boolean", nullable: false),
                    PurgeSetup = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    NotificationLimit = table.Column<long>(type: "bigint", nullable: false),
                    NotificationPurgeBatch = table.Column<long>(type: "bigint", nullable: false),
                    StorePurgedNotifications = table.Column<bool>(type: "boolean", nullable: false),
                    SnapshotSpaceLimit = table.Column<long>(type: "bigint", nullable: false),
                    UniqueServerId = table.Column<string>(type: "text", nullable: true),
                    AllowKabaEvo = table.Column<bool>(type: "boolean", nullable: false),
                    CredentialNameRequired = table.Column<bool>(type: "boolean", nullable: false),
                    ShowUserAudit = table.Column<bool>(type: "boolean", nullable: false),
                    PreventRemoteUnlock = table.Column<bool>(type: "boolean", nullable: false),
                    DefaultSiteCode = table.Column<int>(type: "integer", nullable: true),
                    DefaultCardFormat = table.Column<int>(type: "integer", nullable: false),
                    DefaultQRSiteCode = table.Column<int>(type: "integer", nullable: true),
                    QRCardNumberMin = table.Column<int>(type: "integer", nullable: true),
                    QRCardNumberMax = table.Column<int>(type: "integer", nullable: true),
                    QREncoder = table.Column<int>(type: "integer", nullable: false),
                    LUL = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    LDAPFQDN = table.Column<string>(type: "text", nullable: true),
                    LDAPForestFQDN = table.Column<string>(type: "text", nullable: true),
                    LDAPPollingTime = table.Column<int>(type: "integer", nullable: false),
                    LDAPAutoGeneratedPinSize = table.Column<int>(type: "integer", nullable: false),
                    LDAPGroupRootOU = table.Column<string>(type: "text", nullable: true),
                    LastLDAPSync = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    AKey = table.Column<byte[]>(type: "bytea", nullable: true),
                    VKey = table.Column<string>(type: "text", nullable: true),
                    VPKey = table.Column<string>(type: "text", nullable: true),
                    MCKey = table.Column<byte[]>(type: "bytea", nullable: true),
                    AUKey = table.Column<string>(type: "text", nullable: true),
                    WebAddress = table.Column<string>(type: "text", nullable: true),
                    StidAccessToken = table.Column<string>(type: "text", nullable: true),
                    DefaultDashboardId = table.Column<int>(type: "integer", nullable: false),
                    AllowLDAPAuthentication = table.Column<bool>(type: "boolean", nullable: false),
                    AllowLDAPGroupSync = table.Column<bool>(type: "boolean", nullable: false),
                    AllowLDAPCustomFieldSync = table.Column<bool>(type: "boolean", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Customers", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "DashboardLayouts",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Name = table.Column<string>(type: "text", nullable: false),
                    Description = table.Column<string>(type: "text", nullable: true),
                    CreatedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    IsGlobal = table.Column<bool>(type: "boolean", nullable: false),
                    ShowPanelsOnlineWidget = table.Column<bool>(type: "boolean", nullable: false, defaultValue: true),
                    DeletedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_DashboardLayouts", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "DoorFeatureView",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    ParentPanelId = table.Column<int>(type: "integer", nullable: false),
                    StatusId = table.Column<string>(type: "text", nullable: true),
                    DoorContactIndex = table.Column<int>(type: "integer", nullable: true),
                    AutoOpenerIndex = table.Column<int>(type: "integer", nullable: true),
                    RexIndex = table.Column<int>(type: "integer", nullable: true),
                    MotionIndex = table.Column<int>(type: "integer", nullable: true),
                    OpenerRTEIndex = table.Column<int>(type: "integer", nullable: true),
                    OpenerREXIndex = table.Column<int>(type: "integer", nullable: true),
                    MantrapIndex = table.Column<int>(type: "integer", nullable: true),
                    ExternalAlarmIndex = table.Column<int>(type: "integer", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_DoorFeatureView", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "EntraIDConfigs",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    TenantId = table.Column<string>(type: "text", nullable: true),
                    ClientId = table.Column<string>(type: "text", nullable: true),
                    ClientSecret = table.Column<string>(type: "text", nullable: true),
                    PollingTime = table.Column<int>(type: "integer", nullable: false),
                    UserDeltaLink = table.Column<string>(type: "text", nullable: true),
                    LastSync = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    UserMapping = table.Column<string>(type: "text", nullable: true),
                    SyncErrorMessage = table.Column<string>(type: "text", nullable: true),
                    ImportProfilePictures = table.Column<bool>(type: "boolean", nullable: false),
                    Cloud = table.Column<int>(type: "integer", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_EntraIDConfigs", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "EntraIDCredentialConfigurations",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    CredentialMethod = table.Column<int>(type: "integer", nullable: false),
                    CredentialType = table.Column<int>(type: "integer", nullable: false),
                    FixedSiteCode = table.Column<int>(type: "integer", nullable: true),
                    SiteCodeField = table.Column<string>(type: "character varying(255)", maxLength: 255, nullable: true),
                    CardField = table.Column<string>(type: "character varying(255)", maxLength: 255, nullable: true),
                    PinField = table.Column<string>(type: "character varying(255)", maxLength: 255, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_EntraIDCredentialConfigurations", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "HealthSettings",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", nullable: false),
                    Enabled = table.Column<bool>(type: "boolean", nullable: false),
                    Interval = table.Column<TimeSpan>(type: "interval", nullable: true),
                    WarningActions = table.Column<int>(type: "integer", nullable: false),
                    LastWarningNotify = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    WarningFrequency = table.Column<int>(type: "integer", nullable: false),
                    WarningValue = table.Column<int>(type: "integer", nullable: false),
                    CriticalActions = table.Column<int>(type: "integer", nullable: false),
                    LastCritcalNotify = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    CriticalFrequency = table.Column<int>(type: "integer", nullable: false),
                    CriticalValue = table.Column<int>(type: "integer", nullable: false),
                    Settings = table.Column<string>(type: "text", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_HealthSettings", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "HolidayTemplates",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Name = table.Column<string>(type: "text", nullable: true),
                    Template = table.Column<string>(type: "text", nullable: true),
                    Global = table.Column<bool>(type: "boolean", nullable: false),
                    AdministratorId = table.Column<int>(type: "integer", nullable: true),
                    DeletedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_HolidayTemplates", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "LocksetIntegrationJobItems",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    LocksetJobId = table.Column<int>(type: "integer", nullable: false),
                    LocksetExternalId = table.Column<string>(type: "character varying(128)", maxLength: 128, nullable: false),
                    RecordType = table.Column<string>(type: "character varying(32)", maxLength: 32, nullable: false),
                    RecordId = table.Column<string>(type: "character varying(128)", maxLength: 128, nullable: true),
                    Operation = table.Column<string>(type: "character varying(32)", maxLength: 32, nullable: false),
                    SyncMode = table.Column<string>(type: "character varying(32)", maxLength: 32, nullable: true),
                    Status = table.Column<string>(type: "character varying(32)", maxLength: 32, nullable: false),
                    RetryCount = table.Column<int>(type: "integer", nullable: false),
                    ErrorDetail = table.Column<string>(type: "text", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    ProcessedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    ConfirmedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    ExpiresAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_LocksetIntegrationJobItems", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "LocksetIntegrationJobs",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    IntegrationConfigId = table.Column<int>(type: "integer", nullable: false),
                    GatewayExternalId = table.Column<string>(type: "character varying(128)", maxLength: 128, nullable: true),
                    LocksetExternalId = table.Column<string>(type: "character varying(128)", maxLength: 128, nullable: true),
                    Status = table.Column<string>(type: "character varying(32)", maxLength: 32, nullable: false),
                    TriggeredAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    StartedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    FinishedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    CreatedBy = table.Column<string>(type: "character varying(128)", maxLength: 128, nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_LocksetIntegrationJobs", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "LocksetIntegrationPendingConfigures",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    JobId = table.Column<int>(type: "integer", nullable: false),
                    JobItemId = table.Column<int>(type: "integer", nullable: false),
                    IntegrationConfigId = table.Column<int>(type: "integer", nullable: false),
                    LocksetExternalId = table.Column<string>(type: "character varying(128)", maxLength: 128, nullable: false),
                    RecordType = table.Column<string>(type: "character varying(32)", maxLength: 32, nullable: false),
                    RecordId = table.Column<string>(type: "character varying(128)", maxLength: 128, nullable: false),
                    DataHash = table.Column<string>(type: "character varying(64)", maxLength: 64, nullable: false),
                    DataJson = table.Column<string>(type: "text", nullable: true),
                    ExternalId = table.Column<string>(type: "character varying(128)", maxLength: 128, nullable: true),
                    SentAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    ExpiresAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    LastActivityAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    LastPercentDone = table.Column<int>(type: "integer", nullable: false),
                    ConfirmedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_LocksetIntegrationPendingConfigures", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "LocksetIntegrationSnapshots",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    LocksetExternalId = table.Column<string>(type: "character varying(128)", maxLength: 128, nullable: false),
                    RecordType = table.Column<string>(type: "character varying(32)", maxLength: 32, nullable: false),
                    RecordId = table.Column<string>(type: "character varying(128)", maxLength: 128, nullable: false),
                    ExternalId = table.Column<string>(type: "character varying(128)", maxLength: 128, nullable: true),
                    DataHash = table.Column<string>(type: "character varying(64)", maxLength: 64, nullable: false),
                    LastSyncedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_LocksetIntegrationSnapshots", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "OdysseyDSRLink",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    SourceId = table.Column<int>(type: "integer", nullable: false),
                    SourceType = table.Column<int>(type: "integer", nullable: false),
                    PanelId = table.Column<int>(type: "integer", nullable: false),
                    DSRDestId = table.Column<string>(type: "text", nullable: true),
                    CardId = table.Column<int>(type: "integer", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_OdysseyDSRLink", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "PanelFeaturesView",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    PanelMacAddress = table.Column<string>(type: "text", nullable: true),
                    TamperSensorEnabled = table.Column<bool>(type: "boolean", nullable: false),
                    EmergencyAlarmIndex = table.Column<int>(type: "integer", nullable: true),
                    ExternalAlarmIndex = table.Column<int>(type: "integer", nullable: true),
                    GlobalBuzzerIndex = table.Column<int>(type: "integer", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PanelFeaturesView", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "PasswordResetRequests",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Username = table.Column<string>(type: "text", nullable: false),
                    RequestedByIP = table.Column<string>(type: "text", nullable: false),
                    RequestedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    ConfirmedByIP = table.Column<string>(type: "text", nullable: true),
                    ConfirmedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    Salt = table.Column<int>(type: "integer", nullable: false),
                    ConfirmationCode = table.Column<string>(type: "text", nullable: true),
                    Attempts = table.Column<int>(type: "integer", nullable: false),
                    IsValid = table.Column<bool>(type: "boolean", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PasswordResetRequests", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "SchlageLockCredentials",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    CredentialString = table.Column<string>(type: "text", nullable: true),
                    StartTime = table.Column<string>(type: "text", nullable: true),
                    EndTime = table.Column<string>(type: "text", nullable: true),
                    Role = table.Column<string>(type: "text", nullable: true),
                    HandicapOpener = table.Column<bool>(type: "boolean", nullable: false),
                    LockSerialNumber = table.Column<string>(type: "text", nullable: true),
                    CredentialScheduleNumber = table.Column<string>(type: "text", nullable: true),
                    UserId = table.Column<int>(type: "integer", nullable: false),
                    CardId = table.Column<int>(type: "integer", nullable: false),
                    TimeZoneId = table.Column<int>(type: "integer", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SchlageLockCredentials", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "Tags",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Name = table.Column<string>(type: "text", nullable: true),
                    Category = table.Column<int>(type: "integer", nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Tags", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "TorneTraConfigs",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    UserId = table.Column<string>(type: "text", nullable: true),
                    Secret = table.Column<string>(type: "text", nullable: true),
                    AccountId = table.Column<int>(type: "integer", nullable: false),
                    SiteId = table.Column<int>(type: "integer", nullable: false),
                    KeyDataIds = table.Column<string>(type: "text", nullable: true),
                    ScheduleIds = table.Column<string>(type: "text", nullable: true),
                    PrivilegeIds = table.Column<string>(type: "text", nullable: true),
                    SpaceIds = table.Column<string>(type: "text", nullable: true),
                    KeyHolderIds = table.Column<string>(type: "text", nullable: true),
                    LastUpdate = table.Column<DateTime>(type: "timestamp without time zone", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_TorneTraConfigs", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "UnknownAlarmServers",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    IpAddress = table.Column<string>(type: "text", nullable: true),
                    PublicKey = table.Column<string>(type: "text", nullable: true),
                    Version = table.Column<string>(type: "text", nullable: true),
                    OutOfDate = table.Column<bool>(type: "boolean", nullable: false),
                    ExistingId = table.Column<int>(type: "integer", nullable: true),
                    CreatedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    LastUpdated = table.Column<DateTime>(type: "timestamp without time zone", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_UnknownAlarmServers", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "UnknownRecordingServers",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    IpAddress = table.Column<string>(type: "text", nullable: true),
                    PublicKey = table.Column<string>(type: "text", nullable: true),
                    Version = table.Column<string>(type: "text", nullable: true),
                    OutOfDate = table.Column<bool>(type: "boolean", nullable: false),
                    CameraCount = table.Column<int>(type: "integer", nullable: false),
                    ExistingId = table.Column<int>(type: "integer", nullable: true),
                    CreatedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    LastUpdated = table.Column<DateTime>(type: "timestamp without time zone", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_UnknownRecordingServers", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "VisitEnrollmentNodes",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Title = table.Column<string>(type: "text", nullable: true),
                    Message = table.Column<string>(type: "text", nullable: true),
                    Type = table.Column<int>(type: "integer", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_VisitEnrollmentNodes", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "EmailConfigurations",
                columns: table => new
                {
                    CustomerId = table.Column<int>(type: "integer", nullable: false),
                    Name = table.Column<string>(type: "text", nullable: false),
                    Username = table.Column<string>(type: "text", nullable: true),
                    Password = table.Column<string>(type: "character varying(512)", maxLength: 512, nullable: true),
                    ReplyAddress = table.Column<string>(type: "text", nullable: false),
                    HostAddress = table.Column<string>(type: "character varying(255)", maxLength: 255, nullable: false),
                    HostPort = table.Column<int>(type: "integer", nullable: false),
                    EnableSSL = table.Column<bool>(type: "boolean", nullable: false)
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Type = table.Column<int>(type: "integer", nullable: false),
                    Name = table.Column<string>(type: "text", nullable: true),
                    FileName = table.Column<string>(type: "text", nullable: true),
                    CustomerId = table.Column<int>(type: "integer", nullable: false),
                    CurrentSaveId = table.Column<int>(type: "integer", nullable: false)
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    CredentialMethod = table.Column<int>(type: "integer", nullable: false),
                    CredentialType = table.Column<int>(type: "integer", nullable: false),
                    FixedSiteCode = table.Column<int>(type: "integer", nullable: true),
                    SiteCodeField = table.Column<string>(type: "text", nullable: true),
                    CardField = table.Column<string>(type: "text", nullable: true),
                    PinField = table.Column<string>(type: "text", nullable: true),
                    CustomerId = table.Column<int>(type: "integer", nullable: false)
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    DomainFQDN = table.Column<string>(type: "character varying(255)", maxLength: 255, nullable: false),
                    ServerFQDN = table.Column<string>(type: "character varying(255)", maxLength: 255, nullable: true),
                    ForestFQDN = table.Column<string>(type: "character varying(255)", maxLength: 255, nullable: true),
                    GroupRootOU = table.Column<string>(type: "character varying(1024)", maxLength: 1024, nullable: true),
                    NetBiosName = table.Column<string>(type: "character varying(255)", maxLength: 255, nullable: true),
                    UpnSuffixes = table.Column<string>(type: "character varying(1024)", maxLength: 1024, nullable: true),
                    Enabled = table.Column<bool>(type: "boolean", nullable: false),
                    IsPrimary = table.Column<bool>(type: "boolean", nullable: false),
                    LastSync = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    CustomerId = table.Column<int>(type: "integer", nullable: false)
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Name = table.Column<string>(type: "character varying(60)", maxLength: 60, nullable: false),
                    Description = table.Column<string>(type: "character varying(255)", maxLength: 255, nullable: true),
                    CustomerId = table.Column<int>(type: "integer", nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    EnableAutoUpdate = table.Column<bool>(type: "boolean", nullable: false),
                    AutoUpdateTimer = table.Column<int>(type: "integer", nullable: false),
                    CardExpiryTime = table.Column<int>(type: "integer", nullable: true),
                    MaxTimeZones = table.Column<int>(type: "integer", nullable: false),
                    MaxHolidayGroups = table.Column<int>(type: "integer", nullable: false),
                    PendingChanges = table.Column<bool>(type: "boolean", nullable: false),
                    MergeAPGConflicts = table.Column<bool>(type: "boolean", nullable: false)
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Name = table.Column<string>(type: "character varying(60)", maxLength: 60, nullable: false),
                    Description = table.Column<string>(type: "character varying(255)", maxLength: 255, nullable: true),
                    CreatedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    InclusivePermissionAdd = table.Column<bool>(type: "boolean", nullable: false),
                    CustomerId = table.Column<int>(type: "integer", nullable: false)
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Level = table.Column<int>(type: "integer", nullable: false),
                    Disabled = table.Column<bool>(type: "boolean", nullable: false),
                    TimeStamp = table.Column<byte[]>(type: "bytea", rowVersion: true, nullable: true),
                    DoorState = table.Column<int>(type: "integer", nullable: false),
                    CustomerId = table.Column<int>(type: "integer", nullable: false),
                    Name = table.Column<string>(type: "character varying(32)", maxLength: 32, nullable: false),
                    Description = table.Column<string>(type: "character varying(255)", maxLength: 255, nullable: true)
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Name = table.Column<string>(type: "character varying(60)", maxLength: 60, nullable: false),
                    FormatString = table.Column<string>(type: "character varying(128)", maxLength: 128, nullable: true),
                    Mandatory = table.Column<bool>(type: "boolean", nullable: false),
                    Type = table.Column<int>(type: "integer", nullable: false),
                    SortOrder = table.Column<int>(type: "integer", nullable: false),
                    AppearsInMonitoring = table.Column<bool>(type: "boolean", nullable: false),
                    AppearsInUsersPage = table.Column<bool>(type: "boolean", nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    TimeStamp = table.Column<byte[]>(type: "bytea", rowVersion: true, nullable: true),
                    MappedToLDAPField = table.Column<string>(type: "text", nullable: true),
                    CustomerId = table.Column<int>(type: "integer", nullable: false),
                    PartitionId = table.Column<int>(type: "integer", nullable: true)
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    AuthenticationMethod = table.Column<int>(type: "integer", nullable: false),
                    FirstName = table.Column<string>(type: "character varying(64)", maxLength: 64, nullable: false),
                    LastName = table.Column<string>(type: "character varying(64)", maxLength: 64, nullable: false),
                    EmailAddress = table.Column<string>(type: "character varying(255)", maxLength: 255, nullable: false),
                    SystemAdmin = table.Column<bool>(type: "boolean", nullable: false),
                    PlaySoundOnAlert = table.Column<bool>(type: "boolean", nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    LastLoginTime = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    LoginAttempts = table.Column<int>(type: "integer", nullable: true),
                    LastLoginAttempt = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    LastUpdated = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    ServiceAccountKey = table.Column<byte[]>(type: "bytea", nullable: true),
                    ServiceAccountVerifier = table.Column<byte[]>(type: "bytea", nullable: true),
                    ServiceAccountValidTo = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    IPWhitelist = table.Column<string>(type: "text", nullable: true),
                    Language = table.Column<string>(type: "text", nullable: true),
                    Timezone = table.Column<string>(type: "text", nullable: true),
                    DateTimeFormat = table.Column<string>(type: "text", nullable: true),
                    ShowAIOnDashboard = table.Column<bool>(type: "boolean", nullable: false),
                    MilitaryTime = table.Column<bool>(type: "boolean", nullable: false),
                    InviteExpiry = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    InviteKey = table.Column<string>(type: "text", nullable: true),
                    PasswordNeverExpires = table.Column<bool>(type: "boolean", nullable: false),
                    InclusivePermissionAdd = table.Column<bool>(type: "boolean", nullable: false),
                    PushToken = table.Column<string>(type: "text", nullable: true),
                    DefaultDashboardId = table.Column<int>(type: "integer", nullable: true),
                    AuthenticatorId = table.Column<int>(type: "integer", nullable: true),
                    CredentialsId = table.Column<int>(type: "integer", nullable: true),
                    CustomerId = table.Column<int>(type: "integer", nullable: false)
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Name = table.Column<string>(type: "text", nullable: true),
                    Type = table.Column<int>(type: "integer", nullable: false),
                    X = table.Column<int>(type: "integer", nullable: false),
                    Y = table.Column<int>(type: "integer", nullable: false),
                    Width = table.Column<int>(type: "integer", nullable: false),
                    Height = table.Column<int>(type: "integer", nullable: false),
                    Config = table.Column<string>(type: "text", nullable: true),
                    LayoutId = table.Column<int>(type: "integer", nullable: false)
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
                    NodeId = table.Column<int>(type: "integer", nullable: false),
                    NextNodeId = table.Column<int>(type: "integer", nullable: false),
                    Flags = table.Column<string>(type: "text", nullable: true)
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Title = table.Column<string>(type: "text", nullable: true),
                    Type = table.Column<int>(type: "integer", nullable: false),
                    Required = table.Column<bool>(type: "boolean", nullable: false),
                    NodeId = table.Column<int>(type: "integer", nullable: true),
                    Options = table.Column<string>(type: "text", nullable: true)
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Name = table.Column<string>(type: "text", nullable: true),
                    Subject = table.Column<string>(type: "text", nullable: true),
                    Body = table.Column<string>(type: "text", nullable: true),
                    EmailTemplateId = table.Column<int>(type: "integer", nullable: true)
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
                    Key = table.Column<string>(type: "character varying(255)", maxLength: 255, nullable: false),
                    PartitionId = table.Column<int>(type: "integer", nullable: false),
                    Value = table.Column<string>(type: "character varying(1024)", maxLength: 1024, nullable: false)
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    PlanType = table.Column<int>(type: "integer", nullable: false),
                    CreatedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    Salt = table.Column<int>(type: "integer", nullable: false),
                    Description = table.Column<string>(type: "text", nullable: true),
                    Contents = table.Column<string>(type: "text", nullable: true),
                    HighSecurity = table.Column<bool>(type: "boolean", nullable: false),
                    Name = table.Column<string>(type: "character varying(120)", maxLength: 120, nullable: false),
                    CustomerId = table.Column<int>(type: "integer", nullable: false),
                    PartitionId = table.Column<int>(type: "integer", nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true)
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Name = table.Column<string>(type: "character varying(255)", maxLength: 255, nullable: false),
                    IntegratorType = table.Column<int>(type: "integer", nullable: false),
                    TimeZone = table.Column<string>(type: "text", nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    Address = table.Column<string>(type: "text", nullable: false),
                    Username = table.Column<string>(type: "text", nullable: false),
                    Password = table.Column<string>(type: "text", nullable: false),
                    IntegratorFlags = table.Column<int>(type: "integer", nullable: false),
                    UsbAgentAddress = table.Column<string>(type: "text", nullable: true),
                    PartitionId = table.Column<int>(type: "integer", nullable: false)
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Name = table.Column<string>(type: "character varying(255)", maxLength: 255, nullable: false),
                    IntegratorType = table.Column<int>(type: "integer", nullable: false),
                    TimeZone = table.Column<string>(type: "text", nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    EnableSnapshotRefresh = table.Column<bool>(type: "boolean", nullable: false),
                    SnapshotRefreshInterval = table.Column<int>(type: "integer", nullable: false),
                    SnapshotUseNotification = table.Column<bool>(type: "boolean", nullable: false),
                    PartitionId = table.Column<int>(type: "integer", nullable: false),
                    Discriminator = table.Column<string>(type: "character varying(34)", maxLength: 34, nullable: false),
                    Secret = table.Column<string>(type: "text", nullable: true),
                    PublicKey = table.Column<string>(type: "text", nullable: true),
                    Version = table.Column<string>(type: "text", nullable: true),
                    LastConnection = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    LastUpdated = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    LastLogin = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    LastConnectionIP = table.Column<string>(type: "text", nullable: true),
                    LastFailedLogin = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    DiscoveryMode = table.Column<int>(type: "integer", nullable: true),
                    EnableServerTimeSync = table.Column<bool>(type: "boolean", nullable: true),
                    TimeSyncInterval = table.Column<int>(type: "integer", nullable: true),
                    Address = table.Column<string>(type: "text", nullable: true),
                    Username = table.Column<string>(type: "text", nullable: true),
                    Password = table.Column<string>(type: "text", nullable: true),
                    EnableGpuAcceleration = table.Column<bool>(type: "boolean", nullable: true),
                    IntegratorFlags = table.Column<int>(type: "integer", nullable: true),
                    PlaybackSync = table.Column<int>(type: "integer", nullable: true),
                    HTTPSProxy = table.Column<bool>(type: "boolean", nullable: true)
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Name = table.Column<string>(type: "character varying(60)", maxLength: 60, nullable: false),
                    Description = table.Column<string>(type: "character varying(255)", maxLength: 255, nullable: true),
                    TimeStamp = table.Column<byte[]>(type: "bytea", rowVersion: true, nullable: true),
                    DeletedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    PartitionId = table.Column<int>(type: "integer", nullable: false)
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Name = table.Column<string>(type: "character varying(60)", maxLength: 60, nullable: false),
                    Description = table.Column<string>(type: "character varying(255)", maxLength: 255, nullable: true),
                    TimeStamp = table.Column<byte[]>(type: "bytea", rowVersion: true, nullable: true),
                    DeletedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    PartitionId = table.Column<int>(type: "integer", nullable: false)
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    IssueId = table.Column<Guid>(type: "uuid", nullable: false),
                    Type = table.Column<int>(type: "integer", nullable: false),
                    Status = table.Column<int>(type: "integer", nullable: false),
                    OccurredOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    Value = table.Column<string>(type: "text", nullable: true),
                    PartitionId = table.Column<int>(type: "integer", nullable: true)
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Name = table.Column<string>(type: "character varying(60)", maxLength: 60, nullable: false),
                    Description = table.Column<string>(type: "character varying(255)", maxLength: 255, nullable: true),
                    CustomerIdentifier = table.Column<int>(type: "integer", nullable: false),
                    TimeStamp = table.Column<byte[]>(type: "bytea", rowVersion: true, nullable: true),
                    DeletedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    PartitionId = table.Column<int>(type: "integer", nullable: false)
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Name = table.Column<string>(type: "character varying(60)", maxLength: 60, nullable: false),
                    Description = table.Column<string>(type: "character varying(255)", maxLength: 255, nullable: true),
                    CustomerIdentifier = table.Column<int>(type: "integer", nullable: false),
                    TimeStamp = table.Column<byte[]>(type: "bytea", rowVersion: true, nullable: true),
                    DeletedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    PartitionId = table.Column<int>(type: "integer", nullable: false)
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Name = table.Column<string>(type: "character varying(60)", maxLength: 60, nullable: false),
                    Description = table.Column<string>(type: "character varying(255)", maxLength: 255, nullable: true),
                    CustomerIdentifier = table.Column<int>(type: "integer", nullable: false),
                    TimeStamp = table.Column<byte[]>(type: "bytea", rowVersion: true, nullable: true),
                    DeletedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    PartitionId = table.Column<int>(type: "integer", nullable: false)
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Name = table.Column<string>(type: "character varying(60)", maxLength: 60, nullable: false),
                    Description = table.Column<string>(type: "character varying(255)", maxLength: 255, nullable: true),
                    CustomerIdentifier = table.Column<int>(type: "integer", nullable: false),
                    TimeStamp = table.Column<byte[]>(type: "bytea", rowVersion: true, nullable: true),
                    DeletedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    PartitionId = table.Column<int>(type: "integer", nullable: false)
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    InitialDate = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    Name = table.Column<string>(type: "character varying(60)", maxLength: 60, nullable: false),
                    Description = table.Column<string>(type: "character varying(255)", maxLength: 255, nullable: true),
                    WillReoccur = table.Column<bool>(type: "boolean", nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    PresetHolidayType = table.Column<int>(type: "integer", nullable: true),
                    CustomerIdentifier = table.Column<int>(type: "integer", nullable: false),
                    TimeStamp = table.Column<byte[]>(type: "bytea", rowVersion: true, nullable: true),
                    PartitionId = table.Column<int>(type: "integer", nullable: false)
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Name = table.Column<string>(type: "character varying(60)", maxLength: 60, nullable: false),
                    Description = table.Column<string>(type: "character varying(255)", maxLength: 255, nullable: true),
                    CustomerIdentifier = table.Column<int>(type: "integer", nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    TimeStamp = table.Column<byte[]>(type: "bytea", rowVersion: true, nullable: true),
                    PartitionId = table.Column<int>(type: "integer", nullable: false)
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Name = table.Column<string>(type: "character varying(60)", maxLength: 60, nullable: false),
                    Description = table.Column<string>(type: "character varying(255)", maxLength: 255, nullable: true),
                    TimeStamp = table.Column<byte[]>(type: "bytea", rowVersion: true, nullable: true),
                    DeletedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    PartitionId = table.Column<int>(type: "integer", nullable: false)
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
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    PartitionId = table.Column<int>(type: "integer", nullable: false),
                    AdministratorId = table.Column<int>(type: "integer", nullable: true),
                    CustomerId = table.Column<int>(type: "integer", nullable: false),
                    Type = table.Column<int>(type: "integer", nullable: false),
                    Expression = table.Column<string>(type: "text", nullable: true),
                    NotificationTypes = table.Column<string>(type: "text", nullable: true),
                    DayOfWeek = table.Column<int>(type: "integer", nullable: false),
                    StartTime = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    EndTime = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    Offset = table.Column<int>(type: "integer", nullable: false),
                    PreBuffer = table.Column<int>(type: "integer", nullable: false),
                    PostBuffer = table.Column<int>(type: "integer", nullable: false),
                    Color = table.Column<string>(type: "text", nullable: true),
                    Icon = table.Column<string>(type: "text", nullable: true),
                    UseSecondaryProfile = table.Column<bool>(type: "boolean", nullable: false),
                    RetentionPeriod = table.Column<int>(type: "integer", nullable: true),
                    AllowedDrift = table.Column<int>(type: "integer", nullable: true),
                    AnalyticsEngineId = table.Column<int>(type: "integer", nullable: true)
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    OwnerId = table.Column<string>(type: "text", nullable: true),
                    DestinationId = table.Column<string>(type: "text", nullable: true),
                    DestinationSinkId = table.Column<string>(type: "text", nullable: false),
                    Context = table.Column<string>(type: "text", nullable: true),
                    StartTime = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    EndTime = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    RetentionPeriod = table.Column<int>(type: "integer", nullable: true),
                    DayOfWeek = table.Column<int>(type: "integer", nullable: false),
                    Accept = table.Column<bool>(type: "boolean", nullable: false),
                    Priority = table.Column<int>(type: "integer", nullable: false),
                    Expression = table.Column<string>(type: "text", nullable: true),
                    SetRequiresAck = table.Column<bool>(type: "boolean", nullable: false),
                    NotificationTypes = table.Column<string>(type: "text", nullable: false),
                    CustomerId = table.Column<int>(type: "integer", nullable: false),
                    PartitionId = table.Column<int>(type: "integer", nullable: false)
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Name = table.Column<string>(type: "character varying(60)", maxLength: 60, nullable: false),
                    Description = table.Column<string>(type: "character varying(255)", maxLength: 255, nullable: true),
                    TimeStamp = table.Column<byte[]>(type: "bytea", rowVersion: true, nullable: true),
                    DeletedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    PartitionId = table.Column<int>(type: "integer", nullable: false)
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Name = table.Column<string>(type: "character varying(60)", maxLength: 60, nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    PartitionId = table.Column<int>(type: "integer", nullable: false),
                    Src = table.Column<string>(type: "text", nullable: true)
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Name = table.Column<string>(type: "character varying(60)", maxLength: 60, nullable: false),
                    Description = table.Column<string>(type: "text", nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    PartitionId = table.Column<int>(type: "integer", nullable: false),
                    PartitionName = table.Column<string>(type: "text", nullable: true),
                    FrontOrBack = table.Column<string>(type: "text", nullable: true),
                    TemplateImage = table.Column<string>(type: "text", nullable: true),
                    Hash = table.Column<string>(type: "text", nullable: true),
                    Fill = table.Column<string>(type: "text", nullable: true),
                    Portrait = table.Column<bool>(type: "boolean", nullable: false)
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Name = table.Column<string>(type: "character varying(60)", maxLength: 60, nullable: false),
                    Description = table.Column<string>(type: "character varying(255)", maxLength: 255, nullable: true),
                    CreatedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    LastUpdated = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    PartitionId = table.Column<int>(type: "integer", nullable: false)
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Name = table.Column<string>(type: "text", nullable: true),
                    Description = table.Column<string>(type: "text", nullable: true),
                    DeletedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    PartitionId = table.Column<int>(type: "integer", nullable: false)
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Name = table.Column<string>(type: "character varying(60)", maxLength: 60, nullable: false),
                    Description = table.Column<string>(type: "character varying(255)", maxLength: 255, nullable: true),
                    DeletedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    PartitionId = table.Column<int>(type: "integer", nullable: false),
                    CustomerId = table.Column<int>(type: "integer", nullable: false)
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Name = table.Column<string>(type: "character varying(64)", maxLength: 64, nullable: false),
                    Description = table.Column<string>(type: "character varying(255)", maxLength: 255, nullable: true),
                    Priority = table.Column<int>(type: "integer", nullable: false),
                    TimeStamp = table.Column<byte[]>(type: "bytea", rowVersion: true, nullable: true),
                    DeletedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    TimeZone = table.Column<string>(type: "text", nullable: false),
                    OSDPEncryptionCode = table.Column<byte>(type: "smallint", nullable: false),
                    CustomerId = table.Column<int>(type: "integer", nullable: false),
                    PartitionId = table.Column<int>(type: "integer", nullable: false),
                    EnableAPBTimeOut = table.Column<bool>(type: "boolean", nullable: false),
                    APBTimeOut = table.Column<int>(type: "integer", nullable: true),
                    EnableAPB = table.Column<bool>(type: "boolean", nullable: false),
                    APBReportUserLocation = table.Column<bool>(type: "boolean", nullable: false),
                    APBIgnoreDoorContact = table.Column<bool>(type: "boolean", nullable: false),
                    APBSoft = table.Column<bool>(type: "boolean", nullable: false),
                    APBExcludeSecurity = table.Column<bool>(type: "boolean", nullable: false),
                    APBExcludeSupervisor = table.Column<bool>(type: "boolean", nullable: false),
                    ResetAPBDaily = table.Column<bool>(type: "boolean", nullable: false),
                    ResetAPBOnHour = table.Column<int>(type: "integer", nullable: false),
                    CardFormat26Bit = table.Column<int>(type: "integer", nullable: false),
                    CardFormat32Bit = table.Column<int>(type: "integer", nullable: false),
                    CardFormat33Bit = table.Column<int>(type: "integer", nullable: false),
                    CardFormat34Bit = table.Column<int>(type: "integer", nullable: false),
                    CardFormat35Bit = table.Column<int>(type: "integer", nullable: false),
                    CardFormat36Bit = table.Column<int>(type: "integer", nullable: false),
                    CardFormat37Bit = table.Column<int>(type: "integer", nullable: false),
                    CardFormat39Bit = table.Column<int>(type: "integer", nullable: false),
                    CardFormat56Bit = table.Column<int>(type: "integer", nullable: false),
                    CardFormat75Bit = table.Column<int>(type: "integer", nullable: false)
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
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    UtcTime = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    LocalTime = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    ExpiresOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    StoredOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    RequiresAck = table.Column<bool>(type: "boolean", nullable: false),
                    StateType = table.Column<string>(type: "text", nullable: false),
                    StateVal = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: false),
                    UtcDate = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    UniqueId = table.Column<Guid>(type: "uuid", nullable: true),
                    CustomerId = table.Column<int>(type: "integer", nullable: false),
                    PartitionId = table.Column<int>(type: "integer", nullable: false)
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Name = table.Column<string>(type: "character varying(60)", maxLength: 60, nullable: false),
                    Description = table.Column<string>(type: "character varying(255)", maxLength: 255, nullable: true),
                    CustomerIdentifier = table.Column<int>(type: "integer", nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    TimeStamp = table.Column<byte[]>(type: "bytea", rowVersion: true, nullable: true),
                    PartitionId = table.Column<int>(type: "integer", nullable: false),
                    LastUpdated = table.Column<DateTime>(type: "timestamp without time zone", nullable: false)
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Title = table.Column<string>(type: "text", nullable: true),
                    HeadId = table.Column<int>(type: "integer", nullable: true),
                    PartitionId = table.Column<int>(type: "integer", nullable: false)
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
                    DashboardId = table.Column<int>(type: "integer", nullable: false),
                    SecurityGroupId = table.Column<int>(type: "integer", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_DashboardSecurityGroupAssignment", x => new { x.DashboardId, x.SecurityGroupId });
                    table.ForeignKey(
                        name: "FK_DashboardSecurityGroupAssignment_DashboardLayouts_Dashboard~",
                        column: x => x.DashboardId,
                        principalTable: "DashboardLayouts",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_DashboardSecurityGroupAssignment_SecurityGroups_SecurityGro~",
                        column: x => x.SecurityGroupId,
                        principalTable: "SecurityGroups",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "UserDescriptionFieldOptions",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    DescriptionFieldId = table.Column<int>(type: "integer", nullable: false),
                    Name = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_UserDescriptionFieldOptions", x => x.Id);
                    table.ForeignKey(
                        name: "FK_UserDescriptionFieldOptions_UserDescriptionFields_Descripti~",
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
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    ChangedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    IpAddress = table.Column<string>(type: "text", nullable: true),
                    TargetType = table.Column<string>(type: "text", nullable: true),
                    TargetId = table.Column<int>(type: "integer", nullable: false),
                    TargetName = table.Column<string>(type: "text", nullable: true),
                    ChildType = table.Column<string>(type: "text", nullable: true),
                    ChildId = table.Column<int>(type: "integer", nullable: true),
                    ChildName = table.Column<string>(type: "text", nullable: true),
                    ActivityType = table.Column<int>(type: "integer", nullable: false),
                    ActivityParams = table.Column<string>(type: "text", nullable: true),
                    Source = table.Column<int>(type: "integer", nullable: true),
                    Changes = table.Column<string>(type: "text", nullable: true),
                    ParentId = table.Column<long>(type: "bigint", nullable: true),
                    CustomerId = table.Column<int>(type: "integer", nullable: false),
                    PartitionId = table.Column<int>(type: "integer", nullable: true),
                    AdministratorId = table.Column<int>(type: "integer", nullable: false)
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
                    PartitionId = table.Column<int>(type: "integer", nullable: false),
                    AdministratorId = table.Column<int>(type: "integer", nullable: false),
                    Permission = table.Column<string>(type: "text", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AdministratorPartitionPrivileges", x => new { x.PartitionId, x.AdministratorId, x.Permission });
                    table.ForeignKey(
                        name: "FK_AdministratorPartitionPrivileges_Administrators_Administrat~",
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Disabled = table.Column<bool>(type: "boolean", nullable: false),
                    Device = table.Column<string>(type: "character varying(100)", maxLength: 100, nullable: true),
                    CreatedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    Endpoint = table.Column<string>(type: "text", nullable: false),
                    PublicKey = table.Column<string>(type: "text", nullable: false),
                    Auth = table.Column<string>(type: "text", nullable: false),
                    AdministratorId = table.Column<int>(type: "integer", nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AdministratorPushSubscriptions", x => x.Id);
                    table.ForeignKey(
                        name: "FK_AdministratorPushSubscriptions_Administrators_Administrator~",
                        column: x => x.AdministratorId,
                        principalTable: "Administrators",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "CameraMatrixTemplates",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Template = table.Column<string>(type: "text", nullable: true),
                    Global = table.Column<bool>(type: "boolean", nullable: false),
                    Name = table.Column<string>(type: "character varying(60)", maxLength: 60, nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    AdministratorId = table.Column<int>(type: "integer", nullable: false)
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
                    DashboardId = table.Column<int>(type: "integer", nullable: false),
                    AdministratorId = table.Column<int>(type: "integer", nullable: false)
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
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    StartTime = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    EndTime = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    DayOfWeek = table.Column<int>(type: "integer", nullable: false),
                    NotificationTypes = table.Column<string>(type: "text", nullable: false),
                    Expression = table.Column<string>(type: "text", nullable: true),
                    Color = table.Column<string>(type: "text", nullable: true),
                    Image = table.Column<string>(type: "text", nullable: true),
                    Sound = table.Column<string>(type: "text", nullable: true),
                    IsBackgroundColor = table.Column<bool>(type: "boolean", nullable: false),
                    CustomerId = table.Column<int>(type: "integer", nullable: false),
                    AdministratorId = table.Column<int>(type: "integer", nullable: true),
                    PartitionId = table.Column<int>(type: "integer", nullable: false)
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Template = table.Column<string>(type: "text", nullable: true),
                    Global = table.Column<bool>(type: "boolean", nullable: false),
                    OTRType = table.Column<int>(type: "integer", nullable: false),
                    Name = table.Column<string>(type: "character varying(60)", maxLength: 60, nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    AdministratorId = table.Column<int>(type: "integer", nullable: false)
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Allow = table.Column<bool>(type: "boolean", nullable: false),
                    PermissionId = table.Column<string>(type: "text", nullable: true),
                    AdministratorId = table.Column<int>(type: "integer", nullable: true),
                    SecurityGroupId = table.Column<int>(type: "integer", nullable: true),
                    PartitionId = table.Column<int>(type: "integer", nullable: true),
                    ActorType = table.Column<int>(type: "integer", nullable: true),
                    ActorId = table.Column<int>(type: "integer", nullable: true),
                    Priority = table.Column<int>(type: "integer", nullable: false)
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Template = table.Column<string>(type: "text", nullable: true),
                    AdministratorId = table.Column<int>(type: "integer", nullable: false),
                    Name = table.Column<string>(type: "character varying(60)", maxLength: 60, nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true)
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Name = table.Column<string>(type: "text", nullable: true),
                    Config = table.Column<string>(type: "text", nullable: true),
                    Disable = table.Column<bool>(type: "boolean", nullable: false),
                    TenantId = table.Column<Guid>(type: "uuid", nullable: false),
                    AdministratorId = table.Column<int>(type: "integer", nullable: false),
                    AttachementType = table.Column<int>(type: "integer", nullable: false),
                    ReportTime = table.Column<int>(type: "integer", nullable: false),
                    LastEmailSent = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    NextDate = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    Frequency = table.Column<int>(type: "integer", nullable: false),
                    Type = table.Column<int>(type: "integer", nullable: false),
                    ReportLength = table.Column<int>(type: "integer", nullable: false),
                    MonthDay = table.Column<int>(type: "integer", nullable: true),
                    InclusiveCustomDates = table.Column<bool>(type: "boolean", nullable: true),
                    OrderBy = table.Column<string>(type: "text", nullable: true),
                    Timezone = table.Column<string>(type: "text", nullable: true),
                    IncludeDeleted = table.Column<bool>(type: "boolean", nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true)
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Name = table.Column<string>(type: "text", nullable: false),
                    ReportType = table.Column<string>(type: "text", nullable: false),
                    Settings = table.Column<string>(type: "character varying(12000)", maxLength: 12000, nullable: true),
                    AdministratorId = table.Column<int>(type: "integer", nullable: false)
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
                    AdministratorId = table.Column<int>(type: "integer", nullable: false),
                    SecurityGroupId = table.Column<int>(type: "integer", nullable: false)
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Status = table.Column<int>(type: "integer", nullable: false),
                    Name = table.Column<string>(type: "character varying(255)", maxLength: 255, nullable: false),
                    Language = table.Column<string>(type: "character varying(5)", maxLength: 5, nullable: false),
                    IPAddress = table.Column<string>(type: "text", nullable: false),
                    CallbackURL = table.Column<string>(type: "text", nullable: false),
                    RequestedSysAdmin = table.Column<bool>(type: "boolean", nullable: false),
                    RequestedPermissionsCSV = table.Column<string>(type: "text", nullable: true),
                    RequestedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    UpdatedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    AdministratorId = table.Column<int>(type: "integer", nullable: true),
                    CustomerId = table.Column<int>(type: "integer", nullable: false)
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    FirstName = table.Column<string>(type: "character varying(60)", maxLength: 60, nullable: false),
                    LastName = table.Column<string>(type: "character varying(60)", maxLength: 60, nullable: false),
                    Email = table.Column<string>(type: "character varying(60)", maxLength: 60, nullable: true),
                    PathToProfilePicture = table.Column<string>(type: "character varying(1024)", maxLength: 1024, nullable: true),
                    PathToProfilePictureThumbnail = table.Column<string>(type: "character varying(1024)", maxLength: 1024, nullable: true),
                    StartedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    ExpiresOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    IsMaster = table.Column<bool>(type: "boolean", nullable: false),
                    IsSupervisor = table.Column<bool>(type: "boolean", nullable: false),
                    IsSecurity = table.Column<bool>(type: "boolean", nullable: false),
                    FirstCardInEnabled = table.Column<bool>(type: "boolean", nullable: false),
                    HandicapOpener = table.Column<bool>(type: "boolean", nullable: false),
                    CanTripleSwipe = table.Column<bool>(type: "boolean", nullable: false),
                    CanDisengageEmergencyAlarm = table.Column<bool>(type: "boolean", nullable: false),
                    PreventRemoteUnlock = table.Column<bool>(type: "boolean", nullable: false),
                    PrivacyOverride = table.Column<bool>(type: "boolean", nullable: false),
                    AllowBackgroundBLE = table.Column<bool>(type: "boolean", nullable: false),
                    SecurityLevelId = table.Column<int>(type: "integer", nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    TimeStamp = table.Column<byte[]>(type: "bytea", rowVersion: true, nullable: true),
                    Disabled = table.Column<bool>(type: "boolean", nullable: false),
                    UserSource = table.Column<int>(type: "integer", nullable: false),
                    LDAPId = table.Column<Guid>(type: "uuid", nullable: true),
                    LastSync = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    LDAPPath = table.Column<string>(type: "text", nullable: true),
                    AlternateId1 = table.Column<string>(type: "text", nullable: true),
                    AlternateId2 = table.Column<string>(type: "text", nullable: true),
                    Notes = table.Column<string>(type: "text", nullable: true),
                    PhoneNumber = table.Column<string>(type: "text", nullable: true),
                    SendDisabled = table.Column<bool>(type: "boolean", nullable: false),
                    IsTemporary = table.Column<bool>(type: "boolean", nullable: false),
                    EntraId = table.Column<string>(type: "text", nullable: true),
                    EntraPhotoEtag = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: true),
                    CreatedBy = table.Column<int>(type: "integer", nullable: true),
                    CreatedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    UpdatedBy = table.Column<int>(type: "integer", nullable: true),
                    UpdatedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    CustomerId = table.Column<int>(type: "integer", nullable: false)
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Template = table.Column<string>(type: "text", nullable: true),
                    Global = table.Column<bool>(type: "boolean", nullable: false),
                    Name = table.Column<string>(type: "character varying(60)", maxLength: 60, nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    AdministratorId = table.Column<int>(type: "integer", nullable: false)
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Name = table.Column<string>(type: "character varying(255)", maxLength: 255, nullable: false),
                    Description = table.Column<string>(type: "character varying(255)", maxLength: 255, nullable: false),
                    Manufacturer = table.Column<string>(type: "text", nullable: false),
                    Model = table.Column<string>(type: "text", nullable: false),
                    SerialNumber = table.Column<string>(type: "text", nullable: true),
                    FirmwareVersion = table.Column<string>(type: "text", nullable: false),
                    Enable = table.Column<bool>(type: "boolean", nullable: false),
                    CreatedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    LastUpdated = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    DeletedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    BiometricDeviceType = table.Column<int>(type: "integer", nullable: false),
                    DeviceId = table.Column<int>(type: "integer", nullable: false),
                    SourceId = table.Column<string>(type: "text", nullable: true),
                    SourceAddr = table.Column<string>(type: "text", nullable: true),
                    ServerName = table.Column<string>(type: "text", nullable: true),
                    LastSyncId = table.Column<string>(type: "text", nullable: false),
                    SyncFailed = table.Column<bool>(type: "boolean", nullable: false),
                    LastSynced = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    PartitionId = table.Column<int>(type: "integer", nullable: false),
                    BiometricIntegratorId = table.Column<int>(type: "integer", nullable: false)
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Username = table.Column<string>(type: "text", nullable: true),
                    Password = table.Column<string>(type: "text", nullable: true),
                    RecordingServerId = table.Column<int>(type: "integer", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CameraDiscoveryCredential", x => x.Id);
                    table.ForeignKey(
                        name: "FK_CameraDiscoveryCredential_CameraIntegrators_RecordingServer~",
                        column: x => x.RecordingServerId,
                        principalTable: "CameraIntegrators",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "IntercomIntegrations",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Name = table.Column<string>(type: "text", nullable: true),
                    IntegrationType = table.Column<int>(type: "integer", nullable: false),
                    Address = table.Column<string>(type: "text", nullable: true),
                    Username = table.Column<string>(type: "text", nullable: true),
                    Password = table.Column<string>(type: "text", nullable: true),
                    PrimarySIPId = table.Column<int>(type: "integer", nullable: true),
                    CreatedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    LastUpdated = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    RecordingServerId = table.Column<int>(type: "integer", nullable: false)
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Name = table.Column<string>(type: "text", nullable: true),
                    Path = table.Column<string>(type: "text", nullable: false),
                    Type = table.Column<int>(type: "integer", nullable: false),
                    ReservedSpace = table.Column<long>(type: "bigint", nullable: false),
                    CreatedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    LastUpdated = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    Disabled = table.Column<bool>(type: "boolean", nullable: false),
                    MaxAge = table.Column<long>(type: "bigint", nullable: false),
                    RecordingServerId = table.Column<int>(type: "integer", nullable: false)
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
                    RecordingServerId = table.Column<int>(type: "integer", nullable: false),
                    LastUpdated = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    Enabled = table.Column<bool>(type: "boolean", nullable: false),
                    ExternalAddress = table.Column<string>(type: "text", nullable: true),
                    BindHost = table.Column<string>(type: "text", nullable: true),
                    BindPort = table.Column<int>(type: "integer", nullable: false),
                    Transport = table.Column<string>(type: "text", nullable: true),
                    RegisterExpiry = table.Column<int>(type: "integer", nullable: false)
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    StartTime = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    StopTime = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    TimeSpanLength = table.Column<int>(type: "integer", nullable: false),
                    TimeSpanState = table.Column<int>(type: "integer", nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    DayOfWeek = table.Column<int>(type: "integer", nullable: false),
                    TimeZoneId = table.Column<int>(type: "integer", nullable: false)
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    StartTime = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    StopTime = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    TimeSpanLength = table.Column<int>(type: "integer", nullable: false),
                    TimeSpanState = table.Column<int>(type: "integer", nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    DayOfWeek = table.Column<int>(type: "integer", nullable: false),
                    TimeZoneId = table.Column<int>(type: "integer", nullable: false)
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Name = table.Column<string>(type: "character varying(60)", maxLength: 60, nullable: false),
                    Description = table.Column<string>(type: "character varying(255)", maxLength: 255, nullable: true),
                    DeletedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    TimeStamp = table.Column<byte[]>(type: "bytea", rowVersion: true, nullable: true),
                    PartitionId = table.Column<int>(type: "integer", nullable: false),
                    HolidayDoorGroupTimeZoneId = table.Column<int>(type: "integer", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_HolidayDoorGroups", x => x.Id);
                    table.ForeignKey(
                        name: "FK_HolidayDoorGroups_HolidayDoorGroupTimeZones_HolidayDoorGrou~",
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    StartTime = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    StopTime = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    TimeSpanLength = table.Column<int>(type: "integer", nullable: false),
                    TimeSpanState = table.Column<int>(type: "integer", nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    TimeZoneId = table.Column<int>(type: "integer", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_HolidayDoorGroupTimeSpans", x => x.Id);
                    table.ForeignKey(
                        name: "FK_HolidayDoorGroupTimeSpans_HolidayDoorGroupTimeZones_TimeZon~",
                        column: x => x.TimeZoneId,
                        principalTable: "HolidayDoorGroupTimeZones",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "HolidayFloorGroups",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Name = table.Column<string>(type: "character varying(60)", maxLength: 60, nullable: false),
                    Description = table.Column<string>(type: "character varying(255)", maxLength: 255, nullable: true),
                    DeletedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    TimeStamp = table.Column<byte[]>(type: "bytea", rowVersion: true, nullable: true),
                    PartitionId = table.Column<int>(type: "integer", nullable: false),
                    HolidayFloorGroupTimeZoneId = table.Column<int>(type: "integer", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_HolidayFloorGroups", x => x.Id);
                    table.ForeignKey(
                        name: "FK_HolidayFloorGroups_HolidayFloorGroupTimeZones_HolidayFloorG~",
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    StartTime = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    StopTime = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    TimeSpanLength = table.Column<int>(type: "integer", nullable: false),
                    TimeSpanState = table.Column<int>(type: "integer", nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    TimeZoneId = table.Column<int>(type: "integer", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_HolidayFloorGroupTimeSpans", x => x.Id);
                    table.ForeignKey(
                        name: "FK_HolidayFloorGroupTimeSpans_HolidayFloorGroupTimeZones_TimeZ~",
                        column: x => x.TimeZoneId,
                        principalTable: "HolidayFloorGroupTimeZones",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "HolidayInputGroupTimeSpans",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    StartTime = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    StopTime = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    TimeSpanLength = table.Column<int>(type: "integer", nullable: false),
                    TimeSpanState = table.Column<int>(type: "integer", nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    TimeZoneId = table.Column<int>(type: "integer", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_HolidayInputGroupTimeSpans", x => x.Id);
                    table.ForeignKey(
                        name: "FK_HolidayInputGroupTimeSpans_HolidayInputGroupTimeZones_TimeZ~",
                        column: x => x.TimeZoneId,
                        principalTable: "HolidayInputGroupTimeZones",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "HolidayIOGroups",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Name = table.Column<string>(type: "character varying(60)", maxLength: 60, nullable: false),
                    Description = table.Column<string>(type: "character varying(255)", maxLength: 255, nullable: true),
                    DeletedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    TimeStamp = table.Column<byte[]>(type: "bytea", rowVersion: true, nullable: true),
                    PartitionId = table.Column<int>(type: "integer", nullable: false),
                    HolidayInputGroupTimeZoneId = table.Column<int>(type: "integer", nullable: true),
                    HolidayOutputGroupTimeZoneId = table.Column<int>(type: "integer", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_HolidayIOGroups", x => x.Id);
                    table.ForeignKey(
                        name: "FK_HolidayIOGroups_HolidayInputGroupTimeZones_HolidayInputGrou~",
                        column: x => x.HolidayInputGroupTimeZoneId,
                        principalTable: "HolidayInputGroupTimeZones",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_HolidayIOGroups_HolidayOutputGroupTimeZones_HolidayOutputGr~",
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    StartTime = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    StopTime = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    TimeSpanLength = table.Column<int>(type: "integer", nullable: false),
                    TimeSpanState = table.Column<int>(type: "integer", nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    TimeZoneId = table.Column<int>(type: "integer", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_HolidayOutputGroupTimeSpans", x => x.Id);
                    table.ForeignKey(
                        name: "FK_HolidayOutputGroupTimeSpans_HolidayOutputGroupTimeZones_Tim~",
                        column: x => x.TimeZoneId,
                        principalTable: "HolidayOutputGroupTimeZones",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "HolidayUserGroups",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    CustomerIdentifier = table.Column<int>(type: "integer", nullable: false),
                    Name = table.Column<string>(type: "character varying(60)", maxLength: 60, nullable: false),
                    Description = table.Column<string>(type: "character varying(255)", maxLength: 255, nullable: true),
                    DeletedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    TimeStamp = table.Column<byte[]>(type: "bytea", rowVersion: true, nullable: true),
                    PartitionId = table.Column<int>(type: "integer", nullable: false),
                    HolidayUserGroupTimeZoneId = table.Column<int>(type: "integer", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_HolidayUserGroups", x => x.Id);
                    table.ForeignKey(
                        name: "FK_HolidayUserGroups_HolidayUserGroupTimeZones_HolidayUserGrou~",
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    StartTime = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    StopTime = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    TimeSpanLength = table.Column<int>(type: "integer", nullable: false),
                    TimeSpanState = table.Column<int>(type: "integer", nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    TimeZoneId = table.Column<int>(type: "integer", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_HolidayUserGroupTimeSpans", x => x.Id);
                    table.ForeignKey(
                        name: "FK_HolidayUserGroupTimeSpans_HolidayUserGroupTimeZones_TimeZon~",
                        column: x => x.TimeZoneId,
                        principalTable: "HolidayUserGroupTimeZones",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "InputTimeSpans",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    StartTime = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    StopTime = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    TimeSpanLength = table.Column<int>(type: "integer", nullable: false),
                    TimeSpanState = table.Column<int>(type: "integer", nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    DayOfWeek = table.Column<int>(type: "integer", nullable: false),
                    TimeZoneId = table.Column<int>(type: "integer", nullable: false)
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    StartTime = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    StopTime = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    TimeSpanLength = table.Column<int>(type: "integer", nullable: false),
                    TimeSpanState = table.Column<int>(type: "integer", nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    DayOfWeek = table.Column<int>(type: "integer", nullable: false),
                    TimeZoneId = table.Column<int>(type: "integer", nullable: false)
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    DeletedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    PhotoBadgeTemplateId = table.Column<int>(type: "integer", nullable: false),
                    Src = table.Column<string>(type: "text", nullable: true),
                    OffsetLeft = table.Column<double>(type: "double precision", nullable: false),
                    OffsetTop = table.Column<double>(type: "double precision", nullable: false),
                    ImgHeight = table.Column<int>(type: "integer", nullable: false),
                    ImgWidth = table.Column<int>(type: "integer", nullable: false),
                    CanvasHeight = table.Column<double>(type: "double precision", nullable: false),
                    CanvasWidth = table.Column<double>(type: "double precision", nullable: false),
                    Background = table.Column<bool>(type: "boolean", nullable: false),
                    DynamicImage = table.Column<bool>(type: "boolean", nullable: false),
                    Cover = table.Column<bool>(type: "boolean", nullable: false),
                    Filter = table.Column<string>(type: "text", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PhotoBadgeTemplateImage", x => x.Id);
                    table.ForeignKey(
                        name: "FK_PhotoBadgeTemplateImage_PhotoBadgeTemplates_PhotoBadgeTempl~",
                        column: x => x.PhotoBadgeTemplateId,
                        principalTable: "PhotoBadgeTemplates",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "PhotoBadgeTemplateText",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    DeletedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    Value = table.Column<string>(type: "text", nullable: true),
                    OffsetLeft = table.Column<double>(type: "double precision", nullable: false),
                    OffsetTop = table.Column<double>(type: "double precision", nullable: false),
                    FontSize = table.Column<string>(type: "text", nullable: true),
                    FontFamily = table.Column<string>(type: "text", nullable: true),
                    FontColor = table.Column<string>(type: "text", nullable: true),
                    TextDecoration = table.Column<string>(type: "text", nullable: true),
                    CanvasHeight = table.Column<double>(type: "double precision", nullable: false),
                    CanvasWidth = table.Column<double>(type: "double precision", nullable: false),
                    DynamicText = table.Column<bool>(type: "boolean", nullable: false),
                    Class = table.Column<string>(type: "text", nullable: true),
                    PhotoBadgeTemplateId = table.Column<int>(type: "integer", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PhotoBadgeTemplateText", x => x.Id);
                    table.ForeignKey(
                        name: "FK_PhotoBadgeTemplateText_PhotoBadgeTemplates_PhotoBadgeTempla~",
                        column: x => x.PhotoBadgeTemplateId,
                        principalTable: "PhotoBadgeTemplates",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "RecordingTimeSpans",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    StartTime = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    StopTime = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    TimeSpanLength = table.Column<int>(type: "integer", nullable: false),
                    TimeSpanState = table.Column<int>(type: "integer", nullable: false),
                    DayOfWeek = table.Column<int>(type: "integer", nullable: false),
                    ScheduleId = table.Column<int>(type: "integer", nullable: true),
                    TimeZoneId = table.Column<int>(type: "integer", nullable: false)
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
                    RoomId = table.Column<int>(type: "integer", nullable: false),
                    Version = table.Column<byte[]>(type: "bytea", rowVersion: true, nullable: true),
                    _lower = table.Column<decimal>(type: "numeric(20,0)", nullable: false),
                    _upper = table.Column<decimal>(type: "numeric(20,0)", nullable: false)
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
                    Administrator_Id = table.Column<int>(type: "integer", nullable: false),
                    RuleGroup_Id = table.Column<int>(type: "integer", nullable: false)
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Name = table.Column<string>(type: "character varying(60)", maxLength: 60, nullable: false),
                    Type = table.Column<int>(type: "integer", nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    SiteId = table.Column<int>(type: "integer", nullable: false),
                    IntegrationId = table.Column<string>(type: "text", nullable: true),
                    AlarmServerId = table.Column<int>(type: "integer", nullable: true),
                    Discriminator = table.Column<string>(type: "character varying(21)", maxLength: 21, nullable: false),
                    IntegrationAccessCode = table.Column<string>(type: "text", nullable: true),
                    InstallerCode = table.Column<string>(type: "character varying(6)", maxLength: 6, nullable: true),
                    MasterCode = table.Column<string>(type: "character varying(6)", maxLength: 6, nullable: true)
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Name = table.Column<string>(type: "text", nullable: true),
                    Unit = table.Column<string>(type: "text", nullable: true),
                    Floor = table.Column<int>(type: "integer", nullable: false),
                    Config = table.Column<Dictionary<string, string>>(type: "hstore", nullable: true),
                    CreatedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    LastUpdated = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    SiteId = table.Column<int>(type: "integer", nullable: false)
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Name = table.Column<string>(type: "text", nullable: false),
                    Description = table.Column<string>(type: "text", nullable: true),
                    AreaNumber = table.Column<int>(type: "integer", nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    SiteId = table.Column<int>(type: "integer", nullable: false),
                    PartitionId = table.Column<int>(type: "integer", nullable: false)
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Name = table.Column<string>(type: "text", nullable: false),
                    CustomerId = table.Column<int>(type: "integer", nullable: false),
                    SiteId = table.Column<int>(type: "integer", nullable: false),
                    PartitionId = table.Column<int>(type: "integer", nullable: false),
                    IntegrationKey = table.Column<string>(type: "character varying(64)", maxLength: 64, nullable: false),
                    IsEnabled = table.Column<bool>(type: "boolean", nullable: false),
                    ConfigJson = table.Column<string>(type: "text", nullable: false),
                    ExternalSiteId = table.Column<string>(type: "text", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: false)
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Description = table.Column<string>(type: "text", nullable: true),
                    Width = table.Column<int>(type: "integer", nullable: false),
                    Height = table.Column<int>(type: "integer", nullable: false),
                    Name = table.Column<string>(type: "character varying(100)", maxLength: 100, nullable: false),
                    TimeStamp = table.Column<byte[]>(type: "bytea", rowVersion: true, nullable: true),
                    DeletedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    PartitionId = table.Column<int>(type: "integer", nullable: false),
                    SiteId = table.Column<int>(type: "integer", nullable: true),
                    NorthMapId = table.Column<int>(type: "integer", nullable: true),
                    EastMapId = table.Column<int>(type: "integer", nullable: true),
                    SouthMapId = table.Column<int>(type: "integer", nullable: true),
                    WestMapId = table.Column<int>(type: "integer", nullable: true),
                    AboveMapId = table.Column<int>(type: "integer", nullable: true),
                    BelowMapId = table.Column<int>(type: "integer", nullable: true)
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Name = table.Column<string>(type: "character varying(60)", maxLength: 60, nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    PartitionId = table.Column<int>(type: "integer", nullable: false),
                    SiteId = table.Column<int>(type: "integer", nullable: false),
                    SiteKey = table.Column<string>(type: "text", nullable: true),
                    Base64SiteKey = table.Column<string>(type: "text", nullable: true),
                    SerialNumber = table.Column<string>(type: "text", nullable: true),
                    Email = table.Column<string>(type: "text", nullable: true),
                    Password = table.Column<string>(type: "text", nullable: true)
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
                    ActionPlanId = table.Column<int>(type: "integer", nullable: false)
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
                    AdministratorId = table.Column<int>(type: "integer", nullable: false)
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
                    AlarmServerId = table.Column<int>(type: "integer", nullable: false)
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
                    CameraIntegratorId = table.Column<int>(type: "integer", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CameraIntegratorNotification", x => x.NotificationId);
                    table.ForeignKey(
                        name: "FK_CameraIntegratorNotification_CameraIntegrators_CameraIntegr~",
                        column: x => x.CameraIntegratorId,
                        principalTable: "CameraIntegrators",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_CameraIntegratorNotification_StoredNotifications_Notificati~",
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
                    RuleId = table.Column<int>(type: "integer", nullable: false),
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
                    CameraAssociationDevice = table.Column<string>(type: "character varying(2048)", maxLength: 2048, nullable: false),
                    CameraAssociationTime = table.Column<string>(type: "character varying(512)", maxLength: 512, nullable: true),
                    HasSnapshot = table.Column<bool>(type: "boolean", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CameraNotificationAssociations", x => x.NotificationId);
                    table.ForeignKey(
                        name: "FK_CameraNotificationAssociations_StoredNotifications_Notifica~",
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
                    Message = table.Column<string>(type: "character varying(1024)", maxLength: 1024, nullable: false)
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    CredentialId = table.Column<string>(type: "text", nullable: true),
                    CardId = table.Column<int>(type: "integer", nullable: true),
                    KabaDeviceId = table.Column<string>(type: "text", nullable: true),
                    UserTimeZoneId = table.Column<int>(type: "integer", nullable: true),
                    StartedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    ExpiresOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    LastUpdated = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    CorrelationId = table.Column<string>(type: "text", nullable: true),
                    RequestType = table.Column<int>(type: "integer", nullable: false),
                    SyncStatus = table.Column<int>(type: "integer", nullable: false),
                    RequestedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    ConfirmedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    PrivacyOverride = table.Column<bool>(type: "boolean", nullable: false)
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    StartTime = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    StopTime = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    TimeSpanLength = table.Column<int>(type: "integer", nullable: false),
                    TimeSpanState = table.Column<int>(type: "integer", nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    DayOfWeek = table.Column<int>(type: "integer", nullable: false),
                    TimeZoneId = table.Column<int>(type: "integer", nullable: false)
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    PartitionId = table.Column<int>(type: "integer", nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    Name = table.Column<string>(type: "text", nullable: true),
                    Description = table.Column<string>(type: "text", nullable: true),
                    Date = table.Column<DateOnly>(type: "date", nullable: false),
                    StartTime = table.Column<TimeOnly>(type: "time without time zone", nullable: false),
                    Duration = table.Column<int>(type: "integer", nullable: false),
                    Duration2 = table.Column<int>(type: "integer", nullable: false),
                    TimeZone = table.Column<string>(type: "text", nullable: true),
                    FlowId = table.Column<int>(type: "integer", nullable: true),
                    ReservationRoomId = table.Column<int>(type: "integer", nullable: true),
                    CreatorId = table.Column<int>(type: "integer", nullable: false),
                    CreatedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    Status = table.Column<int>(type: "integer", nullable: false),
                    Recurring = table.Column<int>(type: "integer", nullable: false),
                    CredentialType = table.Column<int>(type: "integer", nullable: false),
                    DayOfWeek = table.Column<int>(type: "integer", nullable: false),
                    UtcStartDateOnly = table.Column<DateOnly>(type: "date", nullable: false),
                    UtcStartTimeOnly = table.Column<TimeOnly>(type: "time without time zone", nullable: false),
                    UtcEndDateOnly = table.Column<DateOnly>(type: "date", nullable: false),
                    UtcEndTimeOnly = table.Column<TimeOnly>(type: "time without time zone", nullable: false),
                    UtcStartTime = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    UtcEndTime = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    UtcAutoCheckOutTime = table.Column<DateTime>(type: "timestamp without time zone", nullable: false)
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    TriggerType = table.Column<int>(type: "integer", nullable: false),
                    SiteId = table.Column<int>(type: "integer", nullable: true),
                    UserId = table.Column<int>(type: "integer", nullable: true),
                    DeviceId = table.Column<int>(type: "integer", nullable: true),
                    State = table.Column<int>(type: "integer", nullable: false),
                    StartTime = table.Column<string>(type: "text", nullable: true),
                    EndTime = table.Column<string>(type: "text", nullable: true),
                    TimeZone = table.Column<string>(type: "text", nullable: true),
                    Days = table.Column<int>(type: "integer", nullable: false),
                    ActionPlanId = table.Column<int>(type: "integer", nullable: false),
                    AllowedDrift = table.Column<int>(type: "integer", nullable: false),
                    Logging = table.Column<int>(type: "integer", nullable: false),
                    Disabled = table.Column<bool>(type: "boolean", nullable: false),
                    Interval = table.Column<int>(type: "integer", nullable: true),
                    WebRoute = table.Column<string>(type: "text", nullable: true),
                    WebMethod = table.Column<int>(type: "integer", nullable: true),
                    WebAllowList = table.Column<string>(type: "text", nullable: true),
                    WebAuthType = table.Column<int>(type: "integer", nullable: true),
                    WebAuthKey = table.Column<string>(type: "text", nullable: true),
                    WebAuthValue = table.Column<string>(type: "text", nullable: true),
                    Name = table.Column<string>(type: "character varying(60)", maxLength: 60, nullable: false),
                    CustomerId = table.Column<int>(type: "integer", nullable: false),
                    PartitionId = table.Column<int>(type: "integer", nullable: false)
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Name = table.Column<string>(type: "character varying(60)", maxLength: 60, nullable: true),
                    AssignedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    UnassignedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    SiteCode = table.Column<int>(type: "integer", nullable: false),
                    CardNumber = table.Column<int>(type: "integer", nullable: false),
                    PinOnly = table.Column<bool>(type: "boolean", nullable: false),
                    PinNumber = table.Column<int>(type: "integer", nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    TimeStamp = table.Column<byte[]>(type: "bytea", rowVersion: true, nullable: true),
                    Disabled = table.Column<bool>(type: "boolean", nullable: false),
                    CardSource = table.Column<int>(type: "integer", nullable: false),
                    CredentialType = table.Column<int>(type: "integer", nullable: false),
                    CredentialBitString = table.Column<string>(type: "text", nullable: true),
                    CardType = table.Column<int>(type: "integer", nullable: false),
                    StidSiteId = table.Column<long>(type: "bigint", nullable: true),
                    StidCardId = table.Column<long>(type: "bigint", nullable: true),
                    StidType = table.Column<int>(type: "integer", nullable: true),
                    CredentialAction = table.Column<int>(type: "integer", nullable: false),
                    LastAccessGranted = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    LastCardSwiped = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    KabaCredentialId = table.Column<string>(type: "text", nullable: true),
                    TorneTraRegristrationToken = table.Column<string>(type: "text", nullable: true),
                    LDAPFieldId = table.Column<int>(type: "integer", nullable: true),
                    EntraConfigId = table.Column<int>(type: "integer", nullable: true),
                    CustomerId = table.Column<int>(type: "integer", nullable: false),
                    UserId = table.Column<int>(type: "integer", nullable: true)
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
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    ConflictType = table.Column<int>(type: "integer", nullable: false),
                    UserId = table.Column<int>(type: "integer", nullable: false),
                    ReaderId = table.Column<int>(type: "integer", nullable: true),
                    ReaderName = table.Column<string>(type: "text", nullable: true),
                    FloorId = table.Column<int>(type: "integer", nullable: true),
                    FloorName = table.Column<string>(type: "text", nullable: true),
                    SiteCode = table.Column<int>(type: "integer", nullable: true),
                    CardNumber = table.Column<int>(type: "integer", nullable: true)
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
                    TagsId = table.Column<int>(type: "integer", nullable: false),
                    UsersId = table.Column<int>(type: "integer", nullable: false)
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
                    DescriptionFieldId = table.Column<int>(type: "integer", nullable: false),
                    UserId = table.Column<int>(type: "integer", nullable: false),
                    Value = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_UserDescriptionFieldValues", x => new { x.DescriptionFieldId, x.UserId });
                    table.ForeignKey(
                        name: "FK_UserDescriptionFieldValues_UserDescriptionFields_Descriptio~",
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
                    UserId = table.Column<int>(type: "integer", nullable: false)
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
                    User_Id = table.Column<int>(type: "integer", nullable: false),
                    Partition_Id = table.Column<int>(type: "integer", nullable: false)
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Name = table.Column<string>(type: "character varying(60)", maxLength: 60, nullable: false),
                    Description = table.Column<string>(type: "character varying(255)", maxLength: 255, nullable: true),
                    InterfaceType = table.Column<int>(type: "integer", nullable: false),
                    Model = table.Column<string>(type: "text", nullable: true),
                    FirmwareVersion = table.Column<string>(type: "text", nullable: true),
                    MacAddress = table.Column<string>(type: "text", nullable: true),
                    SerialNumber = table.Column<string>(type: "text", nullable: true),
                    Config = table.Column<Dictionary<string, string>>(type: "hstore", nullable: true),
                    CreatedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    LastUpdated = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    Extension = table.Column<int>(type: "integer", nullable: false),
                    Secret = table.Column<string>(type: "text", nullable: true),
                    SiteId = table.Column<int>(type: "integer", nullable: false),
                    IntercomIntegrationId = table.Column<int>(type: "integer", nullable: false)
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
                    RecordingStorageId = table.Column<int>(type: "integer", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_RecordingStorageNotification", x => x.NotificationId);
                    table.ForeignKey(
                        name: "FK_RecordingStorageNotification_RecordingStorage_RecordingStor~",
                        column: x => x.RecordingStorageId,
                        principalTable: "RecordingStorage",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_RecordingStorageNotification_StoredNotifications_Notificati~",
                        column: x => x.NotificationId,
                        principalTable: "StoredNotifications",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "SIPHost",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Address = table.Column<string>(type: "text", nullable: true),
                    Transport = table.Column<string>(type: "text", nullable: true),
                    Port = table.Column<int>(type: "integer", nullable: false),
                    Username = table.Column<string>(type: "text", nullable: true),
                    Password = table.Column<string>(type: "text", nullable: true),
                    CallerId = table.Column<string>(type: "character varying(64)", maxLength: 64, nullable: true),
                    Register = table.Column<bool>(type: "boolean", nullable: false),
                    SIPServiceRecordingServerId = table.Column<int>(type: "integer", nullable: true)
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    TimeZoneId = table.Column<int>(type: "integer", nullable: false),
                    DoorGroupId = table.Column<int>(type: "integer", nullable: false),
                    HolidayId = table.Column<int>(type: "integer", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_HolidayDoorGroupAssignments", x => x.Id);
                    table.ForeignKey(
                        name: "FK_HolidayDoorGroupAssignments_HolidayDoorGroupTimeZones_TimeZ~",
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    TimeZoneId = table.Column<int>(type: "integer", nullable: false),
                    FloorGroupId = table.Column<int>(type: "integer", nullable: false),
                    HolidayId = table.Column<int>(type: "integer", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_HolidayFloorGroupAssignments", x => x.Id);
                    table.ForeignKey(
                        name: "FK_HolidayFloorGroupAssignments_HolidayFloorGroupTimeZones_Tim~",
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    InputTimeZoneId = table.Column<int>(type: "integer", nullable: true),
                    OutputTimeZoneId = table.Column<int>(type: "integer", nullable: true),
                    DeviceGroupId = table.Column<int>(type: "integer", nullable: false),
                    HolidayId = table.Column<int>(type: "integer", nullable: false)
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
                        name: "FK_HolidayIOGroupAssignments_HolidayInputGroupTimeZones_InputT~",
                        column: x => x.InputTimeZoneId,
                        principalTable: "HolidayInputGroupTimeZones",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_HolidayIOGroupAssignments_HolidayOutputGroupTimeZones_Outpu~",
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    GroupSource = table.Column<int>(type: "integer", nullable: false),
                    LDAPId = table.Column<Guid>(type: "uuid", nullable: true),
                    LDAPPath = table.Column<string>(type: "text", nullable: true),
                    LastSync = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    StartedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    ExpiresOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    LastEditedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    EntraID = table.Column<string>(type: "text", nullable: true),
                    EntraDeltaLink = table.Column<string>(type: "text", nullable: true),
                    LastEntraSync = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    Disabled = table.Column<bool>(type: "boolean", nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    PartitionId = table.Column<int>(type: "integer", nullable: false),
                    HolidayTimeZoneGroupId = table.Column<int>(type: "integer", nullable: false),
                    Name = table.Column<string>(type: "character varying(60)", maxLength: 60, nullable: false),
                    Description = table.Column<string>(type: "character varying(255)", maxLength: 255, nullable: true),
                    TimeStamp = table.Column<byte[]>(type: "bytea", rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AccessPrivilegeGroups", x => x.Id);
                    table.ForeignKey(
                        name: "FK_AccessPrivilegeGroups_HolidayUserGroups_HolidayTimeZoneGrou~",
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    TimeZoneId = table.Column<int>(type: "integer", nullable: false),
                    UserGroupId = table.Column<int>(type: "integer", nullable: false),
                    HolidayId = table.Column<int>(type: "integer", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_HolidayUserGroupAssignments", x => x.Id);
                    table.ForeignKey(
                        name: "FK_HolidayUserGroupAssignments_HolidayUserGroupTimeZones_TimeZ~",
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Name = table.Column<string>(type: "character varying(60)", maxLength: 60, nullable: false),
                    Value = table.Column<string>(type: "character varying(6)", maxLength: 6, nullable: false),
                    AccessCodeLength = table.Column<int>(type: "integer", nullable: false),
                    SystemIndex = table.Column<int>(type: "integer", nullable: false),
                    LastSynced = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    Attributes = table.Column<int>(type: "integer", nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    AlarmPanelId = table.Column<int>(type: "integer", nullable: false)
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
                    AlarmPanelId = table.Column<int>(type: "integer", nullable: false)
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Name = table.Column<string>(type: "character varying(60)", maxLength: 60, nullable: false),
                    SystemIndex = table.Column<int>(type: "integer", nullable: false),
                    LastSynced = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    Enable = table.Column<bool>(type: "boolean", nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    AlarmPanelId = table.Column<int>(type: "integer", nullable: false)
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Name = table.Column<string>(type: "character varying(60)", maxLength: 60, nullable: false),
                    SystemIndex = table.Column<int>(type: "integer", nullable: false),
                    BypassEnable = table.Column<bool>(type: "boolean", nullable: false),
                    ChimeFunctionEnable = table.Column<bool>(type: "boolean", nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    AlarmPanelId = table.Column<int>(type: "integer", nullable: false),
                    LastSynced = table.Column<DateTime>(type: "timestamp without time zone", nullable: false)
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
                    ApartmentId = table.Column<int>(type: "integer", nullable: false)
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
                    UserId = table.Column<int>(type: "integer", nullable: false),
                    ApartmentId = table.Column<int>(type: "integer", nullable: false)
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
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    State = table.Column<int>(type: "integer", nullable: false),
                    Extension = table.Column<string>(type: "text", nullable: true),
                    CallTime = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    AnswerTime = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    Duration = table.Column<int>(type: "integer", nullable: true),
                    SourceType = table.Column<int>(type: "integer", nullable: false),
                    SourceId = table.Column<int>(type: "integer", nullable: false),
                    DestinationType = table.Column<int>(type: "integer", nullable: true),
                    DestinationId = table.Column<string>(type: "text", nullable: true),
                    ApartmentId = table.Column<int>(type: "integer", nullable: true),
                    RecordingServerId = table.Column<int>(type: "integer", nullable: false)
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
                    UserId = table.Column<int>(type: "integer", nullable: false),
                    SiteId = table.Column<int>(type: "integer", nullable: false),
                    AreaId = table.Column<int>(type: "integer", nullable: true),
                    UpdatedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    ExpiresOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    AreaNumber = table.Column<int>(type: "integer", nullable: true),
                    CustomerId = table.Column<int>(type: "integer", nullable: false)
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
                    AreaId = table.Column<int>(type: "integer", nullable: false)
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Installed = table.Column<bool>(type: "boolean", nullable: false),
                    Name = table.Column<string>(type: "character varying(60)", maxLength: 60, nullable: false),
                    OverrideServerAddress = table.Column<string>(type: "character varying(64)", maxLength: 64, nullable: true),
                    Description = table.Column<string>(type: "character varying(255)", maxLength: 255, nullable: true),
                    LcdBackLightDuty = table.Column<int>(type: "integer", nullable: false),
                    LcdBackLightOnTime = table.Column<int>(type: "integer", nullable: false),
                    TamperSensorEnabled = table.Column<bool>(type: "boolean", nullable: false),
                    TamperSensorSensitivity = table.Column<int>(type: "integer", nullable: false),
                    IntegratedMotionEnabled = table.Column<bool>(type: "boolean", nullable: false),
                    LcdBackLightMode = table.Column<byte>(type: "smallint", nullable: false),
                    ConnectionMode = table.Column<byte>(type: "smallint", nullable: false),
                    RunningMode = table.Column<byte>(type: "smallint", nullable: false),
                    HTTPServerMode = table.Column<byte>(type: "smallint", nullable: false),
                    PanelIPAddress = table.Column<string>(type: "character varying(15)", maxLength: 15, nullable: true),
                    PanelSubnetMask = table.Column<string>(type: "character varying(15)", maxLength: 15, nullable: true),
                    GatewayIPAddress = table.Column<string>(type: "character varying(15)", maxLength: 15, nullable: true),
                    DnsIPAddress = table.Column<string>(type: "character varying(15)", maxLength: 15, nullable: true),
                    PanelMacAddress = table.Column<string>(type: "character varying(16)", maxLength: 16, nullable: false),
                    AutoFirmwareUpdate = table.Column<bool>(type: "boolean", nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    AesFlag = table.Column<byte>(type: "smallint", nullable: false),
                    AesKey = table.Column<string>(type: "character varying(32)", maxLength: 32, nullable: true),
                    PanelPassword = table.Column<int>(type: "integer", nullable: false),
                    TimeStamp = table.Column<byte[]>(type: "bytea", rowVersion: true, nullable: true),
                    PanelModel = table.Column<string>(type: "text", nullable: false),
                    WifiSSID = table.Column<string>(type: "character varying(32)", maxLength: 32, nullable: true),
                    WifiPassphrase = table.Column<string>(type: "text", nullable: true),
                    WifiDisablePowerSaving = table.Column<bool>(type: "boolean", nullable: false),
                    WifiHiddenSSID = table.Column<bool>(type: "boolean", nullable: false),
                    WifiNetworkType = table.Column<byte>(type: "smallint", nullable: false),
                    WifiSecurityType = table.Column<byte>(type: "smallint", nullable: false),
                    LastFirmwareVersion = table.Column<string>(type: "text", nullable: true),
                    LastConnectDate = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    FirmwareOutOfDate = table.Column<bool>(type: "boolean", nullable: false),
                    OverrideSitesCardFormats = table.Column<bool>(type: "boolean", nullable: false),
                    CardFormat26Bit = table.Column<int>(type: "integer", nullable: false),
                    CardFormat32Bit = table.Column<int>(type: "integer", nullable: false),
                    CardFormat33Bit = table.Column<int>(type: "integer", nullable: false),
                    CardFormat34Bit = table.Column<int>(type: "integer", nullable: false),
                    CardFormat35Bit = table.Column<int>(type: "integer", nullable: false),
                    CardFormat36Bit = table.Column<int>(type: "integer", nullable: false),
                    CardFormat37Bit = table.Column<int>(type: "integer", nullable: false),
                    CardFormat39Bit = table.Column<int>(type: "integer", nullable: false),
                    CardFormat56Bit = table.Column<int>(type: "integer", nullable: false),
                    CardFormat75Bit = table.Column<int>(type: "integer", nullable: false),
                    LastKnownIPAddress = table.Column<string>(type: "text", nullable: true),
                    SuppressUnknownCardFormatEvents = table.Column<bool>(type: "boolean", nullable: false),
                    SuppressInvalidCardFormatEvents = table.Column<bool>(type: "boolean", nullable: false),
                    ContinuousHeldOpenBuzzer = table.Column<bool>(type: "boolean", nullable: false),
                    FamilyType = table.Column<int>(type: "integer", nullable: false),
                    UpdatePriority = table.Column<int>(type: "integer", nullable: false),
                    UninstalledNotify = table.Column<bool>(type: "boolean", nullable: false),
                    RemapSiteCode0 = table.Column<bool>(type: "boolean", nullable: false),
                    CustomerId = table.Column<int>(type: "integer", nullable: false),
                    PartitionId = table.Column<int>(type: "integer", nullable: false),
                    SiteId = table.Column<int>(type: "integer", nullable: false),
                    NumberOfIO8Expanders = table.Column<int>(type: "integer", nullable: false),
                    Expander1 = table.Column<int>(type: "integer", nullable: false),
                    Expander2 = table.Column<int>(type: "integer", nullable: false),
                    Expander3 = table.Column<int>(type: "integer", nullable: false),
                    Expander4 = table.Column<int>(type: "integer", nullable: false),
                    Expander5 = table.Column<int>(type: "integer", nullable: false),
                    Expander6 = table.Column<int>(type: "integer", nullable: false),
                    Expander7 = table.Column<int>(type: "integer", nullable: false),
                    Expander8 = table.Column<int>(type: "integer", nullable: false),
                    IgnoreSiteCode = table.Column<bool>(type: "boolean", nullable: false),
                    Discriminator = table.Column<string>(type: "character varying(34)", maxLength: 34, nullable: false),
                    DSRAddress = table.Column<string>(type: "text", nullable: true),
                    DSRPort = table.Column<int>(type: "integer", nullable: true),
                    ShowEvents = table.Column<bool>(type: "boolean", nullable: true),
                    IsHttp = table.Column<bool>(type: "boolean", nullable: true),
                    MotionTotalSampling = table.Column<short>(type: "smallint", nullable: true),
                    MotionOnDetections = table.Column<short>(type: "smallint", nullable: true),
                    MotionOffDetections = table.Column<short>(type: "smallint", nullable: true),
                    MotionMinimumHoldTime = table.Column<short>(type: "smallint", nullable: true),
                    ForcedOpenBuzzerAdditionalTime = table.Column<short>(type: "smallint", nullable: true),
                    ForcedOpenBlockingTimeAfterDoorClosed = table.Column<short>(type: "smallint", nullable: true),
                    OSDPCode = table.Column<int>(type: "integer", nullable: true),
                    IntegrationConfigId = table.Column<int>(type: "integer", nullable: true),
                    ExternalDeviceId = table.Column<string>(type: "character varying(128)", maxLength: 128, nullable: true),
                    ExternalKey = table.Column<string>(type: "character varying(128)", maxLength: 128, nullable: true),
                    IntegrationDataJson = table.Column<string>(type: "text", nullable: true),
                    DeviceReference = table.Column<string>(type: "text", nullable: true),
                    SerialNumberShort = table.Column<string>(type: "text", nullable: true),
                    SerialNumberLong = table.Column<string>(type: "text", nullable: true),
                    SiteReference = table.Column<string>(type: "text", nullable: true),
                    EngageTimestamp = table.Column<string>(type: "text", nullable: true),
                    EdgeDeviceType = table.Column<string>(type: "text", nullable: true),
                    RelockDelay = table.Column<int>(type: "integer", nullable: true),
                    DoorPropDelay = table.Column<int>(type: "integer", nullable: true),
                    ADADelay = table.Column<int>(type: "integer", nullable: true),
                    DPSAuditEnable = table.Column<bool>(type: "boolean", nullable: true)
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    IntegrationConfigId = table.Column<int>(type: "integer", nullable: false),
                    EntityType = table.Column<string>(type: "character varying(32)", maxLength: 32, nullable: false),
                    ExternalEntityId = table.Column<string>(type: "character varying(128)", maxLength: 128, nullable: false),
                    ExternalKey = table.Column<string>(type: "character varying(128)", maxLength: 128, nullable: true),
                    ParentExternalEntityId = table.Column<string>(type: "character varying(128)", maxLength: 128, nullable: true),
                    DisplayName = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: true),
                    Status = table.Column<string>(type: "character varying(32)", maxLength: 32, nullable: false),
                    VendorSyncStatus = table.Column<int>(type: "integer", nullable: false),
                    LastSeenAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    MissingSince = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    PayloadJson = table.Column<string>(type: "text", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_LocksetIntegrationDevices", x => x.Id);
                    table.ForeignKey(
                        name: "FK_LocksetIntegrationDevices_LocksetIntegrationConfigs_Integra~",
                        column: x => x.IntegrationConfigId,
                        principalTable: "LocksetIntegrationConfigs",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "SchlageDevices",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    DeletedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    Name = table.Column<string>(type: "text", nullable: true),
                    DeviceReference = table.Column<string>(type: "text", nullable: true),
                    DeviceType = table.Column<string>(type: "text", nullable: true),
                    SerialNumberShort = table.Column<string>(type: "text", nullable: true),
                    SerialNumberLong = table.Column<string>(type: "text", nullable: true),
                    SiteReference = table.Column<string>(type: "text", nullable: true),
                    GatewaySerialNumber = table.Column<string>(type: "text", nullable: true),
                    GatewayName = table.Column<string>(type: "text", nullable: true),
                    Timestamp = table.Column<string>(type: "text", nullable: true),
                    LinkId = table.Column<string>(type: "text", nullable: true),
                    DoorTimeZoneId = table.Column<int>(type: "integer", nullable: false),
                    HolidayGroupId = table.Column<int>(type: "integer", nullable: false),
                    SchlageEngageSiteId = table.Column<int>(type: "integer", nullable: true)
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
                    VisitsId = table.Column<int>(type: "integer", nullable: false),
                    ReservationsRoomId = table.Column<int>(type: "integer", nullable: false),
                    ReservationsDate = table.Column<DateOnly>(type: "date", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ReservationVisit", x => new { x.VisitsId, x.ReservationsRoomId, x.ReservationsDate });
                    table.ForeignKey(
                        name: "FK_ReservationVisit_Reservations_ReservationsRoomId_Reservatio~",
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
                    APGId = table.Column<int>(type: "integer", nullable: false),
                    UserId = table.Column<int>(type: "integer", nullable: false),
                    VisitId = table.Column<int>(type: "integer", nullable: false)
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
                    UserId = table.Column<int>(type: "integer", nullable: false),
                    VisitId = table.Column<int>(type: "integer", nullable: false),
                    CardId = table.Column<int>(type: "integer", nullable: true),
                    CheckInKey = table.Column<string>(type: "text", nullable: true),
                    CheckOutKey = table.Column<string>(type: "text", nullable: true),
                    CheckInStatus = table.Column<int>(type: "integer", nullable: false),
                    CheckInTime = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    CheckOutTime = table.Column<DateTime>(type: "timestamp without time zone", nullable: true)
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    VisitId = table.Column<int>(type: "integer", nullable: false),
                    UserId = table.Column<int>(type: "integer", nullable: false)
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
                    VisitId = table.Column<int>(type: "integer", nullable: false),
                    Date = table.Column<DateOnly>(type: "date", nullable: false),
                    ReservationRoomId = table.Column<int>(type: "integer", nullable: true),
                    ReservationDate = table.Column<DateOnly>(type: "date", nullable: true),
                    _lower = table.Column<decimal>(type: "numeric(20,0)", nullable: false),
                    _upper = table.Column<decimal>(type: "numeric(20,0)", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_VisitReservation", x => new { x.VisitId, x.Date });
                    table.ForeignKey(
                        name: "FK_VisitReservation_Reservations_ReservationRoomId_Reservation~",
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
                    CardId = table.Column<int>(type: "integer", nullable: false)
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
                    CardId = table.Column<int>(type: "integer", nullable: false),
                    RegistrationKey = table.Column<string>(type: "text", nullable: true),
                    RegistrationExpiry = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    RefreshTokenId = table.Column<string>(type: "text", nullable: true),
                    LastRefreshGeneration = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    AccessTokenId = table.Column<string>(type: "text", nullable: true),
                    LastAccessGeneration = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    DeviceId = table.Column<string>(type: "text", nullable: true),
                    HasVisitorAccessLink = table.Column<bool>(type: "boolean", nullable: false),
                    VisitorPassMaxDuration = table.Column<float>(type: "real", nullable: true),
                    DeviceType = table.Column<string>(type: "text", nullable: true),
                    Language = table.Column<string>(type: "text", nullable: true),
                    CreatedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    WaveBLECredentialPayLoad = table.Column<string>(type: "text", nullable: true),
                    WaveBLEDeviceId = table.Column<string>(type: "text", nullable: true),
                    PushToken = table.Column<string>(type: "text", nullable: true),
                    VoipToken = table.Column<string>(type: "text", nullable: true)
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    CredentialType = table.Column<int>(type: "integer", nullable: false),
                    BioStarUserId = table.Column<string>(type: "text", nullable: true),
                    BioStarCardId = table.Column<string>(type: "text", nullable: true),
                    BiometricIntegratorId = table.Column<int>(type: "integer", nullable: false),
                    userId = table.Column<int>(type: "integer", nullable: true),
                    CardId = table.Column<int>(type: "integer", nullable: true),
                    CreatedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    IsProfilePhoto = table.Column<bool>(type: "boolean", nullable: false),
                    UpdatedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SupremaCredentials", x => x.Id);
                    table.ForeignKey(
                        name: "FK_SupremaCredentials_BiometricIntegrators_BiometricIntegrator~",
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    CreatedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    LastUpdated = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    Extension = table.Column<string>(type: "text", nullable: true),
                    ForwardStrategy = table.Column<int>(type: "integer", nullable: false),
                    RingDuration = table.Column<int>(type: "integer", nullable: false),
                    PartitionId = table.Column<int>(type: "integer", nullable: false),
                    IntercomId = table.Column<int>(type: "integer", nullable: true)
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
                    IntercomId = table.Column<int>(type: "integer", nullable: false)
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
                    ApgsId = table.Column<int>(type: "integer", nullable: false),
                    TagsId = table.Column<int>(type: "integer", nullable: false)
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
                    User_Id = table.Column<int>(type: "integer", nullable: false),
                    AccessPrivilegeGroup_Id = table.Column<int>(type: "integer", nullable: false),
                    IgnoreSending = table.Column<bool>(type: "boolean", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AccessPrivilegeGroupUsers", x => new { x.User_Id, x.AccessPrivilegeGroup_Id });
                    table.ForeignKey(
                        name: "FK_AccessPrivilegeGroupUsers_AccessPrivilegeGroups_AccessPrivi~",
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    DeletedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    UserTimeZoneId = table.Column<int>(type: "integer", nullable: false),
                    AccessPrivilegeGroupId = table.Column<int>(type: "integer", nullable: false),
                    EngageLockSerialNumberShort = table.Column<string>(type: "text", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_APGEngageLockAssignments", x => x.Id);
                    table.ForeignKey(
                        name: "FK_APGEngageLockAssignments_AccessPrivilegeGroups_AccessPrivil~",
                        column: x => x.AccessPrivilegeGroupId,
                        principalTable: "AccessPrivilegeGroups",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "APGLocksetAssignment",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    AccessPrivilegeGroupId = table.Column<int>(type: "integer", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_APGLocksetAssignment", x => x.Id);
                    table.ForeignKey(
                        name: "FK_APGLocksetAssignment_AccessPrivilegeGroups_AccessPrivilegeG~",
                        column: x => x.AccessPrivilegeGroupId,
                        principalTable: "AccessPrivilegeGroups",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "RoomAPGs",
                columns: table => new
                {
                    RoomId = table.Column<int>(type: "integer", nullable: false),
                    AccessPrivilegeId = table.Column<int>(type: "integer", nullable: false)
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
                    VisitId = table.Column<int>(type: "integer", nullable: false),
                    AccessPrivilegeGroupId = table.Column<int>(type: "integer", nullable: false)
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
                    AlarmPartitionId = table.Column<int>(type: "integer", nullable: false)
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
                        name: "FK_AlarmPartitionNotification_StoredNotifications_Notification~",
                        column: x => x.NotificationId,
                        principalTable: "StoredNotifications",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "PartitionAccessCode",
                columns: table => new
                {
                    AlarmPartitionId = table.Column<int>(type: "integer", nullable: false),
                    AlarmAccessCodeId = table.Column<int>(type: "integer", nullable: false)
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
                    AlarmZoneId = table.Column<int>(type: "integer", nullable: false)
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
                    AlarmPartitionId = table.Column<int>(type: "integer", nullable: false),
                    AlarmZoneId = table.Column<int>(type: "integer", nullable: false)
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
                    CallId = table.Column<Guid>(type: "uuid", nullable: false)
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    MappingFlag = table.Column<int>(type: "integer", nullable: false),
                    NumOfBits = table.Column<int>(type: "integer", nullable: false),
                    SiteCodeIn = table.Column<long>(type: "bigint", nullable: false),
                    SiteCodeOut = table.Column<int>(type: "integer", nullable: false),
                    CardNumberIn = table.Column<long>(type: "bigint", nullable: false),
                    CardNumberOut = table.Column<long>(type: "bigint", nullable: false),
                    SortOrder = table.Column<int>(type: "integer", nullable: false),
                    SiteId = table.Column<int>(type: "integer", nullable: true),
                    PanelId = table.Column<int>(type: "integer", nullable: true)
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    NumOfBits = table.Column<int>(type: "integer", nullable: false),
                    FixedSiteCode = table.Column<int>(type: "integer", nullable: false),
                    SiteCodeStart = table.Column<int>(type: "integer", nullable: false),
                    SiteCodeLength = table.Column<int>(type: "integer", nullable: false),
                    CardNumberStart = table.Column<int>(type: "integer", nullable: false),
                    CardNumberLength = table.Column<int>(type: "integer", nullable: false),
                    SiteId = table.Column<int>(type: "integer", nullable: true),
                    PanelId = table.Column<int>(type: "integer", nullable: true)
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    ParentPanelId = table.Column<int>(type: "integer", nullable: false),
                    ActionType = table.Column<short>(type: "smallint", nullable: false),
                    Condition = table.Column<byte>(type: "smallint", nullable: false),
                    Target = table.Column<int>(type: "integer", nullable: true),
                    Param1 = table.Column<int>(type: "integer", nullable: true),
                    Param2 = table.Column<int>(type: "integer", nullable: true),
                    ConditionTarget = table.Column<int>(type: "integer", nullable: true),
                    LinkedActionIndex = table.Column<int>(type: "integer", nullable: true),
                    ActionStartReport = table.Column<bool>(type: "boolean", nullable: false),
                    ActionFinishReport = table.Column<bool>(type: "boolean", nullable: false),
                    ActionOnly = table.Column<bool>(type: "boolean", nullable: false)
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
                    PanelId = table.Column<int>(type: "integer", nullable: false)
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    DefaultRelayUsage = table.Column<byte>(type: "smallint", nullable: false),
                    RelayUsage = table.Column<byte>(type: "smallint", nullable: false),
                    IsNormallyClosed = table.Column<bool>(type: "boolean", nullable: false),
                    IndexOnPanel = table.Column<int>(type: "integer", nullable: false),
                    DoorIndex = table.Column<int>(type: "integer", nullable: false),
                    Name = table.Column<string>(type: "character varying(128)", maxLength: 128, nullable: false),
                    DoNotReportEvents = table.Column<bool>(type: "boolean", nullable: false),
                    GlobalExternalBuzzer = table.Column<bool>(type: "boolean", nullable: false),
                    GlobalExternalBuzzerDisableHeldOpen = table.Column<bool>(type: "boolean", nullable: false),
                    ParentPanelId = table.Column<int>(type: "integer", nullable: false),
                    CustomerId = table.Column<int>(type: "integer", nullable: false),
                    ResetValue = table.Column<bool>(type: "boolean", nullable: true),
                    Protected = table.Column<bool>(type: "boolean", nullable: true),
                    Virtual = table.Column<bool>(type: "boolean", nullable: false),
                    TimeZoneId = table.Column<int>(type: "integer", nullable: true),
                    HolidayGroupId = table.Column<int>(type: "integer", nullable: true),
                    Target = table.Column<int>(type: "integer", nullable: true),
                    Discriminator = table.Column<string>(type: "character varying(34)", maxLength: 34, nullable: false)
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    IntegrationDeviceId = table.Column<int>(type: "integer", nullable: false),
                    LocalEntityType = table.Column<string>(type: "character varying(32)", maxLength: 32, nullable: false),
                    LocalEntityId = table.Column<int>(type: "integer", nullable: false),
                    LinkedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    UnlinkedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    DeletedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_LocksetIntegrationDeviceLinks", x => x.Id);
                    table.ForeignKey(
                        name: "FK_LocksetIntegrationDeviceLinks_LocksetIntegrationDevices_Int~",
                        column: x => x.IntegrationDeviceId,
                        principalTable: "LocksetIntegrationDevices",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "ApartmentAssignment",
                columns: table => new
                {
                    ApartmentId = table.Column<int>(type: "integer", nullable: false),
                    IntercomId = table.Column<int>(type: "integer", nullable: false),
                    ThirdPartyId = table.Column<string>(type: "text", nullable: true),
                    ForwardListId = table.Column<int>(type: "integer", nullable: false)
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Sequence = table.Column<int>(type: "integer", nullable: false),
                    Number = table.Column<string>(type: "text", nullable: true),
                    RingDuration = table.Column<int>(type: "integer", nullable: false),
                    ForwardListId = table.Column<int>(type: "integer", nullable: false),
                    UserId = table.Column<int>(type: "integer", nullable: true),
                    AdministratorId = table.Column<int>(type: "integer", nullable: true),
                    SecurityGroupId = table.Column<int>(type: "integer", nullable: true)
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Index = table.Column<int>(type: "integer", nullable: false),
                    IntercomId = table.Column<int>(type: "integer", nullable: false),
                    ForwardListId = table.Column<int>(type: "integer", nullable: false)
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    InputUsage = table.Column<int>(type: "integer", nullable: false),
                    IsSupervised = table.Column<bool>(type: "boolean", nullable: false),
                    IsInverted = table.Column<bool>(type: "boolean", nullable: false),
                    DoNotReportEvents = table.Column<bool>(type: "boolean", nullable: false),
                    IndexOnPanel = table.Column<int>(type: "integer", nullable: false),
                    Name = table.Column<string>(type: "character varying(128)", maxLength: 128, nullable: false),
                    DoorIndex = table.Column<int>(type: "integer", nullable: true),
                    DetectionTime = table.Column<int>(type: "integer", nullable: true),
                    Delay = table.Column<int>(type: "integer", nullable: true),
                    Duration = table.Column<int>(type: "integer", nullable: true),
                    ReportStart = table.Column<bool>(type: "boolean", nullable: true),
                    ReportEnd = table.Column<bool>(type: "boolean", nullable: true),
                    LinkedIOIndex = table.Column<int>(type: "integer", nullable: true),
                    SoftwareInput = table.Column<bool>(type: "boolean", nullable: false),
                    SoftwareInputInitValue = table.Column<bool>(type: "boolean", nullable: false),
                    UseLinkedInput = table.Column<bool>(type: "boolean", nullable: false),
                    UseLinkedRelay = table.Column<bool>(type: "boolean", nullable: false),
                    Virtual = table.Column<bool>(type: "boolean", nullable: false),
                    TimeZoneId = table.Column<int>(type: "integer", nullable: true),
                    HolidayGroupId = table.Column<int>(type: "integer", nullable: true),
                    ParentPanelId = table.Column<int>(type: "integer", nullable: false),
                    CustomerId = table.Column<int>(type: "integer", nullable: false),
                    OnActionId = table.Column<int>(type: "integer", nullable: true),
                    OffActionId = table.Column<int>(type: "integer", nullable: true),
                    Discriminator = table.Column<string>(type: "character varying(34)", maxLength: 34, nullable: false),
                    InputActionCode = table.Column<int>(type: "integer", nullable: true),
                    TargetedOutputs = table.Column<string>(type: "text", nullable: true),
                    UnconditionalPulse = table.Column<bool>(type: "boolean", nullable: true),
                    InputTarget = table.Column<int>(type: "integer", nullable: true),
                    DefaultInputUsage = table.Column<int>(type: "integer", nullable: true),
                    InputAction2StartDelay = table.Column<byte>(type: "smallint", nullable: true),
                    InputAction2Code = table.Column<byte>(type: "smallint", nullable: true),
                    InputAction2Target = table.Column<int>(type: "integer", nullable: true),
                    InputActionCondition = table.Column<int>(type: "integer", nullable: true),
                    ActionType = table.Column<short>(type: "smallint", nullable: true),
                    Condition = table.Column<byte>(type: "smallint", nullable: true),
                    Target = table.Column<int>(type: "integer", nullable: true),
                    Param1 = table.Column<int>(type: "integer", nullable: true),
                    Param2 = table.Column<int>(type: "integer", nullable: true),
                    ConditionTarget = table.Column<int>(type: "integer", nullable: true)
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Name = table.Column<string>(type: "character varying(60)", maxLength: 60, nullable: false),
                    Description = table.Column<string>(type: "character varying(255)", maxLength: 255, nullable: true),
                    KeyPadInterval = table.Column<int>(type: "integer", nullable: false),
                    BackToBackInterferenceInterval = table.Column<int>(type: "integer", nullable: false),
                    BitField = table.Column<int>(type: "integer", nullable: false),
                    IndexOnPanel = table.Column<int>(type: "integer", nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    ReaderActionId = table.Column<int>(type: "integer", nullable: true),
                    ReaderTSAction0Id = table.Column<int>(type: "integer", nullable: true),
                    ReaderTSAction1Id = table.Column<int>(type: "integer", nullable: true),
                    ReaderTSAction2Id = table.Column<int>(type: "integer", nullable: true),
                    ReaderTSAction3Id = table.Column<int>(type: "integer", nullable: true),
                    ReaderTSAction4Id = table.Column<int>(type: "integer", nullable: true),
                    SpecialActionCode0 = table.Column<byte>(type: "smallint", nullable: false),
                    SpecialActionCode1 = table.Column<byte>(type: "smallint", nullable: false),
                    SpecialActionCode2 = table.Column<byte>(type: "smallint", nullable: false),
                    SpecialActionCode3 = table.Column<byte>(type: "smallint", nullable: false),
                    SpecialActionCode4 = table.Column<byte>(type: "smallint", nullable: false),
                    TimeStamp = table.Column<byte[]>(type: "bytea", rowVersion: true, nullable: true),
                    TripleSwipeEnabled = table.Column<bool>(type: "boolean", nullable: false),
                    KeypadEnabled = table.Column<bool>(type: "boolean", nullable: false),
                    BackToBackFilterEnabled = table.Column<bool>(type: "boolean", nullable: false),
                    SameCardFilterInterval = table.Column<int>(type: "integer", nullable: false),
                    ReaderInputInterval = table.Column<int>(type: "integer", nullable: false),
                    UserActionDisable = table.Column<bool>(type: "boolean", nullable: false),
                    ReaderActionValidUserOnly = table.Column<bool>(type: "boolean", nullable: false),
                    BlockKeypadAfter5Attempts = table.Column<bool>(type: "boolean", nullable: false),
                    OSDPAddress = table.Column<int>(type: "integer", nullable: true),
                    OSDPEncryptedDataOnly = table.Column<bool>(type: "boolean", nullable: false),
                    SamplingMode = table.Column<int>(type: "integer", nullable: false),
                    POEReaderAction = table.Column<int>(type: "integer", nullable: false),
                    ParentPanelId = table.Column<int>(type: "integer", nullable: false),
                    CustomerId = table.Column<int>(type: "integer", nullable: false),
                    BiometricIntegratorId = table.Column<int>(type: "integer", nullable: true)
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
                    OutputId = table.Column<int>(type: "integer", nullable: false)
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
                    InputId = table.Column<int>(type: "integer", nullable: false)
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
                    UserTimeZoneId = table.Column<int>(type: "integer", nullable: false),
                    AccessPrivilegeGroupId = table.Column<int>(type: "integer", nullable: false),
                    ReaderId = table.Column<int>(type: "integer", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_APGReaderAssignments", x => new { x.UserTimeZoneId, x.AccessPrivilegeGroupId, x.ReaderId });
                    table.ForeignKey(
                        name: "FK_APGReaderAssignments_AccessPrivilegeGroups_AccessPrivilegeG~",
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Name = table.Column<string>(type: "character varying(60)", maxLength: 60, nullable: false),
                    Description = table.Column<string>(type: "character varying(255)", maxLength: 255, nullable: true),
                    Priority = table.Column<int>(type: "integer", nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    TimeStamp = table.Column<byte[]>(type: "bytea", rowVersion: true, nullable: true),
                    IndexOnPanel = table.Column<int>(type: "integer", nullable: true),
                    DisableForcedOpen = table.Column<bool>(type: "boolean", nullable: true),
                    DisableHeldOpen = table.Column<bool>(type: "boolean", nullable: true),
                    DisableForcedOpenBuzzer = table.Column<bool>(type: "boolean", nullable: true),
                    DisableForcedOpenBuzzerStoppedByDoorClose = table.Column<bool>(type: "boolean", nullable: true),
                    DisableHeldOpenBuzzer = table.Column<bool>(type: "boolean", nullable: true),
                    DisableHeldOpenBuzzerStoppedByDoorClose = table.Column<bool>(type: "boolean", nullable: true),
                    DisableUnlockByMotion = table.Column<bool>(type: "boolean", nullable: true),
                    DisableLockAfterDoorOpen = table.Column<bool>(type: "boolean", nullable: true),
                    AllowedHeldOpenTime = table.Column<int>(type: "integer", nullable: true),
                    UnlockDelay = table.Column<int>(type: "integer", nullable: true),
                    UnlockTime = table.Column<int>(type: "integer", nullable: true),
                    RexTimeout = table.Column<int>(type: "integer", nullable: true),
                    KeepDoorUnlockedWhileInputActive = table.Column<int>(type: "integer", nullable: true),
                    DoNotUnlockInput = table.Column<int>(type: "integer", nullable: true),
                    DoNotUnlockInputOutsideRequestOnly = table.Column<bool>(type: "boolean", nullable: true),
                    DoNotUnlockInputWhenOff = table.Column<bool>(type: "boolean", nullable: true),
                    KeepUnlockedInputWhenOff = table.Column<bool>(type: "boolean", nullable: true),
                    UseGlobalBuzzer = table.Column<bool>(type: "boolean", nullable: true),
                    DisableVisitorPass = table.Column<bool>(type: "boolean", nullable: true),
                    InsideReaderId = table.Column<int>(type: "integer", nullable: true),
                    OutsideReaderId = table.Column<int>(type: "integer", nullable: true),
                    CameraIntegratorId = table.Column<int>(type: "integer", nullable: true),
                    ParentPanelId = table.Column<int>(type: "integer", nullable: false),
                    CustomerId = table.Column<int>(type: "integer", nullable: false),
                    AlarmPartitionId = table.Column<int>(type: "integer", nullable: true),
                    Discriminator = table.Column<string>(type: "character varying(34)", maxLength: 34, nullable: false),
                    EnableAPB = table.Column<bool>(type: "boolean", nullable: true),
                    APBReportUserLocation = table.Column<bool>(type: "boolean", nullable: true),
                    OverrideSiteAPBSettings = table.Column<bool>(type: "boolean", nullable: true),
                    APBIgnoreDoorContact = table.Column<bool>(type: "boolean", nullable: true),
                    APBSoft = table.Column<bool>(type: "boolean", nullable: true),
                    APBExcludeSecurity = table.Column<bool>(type: "boolean", nullable: true),
                    APBExcludeSupervisor = table.Column<bool>(type: "boolean", nullable: true),
                    HandicapUnlockTime = table.Column<int>(type: "integer", nullable: true),
                    DualCredentialFirstCardMustBeSupervisor = table.Column<bool>(type: "boolean", nullable: true),
                    PlaySoundOnDoorOpen = table.Column<bool>(type: "boolean", nullable: true),
                    ComplyWithAlarmControl = table.Column<bool>(type: "boolean", nullable: true),
                    AperioAddress = table.Column<byte>(type: "smallint", nullable: true),
                    HandicapOpenerExists = table.Column<bool>(type: "boolean", nullable: true),
                    AutoOpenerNotOpenedWithCard = table.Column<bool>(type: "boolean", nullable: true),
                    DoNotUnlockIfPairedDoorOpen = table.Column<bool>(type: "boolean", nullable: true),
                    AutoOpenerOpenWithRex = table.Column<bool>(type: "boolean", nullable: true),
                    AutoOpenerOpenWithMotion = table.Column<bool>(type: "boolean", nullable: true),
                    DoNotUnlockOnEmergencyAlarm = table.Column<bool>(type: "boolean", nullable: true),
                    HandicapUnlockDelay = table.Column<int>(type: "integer", nullable: true),
                    EnableAPBTimeOut = table.Column<bool>(type: "boolean", nullable: true),
                    APBTimeOut = table.Column<int>(type: "integer", nullable: true),
                    SmartPowerControl = table.Column<bool>(type: "boolean", nullable: true),
                    REXUnlockTime = table.Column<int>(type: "integer", nullable: true),
                    SuppressMotionOnDoorOpen = table.Column<bool>(type: "boolean", nullable: true),
                    EnableHeldOpenInPublicMode = table.Column<bool>(type: "boolean", nullable: true),
                    DisableHeldOpenPreWarning = table.Column<bool>(type: "boolean", nullable: true),
                    HeldOpenBuzzerTime = table.Column<int>(type: "integer", nullable: true),
                    HeldOpenPublicBuzzerTime = table.Column<int>(type: "integer", nullable: true),
                    HolidayTimeZoneGroupId = table.Column<int>(type: "integer", nullable: true),
                    DoorTimeZoneId = table.Column<int>(type: "integer", nullable: true),
                    InsideAreaId = table.Column<int>(type: "integer", nullable: true),
                    OutsideAreaId = table.Column<int>(type: "integer", nullable: true),
                    SecurityLevelId = table.Column<int>(type: "integer", nullable: true),
                    SerialNumber = table.Column<string>(type: "text", nullable: true),
                    AccessPointType = table.Column<string>(type: "text", nullable: true),
                    AccesPointId = table.Column<string>(type: "text", nullable: true),
                    Online = table.Column<bool>(type: "boolean", nullable: true),
                    ShowEvents = table.Column<bool>(type: "boolean", nullable: true),
                    Confirmed = table.Column<bool>(type: "boolean", nullable: true),
                    SyncStatus = table.Column<string>(type: "text", nullable: true),
                    LastSeen = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    TimeOfLastCommunicationError = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    FirmwareVersion = table.Column<string>(type: "text", nullable: true),
                    FirmwareVersionInProgress = table.Column<string>(type: "text", nullable: true),
                    IsFirmwareTampered = table.Column<bool>(type: "boolean", nullable: true),
                    Tampered = table.Column<string>(type: "text", nullable: true),
                    BatteryLevel = table.Column<string>(type: "text", nullable: true),
                    BatteryStatus = table.Column<string>(type: "text", nullable: true),
                    DcVoltage = table.Column<string>(type: "text", nullable: true),
                    AccessPointDescription = table.Column<string>(type: "text", nullable: true),
                    LockState = table.Column<string>(type: "text", nullable: true),
                    DoorState = table.Column<string>(type: "text", nullable: true),
                    RadioFirmwareVersion = table.Column<string>(type: "text", nullable: true),
                    NetworkSSID = table.Column<string>(type: "text", nullable: true),
                    NetWorkSecurityType = table.Column<string>(type: "text", nullable: true),
                    ReloadReason = table.Column<string>(type: "text", nullable: true),
                    ReloadTime = table.Column<string>(type: "text", nullable: true),
                    ExtendedUnlockTime = table.Column<int>(type: "integer", nullable: true),
                    ParentDSRID = table.Column<int>(type: "integer", nullable: true),
                    AssaDSRId = table.Column<int>(type: "integer", nullable: true),
                    KabaEvoDeviceId = table.Column<string>(type: "text", nullable: true),
                    KeyCodeEnabled = table.Column<bool>(type: "boolean", nullable: true),
                    Volume = table.Column<string>(type: "text", nullable: true),
                    OneTouchRelock = table.Column<bool>(type: "boolean", nullable: true),
                    AutoRelockTime = table.Column<int>(type: "integer", nullable: true),
                    AutoRelockEnabled = table.Column<bool>(type: "boolean", nullable: true),
                    IntegrationConfigId = table.Column<int>(type: "integer", nullable: true),
                    ExternalDeviceId = table.Column<string>(type: "character varying(128)", maxLength: 128, nullable: true),
                    ExternalKey = table.Column<string>(type: "character varying(128)", maxLength: 128, nullable: true),
                    ParentExternalDeviceId = table.Column<string>(type: "character varying(128)", maxLength: 128, nullable: true),
                    IntegrationDataJson = table.Column<string>(type: "text", nullable: true),
                    MasterCredentialId = table.Column<int>(type: "integer", nullable: true),
                    DeviceReference = table.Column<string>(type: "text", nullable: true),
                    DeviceType = table.Column<string>(type: "text", nullable: true),
                    SerialNumberShort = table.Column<string>(type: "text", nullable: true),
                    SerialNumberLong = table.Column<string>(type: "text", nullable: true),
                    SiteReference = table.Column<string>(type: "text", nullable: true),
                    GatewaySerialNumber = table.Column<string>(type: "text", nullable: true),
                    GatewayName = table.Column<string>(type: "text", nullable: true),
                    LinkId = table.Column<string>(type: "text", nullable: true),
                    SchlageGatewayId = table.Column<int>(type: "integer", nullable: true),
                    OperateTime = table.Column<int>(type: "integer", nullable: true),
                    ExtendedOperateTime = table.Column<int>(type: "integer", nullable: true),
                    InputId = table.Column<int>(type: "integer", nullable: true)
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Name = table.Column<string>(type: "character varying(60)", maxLength: 60, nullable: false),
                    Description = table.Column<string>(type: "character varying(255)", maxLength: 255, nullable: true),
                    DeletedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    TimeStamp = table.Column<byte[]>(type: "bytea", rowVersion: true, nullable: true),
                    InputsInverted = table.Column<bool>(type: "boolean", nullable: false),
                    OutputsNormallyClosed = table.Column<bool>(type: "boolean", nullable: false),
                    CameraIntegratorId = table.Column<int>(type: "integer", nullable: true),
                    ParentPanelId = table.Column<int>(type: "integer", nullable: false),
                    CustomerId = table.Column<int>(type: "integer", nullable: false),
                    ButtonSensing = table.Column<bool>(type: "boolean", nullable: false),
                    BritishFloorNumbering = table.Column<bool>(type: "boolean", nullable: false),
                    ReaderId = table.Column<int>(type: "integer", nullable: true),
                    RelayPulseTime = table.Column<int>(type: "integer", nullable: false),
                    InputWaitTime = table.Column<int>(type: "integer", nullable: false)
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
                    ReaderId = table.Column<int>(type: "integer", nullable: false)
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    UserId = table.Column<int>(type: "integer", nullable: false),
                    ReaderId = table.Column<int>(type: "integer", nullable: false),
                    PanelActionId = table.Column<int>(type: "integer", nullable: false),
                    POEAction = table.Column<int>(type: "integer", nullable: false)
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    StartedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    ExpiresOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    NumOfUses = table.Column<int>(type: "integer", nullable: false),
                    Identifier = table.Column<Guid>(type: "uuid", nullable: false),
                    CreatedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    Disabled = table.Column<bool>(type: "boolean", nullable: false),
                    MobileCredentialId = table.Column<int>(type: "integer", nullable: false),
                    ReaderId = table.Column<int>(type: "integer", nullable: false)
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
                    DoorsId = table.Column<int>(type: "integer", nullable: false),
                    TagsId = table.Column<int>(type: "integer", nullable: false)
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
                    DSR_Id = table.Column<int>(type: "integer", nullable: false),
                    AccessPoint_Id = table.Column<int>(type: "integer", nullable: false),
                    DSRAccessPointId = table.Column<int>(type: "integer", nullable: true)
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
                    DoorId = table.Column<int>(type: "integer", nullable: false)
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    PartitionId = table.Column<int>(type: "integer", nullable: false),
                    Name = table.Column<string>(type: "character varying(60)", maxLength: 60, nullable: false),
                    Description = table.Column<string>(type: "character varying(255)", maxLength: 255, nullable: true),
                    TimeStamp = table.Column<byte[]>(type: "bytea", rowVersion: true, nullable: true),
                    StartTime = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    StopTime = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    TimeSpanState = table.Column<int>(type: "integer", nullable: false),
                    GroupId = table.Column<Guid>(type: "uuid", nullable: true),
                    DoorId = table.Column<int>(type: "integer", nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true)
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
                    IntercomId = table.Column<int>(type: "integer", nullable: false),
                    DoorId = table.Column<int>(type: "integer", nullable: false),
                    DTMFCode = table.Column<string>(type: "text", nullable: true),
                    UnlockDelay = table.Column<int>(type: "integer", nullable: false)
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    CreatedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    SentOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    CompletedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    State = table.Column<int>(type: "integer", nullable: false),
                    Contents = table.Column<string>(type: "text", nullable: true),
                    ScheduleMap = table.Column<string>(type: "text", nullable: true),
                    CredentialCount = table.Column<int>(type: "integer", nullable: false),
                    AddCount = table.Column<int>(type: "integer", nullable: false),
                    UpdateCount = table.Column<int>(type: "integer", nullable: false),
                    DeleteCount = table.Column<int>(type: "integer", nullable: false),
                    LockId = table.Column<int>(type: "integer", nullable: false)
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    StartTime = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    EndTime = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    DayOfWeek = table.Column<int>(type: "integer", nullable: false),
                    Priority = table.Column<int>(type: "integer", nullable: false),
                    NotificationTypes = table.Column<string>(type: "text", nullable: false),
                    Message = table.Column<string>(type: "text", nullable: true),
                    ExpiryTime = table.Column<int>(type: "integer", nullable: true),
                    EmailRecipients = table.Column<bool>(type: "boolean", nullable: false),
                    NotificationValues = table.Column<string>(type: "text", nullable: true),
                    AlertPriority = table.Column<int>(type: "integer", nullable: false),
                    RequiresMessage = table.Column<bool>(type: "boolean", nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    CustomerId = table.Column<int>(type: "integer", nullable: false),
                    PartitionId = table.Column<int>(type: "integer", nullable: false),
                    PanelId = table.Column<int>(type: "integer", nullable: true),
                    DoorId = table.Column<int>(type: "integer", nullable: true),
                    ReaderId = table.Column<int>(type: "integer", nullable: true),
                    ElevatorId = table.Column<int>(type: "integer", nullable: true),
                    AreaId = table.Column<int>(type: "integer", nullable: true),
                    InputId = table.Column<int>(type: "integer", nullable: true),
                    OutputId = table.Column<int>(type: "integer", nullable: true),
                    UserId = table.Column<int>(type: "integer", nullable: true),
                    ActionPlanId = table.Column<int>(type: "integer", nullable: true)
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
                    ElevatorId = table.Column<int>(type: "integer", nullable: false)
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Name = table.Column<string>(type: "character varying(60)", maxLength: 60, nullable: false),
                    Description = table.Column<string>(type: "character varying(255)", maxLength: 255, nullable: true),
                    FloorNumber = table.Column<int>(type: "integer", nullable: false),
                    Disabled = table.Column<bool>(type: "boolean", nullable: false),
                    RelayIndex = table.Column<int>(type: "integer", nullable: false),
                    ExpanderIndex = table.Column<int>(type: "integer", nullable: false),
                    HolidayTimeZoneGroupId = table.Column<int>(type: "integer", nullable: false),
                    FloorTimeZoneId = table.Column<int>(type: "integer", nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    TimeStamp = table.Column<byte[]>(type: "bytea", rowVersion: true, nullable: true),
                    ParentlId = table.Column<int>(type: "integer", nullable: false),
                    CustomerId = table.Column<int>(type: "integer", nullable: false)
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
                    IntercomId = table.Column<int>(type: "integer", nullable: false),
                    ElevatorId = table.Column<int>(type: "integer", nullable: false),
                    DTMFCode = table.Column<string>(type: "text", nullable: true),
                    UnlockDelay = table.Column<int>(type: "integer", nullable: false)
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
                    ExpiresOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    Specifications = table.Column<string>(type: "character varying(4)", maxLength: 4, nullable: false),
                    AlertRuleId = table.Column<int>(type: "integer", nullable: false)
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    AlertRuleId = table.Column<int>(type: "integer", nullable: false),
                    AdministratorId = table.Column<int>(type: "integer", nullable: true),
                    RuleGroupId = table.Column<int>(type: "integer", nullable: true),
                    Permission = table.Column<string>(type: "character varying(50)", maxLength: 50, nullable: true)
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
                    UserTimeZoneId = table.Column<int>(type: "integer", nullable: false),
                    AccessPrivilegeGroupId = table.Column<int>(type: "integer", nullable: false),
                    FloorId = table.Column<int>(type: "integer", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_APGFloorAssignments", x => new { x.UserTimeZoneId, x.AccessPrivilegeGroupId, x.FloorId });
                    table.ForeignKey(
                        name: "FK_APGFloorAssignments_AccessPrivilegeGroups_AccessPrivilegeGr~",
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
                    FloorId = table.Column<int>(type: "integer", nullable: false)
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    PartitionId = table.Column<int>(type: "integer", nullable: false),
                    Name = table.Column<string>(type: "character varying(60)", maxLength: 60, nullable: false),
                    Description = table.Column<string>(type: "character varying(255)", maxLength: 255, nullable: true),
                    TimeStamp = table.Column<byte[]>(type: "bytea", rowVersion: true, nullable: true),
                    StartTime = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    StopTime = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    TimeSpanState = table.Column<int>(type: "integer", nullable: false),
                    GroupId = table.Column<Guid>(type: "uuid", nullable: true),
                    DeletedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    FloorId = table.Column<int>(type: "integer", nullable: false)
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
                    AdministratorId = table.Column<int>(type: "integer", nullable: false),
                    AlertNotificationId = table.Column<long>(type: "bigint", nullable: false),
                    AcknowledgedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    Message = table.Column<string>(type: "character varying(255)", maxLength: 255, nullable: false)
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
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    AlertNotificationId = table.Column<long>(type: "bigint", nullable: false),
                    AdministratorId = table.Column<int>(type: "integer", nullable: true),
                    RuleGroupId = table.Column<int>(type: "integer", nullable: true),
                    AdministratorPermission = table.Column<string>(type: "character varying(50)", maxLength: 50, nullable: true),
                    Priority = table.Column<int>(type: "integer", nullable: false)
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Name = table.Column<string>(type: "text", nullable: true),
                    Token = table.Column<string>(type: "text", nullable: true),
                    CreatedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    LastUpdated = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    SupportedModules = table.Column<string>(type: "text", nullable: true),
                    CameraId = table.Column<int>(type: "integer", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CameraAnalytics", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "CameraCellMotionDetector",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Sensitivity = table.Column<int>(type: "integer", nullable: false),
                    Info_Columns = table.Column<int>(type: "integer", nullable: true),
                    Info_Rows = table.Column<int>(type: "integer", nullable: true),
                    Info_XScale = table.Column<float>(type: "real", nullable: true),
                    Info_YScale = table.Column<float>(type: "real", nullable: true),
                    Info_XTranslate = table.Column<int>(type: "integer", nullable: true),
                    Info_YTranslate = table.Column<int>(type: "integer", nullable: true),
                    AnalyticsId = table.Column<int>(type: "integer", nullable: false)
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    IsPrimary = table.Column<bool>(type: "boolean", nullable: false),
                    CameraId = table.Column<int>(type: "integer", nullable: false),
                    DoorId = table.Column<int>(type: "integer", nullable: true),
                    MonitoredDoorId = table.Column<int>(type: "integer", nullable: true),
                    ElevatorId = table.Column<int>(type: "integer", nullable: true),
                    CameraPreset = table.Column<string>(type: "text", nullable: true)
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Name = table.Column<string>(type: "text", nullable: true),
                    Token = table.Column<string>(type: "text", nullable: true),
                    AudioEncoderConfigOptions = table.Column<string>(type: "text", nullable: true),
                    Codec = table.Column<string>(type: "text", nullable: true),
                    Bitrate = table.Column<int>(type: "integer", nullable: false),
                    SampleRate = table.Column<int>(type: "integer", nullable: false),
                    CreatedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    LastUpdated = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    CameraId = table.Column<int>(type: "integer", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CameraAudioEncoderConfiguration", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "CameraCellMotionDetectorRule",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Name = table.Column<string>(type: "text", nullable: true),
                    CameraProfileId = table.Column<int>(type: "integer", nullable: true),
                    AnalyticsId = table.Column<int>(type: "integer", nullable: true),
                    Discriminator = table.Column<string>(type: "character varying(34)", maxLength: 34, nullable: false),
                    MinCount = table.Column<int>(type: "integer", nullable: true),
                    AlarmOnDelay = table.Column<int>(type: "integer", nullable: true),
                    AlarmOffDelay = table.Column<int>(type: "integer", nullable: true),
                    ActiveCells = table.Column<string>(type: "text", nullable: true),
                    CameraCellMotionDetectorId = table.Column<int>(type: "integer", nullable: true),
                    Color = table.Column<string>(type: "text", nullable: true),
                    Regions = table.Column<string>(type: "text", nullable: true),
                    VectorThreshold = table.Column<int>(type: "integer", nullable: true),
                    VectorDetections = table.Column<int>(type: "integer", nullable: true),
                    OnDetections = table.Column<int>(type: "integer", nullable: true),
                    OffDetections = table.Column<int>(type: "integer", nullable: true),
                    TotalFrames = table.Column<int>(type: "integer", nullable: true),
                    MinDetectionLength = table.Column<int>(type: "integer", nullable: true)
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
                        name: "FK_CameraCellMotionDetectorRule_CameraCellMotionDetector_Camer~",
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
                    CameraId = table.Column<int>(type: "integer", nullable: false),
                    HasSnapshot = table.Column<bool>(type: "boolean", nullable: false)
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    SourceId = table.Column<string>(type: "text", nullable: true),
                    Name = table.Column<string>(type: "text", nullable: true),
                    CameraId = table.Column<int>(type: "integer", nullable: false),
                    CameraProfileId = table.Column<int>(type: "integer", nullable: true),
                    CreatedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    LastUpdated = table.Column<DateTime>(type: "timestamp without time zone", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CameraPreset", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "CameraProfile",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Name = table.Column<string>(type: "character varying(255)", maxLength: 255, nullable: false),
                    Enable = table.Column<bool>(type: "boolean", nullable: false),
                    Token = table.Column<string>(type: "text", nullable: true),
                    CreatedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    LastUpdated = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    BufferRecordings = table.Column<bool>(type: "boolean", nullable: false),
                    PreBufferDuration = table.Column<int>(type: "integer", nullable: false),
                    PreMotionDuration = table.Column<int>(type: "integer", nullable: false),
                    PostMotionDuration = table.Column<int>(type: "integer", nullable: false),
                    TransportProtocol = table.Column<string>(type: "text", nullable: true),
                    VideoSourceToken = table.Column<string>(type: "text", nullable: true),
                    VideoSourceConfigurationToken = table.Column<string>(type: "text", nullable: true),
                    PTZToken = table.Column<string>(type: "text", nullable: true),
                    AnalyticsToken = table.Column<string>(type: "text", nullable: true),
                    VideoEncoderConfigurationToken = table.Column<string>(type: "text", nullable: true),
                    AudioSourceToken = table.Column<string>(type: "text", nullable: true),
                    AudioEncoderConfigurationToken = table.Column<string>(type: "text", nullable: true),
                    VideoSourceConfigurationId = table.Column<int>(type: "integer", nullable: true),
                    VideoEncoderConfigurationId = table.Column<int>(type: "integer", nullable: true),
                    AudioEncoderConfigurationId = table.Column<int>(type: "integer", nullable: true),
                    AnalyticsId = table.Column<int>(type: "integer", nullable: true),
                    CameraId = table.Column<int>(type: "integer", nullable: false),
                    ScheduleId = table.Column<int>(type: "integer", nullable: true),
                    MotionEngine = table.Column<int>(type: "integer", nullable: false),
                    CameraVideoSourceId = table.Column<int>(type: "integer", nullable: true)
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
                        name: "FK_CameraProfile_CameraAudioEncoderConfiguration_AudioEncoderC~",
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
                    CameraProfileId = table.Column<int>(type: "integer", nullable: false)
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Name = table.Column<string>(type: "character varying(255)", maxLength: 255, nullable: false),
                    Description = table.Column<string>(type: "character varying(255)", maxLength: 255, nullable: true),
                    Manufacturer = table.Column<string>(type: "text", nullable: true),
                    Model = table.Column<string>(type: "text", nullable: true),
                    SerialNumber = table.Column<string>(type: "text", nullable: true),
                    FirmwareVersion = table.Column<string>(type: "text", nullable: true),
                    Enable = table.Column<bool>(type: "boolean", nullable: false),
                    CreatedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    LastUpdated = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    Abilities = table.Column<int>(type: "integer", nullable: false),
                    DeletedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    PartitionId = table.Column<int>(type: "integer", nullable: false),
                    CameraIntegratorId = table.Column<int>(type: "integer", nullable: false),
                    Discriminator = table.Column<string>(type: "character varying(21)", maxLength: 21, nullable: false),
                    IpAddress = table.Column<string>(type: "text", nullable: true),
                    Username = table.Column<string>(type: "text", nullable: true),
                    Password = table.Column<string>(type: "text", nullable: true),
                    Capabilities = table.Column<string>(type: "text", nullable: true),
                    SupportPTZ = table.Column<bool>(type: "boolean", nullable: true),
                    HardDelete = table.Column<bool>(type: "boolean", nullable: true),
                    ParentCameraId = table.Column<int>(type: "integer", nullable: true),
                    PrimaryProfileId = table.Column<int>(type: "integer", nullable: true),
                    SecondaryProfileId = table.Column<int>(type: "integer", nullable: true),
                    SourceId = table.Column<string>(type: "text", nullable: true),
                    SourceAddr = table.Column<string>(type: "text", nullable: true),
                    Data = table.Column<string>(type: "text", nullable: true),
                    ServerName = table.Column<string>(type: "text", nullable: true),
                    LastSyncId = table.Column<string>(type: "text", nullable: true),
                    SyncFailed = table.Column<bool>(type: "boolean", nullable: true),
                    LastSynced = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    CameraState = table.Column<int>(type: "integer", nullable: true)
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Size = table.Column<int>(type: "integer", nullable: false),
                    Time = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    ExpiresOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    NotificationId = table.Column<Guid>(type: "uuid", nullable: true),
                    CameraId = table.Column<int>(type: "integer", nullable: true),
                    CameraProfileId = table.Column<int>(type: "integer", nullable: true),
                    IntercomId = table.Column<int>(type: "integer", nullable: true)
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Name = table.Column<string>(type: "text", nullable: true),
                    Token = table.Column<string>(type: "text", nullable: true),
                    VideoEncoderOptions = table.Column<string>(type: "text", nullable: true),
                    CreatedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    LastUpdated = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    CameraId = table.Column<int>(type: "integer", nullable: false),
                    Codec = table.Column<string>(type: "text", nullable: true),
                    Profile = table.Column<string>(type: "text", nullable: true),
                    ResolutionWidth = table.Column<int>(type: "integer", nullable: false),
                    ResolutionHeight = table.Column<int>(type: "integer", nullable: false),
                    Quality = table.Column<float>(type: "real", nullable: false),
                    GuaranteedFrameRate = table.Column<bool>(type: "boolean", nullable: false),
                    ConstantBitRate = table.Column<bool>(type: "boolean", nullable: false),
                    FrameRateLimit = table.Column<int>(type: "integer", nullable: false),
                    GovLength = table.Column<int>(type: "integer", nullable: false),
                    BitrateLimit = table.Column<int>(type: "integer", nullable: false)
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Name = table.Column<string>(type: "text", nullable: true),
                    Token = table.Column<string>(type: "text", nullable: true),
                    Framerate = table.Column<float>(type: "real", nullable: false),
                    ResolutionWidth = table.Column<int>(type: "integer", nullable: false),
                    ResolutionHeight = table.Column<int>(type: "integer", nullable: false),
                    VideoSourceOptions = table.Column<string>(type: "text", nullable: true),
                    CreatedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    LastUpdated = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    CameraId = table.Column<int>(type: "integer", nullable: false),
                    Exposure_Mode = table.Column<string>(type: "text", nullable: true),
                    Exposure_Priority = table.Column<string>(type: "text", nullable: true),
                    Exposure_MinExposureTime = table.Column<float>(type: "real", nullable: true),
                    Exposure_MaxExposureTime = table.Column<float>(type: "real", nullable: true),
                    Exposure_MinGain = table.Column<float>(type: "real", nullable: true),
                    Exposure_MaxGain = table.Column<float>(type: "real", nullable: true),
                    Exposure_MinIris = table.Column<float>(type: "real", nullable: true),
                    Exposure_MaxIris = table.Column<float>(type: "real", nullable: true),
                    Exposure_ExposureTime = table.Column<float>(type: "real", nullable: true),
                    Exposure_Gain = table.Column<float>(type: "real", nullable: true),
                    Exposure_Iris = table.Column<float>(type: "real", nullable: true),
                    Focus_AutoFocusMode = table.Column<string>(type: "text", nullable: true),
                    Focus_DefaultSpeed = table.Column<float>(type: "real", nullable: true),
                    Focus_NearLimit = table.Column<float>(type: "real", nullable: true),
                    Focus_FarLimit = table.Column<float>(type: "real", nullable: true),
                    Brightness = table.Column<float>(type: "real", nullable: false),
                    Sharpness = table.Column<float>(type: "real", nullable: false),
                    Contrast = table.Column<float>(type: "real", nullable: false),
                    ColorSaturation = table.Column<float>(type: "real", nullable: false),
                    BacklightCompensationMode = table.Column<bool>(type: "boolean", nullable: false),
                    BacklightCompensationLevel = table.Column<float>(type: "real", nullable: false),
                    IrCutFilter = table.Column<string>(type: "text", nullable: true),
                    WideDynamicRangeMode = table.Column<bool>(type: "boolean", nullable: false),
                    WideDynamicRangeLevel = table.Column<float>(type: "real", nullable: false),
                    WhiteBalanceMode = table.Column<string>(type: "text", nullable: true),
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    X = table.Column<int>(type: "integer", nullable: false),
                    Y = table.Column<int>(type: "integer", nullable: false),
                    Z = table.Column<int>(type: "integer", nullable: false),
                    Type = table.Column<int>(type: "integer", nullable: false),
                    Data = table.Column<string>(type: "text", nullable: true),
                    MapId = table.Column<int>(type: "integer", nullable: false),
                    DoorId = table.Column<int>(type: "integer", nullable: true),
                    FloorId = table.Column<int>(type: "integer", nullable: true),
                    CameraId = table.Column<int>(type: "integer", nullable: true),
                    InputId = table.Column<int>(type: "integer", nullable: true),
                    OutputId = table.Column<int>(type: "integer", nullable: true),
                    AreaId = table.Column<int>(type: "integer", nullable: true),
                    IntercomId = table.Column<int>(type: "integer", nullable: true)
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Type = table.Column<int>(type: "integer", nullable: false),
                    Label = table.Column<string>(type: "text", nullable: true),
                    Left = table.Column<double>(type: "double precision", nullable: false),
                    Top = table.Column<double>(type: "double precision", nullable: false),
                    Width = table.Column<double>(type: "double precision", nullable: false),
                    Height = table.Column<double>(type: "double precision", nullable: false),
                    Confidence = table.Column<double>(type: "double precision", nullable: false),
                    SnapshotId = table.Column<int>(type: "integer", nullable: true)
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
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Name = table.Column<string>(type: "text", nullable: true),
                    Token = table.Column<string>(type: "text", nullable: true),
                    SourceToken = table.Column<string>(type: "text", nullable: true),
                    CreatedOn = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    LastUpdated = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    X = table.Column<int>(type: "integer", nullable: false),
                    Y = table.Column<int>(type: "integer", nullable: false),
                    Width = table.Column<int>(type: "integer", nullable: false),
                    Height = table.Column<int>(type: "integer", nullable: false),
                    RotateMode = table.Column<int>(type: "integer", nullable: false),
                    RotateDegrees = table.Column<int>(type: "integer", nullable: false),
                    VideoSourceConfigOptions = table.Column<string>(type: "text", nullable: true),
                    VideoSourceId = table.Column<int>(type: "integer", nullable: false),
                    CameraId = table.Column<int>(type: "integer", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CameraVideoSourceConfiguration", x => x.Id);
                    table.ForeignKey(
                        name: "FK_CameraVideoSourceConfiguration_CameraVideoSource_VideoSourc~",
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
                unique: true);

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
                unique: true);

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
                unique: true);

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
                unique: true);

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
                unique: true);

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
                name: "FK_CameraProfile_CameraVideoEncoderConfiguration_VideoEncoderC~",
                table: "CameraProfile",
                column: "VideoEncoderConfigurationId",
                principalTable: "CameraVideoEncoderConfiguration",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            migrationBuilder.AddForeignKey(
                name: "FK_CameraProfile_CameraVideoSourceConfiguration_VideoSourceCon~",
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
SELECT a.""Id"", 11, a.""Name"", NULL, CAST(a.""Type"" AS text), s.""PartitionId"", pa.""Name"", a.""SiteId"", s.""Name"", a.""IntegrationId""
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
    }
}
