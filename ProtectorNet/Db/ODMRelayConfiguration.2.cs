/*
 * Exposes two relay usage settings as IORelayUsageOld enum properties over byte fields, casting on
 * every get and set. Both properties are marked NotMapped, so Entity Framework maps no column for
 * them and the byte fields hold the value.
 */
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Lang;
using ProtectorNet.PanelChangeTracker;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using ProtectorNet.CommonActors;

namespace ProtectorNet.Db {
/// <summary>
/// Stores various data and configuration regarding the panel's relays.
/// </summary>
public class ODMRelayConfiguration: PanelRelayConfiguration, IAffectPanelChanges {

		/// <summary>
		/// DefaultValue here is only metadata for designers and serializers; it does not set
		/// relayDefaultUsage.
		/// </summary>
		[NotMapped]
		[DataMember]
		[Bindable(false)]
		[DefaultValue(IORelayUsageOld.None)]
		[FieldDescription(typeof(Lang.InputInfo),
		"PanelRelayConfiguration_DefaultRelayUsage_Description")]
		[PlaceHolder(typeof(Lang.InputInfo),
			"PanelRelayConfiguration_DefaultRelayUsage_PlaceHolder")]
		[Display(Name = "PanelRelayConfiguration_DefaultRelayUsage_Label",
				ResourceType = typeof(Lang.InputInfo))]
				public IORelayUsageOld DefaultRelayUsage
		{
				// A byte with no matching enum member still casts, giving an unnamed
				// IORelayUsageOld value.
				get => (IORelayUsageOld)relayDefaultUsage;
				set => relayDefaultUsage = (byte)value;
		}

		/// <summary>
		/// Wraps relayUsage the same way DefaultRelayUsage wraps relayDefaultUsage.
		/// </summary>
		[NotMapped]
		[DataMember]
		[Bindable(false)]
		[DefaultValue(IORelayUsageOld.None)]
		[FieldDescription(typeof(Lang.InputInfo),
		"PanelRelayConfiguration_RelayUsage_Description")]
		[PlaceHolder(typeof(Lang.InputInfo),
			"PanelRelayConfiguration_RelayUsage_PlaceHolder")]
		[Display(Name = "PanelRelayConfiguration_RelayUsage_Label",
				ResourceType = typeof(Lang.InputInfo))]
		public IORelayUsageOld RelayUsage
		{
				get => (IORelayUsageOld)relayUsage;
        set => relayUsage = (byte)value;
		}
}
}
