/*
 * Builds a complete panel configuration in one pass. FromIOPanel first fills every device, door,
 * elevator, reader, input and output slot with fixed defaults, then overwrites the slots that the
 * stored doors, inputs and outputs map to. Stored rows are matched to slots by door number or
 * IndexOnPanel, so unmatched slots keep their defaults and rows that map outside the table are
 * dropped. Time-zone ids become panel indices through FindTimeZoneIndex over the ordered time-zone
 * tables, and holiday-group ids become the GroupIndex of the matching group.
 */
using System;
using System.Buffers;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Linq.Expressions;
using ProtectorNet.ByteTools;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using IPanelModel = ProtectorNet.Controllers.Gen1.Abstract.IPanelModel;

namespace ProtectorNet.ByteTable
{
	public class PRSIOCombinedConfigTable : IValidatableObject, IPRSCombinedConfigTable
	{
#region Tables

		/// <summary>
		/// Starts every table collection empty, so an instance made here holds no rows until
		/// FromIOPanel or a caller adds them.
		/// </summary>
		public PRSIOCombinedConfigTable(IPanelModel panelModel)
		{
			DeviceConfigTables = new PRSDDeviceConfigTableCollection();
			ReaderConfigTables = new PRSDReaderConfigTableCollection();
			DoorConfigTables = new PRSDDoorConfigTableCollection();
			InputConfigTables = new PRSInputConfigTableCollection();
			OutputConfigTables = new PRSOutputConfigTableCollection();
			ElevatorConfigTables = new PRSEElevatorConfigTableCollection();
			PanelModel = panelModel;
		}

        public PRSDDeviceConfigTableCollection DeviceConfigTables { get; set; }

        public PRSDReaderConfigTableCollection ReaderConfigTables { get; set; }

        public PRSDDoorConfigTableCollection DoorConfigTables { get; set; }

        public PRSInputConfigTableCollection InputConfigTables { get; set; }

        public PRSOutputConfigTableCollection OutputConfigTables { get; set; }

        public PRSEElevatorConfigTableCollection ElevatorConfigTables { get; set; }

        public IPanelModel PanelModel { get; }


        /// <summary>
        /// The combined table adds no checks of its own and always returns an empty list.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
		{
			var results = new List<ValidationResult>();

			return results;
		}

		/// <summary>
		/// Collects the distinct ExpanderIndex values of floors with no DeletedOn and ORs one flag
		/// per value. For example, floors on expanders 1, 1 and 3 give Expander1 | Expander3.
		/// Values outside 1 to 8 add nothing, and an elevator with no live floors gives
		/// Expanders.None.
		/// </summary>
		private static Expanders CalculateUsedExpanders(Elevator elevator)
		{
			var expanders = Expanders.None;
			var series = elevator.Floors.Where(f => !f.DeletedOn.HasValue).Select(f => f.ExpanderIndex).Distinct().ToList();
			foreach (var floor in series)
			{
				switch (floor)
				{
					case 1: expanders |= Expanders.Expander1; break;
					case 2: expanders |= Expanders.Expander2; break;
					case 3: expanders |= Expanders.Expander3; break;
					case 4: expanders |= Expanders.Expander4; break;
					case 5: expanders |= Expanders.Expander5; break;
					case 6: expanders |= Expanders.Expander6; break;
					case 7: expanders |= Expanders.Expander7; break;
					case 8: expanders |= Expanders.Expander8; break;
				}
			}

			return expanders;
		}


