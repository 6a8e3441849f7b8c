/*
 * Models an apartment within a site, with its intercom assignments and resident users, and turns
 * it into JSON configuration through Serialize. Because the classes are marked DataContract,
 * Newtonsoft.Json writes only DataMember properties, so DeletedOn, Deleted and ConfigType are left
 * out. Each assignment writes its ids, ThirdPartyId and nested ForwardList but not its Apartment
 * or Intercom back-references. Each user entry writes only ids, which keeps the graph free of
 * cycles.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

using ProtectorNet.Cameras.Abstract.Enums;
using ProtectorNet.Cameras.Abstract.Recording;
using ProtectorNet.Cameras.Common;
using ProtectorNet.CommonActors;
using ProtectorNet.ModelBinder;

namespace ProtectorNet.Db.Intercoms
{
    [DataContract]
    public class Apartment : IActor, ISoftDeletable, IConfigEntry
    {
        [NotMapped]
        [IgnoreDataMember]
        public ConfigType ConfigType => ConfigType.Apartment;

        [DataMember]
        public int Id { get; set; }
        [SupportsModelBinding]
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        [SupportsModelBinding]
        public string Unit { get; set; }
        [DataMember]
        [SupportsModelBinding]
        public int Floor { get; set; }
        /// <summary>
        /// Optional free-form string settings, written as a JSON object.
        /// </summary>
        [DataMember]
        public Dictionary<string, string>? Config { get; set; }
        [DataMember]
        public DateTime CreatedOn { get; set; }
        [DataMember]
        public DateTime LastUpdated { get; set; }
        public DateTime? DeletedOn { get; set; }
        public bool Deleted => DeletedOn.HasValue;

        [DataMember]
        public int SiteId { get; set; }
        [DataMember]
        public Site Site { get; set; }
        [DataMember]
        public List<ApartmentAssignment> Intercoms { get; set; }
        [DataMember]
        public List<ApartmentUser> Users { get; set; }

        /// <summary>
        /// Intercoms must be loaded or ArgumentNullException is thrown. Dates are written as they
        /// are, with a fixed +00:00 suffix and no conversion, so they are expected to be UTC.
        /// </summary>
        public string Serialize(IRecordingSession session)
        {
            if(Intercoms == null)  
            {
                throw new ArgumentNullException(nameof(Intercoms), "Intercoms must be provided");
            }

            return JsonConvert.SerializeObject(this,

                new JsonConverter[]{
                    new IsoDateTimeConverter { DateTimeFormat = "yyyy-MM-ddTHH:mm:ss+00:00" },

                });
        }
    }


    [DataContract]
    public class ApartmentAssignment
    {
        [DataMember]
        public int ApartmentId { get; set; }
        [IgnoreDataMember]
        public Apartment Apartment { get; set; }

        [DataMember]
        public int IntercomId { get; set; }
        [IgnoreDataMember]
        public Intercom Intercom { get; set; }
        [DataMember]
        public string? ThirdPartyId { get; set; }

        [DataMember]
        public int ForwardListId { get; set; }
        /// <summary>
        /// Included in the output; ForwardList's own Apartments list has no DataMember, so
        /// serialization does not loop back here.
        /// </summary>
        [DataMember]
        public ForwardList ForwardList { get; set; }
    }

    [DataContract]
    public class ApartmentUser
    {
        [DataMember]
        public int UserId { get; set; }
        [IgnoreDataMember]
        public User User { get; set; }

        [DataMember]
        public int ApartmentId { get; set; }
        [IgnoreDataMember]
        public Apartment Apartment { get; set; }
    }
}
