/*
 * Assembles the full configuration for an eight-board, 64-input, 64-output module in one step.
 * FromIOPanel first builds a complete default set: eight enabled boards at addresses 1 to 8, and
 * every input and output marked unused. It then overlays each supplied input and output onto the
 * default record with the same IndexOnPanel. Time zone ids are turned into positions within the
 * ordered time zone tables by FindTimeZoneIndex, and holiday group ids are turned into the group's
 * GroupIndex. The resulting object is what the device config formatter reads to fill its bank.
 */
using ProtectorNet.Db;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.ByteTable
{

    public class IO64CombinedConfigTable : IValidatableObject
    {
        public IO64CombinedConfigTable()
        {
            DeviceConfigTables = new IO64DeviceConfigTableCollection();
            InputConfigTables = new IO64InputConfigTableCollection();
            OutputConfigTables = new IO64OutputConfigTableCollection();
        }

        public IO64DeviceConfigTableCollection DeviceConfigTables { get; set; }

        public IO64InputConfigTableCollection InputConfigTables { get; set; }
        public IO64OutputConfigTableCollection OutputConfigTables { get; set; }

        /// <summary>
        /// Always returns an empty list, so validating the combined table never reports an error of
        /// its own.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            List<ValidationResult> result = new();

            return result;
        }

        public static IO64CombinedConfigTable FromIOPanel(IOPanel panel, IO64InputConfigTableCollection inputs, IO64OutputConfigTableCollection outputs, IO64InputTimeZoneTableCollection inputTimeZones, IO64OutputTimeZoneTableCollection outputTimeZones, IO64DeviceHolidayGroupTableCollection groups)
        {
            IO64CombinedConfigTable ioCombinedConfigTables = new();

            // Device records get addresses 1 through 8, one per board, all enabled with config
            // index 0; the formatter later writes them in DeviceAddress order.
            for (int index = 1; index <= 8; index++)
            {
                IO64DeviceConfigTable ioDeviceConfigTable = new()
                {
                    DeviceAddress = (byte)index,
                    DeviceType = DeviceType.IO8_Board,
                    DeviceConfigIndex = 0,
                    Enabled = true
                };
                ioCombinedConfigTables.DeviceConfigTables.Add(ioDeviceConfigTable);
            }
            // Every one of the 64 inputs gets a record even when none is supplied, so the
            // formatter always has all 64 slots to write; unused inputs are flagged not to report
            // events.
            for (int index = 0; index < 64; index++)
            {
                IO64InputConfigTable ioInputConfigTable = new();
                ioInputConfigTable.SetDefaults();
                ioInputConfigTable.InputUsage = (byte)IO64IOSettingInputUsage.Unused;
                ioInputConfigTable.DoNotReportEvents = true;
                ioInputConfigTable.IndexOnPanel = index;
                ioCombinedConfigTables.InputConfigTables.Add(ioInputConfigTable);
            }
            for (int index = 0; index < 64; index++)
            {
                IO64OutputConfigTable ioOutputConfigTable = new();
                ioOutputConfigTable.SetDefaults();
                ioOutputConfigTable.RelayUsage = (byte)IO64IOSettingOutputUsage.Unused;
                ioOutputConfigTable.IndexOnPanel = index;
                ioCombinedConfigTables.OutputConfigTables.Add(ioOutputConfigTable);
            }

            // The ordered arrays fix the sequence that FindTimeZoneIndex walks, so the index it
            // returns is a position within AsOrdered's order.
            IO64InputTimeZoneTable[] inputTimeZonesArray = inputTimeZones.AsOrdered().ToArray();
            IO64OutputTimeZoneTable[] outputTimeZonesArray = outputTimeZones.AsOrdered().ToArray();
            IO64DeviceHolidayGroupTable[] groupsArray = groups.AsOrdered().ToArray();

            // Supplied inputs overwrite the default with the same IndexOnPanel. One whose index is
            // outside 0 to 63 finds no default and is silently skipped, and if two share an index
            // the later one wins.
            foreach (IO64InputConfigTable input in inputs)
            {
                IO64InputConfigTable? config = ioCombinedConfigTables.InputConfigTables.Where(a => a.IndexOnPanel == input.IndexOnPanel).FirstOrDefault();
                if (config != null)
                {
                    config.Delay = input.Delay;
                    config.DetectionTime = input.DetectionTime;
                    config.DoNotReportEvents = input.DoNotReportEvents;
                    config.Duration = input.Duration;
                    config.HolidayGroupId = input.HolidayGroupId;
                    config.InputActionCode = input.InputActionCode;
                    // A bypass usage is stored as alarm acknowledge, so the byte written for this
                    // input is never the bypass code, and CalculateActionParams treats it like any
                    // alarm acknowledge input.
                    config.InputUsage = input.InputUsage == (byte)IO64IOSettingInput.INPUT_USAGE_NODE_CONTROL_BYPASS ?
                        (byte)IO64IOSettingInput.INPUT_USAGE_NODE_CONTROL_ALARM_ACK :
                        input.InputUsage;
                    config.IsInverted = input.IsInverted;
                    config.IsSupervised = input.IsSupervised;
                    config.ReportEnd = input.ReportEnd;
                    config.ReportStart = input.ReportStart;
                    config.TimeZoneId = input.TimeZoneId;
                    config.TargetsFormatted = input.TargetsFormatted;
                    config.UnconditionalPulse = input.UnconditionalPulse;
                    // The id is looked up first so that the build fails fast: a time zone id with
                    // no entry throws InvalidOperationException and stops the whole build, which
                    // also keeps FindTimeZoneIndex away from its not-found result.
                    if (config.TimeZoneId.HasValue)
                    {
                        IO64InputTimeZoneTable? tz = inputTimeZonesArray.Where(a => a.TimeZoneId == input.TimeZoneId).FirstOrDefault();
                        if (tz == null) throw new InvalidOperationException($"Input Tz with id {config.TimeZoneId} specified but not found for input {input.Name}");
                        config.TimeZoneIndex = FindTimeZoneIndex(inputTimeZonesArray, input.TimeZoneId.Value);
                    }
                    // Unlike time zones, a holiday group id with no matching group is tolerated;
                    // GroupIndex then keeps its earlier value, and the formatter writes 255 when
                    // it is null.
                    if (config.HolidayGroupId.HasValue)
                    {
                        IO64DeviceHolidayGroupTable? group = groups.Where(a => a.Id == input.HolidayGroupId).FirstOrDefault();
                        if (group != null)
                            config.GroupIndex = group.GroupIndex;
                    }
                }
            }
            // Outputs are overlaid the same way as inputs: matched by IndexOnPanel, out-of-range
            // ones skipped, later duplicates winning, and an unknown time zone id throwing.
            foreach (IO64OutputConfigTable output in outputs)
            {
                IO64OutputConfigTable? config = ioCombinedConfigTables.OutputConfigTables.Where(a => a.IndexOnPanel == output.IndexOnPanel).FirstOrDefault();
                if (config != null)
                {
                    config.DoNotReportEvents = output.DoNotReportEvents;
                    config.HolidayGroupId = output.HolidayGroupId;
                    config.IsNormallyClosed = output.IsNormallyClosed;
                    config.Name = output.Name;
                    config.Protected = output.Protected;
                    config.ParentPanelId = output.ParentPanelId;
                    config.RelayUsage = output.RelayUsage;
                    config.ResetValue = output.ResetValue;
                    config.TimeZoneId = output.TimeZoneId;
                    config.CustomerId = output.CustomerId;
                    if (config.TimeZoneId.HasValue)
                    {
                        IO64OutputTimeZoneTable? tz = outputTimeZonesArray.Where(a => a.TimeZoneId == output.TimeZoneId).FirstOrDefault();
                        if (tz == null)
                            throw new InvalidOperationException($"Output Tz with id {config.TimeZoneId} specified but not found for input {output.Name}");
                        config.TimeZoneIndex = FindTimeZoneIndex(outputTimeZonesArray, output.TimeZoneId.Value);
                    }
                    if (config.HolidayGroupId.HasValue)
                    {
                        IO64DeviceHolidayGroupTable? group = groups.Where(a => a.Id == output.HolidayGroupId).FirstOrDefault();
                        if (group != null)
                            config.GroupIndex = group.GroupIndex;
                    }
                }
            }

            return ioCombinedConfigTables;
        }

        /// <summary>
        /// Turns a time zone id into the zero-based number of the run of equal TimeZoneId values it
        /// belongs to, counting a new run each time the id changes while walking the array in
        /// order. Example with ids 5, 5, 7, 9, 9 and a search for 9: the second 5 keeps result 0,
        /// the 7 raises it to 1, and the match on 9 raises it to 2. An id in the first run returns
        /// 0. Equal ids must sit next to each other, or a repeat counts as a new run.
        /// </summary>
        private static int FindTimeZoneIndex(IO64InputTimeZoneTable[] inputTimeZones, int id)
        {
            int result = 0;
            int lastTzId = -1;
            foreach (var tz in inputTimeZones)
            {
                if (id == tz.TimeZoneId)
                {
                    // use current result, unless this is the first tz..
                    if (lastTzId == -1) return result;
                    // otherwise increment the result as we have come off another tz..
                    result++;
                    // and use that result.
                    return result;
                }
                else
                {
                    // When no id matches, the loop ends with the number of id changes seen, which
                    // is the index of the last run, or 0 for an empty array. It is not a distinct
                    // not-found value, so callers check that the id exists first.
                    if (lastTzId == -1)
                        lastTzId = tz.TimeZoneId;
                    else if (lastTzId != tz.TimeZoneId)
                    {
                        result++;
                        lastTzId = tz.TimeZoneId;
                    }
                }
            }
            // timezone id not found in our table
            return result;
        }

        /// <summary>
        /// Same run counting as the input overload, applied to output time zone entries; both feed
        /// TimeZoneIndex values that the formatter writes as a single byte.
        /// </summary>
        private static int FindTimeZoneIndex(IO64OutputTimeZoneTable[] outputTimeZones, int id)
        {
            int result = 0;
            int lastTzId = -1;
            foreach (var tz in outputTimeZones)
            {
                if (id == tz.TimeZoneId)
                {
                    // use current result, unless this is the first tz..
                    if (lastTzId == -1) return result;
                    // otherwise increment the result as we have come off another tz..
                    result++;
                    // and use that result.
                    return result;
                }
                else
                {
                    if (lastTzId == -1)
                        lastTzId = tz.TimeZoneId;
                    else if (lastTzId != tz.TimeZoneId)
                    {
                        result++;
                        lastTzId = tz.TimeZoneId;
                    }
                }
            }
            // timezone id not found in our table
            return result;
        }

    }
}
