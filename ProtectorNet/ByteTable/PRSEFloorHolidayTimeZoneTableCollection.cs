/*
 * Validates a panel's holiday floor time-zone rows as a set: at most 200 rows, one PanelId
 * throughout, no repeated Index/Hour/Min triple, then each row's own checks. AsOrdered sorts by
 * Index, then Hour, then Min, and the formatter relies on that order. The panel-aware constructor
 * seeds an empty collection with a single midnight Unlock row.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Lang;

namespace ProtectorNet.ByteTable
{
    public class PRSEFloorHolidayTimeZoneTableCollection : TableCollection<PRSEFloorHolidayTimeZoneTable>
    {
        public override IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var validationResults = new List<ValidationResult>
            {
                ValidateMaxCapacity(200),
                this.ValidateColumnShouldbeConsistent(nameof(PRSEFloorHolidayTimeZoneTable.PanelId), a => a.PanelId, this.Count > 0 ? this[0].PanelId : 0)
            };

            //In timezone table index, hour and minute must be unique together
            var uniqueKey = this.Select(a => a.Index.ToString("D4") + a.Hour.ToString("D4") + a.Min.ToString("D4"))
                .GroupBy(t => t)
                .Where(g => g.Count() > 1);

            if (uniqueKey.Any())
                validationResults.Add(new ValidationResult(ByteTables.TimeZone_DuplicateEntry, new List<string> { nameof(PRSEFloorHolidayTimeZoneTable.Index), nameof(PRSEFloorHolidayTimeZoneTable.Hour), nameof(PRSEFloorHolidayTimeZoneTable.Min) }));
            else
                validationResults.Add(ValidationResult.Success);

            validationResults.AddRange(ValidateChildObjects());

            return validationResults;
        }

        public override IOrderedEnumerable<PRSEFloorHolidayTimeZoneTable> AsOrdered()
        {
            return this.OrderBy(a => a.Index).ThenBy(a => a.Hour).ThenBy(a => a.Min);
        }

        public PRSEFloorHolidayTimeZoneTableCollection()
        {
            
        }

        public PRSEFloorHolidayTimeZoneTableCollection(IEnumerable<PRSEFloorHolidayTimeZoneTable> data) : base(data)
        {
        }

        public PRSEFloorHolidayTimeZoneTableCollection(uint panelId, IEnumerable<PRSEFloorHolidayTimeZoneTable> data) : base(data)
        {
            if (this.Data.Count == 0)
            {
                this.Data.Add(new
                    PRSEFloorHolidayTimeZoneTable
                    {
                        PanelId = (int)panelId,
                        // because an error occurs when send to controller, because do not set to default 0 value for this field.
                        Index = 0,
                        Hour = 0,
                        Min = 0,
                        Mode = (int)FloorTimeZoneMode.Unlock
                    }
                );
            }
        }
    }
}
