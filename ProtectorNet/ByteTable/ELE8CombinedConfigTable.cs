/*
 * Builds the full set of configuration tables for an eight-device elevator panel from its database
 * record. FromElevatorPanel first fills every table with disabled defaults: eight device slots,
 * two readers, four elevators, and 64 inputs and 64 outputs. It then writes each live elevator
 * into the next elevator slot and enables that elevator's reader. Finally it walks the panel's
 * relay map to enable expander devices and to set the floor outputs and button inputs. The
 * collection class limits a panel to four combined entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.ByteTools;
using ProtectorNet.Db;

namespace ProtectorNet.ByteTable
{
    #region ELE8CombinedConfigTable

    /// <summary>
    /// This is a pseudo-table.  It does NOT show up on the panel.  This class is used to represent an entire elevator panel configuration.
    /// It is used to convert an elevator panel from the database into the configuration tables of the panel.
    /// </summary>
    public class ELE8CombinedConfigTable : System.ComponentModel.DataAnnotations.IValidatableObject
    {
        public ELE8CombinedConfigTable()
        {

            // Every collection is created empty here and is filled only by FromElevatorPanel, so a
            // table built with this constructor alone holds no entries.
            DeviceConfigTables = new ELE8DeviceConfigTableCollection();
            ReaderConfigTables = new ELE8ReaderConfigTableCollection();
            ElevatorConfigTables = new ELE8ElevatorConfigTableCollection();
            InputConfigTables = new ELE8InputConfigTableCollection();
            OutputConfigTables = new ELE8OutputConfigTableCollection();
        }

        #region Properties

        public ELE8DeviceConfigTableCollection DeviceConfigTables { get; set; }
        public ELE8ReaderConfigTableCollection ReaderConfigTables { get; set; }
        public ELE8ElevatorConfigTableCollection ElevatorConfigTables { get; set; }
        public ELE8InputConfigTableCollection InputConfigTables { get; set; }
        public ELE8OutputConfigTableCollection OutputConfigTables { get; set; }
        #endregion

        #region Methods

        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {

            List<ValidationResult> results = new List<ValidationResult>();

            return results;
        }
        /// <summary>
        /// Turns the distinct expander indexes of an elevator's non-deleted floors into a flag set.
        /// For example, floors on expanders 2, 2 and 3 give Expander2 | Expander3. Indexes outside
        /// 1 to 8 match no case and add no flag, and an elevator with no live floors gets
        /// Expanders.None.
        /// </summary>
        static Expanders CalculateUsedExpanders(Db.Elevator elevator)
        {

            Expanders expanders = Expanders.None;
            List<Int32> exIndexes = (from f in elevator.Floors where !f.DeletedOn.HasValue select f.ExpanderIndex).Distinct().ToList();
            foreach (Int32 exIndex in exIndexes)
            {

                switch (exIndex)
                {

                    case 1:
                        expanders |= Expanders.Expander1;
                        break;
                    case 2:
                        expanders |= Expanders.Expander2;
                        break;
                    case 3:
                        expanders |= Expanders.Expander3;

                        break;
                    case 4:
                        expanders |= Expanders.Expander4;
                        break;
                    case 5:
                        expanders |= Expanders.Expander5;
                        break;
                    case 6:
                        expanders |= Expanders.Expander6;
                        break;
                    case 7:
                        expanders |= Expanders.Expander7;
                        break;
                    case 8:
                        expanders |= Expanders.Expander8;
                        break;

                    default:
                        break;
                }
            }

            return expanders;
        }

        /// <summary>
        /// Order matters here: all slots are created with disabled defaults first, so the later
        /// passes can look them up by address, reader number or index and only overwrite what is
        /// used.
        /// </summary>
        public static ELE8CombinedConfigTable FromElevatorPanel(ElevatorPanel panel, IEnumerable<ELE8DeviceTimeZoneTable> floorTimeZones, ELE8DeviceHolidayGroupTableCollection floorGroups)
        {

            var result = new ELE8CombinedConfigTable();

            //First create a device config table entry for each address
            for (int addr = 1; addr <= 8; addr++)
            {

                // Device addresses run from 1 to 8 and are later matched against expander.Index,
                // so an expander index outside that range makes the First lookup below throw.
                ELE8DeviceConfigTable table = new ELE8DeviceConfigTable() { DeviceAddress = (Byte)addr, DeviceType = DeviceType.Disabled, DeviceConfigIndex = 0, Enabled = false };
                result.DeviceConfigTables.Add(table);
            }

            for (int index = 0; index < 2; index++)
            {

                ELE8ReaderConfigTable reader = new ELE8ReaderConfigTable();
                reader.SetDefaults();

                // Readers stay disabled unless a live elevator claims one by its IndexOnPanel
                // further down.
                reader.Disabled = true;  
                reader.ReaderNum = index;
                reader.SameCardFilterInterval = 0;
                reader.ReaderInputInterval = 50;
                result.ReaderConfigTables.Add(reader);
            }

            for (int index = 0; index < 4; index++)
            {

                ELE8ElevatorConfigTable elevator = new ELE8ElevatorConfigTable();
                elevator.SetDefaults();
                elevator.ElevatorNum = (Byte)index;

                //These will be overwritten as needed
                elevator.StartRelayIndex = 0;
                elevator.EndRelayIndex = 0;
                elevator.LinkedExpanders = Expanders.None;
                elevator.NumberOfFloors = 0;

                result.ElevatorConfigTables.Add(elevator);
            }


            //Setup inputs and relays.  Default them to unused so we can overwrite as we go
            for (int index = 0; index < 64; index++)
            {

                ELE8InputConfigTable input = new ELE8InputConfigTable();
                input.SetDefaults();
                input.Usage = IOInputUsage.Disable;
                input.DoNotReportEvents = true;
                input.Index = index;
                result.InputConfigTables.Add(input);
            }

            for (int index = 0; index < 64; index++)
            {

                ELE8OutputConfigTable output = new ELE8OutputConfigTable();
                output.SetDefaults();
                output.Usage = IORelayUsage.Disable;
                output.Index = index;
                // The default time zone is the slot's own index. An assigned floor output later
                // gets the same ioNum value.
                output.TimeZone = (Byte)index;
                result.OutputConfigTables.Add(output);
            }

            var relayMap = panel.CreateRelayMap(false);

            int elevNum = 0;
            foreach (var elevator in panel.Elevators.Where(a => !a.DeletedOn.HasValue).OrderBy(a => a.Id))
            {

                // Live elevators fill slots 0, 1, 2 and 3 in ascending Id order. ElementAt throws
                // if more than four live elevators exist, because only four slots were created.
                var elevConfig = result.ElevatorConfigTables.ElementAt(elevNum);
                elevConfig.ButtonSensing = elevator.ButtonSensing;
                elevConfig.CustomerId = elevator.CustomerId;
                elevConfig.DeviceId = elevator.Id;
                elevConfig.ElevatorNum = (Byte)elevNum;

                // Times are stored in units of 100 with integer division, so 250 becomes 2 and 99
                // becomes 0. The Byte cast wraps values of 25600 or more.
                elevConfig.InputWaitTime = (Byte)(elevator.InputWaitTime > 0 ? elevator.InputWaitTime / 100 : 0);
                elevConfig.RelayPulseTime = (Byte)(elevator.RelayPulseTime > 0 ? elevator.RelayPulseTime / 100 : 0);

                var liveFloors = elevator.Floors.Where(a => !a.DeletedOn.HasValue).ToList();
                elevConfig.NumberOfFloors = (Byte)liveFloors.Count;

                // The start relay is the lowest (expander, relay) pair and the end relay is the
                // highest. For example, floors at (1,3), (1,0) and (2,1) give a start of (1,0) and
                // an end of (2,1), and both are converted to global indexes.
                var startFloor = liveFloors.OrderBy(a => a.ExpanderIndex).ThenBy(a => a.RelayIndex).FirstOrDefault();
                var endFloor = liveFloors.OrderByDescending(a => a.ExpanderIndex).ThenByDescending(a => a.RelayIndex).FirstOrDefault();
                // An elevator whose floors are all deleted keeps the default relay range 0 to 0.
                if (startFloor != null)
                {
                    elevConfig.StartRelayIndex = ElevatorHelpers.ConvertLocalRelayIndexToGlobalIndex(startFloor.ExpanderIndex, startFloor.RelayIndex);
                    elevConfig.EndRelayIndex = ElevatorHelpers.ConvertLocalRelayIndexToGlobalIndex(endFloor.ExpanderIndex, endFloor.RelayIndex);
                }
                elevConfig.LinkedExpanders = CalculateUsedExpanders(elevator);

                //Now "test" to see if all the expanders are sequential
                Boolean sequential = true;
                Int32? lastValue = null;
                // Expander indexes are checked in ascending distinct order. For example, {1,2,3}
                // stays sequential, while {1,2,4} fails at 4. No floors, or floors on only one
                // expander, count as sequential.
                foreach (Int32 nextValue in liveFloors.Select(a => a.ExpanderIndex).Distinct().OrderBy(a => a))
                {

                    if (!lastValue.HasValue)
                        lastValue = nextValue;
                    else
                    {

                        if (nextValue != (lastValue.Value + 1))
                        {

                            sequential = false;
                            break;
                        }
                        lastValue = nextValue;
                    }
                }
                elevConfig.SequentialExpanders = sequential;

                if (elevator.Reader != null && !elevator.Reader.DeletedOn.HasValue)
                {

                    // The reader index is cast to ReaderLocation and also used to find the
                    // matching reader table. First throws if no reader table has that number,
                    // because only numbers 0 and 1 exist.
                    elevConfig.ReaderNum = (ReaderLocation)elevator.Reader.IndexOnPanel;
                    var readerConfig = result.ReaderConfigTables.Where(a => a.ReaderNum == elevator.Reader.IndexOnPanel).First();
                    readerConfig.DeviceId = elevator.Reader.Id;
                    readerConfig.Disabled = false;
                }

                elevNum++;
            }




            //Configure the controller for each elevator
            foreach (var expander in relayMap.Expanders.Where(a => a.ElevatorId > 0))
            {

                // Deleted elevators never get a slot above, so an expander mapped to a deleted or
                // unknown elevator makes First throw an InvalidOperationException here.
                var elevIndex = result.ElevatorConfigTables.IndexOf(result.ElevatorConfigTables.Where(a => a.DeviceId == expander.ElevatorId).First());
                ELE8DeviceConfigTable deviceEntry = result.DeviceConfigTables.Where(a => a.DeviceAddress == expander.Index).First();
                deviceEntry.DeviceType = DeviceType.IO8_Elevator;
                // The device entry points back to the elevator slot, which is 0 to 3 and not the
                // database Id.
                deviceEntry.DeviceConfigIndex = (Byte)elevIndex;
                deviceEntry.Enabled = true;

                foreach (var assignment in expander.Assignments)
                {

                    // An assignment whose FloorId is 0 is an unused relay. It is skipped, so its
                    // output and input keep their disabled defaults.
                    if (assignment.FloorId == default(Int32))
                        continue;

                    // The same global index selects both the output and the input, so a floor's
                    // relay and its button share one IO number.
                    var ioNum = ElevatorHelpers.ConvertLocalRelayIndexToGlobalIndex(expander.Index, assignment.Index);
                    var elevator = panel.Elevators.Where(a => a.Id == expander.ElevatorId).FirstOrDefault();
                    if (elevator == null)
                        throw new System.InvalidOperationException("Unable to locate elevator for id " + expander.ElevatorId);
                    var floor = elevator.Floors.Where(a => a.Id == assignment.FloorId).FirstOrDefault();
                    var output = result.OutputConfigTables.Where(a => a.Index == ioNum).FirstOrDefault();
                    if (floor == null)
                        throw new System.InvalidOperationException("Unable to locate floor for id " + assignment.FloorId);
                    if (output == null)
                        throw new System.InvalidOperationException("Unable to locate the output for io " + ioNum);

                    //Find the actually holiday time zone
                    var floorHols = floorGroups.AsOrdered().Where(a => a.Id == floor.HolidayTimeZoneGroupId).FirstOrDefault();
                    if (floorHols == null)
                        floorHols = floorGroups.AsOrdered().Where(a => a.Year == 2009).FirstOrDefault();
                    if (floorHols == null)
                        throw new System.InvalidOperationException("Unable to locate the floor holiday group for " + floor.HolidayTimeZoneGroupId);

                    // A floor marked Disabled still gets its target, time zone and holiday group
                    // written, but its relay usage stays Disable.
                    output.Usage = floor.Disabled ? IORelayUsage.Disable : IORelayUsage.Elevator_Floor;
                    output.Target = (Byte)floor.FloorNumber;
                    output.TimeZone = (Byte)ioNum;
                    output.HolidayTimeZone = (Byte)floorHols.GroupIndex;
                    // This resolves to the same slot as elevIndex above, because elevator.Id
                    // equals expander.ElevatorId.
                    output.ElevatorIndex = (Byte)result.ElevatorConfigTables.IndexOf(result.ElevatorConfigTables.Where(a => a.DeviceId == elevator.Id).First());
                    output.NormallyClosed = elevator.OutputsNormallyClosed;

                    //Setup input if needed
                    if (elevator.ButtonSensing)
                    {

                        ELE8InputConfigTable inputEntry = result.InputConfigTables.Where(a => a.Index == ioNum).FirstOrDefault();
                        if (inputEntry == null)
                            throw new System.InvalidOperationException("Unable to locate the input for io " + ioNum);
                        inputEntry.Usage = IOInputUsage.Elevator_Button;
                        inputEntry.Target = (Byte)assignment.FloorNumber;
                        inputEntry.IsInverted = elevator.InputsInverted;
                    }
                }
            }

            return result;
        }

        #endregion
    }

    #endregion

    #region ELE8CombinedConfigTableCollection

    /// <summary>
    /// Pseudo-table.  (See above for an explination)
    /// </summary>
    public class ELE8CombinedConfigTableCollection : TableCollection<ELE8CombinedConfigTable>
    {

        #region Methods

        public override IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {

            List<ValidationResult> results = new List<ValidationResult>();

            //Check to make sure we are within the limits
            if (base.Count > 4)
                results.Add(new ValidationResult(String.Format(ProtectorNet.Lang.ByteTables.Elevator_MaximumConfigEntries, 4, Count)));

            return results;
        }
        #endregion
    }
    #endregion
}
