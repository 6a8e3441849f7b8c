/*
 * Marks PanelPacketType enum members as command, response, event or status, and can list the
 * response types a member expects. The helpers find the enum field whose name matches the value's
 * ToString and read its attributes by reflection. A value with no named field gets false from
 * every check.
 */
using System;
using System.Linq;
using System.Reflection;
using ProtectorNet.Controllers;

namespace ProtectorNet {
	[AttributeUsage(AttributeTargets.All)]
	public abstract class PanelPacketTypeDescriptorAttribute : Attribute {
		protected PanelPacketTypeDescriptorAttribute() {
		}
	}


	public class PanelCommandAttribute : PanelPacketTypeDescriptorAttribute {

	}

	public class PanelResponseAttribute : PanelPacketTypeDescriptorAttribute {

	}

	public class PanelEventAttribute : PanelPacketTypeDescriptorAttribute {

	}

	public class PanelStatusAttribute : PanelPacketTypeDescriptorAttribute {

	}

	/// <summary>
	/// The parameterless constructor leaves ResponseTypes null.
	/// </summary>
	public class RequiresResponseOfTypeAttribute : Attribute {
		public RequiresResponseOfTypeAttribute() {

		}

		public RequiresResponseOfTypeAttribute(params ServerPacketType[] responseTypes) {
			ResponseTypes = responseTypes;
		}
		public ServerPacketType[] ResponseTypes { get; set; }
	}

	public static class PanelPacketTypeHelpers {
		public static bool RequiresResponse(this PanelPacketType packetType) {
			var memberInfo = typeof(PanelPacketType).GetField(packetType.ToString());
			if (memberInfo == null) return false;

			var attributes =
					(RequiresResponseOfTypeAttribute[])memberInfo.GetCustomAttributes(typeof(RequiresResponseOfTypeAttribute), false);

			// Only the attribute's presence counts; its ResponseTypes are not inspected.
			return attributes.Length != 0;
		}

		public static bool IsCommand(this PanelPacketType packetType) {
			var attr = GetAttribute(packetType);
			return attr is PanelCommandAttribute;
		}

		public static bool IsResponse(this PanelPacketType packetType) {
			var attr = GetAttribute(packetType);
			return attr is PanelResponseAttribute;
		}

		public static bool IsStatus(this PanelPacketType packetType) {
			var attr = GetAttribute(packetType);
			return attr is PanelStatusAttribute;
		}

		public static bool IsEvent(this PanelPacketType packetType) {
			var attr = GetAttribute(packetType);
			return attr is PanelEventAttribute;
		}

		/// <summary>
		/// Querying the abstract base type also returns the four derived attributes. Only the first
		/// one found is used, and a field with none yields null, so every Is check gives false.
		/// </summary>
		private static PanelPacketTypeDescriptorAttribute GetAttribute(PanelPacketType packetType) {
			var memberInfo = typeof(PanelPacketType).GetField(packetType.ToString());
			if (memberInfo == null) return null;

			var attributes = (PanelPacketTypeDescriptorAttribute[])memberInfo.GetCustomAttributes(typeof(PanelPacketTypeDescriptorAttribute), false);
			return attributes.FirstOrDefault();
		}
	}
}
