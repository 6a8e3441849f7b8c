/*
 * Moves an existing PostgreSQL schema and its stored configuration codes onto a new panel
 * numbering in one forward step run by Entity Framework Core. It first adds door columns, then
 * remaps input usages and input action codes, records door-linked inputs on their doors, and
 * remaps relay usages, reader special action codes and PRS action types. It then folds the two
 * external buzzer flags into relay usages before dropping them, and adds the remaining reader,
 * user action and input columns. Almost every remap is an equality-matched UPDATE, so the
 * statements are ordered so that a row already moved to a new code is never matched again by a
 * later statement looking for that code. Reordering or splitting any group can therefore change
 * the final value a row ends with.
 */
using ProtectorNet.Db;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ProtectorNet.Database.SQL.Postgres.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20231117190830_Add_Firmware_Features")]
    public partial class Add_Firmware_Features : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable with no default, so every existing door starts at NULL. The column must
            // exist before the UPDATE further down fills it from linked inputs, and doors with no
            // such input keep NULL.
            migrationBuilder.AddColumn<int>(
                name: "DoNotUnlockInput",
                table: "Doors",
                nullable: true);

            // This flag and the two after it are also nullable and are never set by this
            // migration, so existing doors keep NULL in all three.
            migrationBuilder.AddColumn<bool>(
                name: "DoNotUnlockInputOutsideRequestOnly",
                table: "Doors",
                nullable: true);

            migrationBuilder.AddColumn<bool>(
                name: "DoNotUnlockInputWhenOff",
                table: "Doors",
                nullable: true);

            migrationBuilder.AddColumn<bool>(
                name: "KeepUnlockedInputWhenOff",
                table: "Doors",
                nullable: true);

            // Remaps old ODM input usages in a chain where each source value is cleared before it
            // is reused as a target: 5 goes to 16 first, then 4 to 5, then 8 to 4. Example: an old
            // 4 becomes 5 here and is not touched again, but if 4 to 5 ran first it would then be
            // caught by 5 to 16. Likewise 8 to 4 must follow 4 to 5, or old 8s would end as 5. The
            // 7 to 33 and 15 to 255 steps have no overlap with the other steps.
            migrationBuilder.Sql("UPDATE \"PanelInputConfigurations\" SET \"InputUsage\" = 16 WHERE \"InputUsage\" = 5 AND \"Discriminator\" = 'ODMInputConfiguration'");
            migrationBuilder.Sql("UPDATE \"PanelInputConfigurations\" SET \"InputUsage\" = 5 WHERE \"InputUsage\" = 4 AND \"Discriminator\" = 'ODMInputConfiguration'");
            migrationBuilder.Sql("UPDATE \"PanelInputConfigurations\" SET \"InputUsage\" = 33 WHERE \"InputUsage\" = 7 AND \"Discriminator\" = 'ODMInputConfiguration'");
            migrationBuilder.Sql("UPDATE \"PanelInputConfigurations\" SET \"InputUsage\" = 4 WHERE \"InputUsage\" = 8 AND \"Discriminator\" = 'ODMInputConfiguration'");
            migrationBuilder.Sql("UPDATE \"PanelInputConfigurations\" SET \"InputUsage\" = 255 WHERE \"InputUsage\" = 15 AND \"Discriminator\" = 'ODMInputConfiguration'");
            // Only a default usage of 5 is remapped; other default values are left as stored.
            migrationBuilder.Sql("UPDATE \"PanelInputConfigurations\" SET \"DefaultInputUsage\" = 16 WHERE \"DefaultInputUsage\" = 5 AND \"Discriminator\" = 'ODMInputConfiguration'");

            // Old usage 6 rows with one of the listed action codes become usage 16, with the
            // action code written straight in its new numbering: 40 to 200, 230 to 203, 231 to
            // 201, 232 to 204, 233 to 202, and 255 kept. None of these results falls in a range
            // the action-code remap further down matches, so they pass through it unchanged. Usage
            // 6 rows with any other action code stay 6 here and are handled together with the old
            // 9s below.
            migrationBuilder.Sql("UPDATE \"PanelInputConfigurations\" SET \"InputUsage\" = 16, \"InputActionCode\" = 200 WHERE \"InputUsage\" = 6 AND \"InputActionCode\" = 40 AND \"Discriminator\" = 'ODMInputConfiguration'");
            migrationBuilder.Sql("UPDATE \"PanelInputConfigurations\" SET \"InputUsage\" = 16, \"InputActionCode\" = 203 WHERE \"InputUsage\" = 6 AND \"InputActionCode\" = 230 AND \"Discriminator\" = 'ODMInputConfiguration'");
            migrationBuilder.Sql("UPDATE \"PanelInputConfigurations\" SET \"InputUsage\" = 16, \"InputActionCode\" = 201 WHERE \"InputUsage\" = 6 AND \"InputActionCode\" = 231 AND \"Discriminator\" = 'ODMInputConfiguration'");
            migrationBuilder.Sql("UPDATE \"PanelInputConfigurations\" SET \"InputUsage\" = 16, \"InputActionCode\" = 204 WHERE \"InputUsage\" = 6 AND \"InputActionCode\" = 232 AND \"Discriminator\" = 'ODMInputConfiguration'");
            migrationBuilder.Sql("UPDATE \"PanelInputConfigurations\" SET \"InputUsage\" = 16, \"InputActionCode\" = 202 WHERE \"InputUsage\" = 6 AND \"InputActionCode\" = 233 AND \"Discriminator\" = 'ODMInputConfiguration'");
            // Action 234 is set to 50 with target 12. The later split treats target 12 as 3 or
            // more, so the row passes through 252 with target 0 and ends as action 52 with target
            // 0.
            migrationBuilder.Sql("UPDATE \"PanelInputConfigurations\" SET \"InputUsage\" = 16, \"InputActionCode\" = 50, \"InputTarget\" = 12 WHERE \"InputUsage\" = 6 AND \"InputActionCode\" = 234 AND \"Discriminator\" = 'ODMInputConfiguration'");
            migrationBuilder.Sql("UPDATE \"PanelInputConfigurations\" SET \"InputUsage\" = 16, \"InputActionCode\" = 255 WHERE \"InputUsage\" = 6 AND \"InputActionCode\" = 255 AND \"Discriminator\" = 'ODMInputConfiguration'");
            // Runs only after the usage 6 conversions above, so old 9s renamed to 6 cannot be
            // caught by them. From here, usage 6 holds the old 9s plus the old 6s whose action
            // code matched none of the statements above.
            migrationBuilder.Sql("UPDATE \"PanelInputConfigurations\" SET \"InputUsage\" = 6 WHERE \"InputUsage\" = 9 AND \"Discriminator\" = 'ODMInputConfiguration'");

            // Copies the panel index of each usage 6 input onto its door, matching the input's
            // ParentPanelId and DoorIndex to the door's ParentPanelId and IndexOnPanel. The
            // subquery has no Discriminator condition. If more than one input matches the same
            // door, PostgreSQL's UPDATE ... FROM writes only one of them, and the query does not
            // decide which. This must run before the next statement clears usage 6, or no input
            // would match.
            migrationBuilder.Sql(@"
                UPDATE ""Doors""
                SET ""DoNotUnlockInput"" = t.""IndexOnPanel""
                FROM
	            (
		            SELECT ""IndexOnPanel"", ""ParentPanelId"", ""DoorIndex""
		            FROM
			            ""PanelInputConfigurations""
		            WHERE ""InputUsage"" = 6
	            ) t
                WHERE ""Doors"".""ParentPanelId"" = t.""ParentPanelId"" AND ""Doors"".""IndexOnPanel"" = t.""DoorIndex""");

            // Once they are recorded on their doors, every remaining usage 6 input becomes usage
            // 16. These rows then take part in the action-code remap below.
            migrationBuilder.Sql("UPDATE \"PanelInputConfigurations\" SET \"InputUsage\" = 16 WHERE \"InputUsage\" = 6");

            // Uses the same chain for ODM relays: 3 moves to 8 before 2 moves to 3, and 6 moves to
            // 2 only after the old 2s have left, so an old 6 ends at 2 rather than 3. After this
            // block, 8 means an old 3 and 3 means an old 2, which the buzzer statements near the
            // end rely on. The steps 4 to 32, 5 to 16 and 15 to 255 do not overlap the others.
            migrationBuilder.Sql("UPDATE \"PanelRelayConfigurations\" SET \"RelayUsage\" = 8 WHERE \"RelayUsage\" = 3 AND \"Discriminator\" = 'ODMRelayConfiguration'");
            migrationBuilder.Sql("UPDATE \"PanelRelayConfigurations\" SET \"RelayUsage\" = 3 WHERE \"RelayUsage\" = 2 AND \"Discriminator\" = 'ODMRelayConfiguration'");
            migrationBuilder.Sql("UPDATE \"PanelRelayConfigurations\" SET \"RelayUsage\" = 32 WHERE \"RelayUsage\" = 4 AND \"Discriminator\" = 'ODMRelayConfiguration'");
            migrationBuilder.Sql("UPDATE \"PanelRelayConfigurations\" SET \"RelayUsage\" = 16 WHERE \"RelayUsage\" = 5 AND \"Discriminator\" = 'ODMRelayConfiguration'");
            migrationBuilder.Sql("UPDATE \"PanelRelayConfigurations\" SET \"RelayUsage\" = 2 WHERE \"RelayUsage\" = 6 AND \"Discriminator\" = 'ODMRelayConfiguration'");
            migrationBuilder.Sql("UPDATE \"PanelRelayConfigurations\" SET \"RelayUsage\" = 255 WHERE \"RelayUsage\" = 15 AND \"Discriminator\" = 'ODMRelayConfiguration'");
            // Default relay usages are remapped for 2, 5 and 15 only; other default values are
            // left as stored.
            migrationBuilder.Sql("UPDATE \"PanelRelayConfigurations\" SET \"DefaultRelayUsage\" = 3 WHERE \"DefaultRelayUsage\" = 2 AND \"Discriminator\" = 'ODMRelayConfiguration'");
            migrationBuilder.Sql("UPDATE \"PanelRelayConfigurations\" SET \"DefaultRelayUsage\" = 16 WHERE \"DefaultRelayUsage\" = 5 AND \"Discriminator\" = 'ODMRelayConfiguration'");
            migrationBuilder.Sql("UPDATE \"PanelRelayConfigurations\" SET \"DefaultRelayUsage\" = 255 WHERE \"DefaultRelayUsage\" = 15 AND \"Discriminator\" = 'ODMRelayConfiguration'");

            // Starts remapping action codes for usage 16 ODM inputs. Codes 0 to 3 shift up by one
            // in a single statement, so 0 becomes 1 and 3 becomes 4, and no row is shifted twice.
            // None of 1 to 4 is looked for by a later statement.
            migrationBuilder.Sql("UPDATE \"PanelInputConfigurations\" SET \"InputActionCode\" = \"InputActionCode\" + 1 WHERE \"InputActionCode\" >= 0 AND \"InputActionCode\" <= 3 AND \"InputUsage\" = 16 AND \"Discriminator\" = 'ODMInputConfiguration'");
            // 40 must leave for 200 before 20 is moved onto 40 on the next line, or the old 20s
            // would be caught here and end as 200. The moves 21, 22 to 41, 42 and 30, 31, 32 to
            // 44, 45, 46 are final, because no later statement looks for 41 to 46.
            migrationBuilder.Sql("UPDATE \"PanelInputConfigurations\" SET \"InputActionCode\" = 200 WHERE \"InputActionCode\" = 40 AND \"InputUsage\" = 16 AND \"Discriminator\" = 'ODMInputConfiguration'");
            migrationBuilder.Sql("UPDATE \"PanelInputConfigurations\" SET \"InputActionCode\" = 40 WHERE \"InputActionCode\" = 20 AND \"InputUsage\" = 16 AND \"Discriminator\" = 'ODMInputConfiguration'");
            migrationBuilder.Sql("UPDATE \"PanelInputConfigurations\" SET \"InputActionCode\" = 41 WHERE \"InputActionCode\" = 21 AND \"InputUsage\" = 16 AND \"Discriminator\" = 'ODMInputConfiguration'");
            migrationBuilder.Sql("UPDATE \"PanelInputConfigurations\" SET \"InputActionCode\" = 42 WHERE \"InputActionCode\" = 22 AND \"InputUsage\" = 16 AND \"Discriminator\" = 'ODMInputConfiguration'");
            migrationBuilder.Sql("UPDATE \"PanelInputConfigurations\" SET \"InputActionCode\" = 44 WHERE \"InputActionCode\" = 30 AND \"InputUsage\" = 16 AND \"Discriminator\" = 'ODMInputConfiguration'");
            migrationBuilder.Sql("UPDATE \"PanelInputConfigurations\" SET \"InputActionCode\" = 45 WHERE \"InputActionCode\" = 31 AND \"InputUsage\" = 16 AND \"Discriminator\" = 'ODMInputConfiguration'");
            migrationBuilder.Sql("UPDATE \"PanelInputConfigurations\" SET \"InputActionCode\" = 46 WHERE \"InputActionCode\" = 32 AND \"InputUsage\" = 16 AND \"Discriminator\" = 'ODMInputConfiguration'");
            // 220 becomes 142, and 230 to 233 become 203, 201, 204 and 202, the same codes given
            // above to the converted old usage 6 rows.
            migrationBuilder.Sql("UPDATE \"PanelInputConfigurations\" SET \"InputActionCode\" = 142 WHERE \"InputActionCode\" = 220 AND \"InputUsage\" = 16 AND \"Discriminator\" = 'ODMInputConfiguration'");
            migrationBuilder.Sql("UPDATE \"PanelInputConfigurations\" SET \"InputActionCode\" = 203 WHERE \"InputActionCode\" = 230 AND \"InputUsage\" = 16 AND \"Discriminator\" = 'ODMInputConfiguration'");
            migrationBuilder.Sql("UPDATE \"PanelInputConfigurations\" SET \"InputActionCode\" = 201 WHERE \"InputActionCode\" = 231 AND \"InputUsage\" = 16 AND \"Discriminator\" = 'ODMInputConfiguration'");
            migrationBuilder.Sql("UPDATE \"PanelInputConfigurations\" SET \"InputActionCode\" = 204 WHERE \"InputActionCode\" = 232 AND \"InputUsage\" = 16 AND \"Discriminator\" = 'ODMInputConfiguration'");
            migrationBuilder.Sql("UPDATE \"PanelInputConfigurations\" SET \"InputActionCode\" = 202 WHERE \"InputActionCode\" = 233 AND \"InputUsage\" = 16 AND \"Discriminator\" = 'ODMInputConfiguration'");
            // 234 becomes 50 so that these rows enter the target split that follows, together with
            // rows that already held 50.
            migrationBuilder.Sql("UPDATE \"PanelInputConfigurations\" SET \"InputActionCode\" = 50 WHERE \"InputActionCode\" = 234 AND \"InputUsage\" = 16 AND \"Discriminator\" = 'ODMInputConfiguration'");
            // Folds action codes 50 to 55 and their target into three codes. The old action code's
            // offset is written into InputTarget: 50, 51, 52, 53, 54 and 55 give targets 0, 1, 2,
            // 3, 4 and 8. The old target picks the code: 1 or less gives 250, exactly 2 gives 251,
            // and 3 or more gives 252. The 250 to 252 values are temporary, because writing 50 to
            // 52 directly would let a converted row be matched again by the statements for 51 or
            // 52. Rows whose InputTarget is NULL fail every comparison and keep their old code and
            // target.
            migrationBuilder.Sql("UPDATE \"PanelInputConfigurations\" SET \"InputActionCode\" = 250, \"InputTarget\" = 0 WHERE \"InputActionCode\" = 50 AND \"InputTarget\" <= 1 AND \"InputUsage\" = 16 AND \"Discriminator\" = 'ODMInputConfiguration'");
            migrationBuilder.Sql("UPDATE \"PanelInputConfigurations\" SET \"InputActionCode\" = 251, \"InputTarget\" = 0 WHERE \"InputActionCode\" = 50 AND \"InputTarget\" = 2 AND \"InputUsage\" = 16 AND \"Discriminator\" = 'ODMInputConfiguration'");
            migrationBuilder.Sql("UPDATE \"PanelInputConfigurations\" SET \"InputActionCode\" = 252, \"InputTarget\" = 0 WHERE \"InputActionCode\" = 50 AND \"InputTarget\" >= 3 AND \"InputUsage\" = 16 AND \"Discriminator\" = 'ODMInputConfiguration'");
            migrationBuilder.Sql("UPDATE \"PanelInputConfigurations\" SET \"InputActionCode\" = 250, \"InputTarget\" = 1 WHERE \"InputActionCode\" = 51 AND \"InputTarget\" <= 1 AND \"InputUsage\" = 16 AND \"Discriminator\" = 'ODMInputConfiguration'");
            migrationBuilder.Sql("UPDATE \"PanelInputConfigurations\" SET \"InputActionCode\" = 251, \"InputTarget\" = 1 WHERE \"InputActionCode\" = 51 AND \"InputTarget\" = 2 AND \"InputUsage\" = 16 AND \"Discriminator\" = 'ODMInputConfiguration'");
            migrationBuilder.Sql("UPDATE \"PanelInputConfigurations\" SET \"InputActionCode\" = 252, \"InputTarget\" = 1 WHERE \"InputActionCode\" = 51 AND \"InputTarget\" >= 3 AND \"InputUsage\" = 16 AND \"Discriminator\" = 'ODMInputConfiguration'");
            migrationBuilder.Sql("UPDATE \"PanelInputConfigurations\" SET \"InputActionCode\" = 250, \"InputTarget\" = 2 WHERE \"InputActionCode\" = 52 AND \"InputTarget\" <= 1 AND \"InputUsage\" = 16 AND \"Discriminator\" = 'ODMInputConfiguration'");
            migrationBuilder.Sql("UPDATE \"PanelInputConfigurations\" SET \"InputActionCode\" = 251, \"InputTarget\" = 2 WHERE \"InputActionCode\" = 52 AND \"InputTarget\" = 2 AND \"InputUsage\" = 16 AND \"Discriminator\" = 'ODMInputConfiguration'");
            migrationBuilder.Sql("UPDATE \"PanelInputConfigurations\" SET \"InputActionCode\" = 252, \"InputTarget\" = 2 WHERE \"InputActionCode\" = 52 AND \"InputTarget\" >= 3 AND \"InputUsage\" = 16 AND \"Discriminator\" = 'ODMInputConfiguration'");
            // Example: action 53 with target 2 becomes 251 with target 3, and after the final
            // shift it is 51 with target 3.
            migrationBuilder.Sql("UPDATE \"PanelInputConfigurations\" SET \"InputActionCode\" = 250, \"InputTarget\" = 3 WHERE \"InputActionCode\" = 53 AND \"InputTarget\" <= 1 AND \"InputUsage\" = 16 AND \"Discriminator\" = 'ODMInputConfiguration'");
            migrationBuilder.Sql("UPDATE \"PanelInputConfigurations\" SET \"InputActionCode\" = 251, \"InputTarget\" = 3 WHERE \"InputActionCode\" = 53 AND \"InputTarget\" = 2 AND \"InputUsage\" = 16 AND \"Discriminator\" = 'ODMInputConfiguration'");
            migrationBuilder.Sql("UPDATE \"PanelInputConfigurations\" SET \"InputActionCode\" = 252, \"InputTarget\" = 3 WHERE \"InputActionCode\" = 53 AND \"InputTarget\" >= 3 AND \"InputUsage\" = 16 AND \"Discriminator\" = 'ODMInputConfiguration'");
            migrationBuilder.Sql("UPDATE \"PanelInputConfigurations\" SET \"InputActionCode\" = 250, \"InputTarget\" = 4 WHERE \"InputActionCode\" = 54 AND \"InputTarget\" <= 1 AND \"InputUsage\" = 16 AND \"Discriminator\" = 'ODMInputConfiguration'");
            migrationBuilder.Sql("UPDATE \"PanelInputConfigurations\" SET \"InputActionCode\" = 251, \"InputTarget\" = 4 WHERE \"InputActionCode\" = 54 AND \"InputTarget\" = 2 AND \"InputUsage\" = 16 AND \"Discriminator\" = 'ODMInputConfiguration'");
            migrationBuilder.Sql("UPDATE \"PanelInputConfigurations\" SET \"InputActionCode\" = 252, \"InputTarget\" = 4 WHERE \"InputActionCode\" = 54 AND \"InputTarget\" >= 3 AND \"InputUsage\" = 16 AND \"Discriminator\" = 'ODMInputConfiguration'");
            migrationBuilder.Sql("UPDATE \"PanelInputConfigurations\" SET \"InputActionCode\" = 250, \"InputTarget\" = 8 WHERE \"InputActionCode\" = 55 AND \"InputTarget\" <= 1 AND \"InputUsage\" = 16 AND \"Discriminator\" = 'ODMInputConfiguration'");
            migrationBuilder.Sql("UPDATE \"PanelInputConfigurations\" SET \"InputActionCode\" = 251, \"InputTarget\" = 8 WHERE \"InputActionCode\" = 55 AND \"InputTarget\" = 2 AND \"InputUsage\" = 16 AND \"Discriminator\" = 'ODMInputConfiguration'");
            migrationBuilder.Sql("UPDATE \"PanelInputConfigurations\" SET \"InputActionCode\" = 252, \"InputTarget\" = 8 WHERE \"InputActionCode\" = 55 AND \"InputTarget\" >= 3 AND \"InputUsage\" = 16 AND \"Discriminator\" = 'ODMInputConfiguration'");
            // Final step of the split, which turns 250, 251 and 252 into 50, 51 and 52. A row that
            // already held 253 or 254 is shifted the same way, to 53 or 54. 255 is outside the
            // range and stays.
            migrationBuilder.Sql("UPDATE \"PanelInputConfigurations\" SET \"InputActionCode\" = \"InputActionCode\" - 200 WHERE \"InputActionCode\" >= 250 AND \"InputActionCode\" <= 254 AND \"InputUsage\" = 16 AND \"Discriminator\" = 'ODMInputConfiguration'");

            // Reader special action codes 0, 1 and 2 shift up by one, once per column for all five
            // columns, running from the highest value down. Moving 2 to 3 first frees 2 for the
            // old 1s, and then 1 for the old 0s; running 0 to 1 first would carry an old 0 on to
            // 3.
            migrationBuilder.Sql("UPDATE \"Readers\" SET \"SpecialActionCode0\" = 3 WHERE \"SpecialActionCode0\" = 2");
            migrationBuilder.Sql("UPDATE \"Readers\" SET \"SpecialActionCode1\" = 3 WHERE \"SpecialActionCode1\" = 2");
            migrationBuilder.Sql("UPDATE \"Readers\" SET \"SpecialActionCode2\" = 3 WHERE \"SpecialActionCode2\" = 2");
            migrationBuilder.Sql("UPDATE \"Readers\" SET \"SpecialActionCode3\" = 3 WHERE \"SpecialActionCode3\" = 2");
            migrationBuilder.Sql("UPDATE \"Readers\" SET \"SpecialActionCode4\" = 3 WHERE \"SpecialActionCode4\" = 2");

            migrationBuilder.Sql("UPDATE \"Readers\" SET \"SpecialActionCode0\" = 2 WHERE \"SpecialActionCode0\" = 1");
            migrationBuilder.Sql("UPDATE \"Readers\" SET \"SpecialActionCode1\" = 2 WHERE \"SpecialActionCode1\" = 1");
            migrationBuilder.Sql("UPDATE \"Readers\" SET \"SpecialActionCode2\" = 2 WHERE \"SpecialActionCode2\" = 1");
            migrationBuilder.Sql("UPDATE \"Readers\" SET \"SpecialActionCode3\" = 2 WHERE \"SpecialActionCode3\" = 1");
            migrationBuilder.Sql("UPDATE \"Readers\" SET \"SpecialActionCode4\" = 2 WHERE \"SpecialActionCode4\" = 1");

            // Last of the three shifts; after this group, none of the five columns holds 0.
            migrationBuilder.Sql("UPDATE \"Readers\" SET \"SpecialActionCode0\" = 1 WHERE \"SpecialActionCode0\" = 0");
            migrationBuilder.Sql("UPDATE \"Readers\" SET \"SpecialActionCode1\" = 1 WHERE \"SpecialActionCode1\" = 0");
            migrationBuilder.Sql("UPDATE \"Readers\" SET \"SpecialActionCode2\" = 1 WHERE \"SpecialActionCode2\" = 0");
            migrationBuilder.Sql("UPDATE \"Readers\" SET \"SpecialActionCode3\" = 1 WHERE \"SpecialActionCode3\" = 0");
            migrationBuilder.Sql("UPDATE \"Readers\" SET \"SpecialActionCode4\" = 1 WHERE \"SpecialActionCode4\" = 0");

            // Higher groups of codes are moved down: 64 to 66 become 17 to 19, 128 to 130 become
            // 33 to 35, and 160 to 162 become 49 to 51. No target is also a source anywhere in the
            // reader block, so these groups do not depend on their order among themselves.
            migrationBuilder.Sql("UPDATE \"Readers\" SET \"SpecialActionCode0\" = 17 WHERE \"SpecialActionCode0\" = 64");
            migrationBuilder.Sql("UPDATE \"Readers\" SET \"SpecialActionCode1\" = 17 WHERE \"SpecialActionCode1\" = 64");
            migrationBuilder.Sql("UPDATE \"Readers\" SET \"SpecialActionCode2\" = 17 WHERE \"SpecialActionCode2\" = 64");
            migrationBuilder.Sql("UPDATE \"Readers\" SET \"SpecialActionCode3\" = 17 WHERE \"SpecialActionCode3\" = 64");
            migrationBuilder.Sql("UPDATE \"Readers\" SET \"SpecialActionCode4\" = 17 WHERE \"SpecialActionCode4\" = 64");

            migrationBuilder.Sql("UPDATE \"Readers\" SET \"SpecialActionCode0\" = 18 WHERE \"SpecialActionCode0\" = 65");
            migrationBuilder.Sql("UPDATE \"Readers\" SET \"SpecialActionCode1\" = 18 WHERE \"SpecialActionCode1\" = 65");
            migrationBuilder.Sql("UPDATE \"Readers\" SET \"SpecialActionCode2\" = 18 WHERE \"SpecialActionCode2\" = 65");
            migrationBuilder.Sql("UPDATE \"Readers\" SET \"SpecialActionCode3\" = 18 WHERE \"SpecialActionCode3\" = 65");
            migrationBuilder.Sql("UPDATE \"Readers\" SET \"SpecialActionCode4\" = 18 WHERE \"SpecialActionCode4\" = 65");

            migrationBuilder.Sql("UPDATE \"Readers\" SET \"SpecialActionCode0\" = 19 WHERE \"SpecialActionCode0\" = 66");
            migrationBuilder.Sql("UPDATE \"Readers\" SET \"SpecialActionCode1\" = 19 WHERE \"SpecialActionCode1\" = 66");
            migrationBuilder.Sql("UPDATE \"Readers\" SET \"SpecialActionCode2\" = 19 WHERE \"SpecialActionCode2\" = 66");
            migrationBuilder.Sql("UPDATE \"Readers\" SET \"SpecialActionCode3\" = 19 WHERE \"SpecialActionCode3\" = 66");
            migrationBuilder.Sql("UPDATE \"Readers\" SET \"SpecialActionCode4\" = 19 WHERE \"SpecialActionCode4\" = 66");

            migrationBuilder.Sql("UPDATE \"Readers\" SET \"SpecialActionCode0\" = 33 WHERE \"SpecialActionCode0\" = 128");
            migrationBuilder.Sql("UPDATE \"Readers\" SET \"SpecialActionCode1\" = 33 WHERE \"SpecialActionCode1\" = 128");
            migrationBuilder.Sql("UPDATE \"Readers\" SET \"SpecialActionCode2\" = 33 WHERE \"SpecialActionCode2\" = 128");
            migrationBuilder.Sql("UPDATE \"Readers\" SET \"SpecialActionCode3\" = 33 WHERE \"SpecialActionCode3\" = 128");
            migrationBuilder.Sql("UPDATE \"Readers\" SET \"SpecialActionCode4\" = 33 WHERE \"SpecialActionCode4\" = 128");

            migrationBuilder.Sql("UPDATE \"Readers\" SET \"SpecialActionCode0\" = 34 WHERE \"SpecialActionCode0\" = 129");
            migrationBuilder.Sql("UPDATE \"Readers\" SET \"SpecialActionCode1\" = 34 WHERE \"SpecialActionCode1\" = 129");
            migrationBuilder.Sql("UPDATE \"Readers\" SET \"SpecialActionCode2\" = 34 WHERE \"SpecialActionCode2\" = 129");
            migrationBuilder.Sql("UPDATE \"Readers\" SET \"SpecialActionCode3\" = 34 WHERE \"SpecialActionCode3\" = 129");
            migrationBuilder.Sql("UPDATE \"Readers\" SET \"SpecialActionCode4\" = 34 WHERE \"SpecialActionCode4\" = 129");

            migrationBuilder.Sql("UPDATE \"Readers\" SET \"SpecialActionCode0\" = 35 WHERE \"SpecialActionCode0\" = 130");
            migrationBuilder.Sql("UPDATE \"Readers\" SET \"SpecialActionCode1\" = 35 WHERE \"SpecialActionCode1\" = 130");
            migrationBuilder.Sql("UPDATE \"Readers\" SET \"SpecialActionCode2\" = 35 WHERE \"SpecialActionCode2\" = 130");
            migrationBuilder.Sql("UPDATE \"Readers\" SET \"SpecialActionCode3\" = 35 WHERE \"SpecialActionCode3\" = 130");
            migrationBuilder.Sql("UPDATE \"Readers\" SET \"SpecialActionCode4\" = 35 WHERE \"SpecialActionCode4\" = 130");

            migrationBuilder.Sql("UPDATE \"Readers\" SET \"SpecialActionCode0\" = 49 WHERE \"SpecialActionCode0\" = 160");
            migrationBuilder.Sql("UPDATE \"Readers\" SET \"SpecialActionCode1\" = 49 WHERE \"SpecialActionCode1\" = 160");
            migrationBuilder.Sql("UPDATE \"Readers\" SET \"SpecialActionCode2\" = 49 WHERE \"SpecialActionCode2\" = 160");
            migrationBuilder.Sql("UPDATE \"Readers\" SET \"SpecialActionCode3\" = 49 WHERE \"SpecialActionCode3\" = 160");
            migrationBuilder.Sql("UPDATE \"Readers\" SET \"SpecialActionCode4\" = 49 WHERE \"SpecialActionCode4\" = 160");

            migrationBuilder.Sql("UPDATE \"Readers\" SET \"SpecialActionCode0\" = 50 WHERE \"SpecialActionCode0\" = 161");
            migrationBuilder.Sql("UPDATE \"Readers\" SET \"SpecialActionCode1\" = 50 WHERE \"SpecialActionCode1\" = 161");
            migrationBuilder.Sql("UPDATE \"Readers\" SET \"SpecialActionCode2\" = 50 WHERE \"SpecialActionCode2\" = 161");
            migrationBuilder.Sql("UPDATE \"Readers\" SET \"SpecialActionCode3\" = 50 WHERE \"SpecialActionCode3\" = 161");
            migrationBuilder.Sql("UPDATE \"Readers\" SET \"SpecialActionCode4\" = 50 WHERE \"SpecialActionCode4\" = 161");

            migrationBuilder.Sql("UPDATE \"Readers\" SET \"SpecialActionCode0\" = 51 WHERE \"SpecialActionCode0\" = 162");
            migrationBuilder.Sql("UPDATE \"Readers\" SET \"SpecialActionCode1\" = 51 WHERE \"SpecialActionCode1\" = 162");
            migrationBuilder.Sql("UPDATE \"Readers\" SET \"SpecialActionCode2\" = 51 WHERE \"SpecialActionCode2\" = 162");
            migrationBuilder.Sql("UPDATE \"Readers\" SET \"SpecialActionCode3\" = 51 WHERE \"SpecialActionCode3\" = 162");
            migrationBuilder.Sql("UPDATE \"Readers\" SET \"SpecialActionCode4\" = 51 WHERE \"SpecialActionCode4\" = 162");

            // 192 to 195 move up by five to 197 to 200. The target range does not overlap the
            // source range, so each value moves exactly once.
            migrationBuilder.Sql("UPDATE \"Readers\" SET \"SpecialActionCode0\" = 197 WHERE \"SpecialActionCode0\" = 192");
            migrationBuilder.Sql("UPDATE \"Readers\" SET \"SpecialActionCode1\" = 197 WHERE \"SpecialActionCode1\" = 192");
            migrationBuilder.Sql("UPDATE \"Readers\" SET \"SpecialActionCode2\" = 197 WHERE \"SpecialActionCode2\" = 192");
            migrationBuilder.Sql("UPDATE \"Readers\" SET \"SpecialActionCode3\" = 197 WHERE \"SpecialActionCode3\" = 192");
            migrationBuilder.Sql("UPDATE \"Readers\" SET \"SpecialActionCode4\" = 197 WHERE \"SpecialActionCode4\" = 192");

            migrationBuilder.Sql("UPDATE \"Readers\" SET \"SpecialActionCode0\" = 198 WHERE \"SpecialActionCode0\" = 193");
            migrationBuilder.Sql("UPDATE \"Readers\" SET \"SpecialActionCode1\" = 198 WHERE \"SpecialActionCode1\" = 193");
            migrationBuilder.Sql("UPDATE \"Readers\" SET \"SpecialActionCode2\" = 198 WHERE \"SpecialActionCode2\" = 193");
            migrationBuilder.Sql("UPDATE \"Readers\" SET \"SpecialActionCode3\" = 198 WHERE \"SpecialActionCode3\" = 193");
            migrationBuilder.Sql("UPDATE \"Readers\" SET \"SpecialActionCode4\" = 198 WHERE \"SpecialActionCode4\" = 193");

            migrationBuilder.Sql("UPDATE \"Readers\" SET \"SpecialActionCode0\" = 199 WHERE \"SpecialActionCode0\" = 194");
            migrationBuilder.Sql("UPDATE \"Readers\" SET \"SpecialActionCode1\" = 199 WHERE \"SpecialActionCode1\" = 194");
            migrationBuilder.Sql("UPDATE \"Readers\" SET \"SpecialActionCode2\" = 199 WHERE \"SpecialActionCode2\" = 194");
            migrationBuilder.Sql("UPDATE \"Readers\" SET \"SpecialActionCode3\" = 199 WHERE \"SpecialActionCode3\" = 194");
            migrationBuilder.Sql("UPDATE \"Readers\" SET \"SpecialActionCode4\" = 199 WHERE \"SpecialActionCode4\" = 194");

            migrationBuilder.Sql("UPDATE \"Readers\" SET \"SpecialActionCode0\" = 200 WHERE \"SpecialActionCode0\" = 195");
            migrationBuilder.Sql("UPDATE \"Readers\" SET \"SpecialActionCode1\" = 200 WHERE \"SpecialActionCode1\" = 195");
            migrationBuilder.Sql("UPDATE \"Readers\" SET \"SpecialActionCode2\" = 200 WHERE \"SpecialActionCode2\" = 195");
            migrationBuilder.Sql("UPDATE \"Readers\" SET \"SpecialActionCode3\" = 200 WHERE \"SpecialActionCode3\" = 195");
            migrationBuilder.Sql("UPDATE \"Readers\" SET \"SpecialActionCode4\" = 200 WHERE \"SpecialActionCode4\" = 195");

            // Applies the same PRS action type pairs in two places, PRS input configurations and
            // PanelActions, so both tables end up with matching codes: 184 to 177, 185 to 178, 192
            // to 165, 193 to 179 and 194 to 180. None of the targets is a source, so the pairs do
            // not depend on order.
            migrationBuilder.Sql("UPDATE \"PanelInputConfigurations\" SET \"ActionType\" = 177 WHERE \"ActionType\" = 184 AND \"Discriminator\" = 'PRSInputConfiguration'");
            migrationBuilder.Sql("UPDATE \"PanelActions\" SET \"ActionType\" = 177 WHERE \"ActionType\" = 184");

            migrationBuilder.Sql("UPDATE \"PanelInputConfigurations\" SET \"ActionType\" = 178 WHERE \"ActionType\" = 185 AND \"Discriminator\" = 'PRSInputConfiguration'");
            migrationBuilder.Sql("UPDATE \"PanelActions\" SET \"ActionType\" = 178 WHERE \"ActionType\" = 185");

            migrationBuilder.Sql("UPDATE \"PanelInputConfigurations\" SET \"ActionType\" = 165 WHERE \"ActionType\" = 192 AND \"Discriminator\" = 'PRSInputConfiguration'");
            migrationBuilder.Sql("UPDATE \"PanelActions\" SET \"ActionType\" = 165 WHERE \"ActionType\" = 192");

            migrationBuilder.Sql("UPDATE \"PanelInputConfigurations\" SET \"ActionType\" = 179 WHERE \"ActionType\" = 193 AND \"Discriminator\" = 'PRSInputConfiguration'");
            migrationBuilder.Sql("UPDATE \"PanelActions\" SET \"ActionType\" = 179 WHERE \"ActionType\" = 193");

            migrationBuilder.Sql("UPDATE \"PanelInputConfigurations\" SET \"ActionType\" = 180 WHERE \"ActionType\" = 194 AND \"Discriminator\" = 'PRSInputConfiguration'");
            migrationBuilder.Sql("UPDATE \"PanelActions\" SET \"ActionType\" = 180 WHERE \"ActionType\" = 194");

            // Folds the buzzer flags into relay usages. This must run after the relay remap, so 8
            // here is an old 3 and 3 is an old 2, and before the columns are dropped. An old 3
            // with the buzzer on and held-open not disabled becomes 9. An old 2 with both flags on
            // becomes 130 with DoorIndex 8. Any other flag combination, including NULL flags,
            // keeps its usage, and its flag values are lost when the columns are dropped.
            migrationBuilder.Sql("UPDATE \"PanelRelayConfigurations\" SET \"RelayUsage\" = 9 WHERE \"RelayUsage\" = 8 AND \"GlobalExternalBuzzer\" = true AND \"GlobalExternalBuzzerDisableHeldOpen\" = false AND \"Discriminator\" = 'ODMRelayConfiguration'");
            migrationBuilder.Sql("UPDATE \"PanelRelayConfigurations\" SET \"RelayUsage\" = 130, \"DoorIndex\" = 8 WHERE \"RelayUsage\" = 3 AND \"GlobalExternalBuzzer\" = true AND \"GlobalExternalBuzzerDisableHeldOpen\" = true AND \"Discriminator\" = 'ODMRelayConfiguration'");

            // Both drops must come after the two statements above, because those statements read
            // these columns.
            migrationBuilder.DropColumn(
                name: "GlobalExternalBuzzer",
                table: "PanelRelayConfigurations");

            migrationBuilder.DropColumn(
                name: "GlobalExternalBuzzerDisableHeldOpen",
                table: "PanelRelayConfigurations");

            // PanelActionId becomes nullable, so a user reader action row no longer needs a panel
            // action id. Existing values are kept.
            migrationBuilder.AlterColumn<int>(
                name: "PanelActionId",
                table: "UserReaderPanelActions",
                nullable: true,
                oldClrType: typeof(int),
                oldType: "integer");

            // Non-nullable with a default, so every existing row gets 0 when the column is added.
            migrationBuilder.AddColumn<int>(
                name: "POEAction",
                table: "UserReaderPanelActions",
                nullable: false,
                defaultValue: 0);

            // Both new reader columns are non-nullable with defaults, so existing readers receive
            // 255 here and 9 in ReaderPinDigitMax below.
            migrationBuilder.AddColumn<int>(
                name: "POEReaderAction",
                table: "Readers",
                nullable: false,
                defaultValue: 255);

            migrationBuilder.AddColumn<int>(
                name: "ReaderPinDigitMax",
                table: "Readers",
                nullable: false,
                defaultValue: 9);

            // This column and the four after it are nullable, so every existing input starts with
            // NULL in each of them, and this migration does not fill them.
            migrationBuilder.AddColumn<byte>(
                name: "InputAction2Code",
                table: "PanelInputConfigurations",
                nullable: true);

            migrationBuilder.AddColumn<byte>(
                name: "InputAction2StartDelay",
                table: "PanelInputConfigurations",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "InputAction2Target",
                table: "PanelInputConfigurations",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "InputActionCondition",
                table: "PanelInputConfigurations",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "LinkedIOIndex",
                table: "PanelInputConfigurations",
                nullable: true);

            // The four flags from here on are non-nullable and default to false for every existing
            // input.
            migrationBuilder.AddColumn<bool>(
                name: "SoftwareInput",
                table: "PanelInputConfigurations",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<bool>(
                name: "SoftwareInputInitValue",
                table: "PanelInputConfigurations",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<bool>(
                name: "UseLinkedInput",
                table: "PanelInputConfigurations",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<bool>(
                name: "UseLinkedRelay",
                table: "PanelInputConfigurations",
                nullable: false,
                defaultValue: false);
        }
    }
}
