/*
 * Holds the stored record for one intercom device and its links to a site, an integration, doors,
 * elevators, inputs, apartments and forward lists. The data contract attributes decide what goes
 * over the wire: identity, device details, extension, config and timestamps are included, while
 * the secret and the navigation lists are not. Serialize copies a fixed set of scalar fields into
 * an IntercomConfiguration and writes that as JSON, so the secret reaches that output even though
 * the data contract leaves it out. The association classes hold a DTMF code and an unlock delay
 * for each linked door or elevator.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;
using CommonValidators;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using ProtectorNet.CommonActors;
using ProtectorNet.Lang;
using ProtectorNet.ModelBinder;
using Validation = ProtectorNet.Lang.Validation;
using ProtectorNet.Cameras.Abstract;
using ProtectorNet.Cameras.Common;
using ProtectorNet.Intercoms.Abstract;
using ProtectorNet.Cameras.Common.Intercoms;
using ProtectorNet.Cameras.Abstract.Enums;
using ProtectorNet.Cameras.Common.Recording;
using ProtectorNet.Cameras.Abstract.Recording;
using Microsoft.EntityFrameworkCore.Metadata.Conventions;

namespace ProtectorNet.Db.Intercoms
{

	[DataContract]
	public class Intercom : IActor, ISoftDeletable, IConfigEntry
	{

		/// <summary>
		/// Fixed type tag reporting this entry as an intercom; it is not mapped to a column and is
		/// not part of the data contract.
		/// </summary>
		[NotMapped]
		[IgnoreDataMember]
		public ConfigType ConfigType { get => ConfigType.Intercom; } //for websocket

		[DataMember]
		public int Id { get; set; }

		/// <summary>
		/// Name is required, must be 2 to 60 characters long, and may not contain any of the listed
		/// punctuation characters, so a name like "Gate#1" fails validation.
		/// </summary>
		[DataMember]
		[SupportsModelBinding]
		[StringLength(60, MinimumLength = 2, ErrorMessageResourceName = nameof(Validation.AttributeStringLength), ErrorMessageResourceType = typeof(Validation))]
		[MayNotContainValidator(new[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' })]
		[Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
		public string Name { get; set; }

		[DataMember]
		[SupportsModelBinding]
		[StringLength(255, ErrorMessageResourceName = nameof(Validation.AttributeStringLength), ErrorMessageResourceType = typeof(Validation))]
		[MayNotContainValidator(new[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' })]
		public string Description { get; set; }

		[DataMember]
		public IntercomInterfaceType InterfaceType { get; set; }

		[DataMember]
		public string Model { get; set; }

		[DataMember]
		public string FirmwareVersion { get; set; }

		[DataMember]
		public string MacAddress { get; set; }

		[DataMember]
		public string SerialNumber { get; set; }

		[DataMember]
		public Dictionary<string, string> Config { get; set; }

		[DataMember]
		public DateTime CreatedOn { get; set; }

		[DataMember]
		public DateTime LastUpdated { get; set; }

		[IgnoreDataMember]
		public DateTime? DeletedOn { get; set; }

		/// <summary>
		/// Computed from DeletedOn: the record counts as deleted as soon as a deletion time is set,
		/// and setting DeletedOn back to null clears the flag.
		/// </summary>
		[IgnoreDataMember]
		public bool Deleted { get => DeletedOn != null; }

		[DataMember]
		[SupportsModelBinding]
		public int Extension { get; set; }

		/// <summary>
		/// Kept out of the data contract, yet Serialize copies it into the JSON it builds.
		/// </summary>
		[IgnoreDataMember]
		[SupportsModelBinding]
		public string Secret { get; set; }



		[DataMember]
		public int SiteId { get; set; }

		[IgnoreDataMember]
		public Site Site { get; set; }

		//intercom integration
		[DataMember]
		public int IntercomIntegrationId { get; set; }
		[DataMember]
		public IntercomIntegration Integration { get; set; }



		/// <summary>
		/// The navigation lists start as null and are not serialized, so code that reads them must
		/// handle null when they were not loaded.
		/// </summary>
		[IgnoreDataMember]
		public List<ApartmentAssignment> Apartments { get; set; } = null;

		[IgnoreDataMember]
		public List<IntercomInput> Inputs { get; set; } = null;

		[IgnoreDataMember]
		public List<ForwardList> ForwardLists { get; set; } = null;

		[IgnoreDataMember]
		public List<IntercomDoorAssociation> Doors { get; set; } = null;

		[IgnoreDataMember]
		public List<IntercomElevatorAssociation> Elevators { get; set; } = null;

		public string Serialize(IRecordingSession session)
		{
			// Delegates to the full overload with base64SIPPassword set to false.
			return Serialize(session, false);
		}

		public string Serialize(IRecordingSession session, bool base64SIPPassword)
		{
			// Only the fields assigned below reach the output; Description, InterfaceType, SiteId,
			// CreatedOn and every navigation property are left out.
			IntercomConfiguration config = new IntercomConfiguration();
			config.Id = Id;
			config.Name = Name;
			config.LastUpdated = LastUpdated;
			config.Model = Model;
			config.FirmwareVersion = FirmwareVersion;
			config.SerialNumber = SerialNumber;
			config.MACAddress = MacAddress;
			config.Extension = Extension;
			config.Secret = Secret;
			config.Config = Config;
			config.IntercomIntegrationId = IntercomIntegrationId;
			config.Base64SIPPassword = base64SIPPassword;

			// Dates are written to whole seconds with a fixed +00:00 offset appended, and the
			// stored time is not shifted to UTC first.
			return JsonConvert.SerializeObject(config, new IsoDateTimeConverter { DateTimeFormat = "yyyy-MM-ddTHH:mm:ss+00:00" });
		}

	}

	/// <summary>
	/// Represents a 1 to n assignment between an intercom and a door, in which the intercom maps visitor input to the door access control.
	/// </summary>
	public class IntercomDoorAssociation
	{
		public int IntercomId { get; set; }
		public Intercom Intercom { get; set; }
		public int DoorId { get; set; }
		public Door Door { get; set; }
		/// <summary>
		/// DTMFCode and UnlockDelay belong to this intercom-door pair, not to the door itself.
		/// </summary>
		public string DTMFCode { get; set; }
		public int UnlockDelay { get; set; }
	}

	/// <summary>
	/// Represents a 1 to n assignment between an intercom and an elevator, in which the intercom maps visitor input to the elevator access control.
	/// </summary>
	public class IntercomElevatorAssociation
	{
		public int IntercomId { get; set; }
		public Intercom Intercom { get; set; }
		public int ElevatorId { get; set; }
		public Elevator Elevator { get; set; }
		/// <summary>
		/// As with doors, the code and delay are held for each intercom-elevator pair.
		/// </summary>
		public string DTMFCode { get; set; }
		public int UnlockDelay { get; set; }
	}

	/// <summary>
	/// Represents a visitor input on an intercom device.
	/// </summary>
	public class IntercomInput
	{
		public int Id { get; set; }

		public int Index { get; set; }

		public int IntercomId { get; set; }
		public Intercom Intercom { get; set; }

		/// <summary>
		/// Binds ForwardListId to the ForwardList navigation; because the key is a non-nullable
		/// int, every input must point at an existing forward list.
		/// </summary>
		[ForeignKey("ForwardList")]
		public int ForwardListId { get; set; }
		public ForwardList ForwardList { get; set; }
	}
}
