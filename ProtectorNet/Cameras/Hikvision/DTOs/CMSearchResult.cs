/*
 * Holds the device's reply to a recording search, read by XmlSerializer: a status, a match count,
 * and a list of matched tracks, each with a start and end time. Element names must match the
 * reply's tags exactly, and elements that are absent leave their properties null or zero.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ProtectorNet.Cameras.Hikvision.DTOs
{
    [XmlRoot("CMSearchResult", Namespace = "")]
    public class CMSearchResult
    {

        [XmlElement("searchID")]
        public string? SearchId { get; set; }

        [XmlElement("responseStatus")]
        public bool ResponseStatus { get; set; }

        [XmlElement("responseStatusStrg")]
        public string? ResponseStatusString { get; set; }

        [XmlElement("numOfMatches")]
        public int NumOfMatches { get; set; }

        [XmlElement("matchList")]
        public MatchsList? MatchList { get; set; }


        public class MatchsList
        {

            [XmlElement("searchMatchItem")]
            public List<SearchMatchItem>? Items { get; set; }


        }

        public class SearchMatchItem
        {

            [XmlElement("sourceID")]
            public string? SourceId { get; set; }

            [XmlElement("trackID")]
            public string? TrackId { get; set; }

            [XmlElement("timeSpan")]
            public TimeSpanItem? TimeSpan { get; set; }


        }

        public class TimeSpanItem
        {

            /// <summary>
            /// GetRecordingRange later relabels these values as Local without shifting the clock
            /// time, so only the clock values read here carry through.
            /// </summary>
            [XmlElement("startTime")]
            public DateTime StartTime { get; set; }

            [XmlElement("endTime")]
            public DateTime EndTime { get; set; }

        }
    }
}
