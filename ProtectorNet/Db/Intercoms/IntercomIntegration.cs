/*
 * Defines the stored intercom integration, the SIP host records and the SIP service settings tied
 * to a recording server. IntercomIntegration and SIPService both serialize themselves whole with
 * Newtonsoft, which writes only DataMember members of a data contract type, so the attributes here
 * decide what leaves the process. An integration owns its intercoms and may point at a primary SIP
 * entry; SIPService has no key of its own and takes its Id from RecordingServerId.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;
using CommonValidators;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using ProtectorNet.Cameras.Abstract;
using ProtectorNet.Cameras.Abstract.Enums;
using ProtectorNet.Cameras.Abstract.Recording;
using ProtectorNet.Cameras.Common;
using ProtectorNet.CommonActors;
using ProtectorNet.Intercoms.Abstract;
using ProtectorNet.Lang;
using ProtectorNet.ModelBinder;
using Validation = ProtectorNet.Lang.Validation;

namespace ProtectorNet.Db.Intercoms
{
    [DataContract]
    public class IntercomIntegration: IActor, ISoftDeletable, IConfigEntry
    {
        /// <summary>
        /// Fixed type tag; it is neither mapped to a column nor part of the data contract.
        /// </summary>
        [NotMapped]
        [IgnoreDataMember]
        public ConfigType ConfigType { get => ConfigType.Integration; } //for websocket
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        [SupportsModelBinding]
        public string Name { get; set; }

        [DataMember]
        public IntercomIntegrationType IntegrationType { get; set; }

        [DataMember]
        [SupportsModelBinding]
        public string Address { get; set; }
        [DataMember]
        [SupportsModelBinding]
        public string Username { get; set; }
        /// <summary>
        /// Marked DataMember, so Serialize includes this password in its JSON.
        /// </summary>
        [DataMember]
        [SupportsModelBinding]
        public string Password { get; set; }
        /// <summary>
        /// Nullable, so an integration can have no primary SIP entry.
        /// </summary>
        [DataMember]
        [SupportsModelBinding]
        public int? PrimarySIPId { get; set; }

        [DataMember]
        public DateTime CreatedOn { get; set; }
        [DataMember]
        public DateTime LastUpdated { get; set; }
        [IgnoreDataMember]
        public DateTime? DeletedOn { get; set; }
        [IgnoreDataMember]
        public bool Deleted { get => DeletedOn != null; }

        [DataMember]
        public int RecordingServerId { get; set; }
        /// <summary>
        /// A DataMember navigation: when it is loaded it is nested in the Serialize output, and
        /// when it is not loaded it is written as null.
        /// </summary>
        [DataMember]
        public RecordingServer RecordingServer { get; set; }

        /// <summary>
        /// Excluded from the contract, so Serialize never writes the child intercoms and cannot
        /// loop back through their Integration property.
        /// </summary>
        [IgnoreDataMember]
        public List<Intercom> Intercoms { get; set; }

        public string Serialize(IRecordingSession session)
        {
            // Serializes the entity itself rather than a separate configuration object, using the
            // same date format as Intercom.Serialize.
            IntercomIntegration config = this;

            return JsonConvert.SerializeObject(config, new IsoDateTimeConverter { DateTimeFormat = "yyyy-MM-ddTHH:mm:ss+00:00" });
        }
    }
    /// <summary>
    /// Representation of a SIP telephony host. There might be multiple hosts per SIP domain.
    /// </summary>
    [DataContract]
    public class SIPHost
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        [SupportsModelBinding]
        public string Address { get; set; }

        [DataMember]
        [SupportsModelBinding]
        public string Transport { get; set; }

        [DataMember]
        [SupportsModelBinding]
        public int Port { get; set; }

        [DataMember]
        [SupportsModelBinding]
        public string Username { get; set; }

        [DataMember]
        [SupportsModelBinding]
        public string Password { get; set; }

        /// <summary>
        /// CallerId may be empty or up to 64 characters drawn from letters, digits, plus, dot,
        /// underscore and hyphen; "+15551234" passes, while "John Doe" fails on the space.
        /// </summary>
        [StringLength(64, ErrorMessageResourceName = nameof(Validation.AttributeStringLength), ErrorMessageResourceType = typeof(Validation))]
        [RegularExpression(@"^[A-Za-z0-9+._-]*$", ErrorMessageResourceName = nameof(Validation.FieldInvalidCharacters), ErrorMessageResourceType = typeof(ProtectorNet.Lang.Validation))]
        [DataMember]
        [SupportsModelBinding]
        public string CallerId { get; set; }

        [DataMember]
        [SupportsModelBinding]
        public bool Register { get; set; }

    }

    /// <summary>
    /// Representation of a SIP telephony service. There might be multiple services: domains per intercom integration.
    /// </summary>
    [DataContract]
    public class SIPService : IConfigEntry
    {
        /// <summary>
        /// The SIP server ID is identical to the recording server ID!
        /// </summary>
        [NotMapped]
        [DataMember]
        public int Id { get => RecordingServerId; }

        /// <summary>
        /// Lacks DataMember, so the type tag stays out of the Serialize output.
        /// </summary>
        [NotMapped]
        public ConfigType ConfigType { get => ConfigType.SIP; } //for websocket

        [DataMember]
        public DateTime LastUpdated { get; set; }
        [DataMember]
        [SupportsModelBinding]
        public bool Enabled { get; set; }

        [DataMember]
        [SupportsModelBinding]
        public string ExternalAddress { get; set; }

        [DataMember]
        [SupportsModelBinding]
        public string BindHost { get; set; }

        [DataMember]
        [SupportsModelBinding]
        public int BindPort { get; set; }

        [DataMember]
        [SupportsModelBinding]
        public string Transport { get; set; }

        /// <summary>
        /// Hosts are part of the contract and are written in full, passwords included.
        /// </summary>
        [DataMember]
        public List<SIPHost> Hosts { get; set; }

        /// <summary>
        /// Starts at 60 for new instances; a value loaded from the database replaces it.
        /// </summary>
        [DataMember]
        [SupportsModelBinding]
        public int RegisterExpiry { get; set; } = 60;

        [DataMember]
        public int RecordingServerId { get; set; }
        /// <summary>
        /// Without DataMember this navigation is left out of the JSON, unlike
        /// IntercomIntegration.RecordingServer.
        /// </summary>
        public RecordingServer RecordingServer { get; set; }


        public string Serialize(IRecordingSession session)
        {
            SIPService config = this;

            return JsonConvert.SerializeObject(config, new IsoDateTimeConverter { DateTimeFormat = "yyyy-MM-ddTHH:mm:ss+00:00" });
        }

    }
}
