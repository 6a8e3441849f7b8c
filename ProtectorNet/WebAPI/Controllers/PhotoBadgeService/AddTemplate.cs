/*
 * A new badge template (POST /api/PBTemplates): its partition, the front or back side, its images
 * and texts, and optionally the template of the other side (AssociatedTemplateId) that shares its
 * Hash.
 */
using System.Collections.Generic;

namespace ProtectorNet.WebAPI.Controllers.PhotoBadgeService
{
    public class AddTemplate
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public int PartitionId { get; set; }
        public string FrontOrBack { get; set; }
        public string TemplateImage { get; set; }
        public bool Portrait { get; set; }
        public List<TemplateImage> Images { get; set; } = new();
        public List<TemplateText> Texts { get; set; } = new();
        public string Hash { get; set; }
        public string Fill { get; set; }
        public int? AssociatedTemplateId { get; set; }
    }
}
