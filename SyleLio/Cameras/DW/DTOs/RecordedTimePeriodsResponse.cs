/*
 * Answer of the recorded-periods request on a DW Spectrum server: per media server (Reply) the periods it holds of the
 * camera, each a start in Unix epoch milliseconds and a duration in milliseconds (-1 while the recording goes on).
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ProtectorNet.Cameras.DW.DTOs
{
    [DataContract]
    public class RecordedTimePeriodsResponse
    {
        [DataMember(Name = "reply")] public List<ServerPeriods> Reply { get; set; }

        [DataContract]
        public class ServerPeriods
        {
            [DataMember(Name = "guid")] public string ServerId { get; set; }

            [DataMember(Name = "periods")] public List<TimePeriod> Periods { get; set; }
        }

        [DataContract]
        public class TimePeriod
        {
            [DataMember(Name = "startTimeMs")] public long StartTime { get; set; }

            [DataMember(Name = "durationMs")] public long Duration { get; set; }
        }
    }
}
