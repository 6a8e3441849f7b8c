/*
 * Assigns each output time-zone row a group index and checks the rows against the panel limits.
 * The data-taking constructors number the rows by TimeZoneId, in input order, as they arrive.
 * Validate then groups rows by that index and the day of week, so the index must be set before
 * validating. AsOrdered sorts rows by zone, day and time.
 */
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.ByteTable;

public class IO64OutputTimeZoneTableCollection : TableCollection<IO64OutputTimeZoneTable>
{
    /// <summary>
    /// Index counts TimeZoneId changes between neighbouring rows, so rows of one zone must be
    /// adjacent; ids 5, 5, 9 give the first two rows 0 and the third 1.
    /// </summary>
    private void PopulateIndexValues()
    {
        int index = 0;
        int currentTimeZoneId = -1;

        foreach(IO64OutputTimeZoneTable oto in Data)
        {
            if(currentTimeZoneId == -1)
            {
                currentTimeZoneId = oto.TimeZoneId;
            }
            else if(currentTimeZoneId != oto.TimeZoneId)
            {
                currentTimeZoneId = oto.TimeZoneId;
                index++;
            }

            oto.Index = index;
        }
    }

    public override IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
    {
        var baseResults = new List<ValidationResult>();

        // Every row must share the first row's PanelId; an empty collection compares against 0.
        baseResults.Add(ValidateColumnShouldbeConsistent("PanelId", a => a.PanelId, this.Count > 0 ? this[0].PanelId : 0));
        
        var spansByGroup = this.GroupBy(a => new { a.Index, DOW = a.DayOfWeek });

        foreach(var grp in spansByGroup)
        {
            // A zone may hold at most 11 spans per day of week; a twelfth row with the same Index
            // and day adds one error naming the index, day, count and limit.
            if (grp.Count() > 11)
                baseResults.Add(new ValidationResult(string.Format(ProtectorNet.Lang.ByteTables.TimeZone_ExceededSpans, grp.Key.Index, (DayOfWeek)grp.Key.DOW, grp.Count(), 11)));
        }

        //ok, now validate children
        baseResults.AddRange(ValidateChildObjects());

        return baseResults;
    }

    public override IOrderedEnumerable<IO64OutputTimeZoneTable> AsOrdered()
    {
        return this.OrderBy(a => a.TimeZoneId).ThenBy(a => a.DayOfWeek).ThenBy(a => a.Hour).ThenBy(a => a.Min);
    }

    public IO64OutputTimeZoneTableCollection() : base() { }

    public IO64OutputTimeZoneTableCollection(IEnumerable<IO64OutputTimeZoneTable> data) : base(data) { PopulateIndexValues(); }

    public IO64OutputTimeZoneTableCollection(uint panelId, IEnumerable<IO64OutputTimeZoneTable> data) : base(data) { PopulateIndexValues(); }
}