		/// <summary>
		/// Builds a fresh table from fixed defaults and then copies the stored door, input and
		/// output settings into the matching slots. It throws InvalidOperationException when an
		/// input or output names a time zone that is not in its time-zone table. The time-zone
		/// tables are ordered once up front, so index lookups see the same order as the table sent
		/// with them.
		/// </summary>
		public static PRSIOCombinedConfigTable FromIOPanel(IOPanel panel, IPanelModel panelModel, PRSInputConfigTableCollection inputs, PRSOutputConfigTableCollection outputs, PRSDDoorConfigTableCollection doors, PRSDeviceHolidayGroupTableCollection groups, PRSInputTimeZoneTableCollection inputTimeZones, PRSOutputTimeZoneTableCollection outputTimeZones, IEnumerable<PanelAction> actionsRaw, PRSDActionTableCollection actionCollection)
		{
			var combinedConfigTable = new PRSIOCombinedConfigTable(panelModel);
			var inputTimezoneEntries = inputTimeZones.AsOrdered().ToArray();
			var outputTimezonesEntries = outputTimeZones.AsOrdered().ToArray();

			// Every table is sized for this many expanders, whatever panel.NumberOfIO8Expanders
			// says.
			const int maximumIO8Expanders = 16;

			for (var i = 1; i <= maximumIO8Expanders; i++)
			{
				var deviceType = DeviceType.Disabled;
				// Addresses up to the configured count become IO8 boards, and the rest stay
				// Disabled but are still listed. For example, 3 expanders give addresses 1 to 3 as
				// IO8_Board and 4 to 16 as Disabled. A count above 16 is capped by the loop.
				if (panel.NumberOfIO8Expanders >= i)
					deviceType = DeviceType.IO8_Board;
				var devEntry = new PRSDDeviceConfigTable()
				{
					DeviceAddress = (byte)i,
					DeviceType = deviceType,
					DeviceConfigIndex = 0,
					Enabled = true,
				};
				combinedConfigTable.DeviceConfigTables.Add(devEntry);
			}

			// This gives 16 * 4 + 8 = 72 door slots, numbered 0 to 71.
			var totalDoors = maximumIO8Expanders * 4 + 8 /*PRSD R1x8*/;
			for (var i = 0; i < totalDoors; i++)
			{
				// DeviceId gives each unconfigured door a distinct negative value: door 0 gets -2
				// and door 1 gets -3. The unchecked cast keeps the wrap into int from throwing
				// when overflow checks are on.
				var entry = new PRSDDoorConfigTable
				{
					DoorNum = i,
					TimeZoneIndex = 0,
					DeviceId = unchecked((int)(0xFFFFFFFF - i - 1)),
					RexTimeout = 50,
					HandicapUnlockDelay = 1,
					HandicapUnlockTime = 5,
					UnlockTime = 50,
					UnlockDelay = 0,
					AllowedHeldOpenTime = 300,
				};
				combinedConfigTable.DoorConfigTables.Add(entry);
			}

			// Four elevator slots start with no relays, floors or linked expanders, because no
			// stored elevator data is merged later in this method.
			for (var i = 0; i < 4 /*PRSD-E1x4*/; i++)
			{
				var elevator = new PRSEElevatorConfigTable();
				elevator.SetDefaults();

				elevator.ElevatorNum = (byte)i;
				elevator.StartRelayIndex = 0;
				elevator.EndRelayIndex = 0;
				elevator.LinkedExpanders = Expanders.None;
				elevator.NumberOfFloors = 0;

				combinedConfigTable.ElevatorConfigTables.Add(elevator);
			}

			for (var i = 0; i < 8; i++)
			{
				var r = new PRSDReaderConfigTable();
				r.SetDefaults();

				// All eight readers stay disabled here, because no stored reader data is merged
				// later in this method.
				r.Disabled = true;
				r.ReaderNum = i;
				r.SameCardFilterInterval = 0;
				r.ReaderInputInterval = 50;
				r.BackToBackInterferenceFilterInterval = 20;
				r.KeyPadInputInterval = 50;

				combinedConfigTable.ReaderConfigTables.Add(r);
			}

			// There are 16 * 6 = 96 input slots with IndexOnPanel 0 to 95. Only these indices can
			// take stored input settings below.
			for (var i = 0; i < maximumIO8Expanders * 6; i++)
			{
				var input = new PRSInputConfigTable();
				input.SetDefaults();

				input.InputUsage = (int)InputUsageCode.NotUsed;
				input.ReportEnd = true;
				input.DoNotReportEvents = false;
				input.IndexOnPanel = i;

				combinedConfigTable.InputConfigTables.Add(input);
			}

			for (var i = 0; i < maximumIO8Expanders * 6; i++)
			{
				var output = new PRSOutputConfigTable();
				output.SetDefaults();

				output.RelayUsage = (int)RelayUsageCode.NotUsed;
				output.IndexOnPanel = i;
				combinedConfigTable.OutputConfigTables.Add(output);
			}

			//
			// Doors
			//

			foreach (var door in doors.AsOrdered())
			{
				// Stored door numbers are shifted up by IOMAP.R1_MAX_IO_COUNT to find their slot.
				// A door whose shifted number is not 0 to 71 finds no slot and is skipped.
				var matching = combinedConfigTable.DoorConfigTables.Where(a => a.DoorNum == door.DoorNum + (int)IOMAP.R1_MAX_IO_COUNT).FirstOrDefault();
				if (matching == null)
					continue;

				matching.AllowedHeldOpenTime = door.AllowedHeldOpenTime;
				matching.AperioAddress = door.AperioAddress;
				matching.AutoOpenerNotOpenedWithCard = door.AutoOpenerNotOpenedWithCard;
				matching.AutoOpenerOpenWithMotion = door.AutoOpenerOpenWithMotion;
				matching.AutoOpenerOpenWithRex = door.AutoOpenerOpenWithRex;
				matching.CustomerId = door.CustomerId;
				matching.DeviceId = door.DeviceId;
				matching.DisableForcedOpen = door.DisableForcedOpen;
				matching.DisableForcedOpenBuzzer = door.DisableForcedOpenBuzzer;
				matching.DisableForcedOpenBuzzerStoppedByDoorClose = door.DisableForcedOpenBuzzerStoppedByDoorClose;
				matching.DisableHeldOpen = door.DisableHeldOpen;
				matching.DisableHeldOpenBuzzer = door.DisableHeldOpenBuzzer;
				matching.DisableHeldOpenBuzzerStoppedByDoorClose = door.DisableHeldOpenBuzzerStoppedByDoorClose;
				matching.DisableLockAfterDoorOpen = door.DisableLockAfterDoorOpen;
				matching.DisableUnlockByMotion = door.DisableUnlockByMotion;
				matching.DoNotUnlockIfPairedDoorOpen = door.DoNotUnlockIfPairedDoorOpen;
				matching.DoNotUnlockOnEmergencyAlarm = door.DoNotUnlockOnEmergencyAlarm;
				matching.DualCredentialFirstCardMustBeSupervisor = door.DualCredentialFirstCardMustBeSupervisor;
				matching.EnableAPB = door.EnableAPB;
				matching.EnableAPBTimeOut = door.EnableAPBTimeOut;
				matching.HandicapOpenerExists = door.HandicapOpenerExists;
				matching.HandicapUnlockDelay = door.HandicapUnlockDelay;
				matching.HandicapUnlockTime = door.HandicapUnlockTime;
				matching.HolidayGroupIndex = door.HolidayGroupIndex;
				// A set input number is offset by 0x40 before it is sent, and null stays null.
				matching.KeepDoorUnlockedWhileInputActive = door.KeepDoorUnlockedWhileInputActive == null ? (int?)null : (door.KeepDoorUnlockedWhileInputActive + 0x40);
				matching.KeepUnlockedInputWhenOff = door.KeepUnlockedInputWhenOff;
				matching.OutsideAreaNumber = door.OutsideAreaNumber;
				matching.PanelId = door.PanelId;
				matching.PlaySoundOnDoorOpen = door.PlaySoundOnDoorOpen;
				matching.RexTimeout = door.RexTimeout;
				matching.UnlockDelay = door.UnlockDelay;
				matching.UnlockTime = door.UnlockTime;
				matching.UseGlobalBuzzer = door.UseGlobalBuzzer;
				matching.SmartPowerControl = door.SmartPowerControl;
				matching.ComplyWithAlarmControl = door.ComplyWithAlarmControl;
				matching.SuppressMotionOnDoorOpen = door.SuppressMotionOnDoorOpen;
				matching.EnableHeldOpenInPublicMode = door.EnableHeldOpenInPublicMode;
				matching.DisableHeldOpenPreWarning = door.DisableHeldOpenPreWarning;
				matching.HeldOpenBuzzerTime = door.HeldOpenBuzzerTime;
				matching.HeldOpenPublicBuzzerTime = door.HeldOpenPublicBuzzerTime;
				matching.REXUnlockTime = door.REXUnlockTime;
				matching.DefaultSecurityLevel = door.DefaultSecurityLevel;
				matching.FirstCardInHoldOff = door.FirstCardInHoldOff;
				matching.DoNotUnlockInput = door.DoNotUnlockInput;
				matching.DoNotUnlockInputOutsideRequestOnly = door.DoNotUnlockInputOutsideRequestOnly;
				matching.DoNotUnlockInputWhenOff = door.DoNotUnlockInputWhenOff;
			}

			//
			// Inputs
			//
			var invalidInputUsages = new[] { (int)InputUsageCode.NotUsed, (int)InputUsageCode.ModemRing, (int)InputUsageCode.PanelTamper, (int)InputUsageCode.ACFailure };
			// Inputs with these usages are never merged, so their slots keep the NotUsed default.
			foreach (var input in inputs.Where(a => !invalidInputUsages.Contains(a.InputUsage)))
			{
				// When two stored inputs share an IndexOnPanel, the later one overwrites the
				// earlier one.
				var matching = combinedConfigTable.InputConfigTables.Where(a => a.IndexOnPanel == input.IndexOnPanel).FirstOrDefault();
				if (matching == null)
					continue;

				matching.Delay = input.Delay;
				matching.Delay = input.Delay;
				matching.DetectionTime = input.DetectionTime;
				// The panel flag is the inverse of ReportEnd, so an input that reports its end has
				// DoNotReportEvents false.
				matching.DoNotReportEvents = !input.ReportEnd;
				matching.Duration = input.Duration;
				matching.HolidayGroupId = input.HolidayGroupId;
				// Lockdown is sent to the panel as Alarm, and every other usage passes through
				// unchanged.
				matching.InputUsage = input.InputUsage == (int)InputUsageCode.Lockdown ? (int)InputUsageCode.Alarm : input.InputUsage;
				matching.IsInverted = input.IsInverted;
				matching.IsSupervised = input.IsSupervised;
				matching.ReportEnd = input.ReportEnd;
				matching.ReportStart = input.ReportStart;
				matching.TimeZoneId = input.TimeZoneId;
				matching.ActionType = input.ActionType;
				matching.Target = input.Target;
				matching.Condition = input.Condition;
				matching.Param1 = input.Param1;
				matching.Param2 = input.Param2;
				matching.SoftwareInput = input.SoftwareInput;
				matching.SoftwareInputInitValue = input.SoftwareInputInitValue;
				matching.UseLinkedInput = input.UseLinkedInput;
				matching.UseLinkedRelay = input.UseLinkedRelay;
				matching.LinkedIOIndex = input.LinkedIOIndex;

				// For floor actions, each parameter holds the elevator in the high byte and the
				// floor in the low byte, and a zero part is replaced by 0xFF. This overrides the
				// Param1 and Param2 copied above. For example, 0x0203 stays 0x0203, 0x0200 becomes
				// 0x02FF and 0 becomes 0xFFFF.
				if (input.ActionType == (int)ActionType.MoveToFloor || input.ActionType == (int)ActionType.TaskPriority || input.ActionType == (int)ActionType.LiftFloor)
				{
					var p1ElevatorNumber = input.Param1 >> 8;
					var p1FloorNumber = input.Param1 - (p1ElevatorNumber << 8);

					var p2ElevatorNumber = input.Param2 >> 8;
					var p2FloorNumber = input.Param2 - (p2ElevatorNumber << 8);

					matching.Param1 = (p1FloorNumber == 0 ? 0xFF : p1FloorNumber) | ((p1ElevatorNumber == 0 ? 0xFF : p1ElevatorNumber) << 8);
					matching.Param2 = (p2FloorNumber == 0 ? 0xFF : p2FloorNumber) | ((p2ElevatorNumber == 0 ? 0xFF : p2ElevatorNumber) << 8);
				}

				matching.ConditionTarget = input.ConditionTarget;
				matching.UnconditionalPulse = input.UnconditionalPulse;
				// A set door index is shifted by 8, and null stays null.
				matching.DoorIndex = input.DoorIndex == null ? (int?)null : (input.DoorIndex + 8);

				// The on and off action ids are passed as a getter over the stored input and a
				// setter into this slot, together with the raw actions and the action table.
				PRSDCombinedConfigTable.SetupActionEntry(() => input.OnActionId, id => matching.OnActionId = id, actionsRaw, actionCollection);
				PRSDCombinedConfigTable.SetupActionEntry(() => input.OffActionId, id => matching.OffActionId = id, actionsRaw, actionCollection);


				// The existence check must come first, because FindTimeZoneIndex returns an index
				// even for an id it never finds.
				if (matching.TimeZoneId.HasValue)
				{
					var matchingTimeZone = inputTimezoneEntries.Where(a => a.TimeZoneId == input.TimeZoneId).FirstOrDefault();
					if (matchingTimeZone == null)
						throw new InvalidOperationException($"Input Tz with id {matching.TimeZoneId} specified but not found for input {input.Name}");
					matching.TimeZoneIndex = PRSIOCombinedConfigTable.FindTimeZoneIndex(inputTimezoneEntries, input.TimeZoneId.Value);
				}

				// Unlike a missing time zone, a missing holiday group does not throw; GroupIndex
				// is simply left unset.
				if (matching.HolidayGroupId.HasValue)
				{
					var matchingGroup = groups.Where(a => a.Id == input.HolidayGroupId).FirstOrDefault();
					if (matchingGroup != null)
						matching.GroupIndex = matchingGroup.GroupIndex;
				}

			}

			//
			// Outputs
			//
			var invalidOutputUsages = new[] { (int)RelayUsageCode.NotUsed, (int)RelayUsageCode.KeypadBuzzer, (int)RelayUsageCode.PanelBuzzer, (int)RelayUsageCode.ShuntTamper };
			// Outputs with these usages are never merged, so their slots keep the NotUsed default.
			foreach (var output in outputs.Where(a => !invalidOutputUsages.Contains(a.RelayUsage)))
			{
				// As with inputs, a later output with the same IndexOnPanel overwrites an earlier
				// one, and indices outside 0 to 95 are skipped.
				var matching = combinedConfigTable.OutputConfigTables.Where(a => a.IndexOnPanel == output.IndexOnPanel).FirstOrDefault();
				if (matching == null)
					continue;

				matching.DoNotReportEvents = output.DoNotReportEvents;
				matching.HolidayGroupId = output.HolidayGroupId;
				matching.IsNormallyClosed = output.IsNormallyClosed;
				matching.Name = output.Name;
				matching.Protected = output.Protected;
				matching.ParentPanelId = output.ParentPanelId;
				matching.RelayUsage = output.RelayUsage;
				matching.ResetValue = output.ResetValue;
				matching.TimeZoneId = output.TimeZoneId;
				matching.CustomerId = output.CustomerId;
				matching.Target = output.Target;
				// A set door index is shifted by 8, the same as for inputs.
				matching.DoorIndex = output.DoorIndex == null ? (int?)null : (output.DoorIndex + 8);

				// The time zone is checked for existence before its index is computed, for the
				// same reason as with inputs.
				if (matching.TimeZoneId.HasValue)
				{
					var matchingTimeZone = outputTimezonesEntries.Where(a => a.TimeZoneId == output.TimeZoneId).FirstOrDefault();
					if (matchingTimeZone == null)
						throw new InvalidOperationException($"Output Tz with id {matching.TimeZoneId} specified but not found for input {output.Name}");
					matching.TimeZoneIndex = PRSIOCombinedConfigTable.FindTimeZoneIndex(outputTimezonesEntries, output.TimeZoneId.Value);
				}
				if (matching.HolidayGroupId.HasValue)
				{
					var matchingGroup = groups.Where(a => a.Id == output.HolidayGroupId).FirstOrDefault();
					if (matchingGroup != null)
						matching.GroupIndex = matchingGroup.GroupIndex;
				}
			}

			return combinedConfigTable;
		}

