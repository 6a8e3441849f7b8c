/*
 * Relay settings for a relay on an I/O or third-generation panel, built on the base panel relay
 * configuration. RelayUsage is a not-mapped enum view over the inherited stored field.
 */
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.PanelChangeTracker;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace ProtectorNet.Db;


public class IORelayConfiguration : PanelRelayConfiguration,
    IAffectPanelChanges
{
    [NotMapped]
    [DataMember]
    [Bindable(false)]
    [FieldDescription(typeof(Lang.InputInfo), nameof(Lang.InputInfo.PanelRelayConfiguration_RelayUsage_Description))]
    [PlaceHolder(typeof(Lang.InputInfo), nameof(Lang.InputInfo.PanelRelayConfiguration_RelayUsage_PlaceHolder))]
    [Display(Name = nameof(Lang.InputInfo.PanelRelayConfiguration_RelayUsage_Label), ResourceType = typeof(Lang.InputInfo))]
    public IORelayUsage RelayUsage
    {
        get { return (IORelayUsage)relayUsage; }
        set { relayUsage = (byte)value; }
    }

    [Bindable(false)]
    public virtual HolidayIOGroup HolidayGroup { get; set; }

    /// <summary>
    /// The device holiday group of this output, as an input's; null for none.
    /// </summary>
    [ForeignKey(nameof(HolidayGroup))]
    [DataMember]
    [Bindable(false)]
    public int? HolidayGroupId { get; set; }

    [DataMember]
    public int? Target { get; set; }
}
