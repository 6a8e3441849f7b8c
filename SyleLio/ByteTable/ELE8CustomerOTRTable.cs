/*
 * Validates and orders a collection of ELE8DeviceOTRTable rows. Validate compares every row's
 * PanelId with the first row's, checks each elevator's rows against a limit of 64, then adds the
 * rows' own validation results. AsOrdered sorts by elevator, then start time.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace ProtectorNet.ByteTable;

/// <summary>
/// Defines the <see cref="ELE8DeviceOTRTableCollection" />
/// </summary>
public class
    ELE8DeviceOTRTableCollection : TableCollection<ELE8DeviceOTRTable>
{
    /// <summary>
    /// The Validate
    /// </summary>
    /// <param name="validationContext">The validationContext<see cref="ValidationContext"/></param>
    /// <returns>The <see cref="IEnumerable{ValidationResult}"/></returns>
    public override IEnumerable<ValidationResult> Validate(
        ValidationContext validationContext)
    {
        var result = new List<ValidationResult>();

        // The reference value is the first row's PanelId, or 0 when the collection is empty.
        result.Add(ValidateColumnShouldbeConsistent(
            nameof(ELE8DeviceOTRTable.PanelId),
            a => a.PanelId,
            Count > 0 ? this[0].PanelId : 0));

        // Each elevator is checked separately, so a limit of 64 means 64 per ElevatorNum, not 64
        // in total.
        var group = this.GroupBy(a => a.ElevatorNum);
        foreach (var elev in group)
            result.Add(ValidateMaxCapacity(elev, 64));

        result.AddRange(ValidateChildObjects());

        return result;
    }

    /// <summary>
    /// The AsOrdered
    /// </summary>
    /// <returns>The <see cref="IOrderedEnumerable{ELE8DeviceOTRTable}"/></returns>
    public override IOrderedEnumerable<ELE8DeviceOTRTable> AsOrdered()
    => this.OrderBy(a => a.ElevatorNum).ThenBy(a => a.StartTime);

    public ELE8DeviceOTRTableCollection()
    {
    }

    public ELE8DeviceOTRTableCollection(IEnumerable<ELE8DeviceOTRTable> data) : base(data)
    {
    }

    public ELE8DeviceOTRTableCollection(uint panelId, IEnumerable<ELE8DeviceOTRTable> data)
         : base(data)
    {
        // An empty input still gets one placeholder row carrying the given panelId.
        if (Data.Count == 0)
            Data.Add(ELE8DeviceOTRTable.CreatePlaceHolder((int)panelId));
    }
}
