/*
 * Models camera motion detection: a cell-motion detector owned by an analytics record, holding a
 * sensitivity, grid geometry and a list of rules. Every rule shares a base carrying a name plus
 * optional profile and analytics keys. One derived form is the ONVIF cell-motion rule with cell
 * and alarm-delay settings; the other is the server-side rule with regions and detection counts.
 * CameraAnalytics.Update matches ONVIF rules by Name and adopts the unmatched ones.
 */
namespace ProtectorNet.Db.VMS
{
    using ProtectorNet.CommonActors;
    using ProtectorNet.ModelBinder;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    [DataContract]
    public class CameraCellMotionDetector
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        [SupportsModelBinding]
        public int Sensitivity { get; set; }

        [DataMember]
        public List<ONVIFCellMotionRule> Rules { get; set; }

        [DataMember]
        public CameraCellMotionDetectorInfo Info { get; set; }

        [DataMember]
        public int AnalyticsId { get; set; }

        [IgnoreDataMember]
        public virtual CameraAnalytics Analytics { get; set; }
    }

    /// <summary>
    /// Grid layout of the detector: column and row counts plus scale and translation values, all
    /// copied wholesale by CameraAnalytics.Update. It has no Id property of its own.
    /// </summary>
    public class CameraCellMotionDetectorInfo
    {
        public int Columns{ get; set; }

        public int Rows { get; set; }

        public float XScale { get; set; }

        public float YScale { get; set; }

        public int XTranslate { get; set; }

        public int YTranslate { get; set; }
    }

    [DataContract]
    public class CameraCellMotionDetectorRule : IActor
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        [SupportsModelBinding]
        public string Name { get; set; }

        /// <summary>
        /// Both foreign keys are nullable, so a rule can be tied to a profile, to an analytics
        /// record, to both, or to neither.
        /// </summary>
        [DataMember]
        [SupportsModelBinding]
        public int? CameraProfileId { get; set; }

        [IgnoreDataMember]
        public virtual CameraProfile Profile { get; set; }

        [DataMember]
        public int? AnalyticsId { get; set; }

        [IgnoreDataMember]
        public virtual CameraAnalytics Analytics { get; set; }
    }

    [DataContract]
    public class ServerMotionRule: CameraCellMotionDetectorRule
    {
        [DataMember]
        public string Color { get; set; }

        [DataMember]
        public string Regions { get; set; }

        [DataMember]
        public int VectorThreshold { get; set; }

        [DataMember]
        public int VectorDetections { get; set; }

        [DataMember]
        public int OnDetections { get; set; }

        [DataMember]
        public int OffDetections { get; set; }

        [DataMember]
        public int TotalFrames { get; set; }

        [DataMember]
        public int MinDetectionLength { get; set; }
    }

    public class ONVIFCellMotionRule: CameraCellMotionDetectorRule
    {
        [DataMember]
        [SupportsModelBinding]
        public int MinCount { get; set; }

        [DataMember]
        [SupportsModelBinding]
        public int AlarmOnDelay { get; set; }

        [DataMember]
        [SupportsModelBinding]
        public int AlarmOffDelay { get; set; }

        /// <summary>
        /// Kept as a string and copied verbatim by CameraAnalytics.Update, which does not interpret
        /// its contents.
        /// </summary>
        [DataMember]
        [SupportsModelBinding]
        public string ActiveCells { get; set; }
    }
}
