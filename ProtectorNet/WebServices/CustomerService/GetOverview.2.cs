/*
 * Defines the request filters and the response shape for a device overview. GetOverview carries
 * boolean filters and an optional door type. GetOverviewResponse returns a ResponseStatus plus a
 * StatusTree, whose Nodes list holds StatusNode items that nest through their own Nodes lists.
 * PanelStatusNode adds firmware details and DoorStatusNode adds door readings, and both pass the
 * shared identity fields to the base constructor.
 */
using ProtectorNet.Config.Abstract;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Controllers.Gen1.Status;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.WebAPI.Common.DTOs;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace ProtectorNet.WebServices.CustomerService
{
	public class GetOverview
	{
		/// <summary>
		/// OnlyOnline is set to false, which is also the default for a bool, so a new request
		/// starts with every filter off.
		/// </summary>
		public GetOverview()
		{
			OnlyOnline = false;
		}

		[Description("Only show devices that are online")]
		public bool OnlyOnline { get; set; }
		[Description("In the case of doors determines whether to show all doors or only managed doors")]
		public bool OnlyManaged { get; set; }
		/// <summary>
		/// Nullable, so a request may leave the door type unset.
		/// </summary>
		public DoorType? DoorType { get; set; }
		[Description("Only show unmanaged doors that have a door strike associated")]
		public bool OnlyUnmanagedWithStrikes { get; set; }
		public bool OnlyIO { get; set; }
	}

	public class GetOverviewResponse<T>
	{
		public ResponseStatus ResponseStatus { get; set; }

        [Description("Status Tree")]
        public StatusTree Status { get; set; }
	}

	public class StatusTree
	{
		/// <summary>
		/// Starts with an empty list so that nodes can be added without a null check.
		/// </summary>
		public StatusTree()
		{
			Nodes = new List<StatusNode>();
		}

		[Description("List of Nodes")]
		public List<StatusNode> Nodes { get; set; }
	}

	[DataContract]
	public class PanelStatusNode : StatusNode
	{
		/// <summary>
		/// Cameras is not forwarded, so a panel node always starts with zero cameras; the firmware
		/// fields are set after the base constructor has reset FirmwareDeviceType to null.
		/// </summary>
		public PanelStatusNode(string type, int id, string name, FirmwareDeviceType firmwareDeviceType, bool firmwareOutOfDate, bool online = false, string statusId = null)
			: base(type, id, name, online, statusId: statusId)
		{
			FirmwareOutOfDate = firmwareOutOfDate;
			FirmwareDeviceType = firmwareDeviceType;
		}
	}

	public class DoorStatusNode : StatusNode
	{
		/// <summary>
		/// The door readings below are not set by this constructor and keep their defaults until
		/// assigned.
		/// </summary>
		public DoorStatusNode(string type, int id, string name, bool online = false, int cameras = 0, string statusId = null) 
			: base(type, id, name, online, cameras, statusId)
		{
		}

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
		/// <summary>
		/// State is not set here and stays null, unlike Nodes, which always starts as an empty
		/// list.
		/// </summary>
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
		/// Leaves Type, Name and StatusId null, Id and Cameras zero and Online false, but still
		/// creates an empty Nodes list.
		/// </summary>
		public StatusNode()
		{
			Nodes = new List<StatusNode>();
			FirmwareDeviceType = null;
		}

		/// <summary>
		/// Null unless a derived constructor or a caller assigns it, as PanelStatusNode does.
		/// </summary>
		[DataMember]
		public FirmwareDeviceType? FirmwareDeviceType { get; set; }
		[DataMember]
		public bool FirmwareOutOfDate { get; set; }
		/// <summary>
		/// Child nodes of the same type, so the overview forms a tree of any depth.
		/// </summary>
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
		[DataMember]
		[Description("Latest status fof the device")]
		public Dictionary<string, string> State { get; set; }
	}
}
