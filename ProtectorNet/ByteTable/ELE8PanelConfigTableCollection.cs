using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace ProtectorNet.ByteTable
{
    /// <summary>
    /// Represents a collection of panel configuration tables.
    /// Inherits from the generic TableCollection class.
    /// </summary>
    public class ELE8PanelConfigTableCollection : TableCollection<ELE8PanelConfigTable>
    {
        /// <summary>
        /// Validates the collection against the specified validation context.
        /// Returns a collection of ValidationResult objects containing validation errors.
        /// </summary>
        /// <param name="validationContext">The validation context.</param>
        /// <returns>An IEnumerable collection of ValidationResult objects.</returns>
        /// <remarks>
        /// This function validates the collection against the specified validation context.
        /// It checks the maximum capacity of the collection, validates the child objects,
        /// and ensures that the property 'PanelId' is consistent.
        /// </remarks>
        public override IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var results = new List<ValidationResult>();

            // A collection may hold at most one panel configuration record. A second record is
            // reported here but is still validated below.
            results.Add(ValidateMaxCapacity(1));

            // Each record runs its own validation, so field-level errors are collected alongside
            // the collection-level ones.
            results.AddRange(ValidateChildObjects());
            // The first record's PanelId is the reference value, so every other record is compared
            // against it. An empty collection falls back to 0, but since there are no records to
            // compare, that value is never checked against anything.
            results.Add(this.ValidateColumnShouldbeConsistent(nameof(ELE8PanelConfigTable.PanelId), a => a.PanelId, Count > 0 ? this[0].PanelId : 0));

            // No check returns early; every result from all three checks is passed back together.
            return results;
        }

        /// <summary>
        /// Returns a sorted enumerable collection of ELE8PanelConfigTable objects.
        /// </summary>
        /// <returns>A sorted enumerable collection of ELE8PanelConfigTable objects.</returns>
        /// <example>
        /// This function sorts the elements in this collection based on the 'PanelId' property.
        /// </example>
        public override IOrderedEnumerable<ELE8PanelConfigTable> AsOrdered()
        {
            // OrderBy is stable, so records with equal PanelId keep their insertion order. The
            // sort is deferred and reflects the contents when enumerated.
            return this.OrderBy(a => a.PanelId);
        }

        /// <summary>
        /// Represents a collection of ELE8 panel configuration tables.
        /// </summary>
        public ELE8PanelConfigTableCollection() { }

        /// <summary>
        /// Represents a collection of panel configuration tables.
        /// </summary>
        /// <param name="data">The data to populate the collection.</param>
        /// <remarks>This function represents a collection of panel configuration tables.</remarks>
        public ELE8PanelConfigTableCollection(IEnumerable<ELE8PanelConfigTable> data) : base(data) { }
        /// <summary>
        /// Represents a collection of ELE8 panel configuration tables.
        /// </summary>
        /// <param name="panelId">The ID of the panel.</param>
        /// <param name="data">The configuration data for the panels.</param>
        public ELE8PanelConfigTableCollection(uint panelId, IEnumerable<ELE8PanelConfigTable> data) : base(data)
        {
            if (Data.Count == 0)
            {
            }
        }
    }
}
