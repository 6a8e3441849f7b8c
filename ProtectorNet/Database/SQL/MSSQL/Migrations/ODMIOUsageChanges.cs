/*
 * Rewrites stored panel, door and reader settings into a new numbering through a chain of SQL
 * statements that Up runs in sequence. It first adds four nullable door columns. It then rewrites
 * the input usages and action codes of ODM inputs, copies the panel index of each input still
 * holding usage 6 onto its door, and rewrites ODM relay usages, the five reader special-action
 * slots, and the action types of PRS inputs and panel actions. Many remaps write a value that a
 * later statement in the same sequence reads as a source code. Only the order of the statements
 * keeps a row from being translated twice.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Db;
namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20231105185752_ODMIOUsageChanges")]
    public partial class ODMIOUsageChanges : Migration
    {
        /// <summary>
        /// Each migrationBuilder.Sql call runs as its own UPDATE, in the order written. A row
        /// changed by one statement is therefore seen in its new state by every later statement.
        /// Moving, merging or splitting statements changes the result even when each one looks
        /// correct on its own.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable int that receives the IndexOnPanel of a matching input at the UPDATE
            // further down. Doors with no matching input keep NULL.
            migrationBuilder.AddColumn<int>(
                name: "DoNotUnlockInput",
                table: "Doors",
                nullable: true);

            // Added as nullable with no default, so every existing door gets NULL. Nothing in Up
            // writes this column or the two bool columns below.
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

            // Old usage 5 must move to 16 before the next statement moves 4 into 5. In the reverse
            // order, a row that started at 4 would become 5 and then 16.
            migrationBuilder.Sql("UPDATE PanelInputConfigurations SET InputUsage = 16 WHERE InputUsage = 5 AND Discriminator = 'ODMInputConfiguration'");
            // Runs after 5 has been emptied and before 8 is moved into 4. Each ODM input therefore
            // changes usage at most once in this block: 4 becomes 5 and stays 5.
            migrationBuilder.Sql("UPDATE PanelInputConfigurations SET InputUsage = 5 WHERE InputUsage = 4 AND Discriminator = 'ODMInputConfiguration'");
            migrationBuilder.Sql("UPDATE PanelInputConfigurations SET InputUsage = 33 WHERE InputUsage = 7 AND Discriminator = 'ODMInputConfiguration'");
            // Comes last in the 5/4/8 chain because 4 is free only once the row above has moved
            // the old 4s to 5. Example: usage 8 becomes 4 here, and no later statement in this
            // block reads 4.
            migrationBuilder.Sql("UPDATE PanelInputConfigurations SET InputUsage = 4 WHERE InputUsage = 8 AND Discriminator = 'ODMInputConfiguration'");
            migrationBuilder.Sql("UPDATE PanelInputConfigurations SET InputUsage = 255 WHERE InputUsage = 15 AND Discriminator = 'ODMInputConfiguration'");
            // Only a default of 5 is remapped. Defaults of 4, 7, 8 and 15 keep their stored
            // values.
            migrationBuilder.Sql("UPDATE PanelInputConfigurations SET DefaultInputUsage = 16 WHERE DefaultInputUsage = 5 AND Discriminator = 'ODMInputConfiguration'");
            // Rows that held usage 6 together with one of the listed action codes move straight to
            // usage 16 with their new action code. The code pairs match the ones applied to
            // existing usage-16 rows further down (40 to 200, 230 to 203 and so on). Usage-6 rows
            // with any other action code stay at 6 and are used by the Doors update below.
            migrationBuilder.Sql("UPDATE PanelInputConfigurations SET InputUsage = 16, InputActionCode = 200 WHERE InputUsage = 6 AND InputActionCode = 40 AND Discriminator = 'ODMInputConfiguration'");
            migrationBuilder.Sql("UPDATE PanelInputConfigurations SET InputUsage = 16, InputActionCode = 203 WHERE InputUsage = 6 AND InputActionCode = 230 AND Discriminator = 'ODMInputConfiguration'");
            migrationBuilder.Sql("UPDATE PanelInputConfigurations SET InputUsage = 16, InputActionCode = 201 WHERE InputUsage = 6 AND InputActionCode = 231 AND Discriminator = 'ODMInputConfiguration'");
            migrationBuilder.Sql("UPDATE PanelInputConfigurations SET InputUsage = 16, InputActionCode = 204 WHERE InputUsage = 6 AND InputActionCode = 232 AND Discriminator = 'ODMInputConfiguration'");
            migrationBuilder.Sql("UPDATE PanelInputConfigurations SET InputUsage = 16, InputActionCode = 202 WHERE InputUsage = 6 AND InputActionCode = 233 AND Discriminator = 'ODMInputConfiguration'");
            // Code 50 with target 12 is not final. Because 12 is at least 3, the Lock Control
            // block turns it into 252 with target 0, and the final subtraction makes it 52 with
            // target 0.
            migrationBuilder.Sql("UPDATE PanelInputConfigurations SET InputUsage = 16, InputActionCode = 50, InputTarget = 12 WHERE InputUsage = 6 AND InputActionCode = 234 AND Discriminator = 'ODMInputConfiguration'");
            // Moving these rows to 16 keeps them out of the usage-6 selection that fills
            // Doors.DoNotUnlockInput.
            migrationBuilder.Sql("UPDATE PanelInputConfigurations SET InputUsage = 16, InputActionCode = 255 WHERE InputUsage = 6 AND InputActionCode = 255 AND Discriminator = 'ODMInputConfiguration'");            
            // Must follow the six-to-sixteen statements above, or old usage-9 rows would be picked
            // up by them. After this line, usage 6 means an old 9 or an old 6 whose action code
            // was not in the list above.
            migrationBuilder.Sql("UPDATE PanelInputConfigurations SET InputUsage = 6 WHERE InputUsage = 9 AND Discriminator = 'ODMInputConfiguration'"); //Force open to not unlock

            // For every input with usage 6 (any discriminator), the input's IndexOnPanel is
            // written to the door on the same ParentPanelId whose IndexOnPanel equals the input's
            // DoorIndex. Example: an input at index 3 with DoorIndex 1 on panel 10 sets
            // DoNotUnlockInput = 3 on panel 10's door 1. This must run before usage 6 is turned
            // into 16 two statements below, because that erases the marker.
            migrationBuilder.Sql(@"
                UPDATE Doors
                SET DoNotUnlockInput = t.IndexOnPanel
                FROM
	            (
		            SELECT IndexOnPanel, ParentPanelId, DoorIndex
		            FROM
			            PanelInputConfigurations
		            WHERE InputUsage = 6
	            ) t
                WHERE Doors.ParentPanelId = t.ParentPanelId AND Doors.IndexOnPanel = t.DoorIndex");

            // Every ODM input whose usage is not 16, including the usage-6 rows just copied onto
            // doors, gets action code 255. This runs before the next line turns those rows into
            // 16, so they join usage 16 carrying 255, which none of the action-code remaps below
            // touch. Rows with a NULL usage do not satisfy != 16 and keep their code.
            migrationBuilder.Sql("UPDATE PanelInputConfigurations SET InputActionCode = 255 WHERE InputActionCode != 255 AND InputUsage != 16 AND Discriminator = 'ODMInputConfiguration'");
            // Has no discriminator filter, so usage 6 becomes 16 for inputs of every configuration
            // type. It removes the value the Doors update relied on.
            migrationBuilder.Sql("UPDATE PanelInputConfigurations SET InputUsage = 16 WHERE InputUsage = 6");

            // Relay usage 3 must move to 8 before the next line writes 3, and 2 must be moved to 3
            // before old 6 is written into 2. Example: an old 6 becomes 2 only after the old 2s
            // have left, so it stays 2.
            migrationBuilder.Sql("UPDATE PanelRelayConfigurations SET RelayUsage = 8 WHERE RelayUsage = 3 AND Discriminator = 'ODMRelayConfiguration'");   //Buzzer
            migrationBuilder.Sql("UPDATE PanelRelayConfigurations SET RelayUsage = 3 WHERE RelayUsage = 2 AND Discriminator = 'ODMRelayConfiguration'");   //Lock
            migrationBuilder.Sql("UPDATE PanelRelayConfigurations SET RelayUsage = 32 WHERE RelayUsage = 4 AND Discriminator = 'ODMRelayConfiguration'");  //Spotlight
            migrationBuilder.Sql("UPDATE PanelRelayConfigurations SET RelayUsage = 16 WHERE RelayUsage = 5 AND Discriminator = 'ODMRelayConfiguration'");  //Siren
            // Runs after 2 has been emptied into 3. Nothing later in this block reads 2, so the
            // row stays at 2.
            migrationBuilder.Sql("UPDATE PanelRelayConfigurations SET RelayUsage = 2 WHERE RelayUsage = 6 AND Discriminator = 'ODMRelayConfiguration'");   //Buzzer / Lock
            // Relay usages 0, 1, 7 and other values not listed in this block are left as stored.
            migrationBuilder.Sql("UPDATE PanelRelayConfigurations SET RelayUsage = 255 WHERE RelayUsage = 15 AND Discriminator = 'ODMRelayConfiguration'"); //User-defined

            // Only default values 2, 5 and 15 are remapped. Defaults of 3, 4 and 6 keep their
            // stored values. Moving 2 to 3 first does not collide, because no later default
            // statement reads 3.
            migrationBuilder.Sql("UPDATE PanelRelayConfigurations SET DefaultRelayUsage = 3 WHERE DefaultRelayUsage = 2 AND Discriminator = 'ODMRelayConfiguration'");   //Lock
            migrationBuilder.Sql("UPDATE PanelRelayConfigurations SET DefaultRelayUsage = 16 WHERE DefaultRelayUsage = 5 AND Discriminator = 'ODMRelayConfiguration'");  //Siren
            migrationBuilder.Sql("UPDATE PanelRelayConfigurations SET DefaultRelayUsage = 255 WHERE DefaultRelayUsage = 15 AND Discriminator = 'ODMRelayConfiguration'"); //User-defined

            // A single UPDATE evaluates each row once. A code of 2 becomes 3 and does not go on to
            // 4, as a value-by-value chain run in ascending order would. Codes 200 to 204 and 255
            // written earlier lie outside 0 to 3 and are untouched.
            migrationBuilder.Sql("UPDATE PanelInputConfigurations SET InputActionCode = InputActionCode + 1 WHERE InputActionCode >= 0 AND InputActionCode <= 3 AND InputUsage = 16 AND Discriminator = 'ODMInputConfiguration'"); //Lock (0 -> 1), Free Access (1 -> 2), Grant Entry (2 -> 3), Grant Exit (3 -> 4)
            // Must run before the next line writes 40. Otherwise old PIN interlock rows (20) would
            // become 40 and then 200.
            migrationBuilder.Sql("UPDATE PanelInputConfigurations SET InputActionCode = 200 WHERE InputActionCode = 40 AND InputUsage = 16 AND Discriminator = 'ODMInputConfiguration'"); //Lock With Schedule
            // 40 is free by now because the line above moved every old 40 to 200.
            migrationBuilder.Sql("UPDATE PanelInputConfigurations SET InputActionCode = 40 WHERE InputActionCode = 20 AND InputUsage = 16 AND Discriminator = 'ODMInputConfiguration'");  //PIN Mode (interlock) with if-behaviour
            migrationBuilder.Sql("UPDATE PanelInputConfigurations SET InputActionCode = 41 WHERE InputActionCode = 21 AND InputUsage = 16 AND Discriminator = 'ODMInputConfiguration'");  //PIN Mode (interior)
            migrationBuilder.Sql("UPDATE PanelInputConfigurations SET InputActionCode = 42 WHERE InputActionCode = 22 AND InputUsage = 16 AND Discriminator = 'ODMInputConfiguration'");  //PIN Mode (exterior)
            // Targets 44 to 46 are not read by any later statement, so the order among the
            // card-mode lines does not matter.
            migrationBuilder.Sql("UPDATE PanelInputConfigurations SET InputActionCode = 44 WHERE InputActionCode = 30 AND InputUsage = 16 AND Discriminator = 'ODMInputConfiguration'"); //Card Mode (interlock) with if-behaviour
            migrationBuilder.Sql("UPDATE PanelInputConfigurations SET InputActionCode = 45 WHERE InputActionCode = 31 AND InputUsage = 16 AND Discriminator = 'ODMInputConfiguration'"); //Card Mode (interior)
            migrationBuilder.Sql("UPDATE PanelInputConfigurations SET InputActionCode = 46 WHERE InputActionCode = 32 AND InputUsage = 16 AND Discriminator = 'ODMInputConfiguration'"); //Card Mode (exterior)
            // Only usage-16 rows are changed. After the 255 reset above, ODM rows with another
            // usage no longer hold 220 anyway.
            migrationBuilder.Sql("UPDATE PanelInputConfigurations SET InputActionCode = 142 WHERE InputActionCode = 220 AND InputUsage = 16 AND Discriminator = 'ODMInputConfiguration'"); //Card Mode (Dual Mode - Any)

            // No usage filter here. After the reset to 255, ODM rows still holding 230 to 234 have
            // usage 16 or a NULL usage. The new codes 201 to 204 are not read by any later
            // statement.
            migrationBuilder.Sql("UPDATE PanelInputConfigurations SET InputActionCode = 203 WHERE InputActionCode = 230 AND Discriminator = 'ODMInputConfiguration'"); //Interlock: Prevent pressing input of this door channel when another door channel is unlocked
            migrationBuilder.Sql("UPDATE PanelInputConfigurations SET InputActionCode = 201 WHERE InputActionCode = 231 AND Discriminator = 'ODMInputConfiguration'"); //Interlock: Prevent pressing input of this door channel when the selected door is unlocked
            migrationBuilder.Sql("UPDATE PanelInputConfigurations SET InputActionCode = 204 WHERE InputActionCode = 232 AND Discriminator = 'ODMInputConfiguration'"); //Interlock: Prevent closing relay of this door channel when another door channel is unlocked
            migrationBuilder.Sql("UPDATE PanelInputConfigurations SET InputActionCode = 202 WHERE InputActionCode = 233 AND Discriminator = 'ODMInputConfiguration'"); //Interlock: Prevent closing relay of this door channel when the selected door is unlocked
            // Target 8 is at least 3, so the Lock Control block below turns this row into 252 with
            // target 0, and the final subtraction leaves it at 52.
            migrationBuilder.Sql("UPDATE PanelInputConfigurations SET InputActionCode = 50, InputTarget = 8  WHERE InputActionCode = 234 AND Discriminator = 'ODMInputConfiguration'"); //Interlock: Double lock selected door

            // Old Lock Control codes 50 to 55 carry the lock state, and the old target carries the
            // direction: at most 1 is entry, 2 is exit, at least 3 is both. The new form puts the
            // direction in the code (250 entry, 251 exit, 252 both) and the state in the target.
            // Writing 250 to 252 first keeps converted rows from matching the later source codes
            // 50 to 55.
            migrationBuilder.Sql("UPDATE PanelInputConfigurations SET InputActionCode = 250, InputTarget = 0 WHERE InputActionCode = 50 AND InputTarget <= 1 AND InputUsage = 16 AND Discriminator = 'ODMInputConfiguration'"); //Lock Control (entry clear)
            // The exit case tests the target for exactly 2, so together with <= 1 and >= 3 every
            // integer target is covered. A NULL target matches none of the three.
            migrationBuilder.Sql("UPDATE PanelInputConfigurations SET InputActionCode = 251, InputTarget = 0 WHERE InputActionCode = 50 AND InputTarget = 2 AND InputUsage = 16 AND Discriminator = 'ODMInputConfiguration'"); //Lock Control (Exit clear)
            migrationBuilder.Sql("UPDATE PanelInputConfigurations SET InputActionCode = 252, InputTarget = 0 WHERE InputActionCode = 50 AND InputTarget >= 3 AND InputUsage = 16 AND Discriminator = 'ODMInputConfiguration'"); //Lock Control (Entry&Exit clear)
            // Same three-way split for old code 51, with the state stored as target 1. Example:
            // code 51 with target 3 becomes 252 with target 1, later 52 with target 1.
            migrationBuilder.Sql("UPDATE PanelInputConfigurations SET InputActionCode = 250, InputTarget = 1 WHERE InputActionCode = 51 AND InputTarget <= 1 AND InputUsage = 16 AND Discriminator = 'ODMInputConfiguration'"); //Lock Control (temporarily entry clear)
            migrationBuilder.Sql("UPDATE PanelInputConfigurations SET InputActionCode = 251, InputTarget = 1 WHERE InputActionCode = 51 AND InputTarget = 2 AND InputUsage = 16 AND Discriminator = 'ODMInputConfiguration'"); //Lock Control (temporarily exit clear)
            migrationBuilder.Sql("UPDATE PanelInputConfigurations SET InputActionCode = 252, InputTarget = 1 WHERE InputActionCode = 51 AND InputTarget >= 3 AND InputUsage = 16 AND Discriminator = 'ODMInputConfiguration'"); //Lock Control (temporarily entry&exit clear)
            migrationBuilder.Sql("UPDATE PanelInputConfigurations SET InputActionCode = 250, InputTarget = 2 WHERE InputActionCode = 52 AND InputTarget <= 1 AND InputUsage = 16 AND Discriminator = 'ODMInputConfiguration'"); //Lock Control (entry locked)
            migrationBuilder.Sql("UPDATE PanelInputConfigurations SET InputActionCode = 251, InputTarget = 2 WHERE InputActionCode = 52 AND InputTarget = 2 AND InputUsage = 16 AND Discriminator = 'ODMInputConfiguration'"); //Lock Control (exit locked)
            migrationBuilder.Sql("UPDATE PanelInputConfigurations SET InputActionCode = 252, InputTarget = 2 WHERE InputActionCode = 52 AND InputTarget >= 3 AND InputUsage = 16 AND Discriminator = 'ODMInputConfiguration'"); //Lock Control (Entry&Exit locked)
            // Example: old code 53 with target 2 becomes 251 with target 3 here, and 51 with
            // target 3 after the final subtraction.
            migrationBuilder.Sql("UPDATE PanelInputConfigurations SET InputActionCode = 250, InputTarget = 3 WHERE InputActionCode = 53 AND InputTarget <= 1 AND InputUsage = 16 AND Discriminator = 'ODMInputConfiguration'"); //Lock Control (temporarily entry locked)
            migrationBuilder.Sql("UPDATE PanelInputConfigurations SET InputActionCode = 251, InputTarget = 3 WHERE InputActionCode = 53 AND InputTarget = 2 AND InputUsage = 16 AND Discriminator = 'ODMInputConfiguration'"); //Lock Control (temporarily exit locked)
            migrationBuilder.Sql("UPDATE PanelInputConfigurations SET InputActionCode = 252, InputTarget = 3 WHERE InputActionCode = 53 AND InputTarget >= 3 AND InputUsage = 16 AND Discriminator = 'ODMInputConfiguration'"); //Lock Control (temporarily entry&exit locked)
            migrationBuilder.Sql("UPDATE PanelInputConfigurations SET InputActionCode = 250, InputTarget = 4 WHERE InputActionCode = 54 AND InputTarget <= 1 AND InputUsage = 16 AND Discriminator = 'ODMInputConfiguration'"); //Lock Control (double entry locked)
            migrationBuilder.Sql("UPDATE PanelInputConfigurations SET InputActionCode = 251, InputTarget = 4 WHERE InputActionCode = 54 AND InputTarget = 2 AND InputUsage = 16 AND Discriminator = 'ODMInputConfiguration'"); //Lock Control (double exit locked)
            migrationBuilder.Sql("UPDATE PanelInputConfigurations SET InputActionCode = 252, InputTarget = 4 WHERE InputActionCode = 54 AND InputTarget >= 3 AND InputUsage = 16 AND Discriminator = 'ODMInputConfiguration'"); //Lock Control (double Entry&Exit locked)
            // Old code 55 maps to target 8, not 5, so the new targets follow 0, 1, 2, 3, 4, 8
            // rather than the old code order.
            migrationBuilder.Sql("UPDATE PanelInputConfigurations SET InputActionCode = 250, InputTarget = 8 WHERE InputActionCode = 55 AND InputTarget <= 1 AND InputUsage = 16 AND Discriminator = 'ODMInputConfiguration'"); //Lock Control (permanent entry locked)
            migrationBuilder.Sql("UPDATE PanelInputConfigurations SET InputActionCode = 251, InputTarget = 8 WHERE InputActionCode = 55 AND InputTarget = 2 AND InputUsage = 16 AND Discriminator = 'ODMInputConfiguration'"); //Lock Control (permanent exit locked)
            migrationBuilder.Sql("UPDATE PanelInputConfigurations SET InputActionCode = 252, InputTarget = 8 WHERE InputActionCode = 55 AND InputTarget >= 3 AND InputUsage = 16 AND Discriminator = 'ODMInputConfiguration'"); //Lock Control (permanent Entry&Exit locked)
            // Runs only after every old 50 to 55 row has been translated, bringing 250, 251 and
            // 252 down to 50, 51 and 52. Doing this earlier would feed the converted rows back
            // into the statements above. The range also includes 253 and 254, and any usage-16 row
            // holding them is shifted to 53 or 54.
            migrationBuilder.Sql("UPDATE PanelInputConfigurations SET InputActionCode = InputActionCode - 200 WHERE InputActionCode >= 250 AND InputActioNCode <= 254 AND InputUsage = 16 AND Discriminator = 'ODMInputConfiguration'");

            //Reader special actions mostly follow the same pattern of replacing the value - 1 with the value
            migrationBuilder.Sql("UPDATE Readers SET SpecialActionCode0 = 3 WHERE SpecialActionCode0 = 2");     //Lock
            // Each of the five reader slots, SpecialActionCode0 to SpecialActionCode4, gets the
            // same mapping. No filter is applied, so every reader row is affected. Codes 0 to 2
            // are shifted in descending order (2 to 3, then 1 to 2, then 0 to 1) so each value
            // moves only once.
            migrationBuilder.Sql("UPDATE Readers SET SpecialActionCode1 = 3 WHERE SpecialActionCode1 = 2");     //Lock
            migrationBuilder.Sql("UPDATE Readers SET SpecialActionCode2 = 3 WHERE SpecialActionCode2 = 2");     //Lock
            migrationBuilder.Sql("UPDATE Readers SET SpecialActionCode3 = 3 WHERE SpecialActionCode3 = 2");     //Lock
            migrationBuilder.Sql("UPDATE Readers SET SpecialActionCode4 = 3 WHERE SpecialActionCode4 = 2");     //Lock
            // Safe only because the lines above have already moved every 2 to 3. Example: a slot
            // holding 1 is untouched by the 2-to-3 lines, becomes 2 here, and is not matched by
            // the 0-to-1 lines that follow.
            migrationBuilder.Sql("UPDATE Readers SET SpecialActionCode0 = 2 WHERE SpecialActionCode0 = 1");     //Free Access
            migrationBuilder.Sql("UPDATE Readers SET SpecialActionCode1 = 2 WHERE SpecialActionCode1 = 1");     //Free Access
            migrationBuilder.Sql("UPDATE Readers SET SpecialActionCode2 = 2 WHERE SpecialActionCode2 = 1");     //Free Access
            migrationBuilder.Sql("UPDATE Readers SET SpecialActionCode3 = 2 WHERE SpecialActionCode3 = 1");     //Free Access
            migrationBuilder.Sql("UPDATE Readers SET SpecialActionCode4 = 2 WHERE SpecialActionCode4 = 1");     //Free Access
            // Comes last in the 0 to 2 shift because 1 has just been vacated.
            migrationBuilder.Sql("UPDATE Readers SET SpecialActionCode0 = 1 WHERE SpecialActionCode0 = 0");     //Grant Entry
            migrationBuilder.Sql("UPDATE Readers SET SpecialActionCode1 = 1 WHERE SpecialActionCode1 = 0");     //Grant Entry
            migrationBuilder.Sql("UPDATE Readers SET SpecialActionCode2 = 1 WHERE SpecialActionCode2 = 0");     //Grant Entry
            migrationBuilder.Sql("UPDATE Readers SET SpecialActionCode3 = 1 WHERE SpecialActionCode3 = 0");     //Grant Entry
            migrationBuilder.Sql("UPDATE Readers SET SpecialActionCode4 = 1 WHERE SpecialActionCode4 = 0");     //Grant Entry
            // Codes 64 to 66 map to 17 to 19. None of these targets is a source code in any later
            // reader statement, so this block can run in any order relative to the ones after it.
            migrationBuilder.Sql("UPDATE Readers SET SpecialActionCode0 = 17 WHERE SpecialActionCode0 = 64");    //Lock with schedule
            migrationBuilder.Sql("UPDATE Readers SET SpecialActionCode1 = 17 WHERE SpecialActionCode1 = 64");    //Lock with schedule
            migrationBuilder.Sql("UPDATE Readers SET SpecialActionCode2 = 17 WHERE SpecialActionCode2 = 64");    //Lock with schedule
            migrationBuilder.Sql("UPDATE Readers SET SpecialActionCode3 = 17 WHERE SpecialActionCode3 = 64");    //Lock with schedule
            migrationBuilder.Sql("UPDATE Readers SET SpecialActionCode4 = 17 WHERE SpecialActionCode4 = 64");    //Lock with schedule
            migrationBuilder.Sql("UPDATE Readers SET SpecialActionCode0 = 18 WHERE SpecialActionCode0 = 65");    //PIN Mode
            migrationBuilder.Sql("UPDATE Readers SET SpecialActionCode1 = 18 WHERE SpecialActionCode1 = 65");    //PIN Mode
            migrationBuilder.Sql("UPDATE Readers SET SpecialActionCode2 = 18 WHERE SpecialActionCode2 = 65");    //PIN Mode
            migrationBuilder.Sql("UPDATE Readers SET SpecialActionCode3 = 18 WHERE SpecialActionCode3 = 65");    //PIN Mode
            migrationBuilder.Sql("UPDATE Readers SET SpecialActionCode4 = 18 WHERE SpecialActionCode4 = 65");    //PIN Mode
            migrationBuilder.Sql("UPDATE Readers SET SpecialActionCode0 = 19 WHERE SpecialActionCode0 = 66");    //Card Mode
            migrationBuilder.Sql("UPDATE Readers SET SpecialActionCode1 = 19 WHERE SpecialActionCode1 = 66");    //Card Mode
            migrationBuilder.Sql("UPDATE Readers SET SpecialActionCode2 = 19 WHERE SpecialActionCode2 = 66");    //Card Mode
            migrationBuilder.Sql("UPDATE Readers SET SpecialActionCode3 = 19 WHERE SpecialActionCode3 = 66");    //Card Mode
            migrationBuilder.Sql("UPDATE Readers SET SpecialActionCode4 = 19 WHERE SpecialActionCode4 = 66");    //Card Mode
            // Codes 128 to 130 map to 33 to 35, one slot at a time, with the same five-column
            // pattern.
            migrationBuilder.Sql("UPDATE Readers SET SpecialActionCode0 = 33 WHERE SpecialActionCode0 = 128");   //Interlock: Prevent unlocking when another door is unlocked
            migrationBuilder.Sql("UPDATE Readers SET SpecialActionCode1 = 33 WHERE SpecialActionCode1 = 128");   //Interlock: Prevent unlocking when another door is unlocked
            migrationBuilder.Sql("UPDATE Readers SET SpecialActionCode2 = 33 WHERE SpecialActionCode2 = 128");   //Interlock: Prevent unlocking when another door is unlocked
            migrationBuilder.Sql("UPDATE Readers SET SpecialActionCode3 = 33 WHERE SpecialActionCode3 = 128");   //Interlock: Prevent unlocking when another door is unlocked
            migrationBuilder.Sql("UPDATE Readers SET SpecialActionCode4 = 33 WHERE SpecialActionCode4 = 128");   //Interlock: Prevent unlocking when another door is unlocked
            migrationBuilder.Sql("UPDATE Readers SET SpecialActionCode0 = 34 WHERE SpecialActionCode0 = 129");   //Interlock: Prevent unlocking when the selected door is unlocked
            migrationBuilder.Sql("UPDATE Readers SET SpecialActionCode1 = 34 WHERE SpecialActionCode1 = 129");   //Interlock: Prevent unlocking when the selected door is unlocked
            migrationBuilder.Sql("UPDATE Readers SET SpecialActionCode2 = 34 WHERE SpecialActionCode2 = 129");   //Interlock: Prevent unlocking when the selected door is unlocked
            migrationBuilder.Sql("UPDATE Readers SET SpecialActionCode3 = 34 WHERE SpecialActionCode3 = 129");   //Interlock: Prevent unlocking when the selected door is unlocked
            migrationBuilder.Sql("UPDATE Readers SET SpecialActionCode4 = 34 WHERE SpecialActionCode4 = 129");   //Interlock: Prevent unlocking when the selected door is unlocked
            migrationBuilder.Sql("UPDATE Readers SET SpecialActionCode0 = 35 WHERE SpecialActionCode0 = 130");   //Interlock: Prevent clearing when another door is unlocked
            migrationBuilder.Sql("UPDATE Readers SET SpecialActionCode1 = 35 WHERE SpecialActionCode1 = 130");   //Interlock: Prevent clearing when another door is unlocked
            migrationBuilder.Sql("UPDATE Readers SET SpecialActionCode2 = 35 WHERE SpecialActionCode2 = 130");   //Interlock: Prevent clearing when another door is unlocked
            migrationBuilder.Sql("UPDATE Readers SET SpecialActionCode3 = 35 WHERE SpecialActionCode3 = 130");   //Interlock: Prevent clearing when another door is unlocked
            migrationBuilder.Sql("UPDATE Readers SET SpecialActionCode4 = 35 WHERE SpecialActionCode4 = 130");   //Interlock: Prevent clearing when another door is unlocked
            // Codes 160 to 162 map to 49 to 51. These values are not read by any later reader
            // statement.
            migrationBuilder.Sql("UPDATE Readers SET SpecialActionCode0 = 49 WHERE SpecialActionCode0 = 160");   //Interlock: Prevent unlocking when another door is unlocked
            migrationBuilder.Sql("UPDATE Readers SET SpecialActionCode1 = 49 WHERE SpecialActionCode1 = 160");   //Interlock: Prevent unlocking when another door is unlocked
            migrationBuilder.Sql("UPDATE Readers SET SpecialActionCode2 = 49 WHERE SpecialActionCode2 = 160");   //Interlock: Prevent unlocking when another door is unlocked
            migrationBuilder.Sql("UPDATE Readers SET SpecialActionCode3 = 49 WHERE SpecialActionCode3 = 160");   //Interlock: Prevent unlocking when another door is unlocked
            migrationBuilder.Sql("UPDATE Readers SET SpecialActionCode4 = 49 WHERE SpecialActionCode4 = 160");   //Interlock: Prevent unlocking when another door is unlocked
            migrationBuilder.Sql("UPDATE Readers SET SpecialActionCode0 = 50 WHERE SpecialActionCode0 = 161");   //Interlock: Prevent unlocking when the selected door is unlocked
            migrationBuilder.Sql("UPDATE Readers SET SpecialActionCode1 = 50 WHERE SpecialActionCode1 = 161");   //Interlock: Prevent unlocking when the selected door is unlocked
            migrationBuilder.Sql("UPDATE Readers SET SpecialActionCode2 = 50 WHERE SpecialActionCode2 = 161");   //Interlock: Prevent unlocking when the selected door is unlocked
            migrationBuilder.Sql("UPDATE Readers SET SpecialActionCode3 = 50 WHERE SpecialActionCode3 = 161");   //Interlock: Prevent unlocking when the selected door is unlocked
            migrationBuilder.Sql("UPDATE Readers SET SpecialActionCode4 = 50 WHERE SpecialActionCode4 = 161");   //Interlock: Prevent unlocking when the selected door is unlocked
            migrationBuilder.Sql("UPDATE Readers SET SpecialActionCode0 = 51 WHERE SpecialActionCode0 = 162");   //Interlock: Prevent clearing when another door is unlocked
            migrationBuilder.Sql("UPDATE Readers SET SpecialActionCode1 = 51 WHERE SpecialActionCode1 = 162");   //Interlock: Prevent clearing when another door is unlocked
            migrationBuilder.Sql("UPDATE Readers SET SpecialActionCode2 = 51 WHERE SpecialActionCode2 = 162");   //Interlock: Prevent clearing when another door is unlocked
            migrationBuilder.Sql("UPDATE Readers SET SpecialActionCode3 = 51 WHERE SpecialActionCode3 = 162");   //Interlock: Prevent clearing when another door is unlocked
            migrationBuilder.Sql("UPDATE Readers SET SpecialActionCode4 = 51 WHERE SpecialActionCode4 = 162");   //Interlock: Prevent clearing when another door is unlocked
            // Codes 192 to 195 are shifted up by 5 to 197 to 200. Because the targets are never
            // sources of a later statement, the ascending order does not chain. Example: 192
            // becomes 197, and the 193 lines do not match it.
            migrationBuilder.Sql("UPDATE Readers SET SpecialActionCode0 = 197 WHERE SpecialActionCode0 = 192");  //Lock Control (entry clear)
            migrationBuilder.Sql("UPDATE Readers SET SpecialActionCode1 = 197 WHERE SpecialActionCode1 = 192");  //Lock Control (entry clear)
            migrationBuilder.Sql("UPDATE Readers SET SpecialActionCode2 = 197 WHERE SpecialActionCode2 = 192");  //Lock Control (entry clear)
            migrationBuilder.Sql("UPDATE Readers SET SpecialActionCode3 = 197 WHERE SpecialActionCode3 = 192");  //Lock Control (entry clear)
            migrationBuilder.Sql("UPDATE Readers SET SpecialActionCode4 = 197 WHERE SpecialActionCode4 = 192");  //Lock Control (entry clear)
            migrationBuilder.Sql("UPDATE Readers SET SpecialActionCode0 = 198 WHERE SpecialActionCode0 = 193");  //Lock Control (exit clear)
            migrationBuilder.Sql("UPDATE Readers SET SpecialActionCode1 = 198 WHERE SpecialActionCode1 = 193");  //Lock Control (exit clear)
            migrationBuilder.Sql("UPDATE Readers SET SpecialActionCode2 = 198 WHERE SpecialActionCode2 = 193");  //Lock Control (exit clear)
            migrationBuilder.Sql("UPDATE Readers SET SpecialActionCode3 = 198 WHERE SpecialActionCode3 = 193");  //Lock Control (exit clear)
            migrationBuilder.Sql("UPDATE Readers SET SpecialActionCode4 = 198 WHERE SpecialActionCode4 = 193");  //Lock Control (exit clear)
            migrationBuilder.Sql("UPDATE Readers SET SpecialActionCode0 = 199 WHERE SpecialActionCode0 = 194");  //Lock Control (entry&exit clear)
            migrationBuilder.Sql("UPDATE Readers SET SpecialActionCode1 = 199 WHERE SpecialActionCode1 = 194");  //Lock Control (entry&exit clear)
            migrationBuilder.Sql("UPDATE Readers SET SpecialActionCode2 = 199 WHERE SpecialActionCode2 = 194");  //Lock Control (entry&exit clear)
            migrationBuilder.Sql("UPDATE Readers SET SpecialActionCode3 = 199 WHERE SpecialActionCode3 = 194");  //Lock Control (entry&exit clear)
            migrationBuilder.Sql("UPDATE Readers SET SpecialActionCode4 = 199 WHERE SpecialActionCode4 = 194");  //Lock Control (entry&exit clear)
            // Only codes up to 195 are remapped in this block. Reader codes 196 and above keep
            // their stored values.
            migrationBuilder.Sql("UPDATE Readers SET SpecialActionCode0 = 200 WHERE SpecialActionCode0 = 195");  //Lock Control (entry locked)
            migrationBuilder.Sql("UPDATE Readers SET SpecialActionCode1 = 200 WHERE SpecialActionCode1 = 195");  //Lock Control (entry locked)
            migrationBuilder.Sql("UPDATE Readers SET SpecialActionCode2 = 200 WHERE SpecialActionCode2 = 195");  //Lock Control (entry locked)
            migrationBuilder.Sql("UPDATE Readers SET SpecialActionCode3 = 200 WHERE SpecialActionCode3 = 195");  //Lock Control (entry locked)
            migrationBuilder.Sql("UPDATE Readers SET SpecialActionCode4 = 200 WHERE SpecialActionCode4 = 195");  //Lock Control (entry locked)

            //Some panel actions types were mysteriously changed. Also exists on other panel types so no valid discriminator is placed.
            migrationBuilder.Sql("UPDATE PanelInputConfigurations SET ActionType = 177 WHERE ActionType = 184 AND Discriminator = 'PRSInputConfiguration'"); //Lock Control (temporarily entry clear)
            // No filter, so every PanelActions row with action type 184 is changed.
            migrationBuilder.Sql("UPDATE PanelActions SET ActionType = 177 WHERE ActionType = 184");
            migrationBuilder.Sql("UPDATE PanelInputConfigurations SET ActionType = 178 WHERE ActionType = 185 AND Discriminator = 'PRSInputConfiguration'"); //Lock Control (temporarily exit clear)
            migrationBuilder.Sql("UPDATE PanelActions SET ActionType = 178 WHERE ActionType = 185");
            // Maps 192 to 165, outside the 177 to 180 run used by the other pairs.
            migrationBuilder.Sql("UPDATE PanelInputConfigurations SET ActionType = 165 WHERE ActionType = 192 AND Discriminator = 'PRSInputConfiguration'"); //Lock Control (temporarily entry&exit clear)
            migrationBuilder.Sql("UPDATE PanelActions SET ActionType = 165 WHERE ActionType = 192");
            migrationBuilder.Sql("UPDATE PanelInputConfigurations SET ActionType = 179 WHERE ActionType = 193 AND Discriminator = 'PRSInputConfiguration'"); //Lock Control (temporarily entry locked)
            migrationBuilder.Sql("UPDATE PanelActions SET ActionType = 179 WHERE ActionType = 193");
            migrationBuilder.Sql("UPDATE PanelInputConfigurations SET ActionType = 180 WHERE ActionType = 194 AND Discriminator = 'PRSInputConfiguration'"); //Lock Control (temporarily exit locked)
            migrationBuilder.Sql("UPDATE PanelActions SET ActionType = 180 WHERE ActionType = 194");
        }

        /// <summary>
        /// Only the four door columns are removed. Input, relay, reader and action codes stay in
        /// the new numbering, and inputs changed from usage 6 to 16 are not restored to 6.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping this column discards the input indexes copied onto doors by Up.
            migrationBuilder.DropColumn(
                name: "DoNotUnlockInput",
                table: "Doors");

            migrationBuilder.DropColumn(
                name: "DoNotUnlockInputOutsideRequestOnly",
                table: "Doors");

            migrationBuilder.DropColumn(
                name: "DoNotUnlockInputWhenOff",
                table: "Doors");

            migrationBuilder.DropColumn(
                name: "KeepUnlockedInputWhenOff",
                table: "Doors");
        }
    }
}
