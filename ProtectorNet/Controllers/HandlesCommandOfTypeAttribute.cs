/*
 * Marks a method with the PanelPacketType it handles; only methods can carry this attribute.
 */
namespace ProtectorNet.Controllers {
	[System.AttributeUsage (System.AttributeTargets.Method)]
	public class HandlesCommandOfTypeAttribute : System.Attribute {
		public PanelPacketType PanelPacketType { get; set; }
		public HandlesCommandOfTypeAttribute () { }
		public HandlesCommandOfTypeAttribute (PanelPacketType packetType) {
			this.PanelPacketType = packetType;
		}
	}
}
