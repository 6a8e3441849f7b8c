/*
 * Row linking a source of a given DSRSourceType to a destination on a panel, optionally tied to a
 * card; only Id, SourceId and SourceType are data members.
 */
using ProtectorNet.CommonActors;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace ProtectorNet.Db;


[DataContract]
public class OdysseyDSRLink
{
    [Key]
    [DataMember]
    public int Id { get; set; }

    [DataMember]
    public int SourceId { get; set; }

    [DataMember]
    public DSRSourceType SourceType { get; set; }

    public int PanelId { get; set; }

    public string DSRDestId { get; set; }

    public int? CardId { get; set; }
}
