/*
 * Builds the combined I/O-board configuration for one panel. It creates eight enabled device
 * entries at addresses 1 to 8, plus 64 input and 64 output slots holding placeholder settings. The
 * supplied inputs and outputs then overwrite those slots, matched on IndexOnPanel. Each assigned
 * time zone ID becomes a zero-based rank among the distinct IDs of the ordered time-zone list, and
 * each holiday group ID becomes that group's GroupIndex. IO64DeviceConfigTableFormatter reads the
 * resulting collections when it fills its byte table.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace ProtectorNet.ByteTable;

/// <summary>
/// Holds the device, input and output tables of one panel; the constructor creates empty
/// collections so entries can be added at once.
/// </summary>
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
    /// Always returns an empty list, so this object never reports a validation error.
    /// </summary>
    public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
    {
        return new List<ValidationResult>();
    }

    /// <summary>
    /// An input or output whose IndexOnPanel is outside 0 to 63 finds no slot and is skipped. When
    /// two share an index, the later one overwrites the fields set unconditionally. An unmatched
    /// time zone ID throws InvalidOperationException, while an unmatched holiday group only leaves
    /// GroupIndex unchanged.
    /// </summary>
    public static IO64CombinedConfigTable FromIOPanel(Db.IOPanel panel,
        IO64InputConfigTableCollection inputs,
        IO64OutputConfigTableCollection outputs,
        IO64InputTimeZoneTableCollection inputTimeZones,
        IO64OutputTimeZoneTableCollection outputTimeZones,
        IO64DeviceHolidayGroupTableCollection groups)
    {
        var result = new IO64CombinedConfigTable();

        // Device addresses run 1 to 8, each an IO8_Board with config index 0 and enabled.
        for (var i = 1; i <= 8; i++)
        {
            var deviceConfig = new ByteTable.IO64DeviceConfigTable
            {
                DeviceAddress = (byte)i,
                DeviceType = DeviceType.IO8_Board,
                DeviceConfigIndex = 0,
                Enabled = true
            };

            result.DeviceConfigTables.Add(deviceConfig);
        }

        // Every one of the 64 input slots starts from defaults with usage 254 and event reporting
        // off, so slots with no matching input still yield a full record.
        for (var i = 0; i < 64; i++)
        {
            var ct = new IO64InputConfigTable();
            ct.SetDefaults();
            ct.InputUsage = 254;
            ct.DoNotReportEvents = true;
            ct.IndexOnPanel = i;
            result.InputConfigTables.Add(ct);
        }
        
        // Output slots get the same treatment: defaults, usage 254 and IndexOnPanel 0 to 63.
        for (var i = 0; i < 64; i++)
        {
            var ct = new IO64OutputConfigTable();
            ct.SetDefaults();
            ct.RelayUsage = 254;
            ct.IndexOnPanel = i;
            result.OutputConfigTables.Add(ct);
        }

        // FindTimeZoneIndex counts changes of ID along these arrays, so the index it returns
        // depends on this ordering.
        var itzs = inputTimeZones.AsOrdered().ToArray();
        var otzs = outputTimeZones.AsOrdered().ToArray();

        foreach (var input in inputs)
        {
            var ct = result.InputConfigTables.Where(a => a.IndexOnPanel == input.IndexOnPanel).FirstOrDefault();
            if (ct is null) continue;

            ct.Delay = input.Delay;
            ct.DetectionTime = input.DetectionTime;
            ct.DoNotReportEvents = input.DoNotReportEvents;
            ct.Duration = input.Duration;
            ct.HolidayGroupId = input.HolidayGroupId;
            ct.InputActionCode = input.InputActionCode;
            // Usage 2 is stored as 16, and any other value is copied as is. The formatter computes
            // action parameters only for usage 0x10, so inputs given as 2 or as 16 both get them.
            ct.InputUsage = input.InputUsage == 2 ? 16 : input.InputUsage;
            ct.IsInverted = input.IsInverted;
            ct.IsSupervised = input.IsSupervised;
            ct.ReportEnd = input.ReportEnd;
            ct.ReportStart = input.ReportStart;
            ct.TimeZoneId = input.TimeZoneId;
            ct.TargetsFormatted = input.TargetsFormatted;
            ct.UnconditionalPulse = input.UnconditionalPulse;

            if (ct.TimeZoneId.HasValue)
            {
                // This lookup only confirms that the ID exists; the index itself comes from
                // FindTimeZoneIndex over the same array.
                var tz = itzs.Where(a => a.TimeZoneId == input.TimeZoneId).FirstOrDefault();

                if (tz is null) throw new InvalidOperationException($"Input Tz with id {ct.TimeZoneId} specified but not found for input {input.Name}");

                ct.TimeZoneIndex = FindTimeZoneIndex(itzs, input.TimeZoneId.Value);
            }
            
            // GroupIndex is taken from the holiday group whose Id matches; an unknown ID leaves
            // the value set by SetDefaults.
            if (ct.HolidayGroupId.HasValue)
            {
                var grp = groups.Where(a => a.Id == input.HolidayGroupId).FirstOrDefault();
                if (grp is not null)
                    ct.GroupIndex = grp.GroupIndex;
            }
        }

        foreach (var output in outputs)
        {
            var ct = result.OutputConfigTables.Where(a => a.IndexOnPanel == output.IndexOnPanel).FirstOrDefault();
            if (ct is null) continue;

            ct.DoNotReportEvents = output.DoNotReportEvents;
            ct.HolidayGroupId = output.HolidayGroupId;
            ct.IsNormallyClosed = output.IsNormallyClosed;
            ct.Name = output.Name;
            ct.Protected = output.Protected;
            ct.ParentPanelId = output.ParentPanelId;
            // Unlike input usage, RelayUsage is copied without remapping.
            ct.RelayUsage = output.RelayUsage;
            ct.ResetValue = output.ResetValue;
            ct.TimeZoneId = output.TimeZoneId;
            ct.CustomerId = output.CustomerId;

            if (ct.TimeZoneId.HasValue)
            {
                var tz = otzs.Where(a => a.TimeZoneId == output.TimeZoneId).FirstOrDefault();

                if (tz is null) throw new InvalidOperationException($"Output Tz with id {ct.TimeZoneId} specified but not found for input {output.Name}");

                ct.TimeZoneIndex = FindTimeZoneIndex(otzs, output.TimeZoneId.Value);
            }
            
            if (ct.HolidayGroupId.HasValue)
            {
                var grp = groups.Where(a => a.Id == output.HolidayGroupId).FirstOrDefault();
                if (grp is not null)
                    ct.GroupIndex = grp.GroupIndex;
            }
        }

        return result;
    }

    /// <summary>
    /// Returns the zero-based rank of id among the distinct TimeZoneId values in array order.
    /// previous tracks the last ID seen and result grows each time it changes. Example: IDs
    /// [3,5,5,7] give 0 for 3, 1 for 5 and 2 for 7. If id is absent, the loop ends and the last
    /// rank is returned; FromIOPanel throws before calling in that case.
    /// </summary>
    private static int FindTimeZoneIndex(IO64InputTimeZoneTable[] inputTimeZones, int id)
    {
        int result = 0;
        int previous = -1;

        foreach (var tz in inputTimeZones)
        {
            if (id == tz.TimeZoneId)
            {
                if (previous == -1)
                    return result;
                else
                {
                    result++;
                    return result;
                }
            }

            if (previous == -1)
            {
                previous = tz.TimeZoneId;
            }
            else if (previous != tz.TimeZoneId)
            {
                result++;
                previous = tz.TimeZoneId;
            }
        }

        // shouldn't happen.
        return result;
    }
    
    /// <summary>
    /// Same rank calculation as the input overload, applied to output time zones.
    /// </summary>
    private static int FindTimeZoneIndex(IO64OutputTimeZoneTable[] outputTimeZones, int id)
    {
        int result = 0;
        int previous = -1;

        foreach (var tz in outputTimeZones)
        {
            if (id == tz.TimeZoneId)
            {
                if (previous == -1)
                    return result;
                else
                {
                    result++;
                    return result;
                }
            }

            if (previous == -1)
            {
                previous = tz.TimeZoneId;
            }
            else if (previous != tz.TimeZoneId)
            {
                result++;
                previous = tz.TimeZoneId;
            }
        }

        // shouldn't happen.
        return result;
    }
}