		/// <summary>
		/// Returns the position of the run of equal, consecutive TimeZoneIds that holds id. Several
		/// rows with one id count as one step. For example, ids [5, 5, 7, 9] give 0 for 5, 1 for 7
		/// and 2 for 9. If the id is absent, the result is the number of runs minus one, or 0 for
		/// an empty array.
		/// </summary>
		private static int FindTimeZoneIndex(PRSInputTimeZoneTable[] inputTimeZones, int id)
		{
			var index = 0;
			var lastTzId = -1;
			foreach (var tz in inputTimeZones)
			{
				if (id == tz.TimeZoneId)
				{
					if (lastTzId == -1)
						return index;
					index += 1;
					return index;
				}
				else
				{
					// The first non-matching row only records its id; the count grows when a later
					// row starts a new id.
					if (lastTzId == -1)
					{
						lastTzId = tz.TimeZoneId;
					}
					else if (lastTzId != tz.TimeZoneId)
					{
                        index +=1 ;
                        lastTzId = tz.TimeZoneId;
                    }
				}

			}

            return index;
		}
        /// <summary>
        /// This works the same way as the input overload, over output time-zone rows: equal,
        /// consecutive ids count as one step.
        /// </summary>
        private static int FindTimeZoneIndex(PRSOutputTimeZoneTable[] outputTimeZones, int id)
        {
            var index = 0;
            var lastTzId = -1;
            foreach (var tz in outputTimeZones)
            {
                if (id == tz.TimeZoneId)
                {
                    if (lastTzId == -1)
                        return index;
                    index += 1;
                    return index;
                }
                else
                {

                    if (lastTzId == -1)
                    {
                        lastTzId = tz.TimeZoneId;
                    }
                    else if (lastTzId != tz.TimeZoneId)
                    {
                        index += 1;
                        lastTzId = tz.TimeZoneId;
                    }
                }

            }

            return index;
        }

        #endregion
    }
}
