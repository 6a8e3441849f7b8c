/*
 * A weekly time frame of a credential permission: the days (two capital letters each), start and end
 * as HH:mm, and the user time zone it was made from with that time zone's last change.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ProtectorNet.Kaba.DTO.Permissions;

public class KabaSchedule
{
    public List<string> DaysOfWeek { get; set; }
    public string StartTime { get; set; }
    public string EndTime { get; set; }
    [JsonIgnore]
    public int UserTimeZoneId { get; set; }
    [JsonIgnore]
    public DateTime LastUpdated { get; set; }
}
