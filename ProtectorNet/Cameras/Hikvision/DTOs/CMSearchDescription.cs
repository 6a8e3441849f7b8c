/*
 * Defines the XML body of a recording search request: which tracks to search, which time windows,
 * which metadata filters, and the result limits. XmlSerializer writes it. The nested time span
 * turns its DateTime values into fixed-format text, because only its string properties are
 * serialized.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Serialization;

namespace ProtectorNet.Cameras.Hikvision.DTOs
{
    [XmlRoot("CMSearchDescription", Namespace = "")]
    public class CMSearchDescription
    {
        public class TrackInfo
        {
            [XmlElement("trackID")]
            public int TrackId { get; set; }

        }
        public class TimeSpanList
        {
            [XmlElement("timeSpan")]
            public List<TimeSpan> TimeSpans { get; set; }

        }
        public class MetadataDescriptor
        {
            [XmlElement("metadataDescriptor")]
            public string Desciptor { get; set; }

        }
        /// <summary>
        /// Inside this class the name TimeSpan refers to this nested type, not System.TimeSpan.
        /// </summary>
        public class TimeSpan
        {
            [XmlIgnore]
            public DateTime StartTime { get; set; }

            [XmlElement("startTime")]
            public string StartTimeString
            {
                get
                {
                    // The format writes the stored clock time unchanged. T and Z are copied as
                    // literal text, so a time of 13:07:09 becomes ...T13:07:09Z whatever the
                    // value's Kind.
                    return StartTime.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
                }
                // The empty setter makes the property writable, which XmlSerializer needs before
                // it will include it; any value read back in is discarded.
                set { }
            }
            [XmlIgnore]
            public DateTime EndTime { get; set; }
            [XmlElement("endTime")]
            public string EndTimeString
            {
                get
                {
                    return EndTime.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
                }
                set { }
            }

        }



        [XmlElement("searchID")]
        public string? SearchId { get; set; }

        /// <summary>
        /// XmlElement on a list writes each item as its own trackList element, with no wrapping
        /// element; metadataList, and timeSpan inside TimeSpanList, follow the same rule.
        /// </summary>
        [XmlElement("trackList")]
        public List<TrackInfo>? TrackList { get; set; }

        [XmlElement("timeSpanList")]
        public TimeSpanList? TimeSpans { get; set; }

        [XmlElement("maxResults")]
        public int MaxResults { get; set; }
        [XmlElement("searchResultPostion")]
        public int SearchResultPosition { get; set; }

        [XmlElement("metadataList")]
        public List<MetadataDescriptor>? MetadataDescriptors { get; set; }
    }
}
