/*
 * Holds output rows, orders them by IndexOnPanel, and reports a validation error when the row
 * count exceeds IOMAP.MAX_IO_COUNT.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using ProtectorNet.ByteTools;
using ProtectorNet.Lang;

namespace ProtectorNet.ByteTable
{
	public class PRSOutputConfigTableCollection : TableCollection<PRSOutputConfigTable>
    {
		public PRSOutputConfigTableCollection() : base() { }

		public PRSOutputConfigTableCollection(IEnumerable<PRSOutputConfigTable> data) : base(data) { }

		public PRSOutputConfigTableCollection(UInt32 panelId, IEnumerable<PRSOutputConfigTable> data) : base(data) { }

		public override IOrderedEnumerable<PRSOutputConfigTable> AsOrdered()
		{
			return this.OrderBy(a => a.IndexOnPanel);
		}

		public override IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
		{
			var results = new List<ValidationResult>();
			// The message is formatted with the limit first and the actual count second. The 96
			// rows built by FromIOPanel must stay within this limit to pass.
			if (Count > (uint)IOMAP.MAX_IO_COUNT)
				results.Add(new ValidationResult(string.Format(ByteTables.Output_MaximumConfigEntries, (uint)IOMAP.MAX_IO_COUNT, Count)));
			return results;
		}

	}
}
