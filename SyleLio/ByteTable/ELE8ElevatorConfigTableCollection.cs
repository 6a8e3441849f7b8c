using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using ProtectorNet.Lang;

namespace ProtectorNet.ByteTable;

/// <summary>
/// Defines the <see cref="ELE8ElevatorConfigTableCollection" />
/// </summary>
public class ELE8ElevatorConfigTableCollection : TableCollection<ELE8ElevatorConfigTable>
{
    /// <summary>
    /// The Validate
    /// </summary>
    /// <param name="validationContext">The validationContext<see cref="ValidationContext"/></param>
    /// <returns>The <see cref="IEnumerable{ValidationResult}"/></returns>
    public override IEnumerable<ValidationResult> Validate(
        ValidationContext validationContext)
    {
        // Only the row count is checked here; individual rows are not validated by this
        // collection.
        var result = new List<ValidationResult>();
        // No more than four configurations are allowed. The message receives the limit and the
        // actual count, so five rows format as 4 and 5.
        if (Count > 4)
            result.Add(new ValidationResult(string.Format(ByteTables.Elevator_MaximumConfigEntries, 4, this.Count)));

        return result;
    }

    /// <summary>
    /// The AsOrdered
    /// </summary>
    /// <returns>The <see cref="IOrderedEnumerable{ELE8ElevatorConfigTable}"/></returns>
    public override IOrderedEnumerable<ELE8ElevatorConfigTable> AsOrdered()
    => this.OrderBy(a => a.ElevatorNum);

    public ELE8ElevatorConfigTableCollection()
    {
    }
}
