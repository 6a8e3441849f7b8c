/*
 * Holds one output row of the panel configuration. It pairs the stored TimeZoneId and
 * HolidayGroupId with the panel-side TimeZoneIndex and GroupIndex that FromIOPanel derives from
 * them. Validate always returns an empty list.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.ByteTools;
using ProtectorNet.CommonActors;

namespace ProtectorNet.ByteTable
{
	public class PRSOutputConfigTable : IValidatableObject, ISupportDefaultValues
	{
		public int IndexOnPanel { get; set; }

		public int RelayUsage { get; set; }

		public bool IsNormallyClosed { get; set; }

		public string Name { get; set; }

		public bool DoNotReportEvents { get; set; }

		public int ParentPanelId { get; set; }

		public int CustomerId { get; set; }

		public bool? ResetValue { get; set; }

		public bool? Protected { get; set; }

		public int? TimeZoneId { get; set; }

		/// <summary>
		/// FromIOPanel fills this from TimeZoneId, as a run position in the ordered output
		/// time-zone table.
		/// </summary>
		public int? TimeZoneIndex { get; set; }

		public int? HolidayGroupId { get; set; }

		public int? GroupIndex { get; set; }

		public int? Target { get; set; }

		public int? DoorIndex { get; set; }

		public int? ElevatorIndex { get; set; }

		public byte SecurityLevel { get; set; }

		public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
		{
			return new List<ValidationResult>();
		}

		/// <summary>
		/// SetDefaults hands the whole object to DefaultsModelManager, and FromIOPanel calls it
		/// before assigning RelayUsage and IndexOnPanel.
		/// </summary>
		public void SetDefaults()
		{
			DefaultsModelManager.SetToDefaults(this);
		}
	}
}
