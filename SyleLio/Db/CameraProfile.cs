/*
 * Maps one camera profile to the CameraProfile table, with the stream tokens, buffering and motion
 * timings, linked encoder, analytics and schedule rows, PTZ presets and motion rules of one
 * LocalCamera. Only members marked DataMember are serialized, so navigations and CreatedOn stay
 * out of the payload. A row is soft deleted by setting DeletedOn, which Deleted reads. Update
 * applies a freshly read profile onto this tracked one, copying a few scalar fields and
 * reconciling the PTZ preset list by SourceId.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using CommonValidators;
using ProtectorNet.CommonActors;
using ProtectorNet.Db.VMS;
using ProtectorNet.Lang;
using ProtectorNet.ModelBinder;
using ProtectorNet.Cameras.Common.Enums;

namespace ProtectorNet.Db
{
    [Table("CameraProfile")]
    [DataContract]
    public class CameraProfile : IActor, ISoftDeletable
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        [MayNotContainValidator('<', '>')]
        [SupportsModelBinding]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [StringLength(255, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation), MinimumLength = 1)]
        public string Name { get; set; }

        [DataMember]
        [SupportsModelBinding]
        public bool Enable { get; set; }

        [DataMember]
        public string Token { get; set; }

        /// <summary>
        /// Not a DataMember, so it is never serialized and Update never changes it.
        /// </summary>
        public DateTime CreatedOn { get; set; }

        [DataMember]
        public DateTime LastUpdated { get; set; }

        [DataMember]
        public DateTime? DeletedOn { get; set; }

        /// <summary>
        /// Derived from DeletedOn and not mapped, so no column exists and filtering by it must use
        /// DeletedOn in queries.
        /// </summary>
        [NotMapped]
        public bool Deleted
        {
            get
            {
                return DeletedOn.HasValue ? true : false;
            }
        }

        [DataMember]
        [SupportsModelBinding]
        public bool BufferRecordings { get; set; }

        [DataMember]
        [SupportsModelBinding]
        public int PreBufferDuration { get; set; }

        [DataMember]
        [SupportsModelBinding]
        public int PreMotionDuration { get; set; }

        [DataMember]
        [SupportsModelBinding]
        public int PostMotionDuration { get; set; }

        [DataMember]
        [SupportsModelBinding]
        public string TransportProtocol { get; set; }

        [DataMember]
        [SupportsModelBinding]
        public string VideoSourceToken { get; set; }

        [DataMember]
        [SupportsModelBinding]
        public string VideoSourceConfigurationToken { get; set; }

        [DataMember]
        [SupportsModelBinding]
        public string PTZToken { get; set; }

        [DataMember]
        [SupportsModelBinding]
        public string AnalyticsToken { get; set; }

        [DataMember]
        [SupportsModelBinding]
        public string VideoEncoderConfigurationToken { get; set; }

        [DataMember]
        [SupportsModelBinding]
        public string AudioSourceToken { get; set; }

        [DataMember]
        [SupportsModelBinding]
        public string AudioEncoderConfigurationToken { get; set; }

        [DataMember]
        [ForeignKey("VideoSourceConfiguration")]
        public int? VideoSourceConfigurationId { get; set; }

        /// <summary>
        /// Only the foreign key VideoSourceConfigurationId travels in serialized form; the
        /// navigation is ignored.
        /// </summary>
        [IgnoreDataMember]
        public virtual CameraVideoSourceConfiguration VideoSourceConfiguration { get; set; }
        
        [ForeignKey("VideoEncoderConfiguration")]
        public int? VideoEncoderConfigurationId { get; set; }

        [IgnoreDataMember]
        public virtual CameraVideoEncoderConfiguration VideoEncoderConfiguration { get; set; }

        [ForeignKey("AudioEncoderConfiguration")]
        public int? AudioEncoderConfigurationId { get; set; }

        public virtual CameraAudioEncoderConfiguration AudioEncoderConfiguration { get; set; }

        /// <summary>
        /// No ForeignKey attribute here, so the link to Analytics relies on EF Core's naming
        /// convention of navigation name plus Id.
        /// </summary>
        [DataMember]
        public int? AnalyticsId { get; set; }

        [IgnoreDataMember]
        public virtual CameraAnalytics Analytics { get; set; }

        [DataMember]
        [ForeignKey("Camera")]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public int CameraId { get; set; }

        [IgnoreDataMember]
        [InverseProperty(nameof(LocalCamera.Profiles))]
        public virtual LocalCamera Camera { get; set; }

        [DataMember]
        [ForeignKey("Schedule")]
        [SupportsModelBinding]
        public int? ScheduleId { get; set; }

        public virtual RecordingSchedule Schedule { get; set; }

        /// <summary>
        /// Serialized with the profile, and reconciled in place by Update rather than replaced.
        /// </summary>
        [DataMember]
        public virtual List<CameraPreset> PTZPresets { get; set; }

        [DataMember]
        [SupportsModelBinding]
        public MotionEngineType MotionEngine { get; set; }

        /// <summary>
        /// Cell motion engine detection rules
        /// </summary>
        [DataMember]
        public virtual List<CameraCellMotionDetectorRule> MotionRules { get; set; }

        [IgnoreDataMember]
        public virtual List<CameraSnapshot> Snapshots { get; set; }

        /// <summary>
        /// Copies only Name, PTZToken, AnalyticsToken and LastUpdated; tokens, durations, schedule
        /// and encoder links are left as they are. This profile's PTZPresets must be non-null,
        /// since it is queried directly.
        /// </summary>
        public void Update(CameraProfile profile)
        {
            Name = profile.Name;
            PTZToken = profile.PTZToken;
            AnalyticsToken = profile.AnalyticsToken;
            LastUpdated = profile.LastUpdated;

            // A null incoming list means presets are untouched, while an empty list removes every
            // preset in the cleanup step below.
            if (profile.PTZPresets != null)
            {
                foreach (var ptzPreset in profile.PTZPresets)
                {
                    // Presets are matched only by SourceId, so a preset whose SourceId changed is
                    // treated as a delete plus an add.
                    var dbPTZPreset = PTZPresets.FirstOrDefault(e => e.SourceId == ptzPreset.SourceId);

                    if (dbPTZPreset != null)
                    {
                        dbPTZPreset.Name = ptzPreset.Name;
                        // The stamp is the current UTC time, not the incoming preset's own
                        // LastUpdated.
                        dbPTZPreset.LastUpdated = DateTime.UtcNow;
                    }
                    else
                    {
                        // New presets take the incoming profile's Camera, not this profile's.
                        ptzPreset.Camera = profile.Camera;
                        PTZPresets.Add(ptzPreset);
                    }
                }

                // Materialized with ToList before removing so the collection is not changed while
                // it is enumerated. Example: stored A,B and incoming B,C gives B renamed, C added,
                // then A removed, leaving B,C.
                var ptzPresetsToDelete = PTZPresets.Where(e => !profile.PTZPresets.Any(f => f.SourceId == e.SourceId)).ToList();

                foreach (var ptzPreset in ptzPresetsToDelete)
                    PTZPresets.Remove(ptzPreset);
            }
        }
    }
}
