/*
 * Holds the floor time-zone entries for one panel and checks them before formatting. The
 * panel-aware constructor builds a full set for expanders 1 to 8 and relays 1 to 8, giving each
 * relay with no entries a disabled schedule. AsOrdered supplies the order in which the formatter
 * writes the entries.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Lang;

namespace ProtectorNet.ByteTable
{
    public class ELE8DeviceTimeZoneTableCollection : TableCollection<ELE8DeviceTimeZoneTable>
    {
        /// <summary>
        /// Builds seven entries, one for each day 0 to 6, each at 00:00 with the given mode, so
        /// each day of the relay starts in that mode.
        /// </summary>
        private List<ELE8DeviceTimeZoneTable> CreateGenericFloorTimeZone(uint panelId, int expanderIndex, int relayIndex, FloorTimeZoneMode mode)
        {
            List<ELE8DeviceTimeZoneTable> spans = new List<ELE8DeviceTimeZoneTable>();

            for (int i = 0; i < 7; i++)
            {
                spans.Add(new ELE8DeviceTimeZoneTable()
                {
                    PanelId = (int)panelId,
                    ExpanderIndex = expanderIndex,
                    RelayIndex = relayIndex,
                    Hour = 0,
                    Min = 0,
                    TimeSpanState = (byte)(int)mode,
                    DayOfWeek = i
                });
            }

            return spans;
        }



        /// <summary>
        /// Reports mixed panel ids, then any relay and day with more than 8 entries, and finally
        /// each entry's own checks. The limit holds because 8 entries of 3 bytes fit the day's
        /// 32-byte slot.
        /// </summary>
        public override IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var results = new List<ValidationResult>();
            results.Add(
                ValidateColumnShouldbeConsistent(nameof(ELE8DeviceTimeZoneTable.PanelId), new Func<ELE8DeviceTimeZoneTable, int>(a => a.PanelId), this.Count > 0 ? this[0].PanelId : 0));

            foreach (var group in this.GroupBy(a => new { Index = a.Index, DOW = a.DayOfWeek }))
            {
                if (group.Count() > 8)
                {
                    results.Add(new ValidationResult(
                        string.Format(ByteTables.TimeZone_ExceededSpans, group.Key.Index, (DayOfWeek)group.Key.DOW, group.Count(), 8u)));
                }
            }

            results.AddRange(this.ValidateChildObjects());

            return results;
        }

        /// <summary>
        /// Sorts by relay, then day, then time; the formatter depends on this so that each day's
        /// entries are contiguous.
        /// </summary>
        public override IOrderedEnumerable<ELE8DeviceTimeZoneTable> AsOrdered()
        {
            return
                this.OrderBy(a => a.Index)
                    .ThenBy(a => a.DayOfWeek)
                    .ThenBy(a => a.Hour)
                    .ThenBy(a => a.Min);
        }


        public ELE8DeviceTimeZoneTableCollection() { }

        public ELE8DeviceTimeZoneTableCollection(IEnumerable<ELE8DeviceTimeZoneTable> data) : base(data) { }

        /// <summary>
        /// Keeps only expander and relay indices 1 to 8 and drops other entries. For example, if
        /// only expander 1 relay 2 has entries, each of the other 63 relays gets 7 RelayDisabled
        /// entries, 441 in all, alongside the given ones.
        /// </summary>
        public ELE8DeviceTimeZoneTableCollection(uint panelId, IEnumerable<ELE8DeviceTimeZoneTable> data)
        {
            for (int i = 1; i <= 8; i++)
            {
                for (int j = 1; j <= 8; j++)
                {
                    var spans = data
                        .Where(a => a.ExpanderIndex == i && a.RelayIndex == j)
                        .OrderBy(a => a.ExpanderIndex)
                        .ThenBy(a => a.RelayIndex)
                        .ThenBy(a => a.DayOfWeek)
                        .ThenBy(a => a.Hour)
                        .ThenBy(a => a.Min)
                        .ToList();

                    if (spans.Count > 0)
                        Data.AddRange(spans);
                    else //topup each relay with generic TZ
                        Data.AddRange(CreateGenericFloorTimeZone(panelId, i, j, FloorTimeZoneMode.Lockdown));
                }
            }
        }
    }
}
