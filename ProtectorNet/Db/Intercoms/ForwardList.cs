/*
 * Defines a call forwarding list with ordered destinations and turns it into a JSON configuration
 * for a recording server. Serialize copies the list's settings into ForwardListConfig, a plain
 * class with no DataContract attributes, so all its properties are written. It also resolves each
 * ForwardListNumber into a typed destination. Apartments link here through ApartmentAssignment but
 * are never written, because they carry no DataMember.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

using System.Runtime.Serialization;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

using ProtectorNet.Cameras.Abstract.Enums;
using ProtectorNet.Cameras.Abstract.Recording;
using ProtectorNet.Cameras.Common;
using ProtectorNet.Cameras.Common.Recording;
using ProtectorNet.CommonActors;
using ProtectorNet.Intercoms.Abstract;
using ProtectorNet.ModelBinder;

namespace ProtectorNet.Db.Intercoms;

[DataContract]
public class ForwardList : ISoftDeletable, IConfigEntry, IBelongToAPartition, IActor
{
    [NotMapped]
    public ConfigType ConfigType => ConfigType.ForwardList;

    [DataMember]
    public int Id { get; set; }
    /// <summary>
    /// Mirrors Extension; reading it throws NullReferenceException when Extension is null.
    /// </summary>
    [NotMapped]
    public string Name => Extension.ToString();

    [DataMember]
    public DateTime CreatedOn { get; set; }
    [DataMember]
    public DateTime LastUpdated { get; set; }
    [IgnoreDataMember]
    public DateTime? DeletedOn { get; set; }

    [IgnoreDataMember]
    public bool Deleted => DeletedOn.HasValue;

    [DataMember]
    [SupportsModelBinding]
    public string Extension { get; set; }

    [DataMember]
    [SupportsModelBinding]
    public ForwardStrategy ForwardStrategy { get; set; }
    [DataMember]
    [SupportsModelBinding]
    public int RingDuration { get; set; }
    [DataMember]
    [ForeignKey("Partition")]
    public int PartitionId { get; set; }
    [IgnoreDataMember]
    public Partition? Partition { get; set; }
    [DataMember]
    public List<ForwardListNumber> Numbers { get; set; }
    public List<ApartmentAssignment> Apartments { get; set; }

    /// <summary>
    /// Numbers must be loaded; a null list makes OrderBy throw ArgumentNullException. Dates use the
    /// same fixed +00:00 format as Apartment.
    /// </summary>
    public string Serialize(IRecordingSession session)
    {
        ForwardListConfig config = new ForwardListConfig();

        config.Id = Id;
        config.LastUpdated = LastUpdated;
        config.Extension = Extension;

        config.ForwardStrategy = ForwardStrategy;
        config.RingDuration = RingDuration;

        config.Numbers = new List<ForwardListNumberConfig>();

        // Entries are written in ascending Sequence; OrderBy is stable, so equal values keep their
        // stored order.
        foreach (var f in Numbers.OrderBy(e => e.Sequence))
        {
            var temp = new ForwardListNumberConfig
            {
                Sequence = f.Sequence,
                RingDuration = f.RingDuration
            };

            // The first set id wins: user, then administrator, then security group, else the
            // literal Number. An entry with UserId 12 and Number "555" becomes type Extension with
            // number "12", and the "555" is dropped.
            if (f.UserId != null)
            {
                temp.Type = CallDestinationType.Extension;
                temp.Number = f.UserId.Value.ToString();
            }
            else if (f.AdministratorId != null)
            {
                temp.Type = CallDestinationType.Administrator;
                temp.Number = f.AdministratorId.Value.ToString();
            }
            else if (f.SecurityGroupId != null)
            {
                temp.Type = CallDestinationType.SecurityGroup;
                temp.Number = f.SecurityGroupId.Value.ToString();
            }
            else
            {
                temp.Type = CallDestinationType.Number ;
                temp.Number = f.Number;
            }

            config.Numbers.Add(temp);
        }

        return JsonConvert.SerializeObject(config,

            new JsonConverter[]{
                new IsoDateTimeConverter { DateTimeFormat = "yyyy-MM-ddTHH:mm:ss+00:00" },

            });
    }
}

/// <summary>
/// Output shape for Serialize, with no dates other than LastUpdated and no deletion data, partition
/// or apartments.
/// </summary>
public class ForwardListConfig
{
    public int Id { get; set; }
    public DateTime LastUpdated { get; set; }

    public string Extension { get; set; }

    public ForwardStrategy ForwardStrategy { get; set; }
    public int RingDuration { get; set; }
    public List<ForwardListNumberConfig> Numbers { get; set; }
}

/// <summary>
/// One resolved destination; Number holds either a referenced id as text or the literal number.
/// </summary>
public class ForwardListNumberConfig
{
    public CallDestinationType Type { get; set; }
    public int Sequence { get; set; }

    public string Number { get; set; }
    public int RingDuration { get; set; }
}

/// <summary>
/// One destination row; Serialize uses at most one of UserId, AdministratorId and SecurityGroupId,
/// with Number as the fallback when all three are null.
/// </summary>
[DataContract]
public class ForwardListNumber
{
    [DataMember]
    public int Id { get; set; }

    [DataMember]
    public int Sequence { get; set; }
    [DataMember]
    public string Number { get; set; }
    [DataMember]
    public int RingDuration { get; set; }

    [DataMember]
    public int ForwardListId { get; set; }
    [IgnoreDataMember]
    public ForwardList ForwardList { get; set; }

    [DataMember]
    public int? UserId { get; set; }

    [IgnoreDataMember]
    public virtual User? User { get; set; }

    [DataMember]
    public int? AdministratorId { get; set; }

    [IgnoreDataMember]
    public virtual Administrator? Administrator { get; set; }

    [DataMember]
    public int? SecurityGroupId { get; set; }

    [IgnoreDataMember]
    public virtual SecurityGroup? SecurityGroup { get; set; }
}
