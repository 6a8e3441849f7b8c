/*
 * Edits a recording server's camera (PUT /api/Cameras/{id}): each section is optional. The camera,
 * its profiles, video sources and encoders take property lists by id (the model binder's), the
 * analytics their cell-motion sensitivity and rules, and the server's own motion rules their
 * regions by profile.
 */
using System.Collections.Generic;
using ProtectorNet.Db.VMS;
using ProtectorNet.ModelBinder;

namespace ProtectorNet.WebAPI.Controllers.CameraIntegrationService
{
    public class UpdateCameraRequest
    {
        public List<PatchPropertyUpdate> Camera { get; set; }
        public List<EntityUpdate> Profiles { get; set; }
        public List<EntityUpdate> VideoSources { get; set; }
        public List<EntityUpdate> VideoSourceConfigs { get; set; }
        public List<EntityUpdate> VideoEncoders { get; set; }
        public List<AnalyticsUpdate> Analytics { get; set; }
        public List<ServerMotionRuleUpdate> ServerMotionRules { get; set; }

        public class EntityUpdate
        {
            public int Id { get; set; }
            public List<PatchPropertyUpdate> Properties { get; set; }
        }

        public class AnalyticsUpdate
        {
            public int Id { get; set; }
            public CameraCellMotionDetector CellMotion { get; set; }
        }

        public class ServerMotionRuleUpdate
        {
            public int Id { get; set; }
            public int ProfileId { get; set; }
            public string Name { get; set; }
            public string Color { get; set; }
            public List<int> Regions { get; set; }
            public int VectorDetections { get; set; }
            public int VectorThreshold { get; set; }
            public int OnDetections { get; set; }
            public int OffDetections { get; set; }
            public int TotalFrames { get; set; }
            public int MinDetectionLength { get; set; }
        }
    }
}
