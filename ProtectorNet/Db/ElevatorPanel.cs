/*
 * Builds, for an elevator panel, a grid showing which floor sits on which relay of each IO8
 * expander, and searches such a grid for a free relay. CreateRelayMap first lays down
 * NumberOfIO8Expanders expanders with ThirdGenModelConstants.BoardSize relay cells each, all
 * NotDefined. It then overlays every floor of every elevator whose DeletedOn is unset.
 * FindNextAvailableFloorForElevator works only on a map built this way, and the nested Expander
 * and ExpanderAssignment classes hold the grid's rows and cells.
 */
#nullable disable

using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using ProtectorNet.CommonActors;
using ProtectorNet.PanelChangeTracker;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Lang;
using PanelHelpers = ProtectorNet.Controllers.Gen1.Abstract.PanelModelHelpers;

namespace ProtectorNet.Db
{
    [Serializable]
    [DataContract]
    public class ElevatorPanel : HardwarePanel, IAffectPanelChanges, IAmAPanel
    {
        public virtual ICollection<Elevator> Elevators { get; set; }

        /// <summary>
        /// SetDefaults runs first so the arguments written after it overwrite any defaults. Only
        /// the model's Identifier is kept, not the model object, and the input and relay
        /// configuration lists start empty.
        /// </summary>
        public ElevatorPanel(
            Customer customer, 
            Partition partition, 
            IPanelModel model, 
            int siteId, 
            string name, 
            string description, 
            string macAddress, 
            int password,
            int numberOfExpanders)
        {
            SetDefaults();

            Customer = customer;
            Partition = partition;
            Name = name;
            PanelMacAddress = macAddress;
            Description = description;
            PanelModel = model.Identifier;
            SiteId = siteId;
            PanelPassword = password;
            NumberOfIO8Expanders = numberOfExpanders;

            InputConfigurationItems = new List<PanelInputConfiguration>();
            RelayConfigurationItems = new List<PanelRelayConfiguration>();
        }

        public ElevatorPanel()
        {
            SetDefaults();
        }

        public override void SetDefaults() => DefaultsModelManager.SetToDefaults(this);
        /// <summary>
        /// Expanders are numbered 1 to NumberOfIO8Expanders and relays 1 to BoardSize, matching the
        /// 1-based ExpanderIndex and RelayIndex on Floor. With two expanders, a floor at
        /// ExpanderIndex 2 and RelayIndex 3 fills cell 3 of expander 2. That cell's state is
        /// Enabled unless the floor is Disabled.
        /// </summary>
        public ElevatorRelayMap CreateRelayMap(bool includeNotConfigured = false)
        {
            ElevatorRelayMap map = new ElevatorRelayMap();
            
            for(int i = 1; i <= NumberOfIO8Expanders; i++)
            {
                var expander = new ElevatorRelayMap.Expander() { Index = i };
                map.Expanders.Add(expander);
                for (int r = 1; r <= ThirdGenModelConstants.BoardSize; r++)
                {
                    expander.Assignments.Add(
                        new ElevatorRelayMap.ExpanderAssignment()
                        {
                            FloorName = null,
                            Index = r,
                            FloorId = default,
                            State = ElevatorRelayMap.ExpanderAssignment.ExpanderAssignmentState.NotDefined
                        });
                }
            }

            foreach (var elevator in Elevators.Where(a => !a.DeletedOn.HasValue))
            {
                foreach (var floor in elevator.Floors.Where(a => !a.DeletedOn.HasValue))
                {
                    // A floor whose ExpanderIndex is above NumberOfIO8Expanders finds no expander
                    // here and is left out of the map without an error.
                    var eRelayMap = map.Expanders.Where(a => a.Index == floor.ExpanderIndex).FirstOrDefault();
                    if (eRelayMap != null)
                    {
                        // An expander belongs to at most one elevator. ElevatorId 0 marks it
                        // unclaimed, the first elevator to place a floor on it claims it, and a
                        // floor from a different elevator on the same expander throws.
                        if (eRelayMap.ElevatorId != default 
                            && eRelayMap.ElevatorId != elevator.Id)
                            throw new InvalidOperationException($"Expander {eRelayMap.ElevatorId} is being used by multiple elevators");
                        eRelayMap.ElevatorId = elevator.Id;
                        eRelayMap.ElevatorName = elevator.Name;
                        eRelayMap.ButtonSensing = elevator.ButtonSensing;
                        var eAssignment = eRelayMap.Assignments.Where(a => a.Index == floor.RelayIndex).FirstOrDefault();
                        eAssignment.FloorName = floor.Name;
                        eAssignment.FloorId = floor.Id;
                        eAssignment.FloorNumber = floor.FloorNumber;
                        eAssignment.State = floor.Disabled
                            ? ElevatorRelayMap.ExpanderAssignment.ExpanderAssignmentState.Disabled
                            : ElevatorRelayMap.ExpanderAssignment.ExpanderAssignmentState.Enabled;
                    }
                }
            }

            return map;
        }
    }

    public class ElevatorRelayMap
    {
        public ElevatorRelayMap()
        {
            Expanders = new List<Expander>();
        }

        public List<Expander> Expanders { get; set; }

        /// <summary>
        /// Walks expanders in list order and takes the first one that is claimed by the given
        /// elevator or still unclaimed (ElevatorId 0). It returns that expander's lowest relay
        /// whose cell is missing or NotDefined, as (expander index, relay index), or null when no
        /// cell is free. Example: expander 1 is owned by elevator 5 with every relay filled, and
        /// expander 2 is unclaimed; for elevator 5 this gives (2, 1). Because list order decides,
        /// an unclaimed expander listed before the elevator's own is picked first.
        /// </summary>
        public Tuple<int, int> FindNextAvailableFloorForElevator(int elevatorId)
        {
            foreach (var expander in Expanders)
                if(
                    expander.ElevatorId == elevatorId
                    ||
                    (expander.ElevatorId == default && elevatorId != default)
                    )
                    for (int relayIndex = 1; relayIndex <= ThirdGenModelConstants.BoardSize; relayIndex++)
                    {
                        var assignment = expander.Assignments
                            .Where(a => a.Index == relayIndex)
                            .FirstOrDefault();
                        if (assignment == null || assignment.State == ExpanderAssignment.ExpanderAssignmentState.NotDefined)
                        {
                            return new Tuple<int, int>(expander.Index, relayIndex);
                        }
                    }

            return null;
        }

        public class Expander
        {
            public Expander()
            {
                Assignments = new List<ExpanderAssignment>();
            }

            public int ElevatorId { get; set; }
            public string ElevatorName { get; set; }
            public bool ButtonSensing { get; set; }
            public int Index { get; set; }
            public List<ExpanderAssignment> Assignments { get; set; }
        }

        public class ExpanderAssignment
        {
            public int Index { get; set; }
            public int FloorId { get; set; }
            public string FloorName { get; set; }
            public int FloorNumber { get; set; }
            public ExpanderAssignmentState State { get; set; }

            public enum ExpanderAssignmentState
            {
                /// <summary>
                /// NotDefined is 0, so an ExpanderAssignment whose State was never set counts as
                /// free in FindNextAvailableFloorForElevator.
                /// </summary>
                NotDefined = 0,
                Disabled = 1,
                Enabled = 2
            }
        }
    }
}
