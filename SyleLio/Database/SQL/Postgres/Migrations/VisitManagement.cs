/*
 * Adds a grace-day integer to HelpDepartmentAttendances and builds two visit tables, using EF
 * Core's Up method to move the PostgreSQL database forward and Down to move it back. The Migration
 * attribute's identifier sets this step's place in the migration sequence, and the DbContext
 * attribute binds it to MainDatabaseContext. Up runs in a fixed order: the new column, then
 * GeneralVisitAttendances, then GeneralVisitAttendees (whose rows point at both an attendance and
 * a facility), and last an index on each of the three foreign key columns. Down undoes the same
 * steps in reverse, so no table is dropped while another still references it. Both methods only
 * queue operations on the MigrationBuilder, which EF Core then turns into SQL and runs.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.Postgres.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20241008134546_VisitManagement")]
    public partial class VisitManagement : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is NOT NULL, so PostgreSQL needs a value for rows that already exist.
            // defaultValue 0 supplies that value, so the ALTER succeeds on a populated table and
            // every existing help-department attendance starts with a grace-day count of 0. The
            // default stays on the column afterwards, so an insert that leaves GraceDays out also
            // gets 0. The type is given as integer to match the int CLR type.
            migrationBuilder.AddColumn<int>(
                name: "GraceDays",
                table: "HelpDepartmentAttendances",
                type: "integer",
                nullable: false,
                defaultValue: 0);

            // This table is created before GeneralVisitAttendees because that table's foreign key
            // names this one as its principal, and a referenced table must exist when the
            // constraint is added. Every column is NOT NULL and none gets a default, so each
            // insert must supply every text, integer and flag value. The names on the left are
            // only the builder's handles. Where a database name contains '+', which a C#
            // identifier cannot, the column gets an explicit name argument and the handle uses '_'
            // in its place. Id uses identity by default: PostgreSQL generates the key when an
            // insert omits it but still accepts an explicit value.
            migrationBuilder.CreateTable(
                name: "GeneralVisitAttendances",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    FacilityEntity_Id = table.Column<int>(name: "FacilityEntity+Id", type: "integer", nullable: false),
                    OrganizationCategory = table.Column<int>(type: "integer", nullable: false),
                    CreatedUTCTimestamp = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    OrganizationId = table.Column<int>(type: "integer", nullable: false),
                    Department = table.Column<int>(type: "integer", nullable: false),
                    Email = table.Column<string>(type: "text", nullable: false),
                    ExaminedBy = table.Column<int>(type: "integer", nullable: false),
                    ExaminedByType = table.Column<int>(type: "integer", nullable: false),
                    ContractoryEmail = table.Column<string>(type: "text", nullable: false),
                    ContractualId = table.Column<int>(type: "integer", nullable: false),
                    ContractorId = table.Column<int>(type: "integer", nullable: false),
                    ContractorAssociationId = table.Column<int>(type: "integer", nullable: false),
                    Disease = table.Column<int>(type: "integer", nullable: false),
                    DiseaseCategory = table.Column<int>(type: "integer", nullable: false),
                    Prescription = table.Column<string>(type: "text", nullable: false),
                    Remark = table.Column<string>(type: "text", nullable: false),
                    ChangePointsCount = table.Column<int>(type: "integer", nullable: false),
                    InternalEmergency = table.Column<bool>(type: "boolean", nullable: false),
                    VisitSMS = table.Column<bool>(type: "boolean", nullable: false),
                    SentSMS = table.Column<bool>(type: "boolean", nullable: false),
                    GraceDaysCount = table.Column<int>(type: "integer", nullable: false),
                    Watcher = table.Column<string>(type: "text", nullable: false),
                    Any = table.Column<string>(type: "text", nullable: false),
                    AttendeeType = table.Column<bool>(type: "boolean", nullable: false),
                    Asset = table.Column<bool>(type: "boolean", nullable: false)
                },
                constraints: table =>
                {
                    // The primary key on Id gives each attendance a unique, indexed identifier. It
                    // is also the principalColumn that the attendee table's foreign key points at,
                    // so it must exist before GeneralVisitAttendees is created, and creating it
                    // inside this CreateTable call guarantees that.
                    table.PrimaryKey("PK_GeneralVisitAttendances", x => x.Id);
                    // Ties each attendance to a row in Facilities. That table must already exist
                    // when this runs, because it is only referenced here, never created. With
                    // Cascade, deleting a facility deletes its attendances, and through the
                    // attendee table's own cascade it deletes their attendees too. The lambda
                    // names the column by its handle, FacilityEntity_Id, while the index created
                    // further down uses the database name FacilityEntity+Id, which is the same
                    // column.
                    table.ForeignKey(
                        name: "FK_GeneralVisitAttendances_Facilities_FacilityEntity+Id",
                        column: x => x.FacilityEntity_Id,
                        principalTable: "Facilities",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Each attendee row belongs to one GeneralVisitAttendance and also carries its own
            // facility reference. The prefix before the '+' (Characteristic, Checker,
            // EmployeeProfile, VIP, ProfilePhoto, EmployeeCheckerProfile, Categorise) groups the
            // columns, and every group is flattened into plain columns of this one table rather
            // than stored in a separate table. All columns are NOT NULL except SecurityChecker,
            // whose nullable boolean can hold true, false or no value. So the three bytea image
            // columns need a byte array on every insert, and every timestamp with time zone column
            // needs an instant, which PostgreSQL stores normalised to UTC.
            migrationBuilder.CreateTable(
                name: "GeneralVisitAttendees",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    GeneralVisitAttendanceEntity_Id = table.Column<int>(name: "GeneralVisitAttendanceEntity+Id", type: "integer", nullable: false),
                    FacilityEntity_Id = table.Column<int>(name: "FacilityEntity+Id", type: "integer", nullable: false),
                    AccessedEmployee = table.Column<int>(type: "integer", nullable: false),
                    Fired = table.Column<bool>(type: "boolean", nullable: false),
                    AccessedContractor = table.Column<int>(type: "integer", nullable: false),
                    AccessedCategory = table.Column<int>(type: "integer", nullable: false),
                    NationalCode = table.Column<string>(type: "text", nullable: false),
                    Name = table.Column<string>(type: "text", nullable: false),
                    Family = table.Column<string>(type: "text", nullable: false),
                    Gender = table.Column<int>(type: "integer", nullable: false),
                    HealthCardImage = table.Column<byte[]>(type: "bytea", nullable: false),
                    ProfileImage = table.Column<byte[]>(type: "bytea", nullable: false),
                    Trash = table.Column<bool>(type: "boolean", nullable: false),
                    Characteristic_IsPhysicalIllness = table.Column<bool>(name: "Characteristic+IsPhysicalIllness", type: "boolean", nullable: false),
                    Characteristic_IsDoctor = table.Column<bool>(name: "Characteristic+IsDoctor", type: "boolean", nullable: false),
                    Characteristic_IsPsychologic = table.Column<bool>(name: "Characteristic+IsPsychologic", type: "boolean", nullable: false),
                    Characteristic_PhysicalIllnessCount = table.Column<int>(name: "Characteristic+PhysicalIllnessCount", type: "integer", nullable: false),
                    Characteristic_PsychologicIllnessCount = table.Column<int>(name: "Characteristic+PsychologicIllnessCount", type: "integer", nullable: false),
                    Characteristic_CategoryAcceptorConfirmationPending = table.Column<bool>(name: "Characteristic+CategoryAcceptorConfirmationPending", type: "boolean", nullable: false),
                    Characteristic_JobHistoryErrorSubmitted = table.Column<int>(name: "Characteristic+JobHistoryErrorSubmitted", type: "integer", nullable: false),
                    Characteristic_JobHistoryErrorUnSubmitted = table.Column<int>(name: "Characteristic+JobHistoryErrorUnSubmitted", type: "integer", nullable: false),
                    Characteristic_IsUpdateRequired = table.Column<bool>(name: "Characteristic+IsUpdateRequired", type: "boolean", nullable: false),
                    Checker_NationalCode = table.Column<bool>(name: "Checker+NationalCode", type: "boolean", nullable: false),
                    Checker_Family = table.Column<bool>(name: "Checker+Family", type: "boolean", nullable: false),
                    Checker_Gender = table.Column<bool>(name: "Checker+Gender", type: "boolean", nullable: false),
                    Checker_Name = table.Column<bool>(name: "Checker+Name", type: "boolean", nullable: false),
                    Checker_LastJobHistoryCheckDate = table.Column<DateTime>(name: "Checker+LastJobHistoryCheckDate", type: "timestamp with time zone", nullable: false),
                    Checker_LastFatherNameCheckDate = table.Column<DateTime>(name: "Checker+LastFatherNameCheckDate", type: "timestamp with time zone", nullable: false),
                    Checker_LastShenasnamehCheckDate = table.Column<DateTime>(name: "Checker+LastShenasnamehCheckDate", type: "timestamp with time zone", nullable: false),
                    Checker_LastBirthdayCheckDate = table.Column<DateTime>(name: "Checker+LastBirthdayCheckDate", type: "timestamp with time zone", nullable: false),
                    Checker_LastCityCheckDate = table.Column<DateTime>(name: "Checker+LastCityCheckDate", type: "timestamp with time zone", nullable: false),
                    Checker_LastContractInsureCheckDate = table.Column<DateTime>(name: "Checker+LastContractInsureCheckDate", type: "timestamp with time zone", nullable: false),
                    Checker_LastDeathDateDocumentCheckDate = table.Column<DateTime>(name: "Checker+LastDeathDateDocumentCheckDate", type: "timestamp with time zone", nullable: false),
                    Checker_LastMaritalStatusDocumentCheckDate = table.Column<DateTime>(name: "Checker+LastMaritalStatusDocumentCheckDate", type: "timestamp with time zone", nullable: false),
                    Checker_LastPhoneNoCheckDate = table.Column<DateTime>(name: "Checker+LastPhoneNoCheckDate", type: "timestamp with time zone", nullable: false),
                    Checker_LastCheckCardCheckDate = table.Column<DateTime>(name: "Checker+LastCheckCardCheckDate", type: "timestamp with time zone", nullable: false),
                    Checker_LastNationalSmartCardImageCheckDate = table.Column<DateTime>(name: "Checker+LastNationalSmartCardImageCheckDate", type: "timestamp with time zone", nullable: false),
                    Checker_LastProfileCheckDate = table.Column<DateTime>(name: "Checker+LastProfileCheckDate", type: "timestamp with time zone", nullable: false),
                    Checker_LastProfileConditionDetermineDate = table.Column<DateTime>(name: "Checker+LastProfileConditionDetermineDate", type: "timestamp with time zone", nullable: false),
                    Checker_LastProfileConditionTypeConfirmDate = table.Column<DateTime>(name: "Checker+LastProfileConditionTypeConfirmDate", type: "timestamp with time zone", nullable: false),
                    Checker_CheckDate = table.Column<DateTime>(name: "Checker+CheckDate", type: "timestamp with time zone", nullable: false),
                    Checker_IsAnyMissingItem = table.Column<bool>(name: "Checker+IsAnyMissingItem", type: "boolean", nullable: false),
                    Checker_ViolationCount = table.Column<int>(name: "Checker+ViolationCount", type: "integer", nullable: false),
                    Checker_MissingItemCount = table.Column<int>(name: "Checker+MissingItemCount", type: "integer", nullable: false),
                    Checker_DocumentedField = table.Column<int>(name: "Checker+DocumentedField", type: "integer", nullable: false),
                    Checker_Status = table.Column<int>(name: "Checker+Status", type: "integer", nullable: false),
                    Checker_CheckStatus = table.Column<bool>(name: "Checker+CheckStatus", type: "boolean", nullable: false),
                    Checker_CheckDuration = table.Column<int>(name: "Checker+CheckDuration", type: "integer", nullable: false),
                    Checker_FatherName = table.Column<string>(name: "Checker+FatherName", type: "text", nullable: false),
                    Checker_Serial = table.Column<string>(name: "Checker+Serial", type: "text", nullable: false),
                    Checker_BirthDate = table.Column<DateTime>(name: "Checker+BirthDate", type: "timestamp with time zone", nullable: false),
                    Checker_BirthLocation = table.Column<string>(name: "Checker+BirthLocation", type: "text", nullable: false),
                    Checker_Gender1 = table.Column<bool>(name: "Checker+Gender1", type: "boolean", nullable: false),
                    Checker_InsurerContractStatus = table.Column<bool>(name: "Checker+InsurerContractStatus", type: "boolean", nullable: false),
                    Checker_DateOfDeath = table.Column<DateTime>(name: "Checker+DateOfDeath", type: "timestamp with time zone", nullable: false),
                    Checker_Province = table.Column<string>(name: "Checker+Province", type: "text", nullable: false),
                    Checker_City = table.Column<string>(name: "Checker+City", type: "text", nullable: false),
                    Checker_MaritalStatus = table.Column<bool>(name: "Checker+MaritalStatus", type: "boolean", nullable: false),
                    Checker_PhoneNo = table.Column<string>(name: "Checker+PhoneNo", type: "text", nullable: false),
                    Checker_AccessType = table.Column<int>(name: "Checker+AccessType", type: "integer", nullable: false),
                    Checker_SmartCardPunchReport = table.Column<int>(name: "Checker+SmartCardPunchReport", type: "integer", nullable: false),
                    Checker_IsConfirmed = table.Column<bool>(name: "Checker+IsConfirmed", type: "boolean", nullable: false),
                    Checker_CheckCardSmallImage = table.Column<int>(name: "Checker+CheckCardSmallImage", type: "integer", nullable: false),
                    Checker_ProfileImage = table.Column<int>(name: "Checker+ProfileImage", type: "integer", nullable: false),
                    Checker_ProfileConditionDetermineDate = table.Column<DateTime>(name: "Checker+ProfileConditionDetermineDate", type: "timestamp with time zone", nullable: false),
                    Checker_ProfileConditionTypeConfirmDate = table.Column<DateTime>(name: "Checker+ProfileConditionTypeConfirmDate", type: "timestamp with time zone", nullable: false),
                    Checker_ProfileConditionType = table.Column<int>(name: "Checker+ProfileConditionType", type: "integer", nullable: false),
                    Checker_SimilarityPercentage = table.Column<int>(name: "Checker+SimilarityPercentage", type: "integer", nullable: false),
                    Checker_SimilarDuplicatePercentage = table.Column<int>(name: "Checker+SimilarDuplicatePercentage", type: "integer", nullable: false),
                    Checker_SimilarShenasnameSerialNo = table.Column<string>(name: "Checker+SimilarShenasnameSerialNo", type: "text", nullable: false),
                    Checker_ProfileConditionTypeConfirmDescription = table.Column<string>(name: "Checker+ProfileConditionTypeConfirmDescription", type: "text", nullable: false),
                    Checker_PaySlipList = table.Column<int>(name: "Checker+PaySlipList", type: "integer", nullable: false),
                    Checker_CheckResult = table.Column<int>(name: "Checker+CheckResult", type: "integer", nullable: false),
                    EmployeeProfile_ExaminationTime = table.Column<DateTime>(name: "EmployeeProfile+ExaminationTime", type: "timestamp with time zone", nullable: false),
                    EmployeeProfile_CaptureTime = table.Column<DateTime>(name: "EmployeeProfile+CaptureTime", type: "timestamp with time zone", nullable: false),
                    EmployeeProfile_OfficeName = table.Column<string>(name: "EmployeeProfile+OfficeName", type: "text", nullable: false),
                    EmployeeProfile_MessageType = table.Column<int>(name: "EmployeeProfile+MessageType", type: "integer", nullable: false),
                    EmployeeProfile_ChannelName = table.Column<string>(name: "EmployeeProfile+ChannelName", type: "text", nullable: false),
                    EmployeeProfile_ConnectionId = table.Column<string>(name: "EmployeeProfile+ConnectionId", type: "text", nullable: false),
                    EmployeeProfile_ClientInfo = table.Column<string>(name: "EmployeeProfile+ClientInfo", type: "text", nullable: false),
                    EmployeeProfile_UnitName = table.Column<string>(name: "EmployeeProfile+UnitName", type: "text", nullable: false),
                    EmployeeProfile_StationName = table.Column<string>(name: "EmployeeProfile+StationName", type: "text", nullable: false),
                    EmployeeProfile_IP = table.Column<string>(name: "EmployeeProfile+IP", type: "text", nullable: false),
                    EmployeeProfile_IsEntering = table.Column<bool>(name: "EmployeeProfile+IsEntering", type: "boolean", nullable: false),
                    EmployeeProfile_StationDeviceType = table.Column<int>(name: "EmployeeProfile+StationDeviceType", type: "integer", nullable: false),
                    EmployeeProfile_OperationTimestamp = table.Column<DateTime>(name: "EmployeeProfile+OperationTimestamp", type: "timestamp with time zone", nullable: false),
                    EmployeeProfile_DayOfWeek = table.Column<int>(name: "EmployeeProfile+DayOfWeek", type: "integer", nullable: false),
                    EmployeeProfile_CheckResult = table.Column<int>(name: "EmployeeProfile+CheckResult", type: "integer", nullable: false),
                    EmployeeProfile_IsLateForWork = table.Column<bool>(name: "EmployeeProfile+IsLateForWork", type: "boolean", nullable: false),
                    EmployeeProfile_IsOversleeping = table.Column<bool>(name: "EmployeeProfile+IsOversleeping", type: "boolean", nullable: false),
                    EmployeeProfile_IsLeaveWorkHours = table.Column<bool>(name: "EmployeeProfile+IsLeaveWorkHours", type: "boolean", nullable: false),
                    EmployeeProfile_IsUnauthorizedWorkHours = table.Column<bool>(name: "EmployeeProfile+IsUnauthorizedWorkHours", type: "boolean", nullable: false),
                    EmployeeProfile_IsAuthorizedLeaveHours = table.Column<bool>(name: "EmployeeProfile+IsAuthorizedLeaveHours", type: "boolean", nullable: false),
                    EmployeeProfile_IsMoreTimeThanAllowedLeave = table.Column<bool>(name: "EmployeeProfile+IsMoreTimeThanAllowedLeave", type: "boolean", nullable: false),
                    VIP_WorkMoodIndex = table.Column<double>(name: "VIP+WorkMoodIndex", type: "double precision", nullable: false),
                    VIP_IsVIP = table.Column<bool>(name: "VIP+IsVIP", type: "boolean", nullable: false),
                    VIP_Image = table.Column<byte[]>(name: "VIP+Image", type: "bytea", nullable: false),
                    VIP_ImageName = table.Column<string>(name: "VIP+ImageName", type: "text", nullable: false),
                    VIP_FromTime = table.Column<double>(name: "VIP+FromTime", type: "double precision", nullable: false),
                    VIP_ToTime = table.Column<double>(name: "VIP+ToTime", type: "double precision", nullable: false),
                    VIP_RequestState = table.Column<int>(name: "VIP+RequestState", type: "integer", nullable: false),
                    ProfilePhoto_ImageNames = table.Column<string>(name: "ProfilePhoto+ImageNames", type: "text", nullable: false),
                    ProfilePhoto_FaceImagesRepository = table.Column<string>(name: "ProfilePhoto+FaceImagesRepository", type: "text", nullable: false),
                    ProfilePhoto_InheritedImageNames = table.Column<string>(name: "ProfilePhoto+InheritedImageNames", type: "text", nullable: false),
                    ProfilePhoto_EnrollmentImageNames = table.Column<string>(name: "ProfilePhoto+EnrollmentImageNames", type: "text", nullable: false),
                    ProfilePhoto_ExceptionHandlingImageNames = table.Column<string>(name: "ProfilePhoto+ExceptionHandlingImageNames", type: "text", nullable: false),
                    EmployeeCheckerProfile_IsShenasnamehImageExist = table.Column<int>(name: "EmployeeCheckerProfile+IsShenasnamehImageExist", type: "integer", nullable: false),
                    EmployeeCheckerProfile_CheckCardSerialImageResult = table.Column<int>(name: "EmployeeCheckerProfile+CheckCardSerialImageResult", type: "integer", nullable: false),
                    EmployeeCheckerProfile_CheckCardSerialCharacterReadingResult = table.Column<int>(name: "EmployeeCheckerProfile+CheckCardSerialCharacterReadingResult", type: "integer", nullable: false),
                    EmployeeCheckerProfile_CheckCardFatherNameImageResult = table.Column<int>(name: "EmployeeCheckerProfile+CheckCardFatherNameImageResult", type: "integer", nullable: false),
                    EmployeeCheckerProfile_CheckCardFatherNameCharacterReadingResult = table.Column<int>(name: "EmployeeCheckerProfile+CheckCardFatherNameCharacterReadingResult", type: "integer", nullable: false),
                    EmployeeCheckerProfile_CheckCardBirthDateImageResult = table.Column<int>(name: "EmployeeCheckerProfile+CheckCardBirthDateImageResult", type: "integer", nullable: false),
                    EmployeeCheckerProfile_CheckCardBirthCityImageResult = table.Column<int>(name: "EmployeeCheckerProfile+CheckCardBirthCityImageResult", type: "integer", nullable: false),
                    EmployeeCheckerProfile_CheckCardGenderImageResult = table.Column<int>(name: "EmployeeCheckerProfile+CheckCardGenderImageResult", type: "integer", nullable: false),
                    EmployeeCheckerProfile_CheckCardGenderCharacterReadingResult = table.Column<int>(name: "EmployeeCheckerProfile+CheckCardGenderCharacterReadingResult", type: "integer", nullable: false),
                    EmployeeCheckerProfile_InsurerContractStatus = table.Column<int>(name: "EmployeeCheckerProfile+InsurerContractStatus", type: "integer", nullable: false),
                    EmployeeCheckerProfile_CheckedAt = table.Column<DateTime>(name: "EmployeeCheckerProfile+CheckedAt", type: "timestamp with time zone", nullable: false),
                    EmployeeCheckerProfile_CheckDurationInMinutes = table.Column<int>(name: "EmployeeCheckerProfile+CheckDurationInMinutes", type: "integer", nullable: false),
                    EmployeeCheckerProfile_ProfilePhotoFrontCameraStatus = table.Column<int>(name: "EmployeeCheckerProfile+ProfilePhotoFrontCameraStatus", type: "integer", nullable: false),
                    EmployeeCheckerProfile_ProfilePhotoBackCameraStatus = table.Column<int>(name: "EmployeeCheckerProfile+ProfilePhotoBackCameraStatus", type: "integer", nullable: false),
                    EmployeeCheckerProfile_CheckCardResult = table.Column<int>(name: "EmployeeCheckerProfile+CheckCardResult", type: "integer", nullable: false),
                    EmployeeCheckerProfile_MaritalStatusDocumentCheckResult = table.Column<int>(name: "EmployeeCheckerProfile+MaritalStatusDocumentCheckResult", type: "integer", nullable: false),
                    EmployeeCheckerProfile_CityHistoryCheckResult = table.Column<int>(name: "EmployeeCheckerProfile+CityHistoryCheckResult", type: "integer", nullable: false),
                    EmployeeCheckerProfile_PhoneNoCheckResult = table.Column<int>(name: "EmployeeCheckerProfile+PhoneNoCheckResult", type: "integer", nullable: false),
                    EmployeeCheckerProfile_InHouseInsuranceCheckResult = table.Column<int>(name: "EmployeeCheckerProfile+InHouseInsuranceCheckResult", type: "integer", nullable: false),
                    EmployeeCheckerProfile_JobHistoryCheckResult = table.Column<int>(name: "EmployeeCheckerProfile+JobHistoryCheckResult", type: "integer", nullable: false),
                    EmployeeCheckerProfile_FatherNameCheckResult = table.Column<int>(name: "EmployeeCheckerProfile+FatherNameCheckResult", type: "integer", nullable: false),
                    EmployeeCheckerProfile_BirthDateCheckResult = table.Column<int>(name: "EmployeeCheckerProfile+BirthDateCheckResult", type: "integer", nullable: false),
                    EmployeeCheckerProfile_DeathDateCheckResult = table.Column<int>(name: "EmployeeCheckerProfile+DeathDateCheckResult", type: "integer", nullable: false),
                    Categorise_Type = table.Column<int>(name: "Categorise+Type", type: "integer", nullable: false),
                    Categorise_Description = table.Column<string>(name: "Categorise+Description", type: "text", nullable: false),
                    Categorise_Confirm = table.Column<bool>(name: "Categorise+Confirm", type: "boolean", nullable: false),
                    SecurityChecker = table.Column<bool>(type: "boolean", nullable: true)
                },
                constraints: table =>
                {
                    // Primary key on Id, generated by identity by default in the same way as the
                    // attendance table. For example, if the identity last produced 41 and an
                    // insert omits Id, the new attendee gets 42. No table in this migration
                    // references this key.
                    table.PrimaryKey("PK_GeneralVisitAttendees", x => x.Id);
                    // Cascade from Facilities. Deleting a facility removes its attendees directly
                    // through this constraint, and also indirectly through the attendance
                    // constraint below, because the facility's attendances cascade as well.
                    // PostgreSQL accepts these two cascade paths reaching the same row. The two
                    // facility columns are constrained separately, so the schema alone does not
                    // require an attendee and its attendance to name the same facility.
                    table.ForeignKey(
                        name: "FK_GeneralVisitAttendees_Facilities_FacilityEntity+Id",
                        column: x => x.FacilityEntity_Id,
                        principalTable: "Facilities",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Links each attendee to its attendance. With Cascade, deleting an attendance
                    // deletes all of its attendees, so no attendee is left pointing at a missing
                    // attendance. This reference is why GeneralVisitAttendances is created before
                    // this table in Up and dropped after it in Down.
                    table.ForeignKey(
                        name: "FK_GeneralVisitAttendees_GeneralVisitAttendances_GeneralVisitAttendanceEntity+Id",
                        column: x => x.GeneralVisitAttendanceEntity_Id,
                        principalTable: "GeneralVisitAttendances",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // PostgreSQL builds an index for a primary key, but not for the referencing side of a
            // foreign key, so these three indexes are added explicitly. With this one, finding a
            // facility's attendances can use the index instead of scanning the table. So can the
            // check a facility delete makes for referencing rows. The column is named in its
            // database form with '+', so raw SQL against it must quote the identifier. The
            // provider adds those quotes itself when it generates these statements.
            migrationBuilder.CreateIndex(
                name: "IX_GeneralVisitAttendances_FacilityEntity+Id",
                table: "GeneralVisitAttendances",
                column: "FacilityEntity+Id");

            // Serves the same purpose for the attendee table's facility column. A facility delete
            // cascades into this table directly, and that cascade finds the rows to remove through
            // this index rather than by reading every attendee.
            migrationBuilder.CreateIndex(
                name: "IX_GeneralVisitAttendees_FacilityEntity+Id",
                table: "GeneralVisitAttendees",
                column: "FacilityEntity+Id");

            // Indexes the attendee-to-attendance link. It serves loading the attendees of one
            // attendance, and it serves the cascade when an attendance is deleted. For example,
            // deleting attendance 7 finds the attendee rows holding 7 in this column through the
            // index rather than a full scan.
            migrationBuilder.CreateIndex(
                name: "IX_GeneralVisitAttendees_GeneralVisitAttendanceEntity+Id",
                table: "GeneralVisitAttendees",
                column: "GeneralVisitAttendanceEntity+Id");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Down reverses Up in the opposite order. The attendee table goes first because its
            // foreign key depends on GeneralVisitAttendances, and PostgreSQL refuses a plain DROP
            // TABLE on a table that another table's constraint still references. Dropping a table
            // also drops its indexes, constraints and rows, so no DropIndex or DropForeignKey
            // calls are needed. All attendee data is lost.
            migrationBuilder.DropTable(
                name: "GeneralVisitAttendees");

            // Runs after the attendee table is gone, so no constraint references this table any
            // more. Its facility foreign key and index go with it, and Facilities itself keeps all
            // of its rows. Every stored attendance is discarded.
            migrationBuilder.DropTable(
                name: "GeneralVisitAttendances");

            // Removes the column that Up added first, discarding every stored grace-day count.
            // Running Up again recreates the column with 0 in all rows, so the earlier values are
            // not restored. The column is independent of the two visit tables, so no constraint
            // requires it to come last here.
            migrationBuilder.DropColumn(
                name: "GraceDays",
                table: "HelpDepartmentAttendances");
        }
    }
}
