/*
 * Relay settings for a door-module relay, built on the base panel relay configuration. It adds two
 * not-mapped enum views over inherited fields that hold the stored values: the default relay usage
 * and the current relay usage. Each setter narrows the enum to a byte, so only its low eight bits
 * are kept.
 */
using Newtonsoft.Json;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.PanelChangeTracker;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace ProtectorNet.Db;


public class ODMRelayConfiguration : PanelRelayConfiguration,
    IAffectPanelChanges
{
    [NotMapped]
    [DataMember]
    [Bindable(false)]
    [DefaultValue(IORelayUsage.Disable)]
    [FieldDescription(typeof(Lang.InputInfo), nameof(Lang.InputInfo.PanelRelayConfiguration_DefaultRelayUsage_Description))]
    [PlaceHolder(typeof(Lang.InputInfo), nameof(Lang.InputInfo.PanelRelayConfiguration_DefaultRelayUsage_PlaceHolder))]
    [Display(Name = nameof(Lang.InputInfo.PanelRelayConfiguration_DefaultRelayUsage_Label), ResourceType = typeof(Lang.InputInfo))]
    public IORelayUsage DefaultRelayUsage
    {
        // Reads the inherited relayDefaultUsage field directly; the field holds the value, and
        // this property only gives it a typed view.
        get { return (IORelayUsage)relayDefaultUsage; }
        set { relayDefaultUsage = (byte)value; }
    }

    [NotMapped]
    [DataMember]
    [Bindable(false)]
    [DefaultValue(IORelayUsage.Disable)]
    [FieldDescription(typeof(Lang.InputInfo), nameof(Lang.InputInfo.PanelRelayConfiguration_RelayUsage_Description))]
    [PlaceHolder(typeof(Lang.InputInfo), nameof(Lang.InputInfo.PanelRelayConfiguration_RelayUsage_PlaceHolder))]
    [Display(Name = nameof(Lang.InputInfo.PanelRelayConfiguration_RelayUsage_Label), ResourceType = typeof(Lang.InputInfo))]
    public IORelayUsage RelayUsage
    {
        get { return (IORelayUsage)relayUsage; }
        set { relayUsage = (byte)value; }
    }

}
