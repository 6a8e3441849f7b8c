using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.WebAPI.Common.Attributes;
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebServices.PanelCommandsService {
    #region AffectInputs
    /// <summary>
    /// Abstract parent for all input affecting requests. Contains IDs of inputs
    /// </summary>
    public abstract class AffectInputsRequestBase  {
        /// <summary>
        /// gets or sets a list of input IDs that are affected with this request.
        /// </summary>
        public List<int> InputIds { get; set; } = new List<int>();
    }

    /// <summary>
    /// Parent for responses which effects on inputs.
    /// </summary>
    public abstract class AffectInputsResponseBase {
        /// <summary>
        /// gets or sets the response status for this method.
        /// </summary>
        public ResponseStatus ResponseStatus { get; set; }

        /// <summary>
        /// gets or sets a list of input IDs, affected by executing this method.
        /// </summary>
        public Dictionary<string, List<int>> InputIds { get; set; } = new Dictionary<string, List<int>>();

        /// <summary>
        /// create a new instance of the <see cref="AffectInputsResponseBase"/>.
        /// </summary>
        /// <param name="inputIds">a list of input IDs, affected by executing this method</param>
        public AffectInputsResponseBase(Dictionary<string, List<int>> inputIds) {
            // Replaces the initializer's empty dictionary with the caller's instance. Passing null
            // leaves InputIds null. Keys are panel identifiers, and each value lists the input IDs
            // affected on that panel.
            InputIds = inputIds;
        }
    }
    #endregion  
    #region AffectRelays

    /// <summary>
    /// Abstract parent for all relay affecting requests. Contains IDs of relays
    /// </summary>
    public abstract class AffectRelaysRequestBase  {
        /// <summary>
        /// gets or sets a list of relay IDs that are affected with this request.
        /// </summary>
        public List<int> RelayIds { get; set; } = new List<int>();
    }

    /// <summary>
    /// Parent for responses which effects on relay.
    /// </summary>
    public abstract class AffectRelaysResponseBase {
        /// <summary>
        /// gets or sets the response status for this method.
        /// </summary>
        public ResponseStatus ResponseStatus { get; set; }

        /// <summary>
        /// gets a list of relay IDs, affected by executing this method.
        /// </summary>
        public Dictionary<string, List<int>> RelayIds { get; } = new Dictionary<string, List<int>>();

        /// <summary>
        /// create a new instance of the <see cref="AffectRelaysResponseBase"/>.
        /// </summary>
        /// <param name="relayIds">a list of relay IDs, affected by executing this method</param>
        public AffectRelaysResponseBase(Dictionary<string, List<int>> relayIds) {
            // RelayIds is get-only, so this constructor is the only place it can be replaced. The
            // initializer's empty dictionary is discarded. A null argument leaves RelayIds null,
            // with no way to reset it afterwards. Keys group the affected relay IDs by panel.
            RelayIds = relayIds;
        }
    }
    #endregion  
    #region AffectFloors

    /// <summary>
    /// Abstract parent for all floor affecting requests. Contains IDs of affected floors
    /// </summary>
    public abstract class AffectFloorsRequestBase  {
        /// <summary>
        /// gets or sets a list of floor IDs that are affected with this request.
        /// </summary>
        public List<int> FloorIds { get; set; } = new List<int>();
    }

    /// <summary>
    /// Parent for responses which effects on floors.
    /// </summary>
    public abstract class AffectFloorsResponseBase {
        /// <summary>
        /// gets or sets the response status for this method.
        /// </summary>
        public ResponseStatus ResponseStatus { get; set; }

        /// <summary>
        /// gets or sets a list of floor IDs by panel, affected by executing this method.
        /// </summary>
        public Dictionary<string, List<int>> FloorsByPanel { get; set; } = new Dictionary<string, List<int>>();

        /// <summary>
        /// create a new instance of the <see cref="AffectFloorsResponseBase"/>.
        /// </summary>
        /// <param name="floorsByPanel">a list of floor IDs by panel, affected by executing this method</param>
        public AffectFloorsResponseBase(Dictionary<string, List<int>> floorsByPanel) {
            // Replaces the initializer's empty dictionary with the caller's instance, without
            // copying it. A null argument makes FloorsByPanel null. The setter is public, so it
            // can still be replaced afterwards. For example, with {"panelA": [3, 4]}, floors 3 and
            // 4 on panelA were affected.
            FloorsByPanel = floorsByPanel;
        }
    }
    #endregion  
    #region AffectDoors

    /// <summary>
    /// Abstract parent for all door affecting requests. Contains IDs of doors
    /// </summary>
    public abstract class AffectDoorsRequestBase  {
        /// <summary>
        /// gets or sets a list of door IDs that are affected with this request.
        /// </summary>
        public List<int> DoorIds { get; set; } = new List<int>();
    }

    /// <summary>
    /// Abstract parent for all responses that affect doors.
    /// </summary>
    public abstract class AffectDoorsResponseBase {
        /// <summary>
        /// gets or sets the response status for this method.
        /// </summary>
        public ResponseStatus ResponseStatus { get; set; }

        /// <summary>
        /// gets a dictionary with a list of door IDs by panel, affected by executing this method.
        /// </summary>
        public Dictionary<string, List<int>> DoorsByPanel { get; } = new Dictionary<string, List<int>>();

        /// <summary>
        /// create a new instance of the <see cref="AffectDoorsResponseBase"/>.
        /// </summary>
        /// <param name="doorsByPanel">a dictionary that contains  list of door IDs, affected by executing this method by the panelmac</param>
        public AffectDoorsResponseBase(Dictionary<string, List<int>> doorsByPanel) {
            // DoorsByPanel is get-only, so the reference fixed here lasts for the object's
            // lifetime. Its contents remain mutable through the shared instance. Keys are panel
            // MAC addresses, per the parameter description. A null argument leaves DoorsByPanel
            // null, and duplicate door IDs within one panel's list are not removed.
            DoorsByPanel = doorsByPanel;
        }
    }
    #endregion            
    #region ByMacAddress

    /// <summary>
    /// Abstract parent for all panel affecting responses. Contains MacAddress of affected panel
    /// </summary>
    public abstract class PanelByMacAddressResponse  {
        /// <summary>
        /// gets or sets the response status for this method.
        /// </summary>
        public ResponseStatus ResponseStatus { get; set; }

        /// <summary>
        /// gets or sets the mac address of panel that is affected by executing this method.
        /// </summary>
        public string MacAddress { get; set; }
    }
    #endregion          
}
