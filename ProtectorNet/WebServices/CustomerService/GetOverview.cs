/*
 * Describes a request for a device and door status overview and the tree sent back for it.
 * GetOverview carries the filter flags, and the response wraps a StatusTree whose root list holds
 * StatusNode entries, each with its own child list, so devices can nest to any depth.
 * PanelStatusNode adds firmware details, and DoorStatusNode adds position, lock, schedule,
 * override and input/output states. Every node constructor starts with an empty child list, so
 * builders append children directly.
 */
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Controllers.Gen1.Status;
using System.Collections.Generic;
using System;
using System.Runtime.Serialization;
using ProtectorNet.Cameras.Abstract;
using ProtectorNet.Config.Abstract;
using System.ComponentModel;
using ProtectorNet.WebAPI.Common.DTOs;
using Microsoft.Extensions.Logging;

namespace ProtectorNet.WebServices.CustomerService
{
    public class GetOverview
    {
        public GetOverview()
        {
            // This matches the default for a bool, so a request that omits the flag also lists
            // offline devices.
            OnlyOnline = false;
        }

        [Description("Only show devices that are online")]
        public bool OnlyOnline { get; set; }

        [Description("In the case of doors determines whether to show all doors or only managed doors")]
        public bool OnlyManaged { get; set; }

        public DoorType? DoorType { get; set; }

        [Description("Only show unmanaged doors that have a door strike associated")]
        public bool OnlyUnmanagedWithStrikes { get; set; }

        public bool OnlyIO { get; set; }
    }

    public class GetOverviewResponse<T>
    {
        public ResponseStatus ResponseStatus { get; set; }
        /// <summary>
        /// The response does not create the tree itself, so Status stays null until the caller
        /// assigns one.
        /// </summary>
        [Description("Status Tree")]
        public StatusTree Status { get; set; }
    }

    public class StatusTree
    {
        public StatusTree()
        {
            // Starting with an empty list lets the builder add root nodes without first checking
            // for null.
            Nodes = new List<StatusNode>();
        }

        [Description("List of Nodes")]
        public List<StatusNode> Nodes { get; set; }
    }

    [DataContract]
    public class PanelStatusNode : StatusNode
    {
        /// <summary>
        /// Panels report no camera count because the base receives 0 cameras. The firmware type and
        /// out-of-date flag are set after the base constructor has run.
        /// </summary>
        public PanelStatusNode(string type, int id, string name, FirmwareDeviceType firmwareDeviceType, bool firmwareOutOfDate, bool online = false, string statusId = null) : base(type, id, name, online, 0, statusId)
        {
            FirmwareOutOfDate = firmwareOutOfDate;
            FirmwareDeviceType = firmwareDeviceType;
        }
    }

    public class DoorStatusNode : StatusNode
    {
        public DoorStatusNode(string type, int id, string name, bool online = false, int cameras = 0, string statusId = null) : base(type, id, name, online, cameras, statusId)
        {
        }

        /// <summary>
        /// Each door state holds its enum's zero value until whoever builds the node assigns it.
        /// </summary>
        public DoorStatus Position { get; set; }
        public DoorLockState Lock { get; set; }
        public DoorTimeZoneMode TimeZone { get; set; }
        public OverrideType Override { get; set; }
        public OutputStatus AutoOpener { get; set; }
        public InputStatus REX { get; set; }
        public InputStatus Motion { get; set; }
    }

    [DataContract]
    public class StatusNode
    {
        public StatusNode(string type, int id, string name, bool online = false, int cameras = 0, string statusId = null)
        {
            Type = type;
            Id = id;
            Name = name;
            StatusId = statusId;
            Online = online;
            Cameras = cameras;
            Nodes = new List<StatusNode>();
            FirmwareDeviceType = null;
        }

        /// <summary>
        /// Leaves Type, Name and StatusId null, Id at 0 and Online false; only the child list is
        /// created.
        /// </summary>
        public StatusNode()
        {
            Nodes = new List<StatusNode>();
            FirmwareDeviceType = null;
        }

        /// <summary>
        /// Both StatusNode constructors leave this null; PanelStatusNode's constructor fills it in,
        /// so a non-null value marks a node built as a panel.
        /// </summary>
        [DataMember]
        public FirmwareDeviceType? FirmwareDeviceType { get; set; }
        [DataMember]
        public bool FirmwareOutOfDate { get; set; }
        [DataMember]
        [Description("List of Child Nodes")]
        public List<StatusNode> Nodes { get; set; }
        [DataMember]
        [Description("Type of device")]
        public string Type { get; set; }
        [DataMember]
        [Description("Name of the device")]
        public string Name { get; set; }
        [DataMember]
        [Description("Unique id of the device")]
        public int Id { get; set; }
        [DataMember]
        [Description("Status id of the device")]
        public string StatusId { get; set; }
        [DataMember]
        [Description("Is Device online")]
        public bool Online { get; set; }
        [DataMember]
        [Description("Number of associated cameras")]
        public int Cameras { get; set; }
        /// <summary>
        /// Neither constructor creates this dictionary, so unlike Nodes it is null until it is
        /// assigned.
        /// </summary>
        [DataMember]
        [Description("Latest status fof the device")]
        public Dictionary<string, string> State { get; set; }
    }
}
