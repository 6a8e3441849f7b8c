/*
 * Replaces the time spans of an imported time zone. One method empties an existing span
 * collection. The other rebuilds the collection from a dictionary keyed by each span's starting
 * minute of the day. A collection that is cleared first and then filled holds only the imported
 * spans.
 */
using Microsoft.EntityFrameworkCore;
using ProtectorNet.DataMigrator.Importer;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProtectorNet.DataMigrator
{
    public static class TimeZoneImportHelpers
    {
        /// <summary>
        /// Copies the collection first because removing while enumerating it would throw. Database
        /// removal happens only for a TalsaTecImportContainer; other containers just lose the items
        /// from the collection.
        /// </summary>
        public static void ClearTimeSpans<IT>(IImportContainer importContainer, ICollection<IT> collection) where IT : class
        {
            var importContainerTALSATEC = importContainer as TalsaTecImportContainer;
            foreach(var span in collection.ToList())
            {
                collection.Remove(span);
                if(importContainerTALSATEC != null)
                {
                    importContainerTALSATEC.Db.Remove(span);
                }
            }
        }

        /// <summary>
        /// Each key is a start minute written as a decimal string, and each span ends one minute
        /// before the next span starts. For example, keys "0", "480" and "1020" give spans 0–479,
        /// 480–1019 and 1020–1439. A key that is not a number throws FormatException; an empty
        /// dictionary adds nothing.
        /// </summary>
        public static void AddTimeSpans<IT, TZT>(ICollection<IT> collection, IDictionary<string, TZT> import, Func<int,int,TZT,IT> createFunc)
        {
            // 1440 minutes in a day. The last span ends at minute 1439 because one is subtracted
            // when each span is created.
            int endIndex = 60 * 24;
            var spans = new List<IT>();
            var timeZoneSpans = import.OrderByDescending(a => int.Parse(a.Key));
            foreach (var span in timeZoneSpans)
            {
                var startIndex = int.Parse(span.Key);
                spans.Add(createFunc(startIndex, endIndex - 1, span.Value));

                endIndex = startIndex;
            }

            // Spans are built from the latest start to the earliest, so they are reversed before
            // being added to put them in ascending order of start minute.
            spans.Reverse();

            foreach (var span in spans)
            {
                collection.Add(span);
            }
        }
    }
}
