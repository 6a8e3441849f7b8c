/*
 * A badge template's new design (PUT /api/PBTemplates/{id}), its name and description
 * (PUT /api/PBTemplates/edit/{id}) or its Hash (PUT /api/PBTemplates/{id}/{hash}).
 */
using System.Collections.Generic;

namespace ProtectorNet.WebAPI.Controllers.PhotoBadgeService
{
    public class UpdateTemplate
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string TemplateImage { get; set; }
        public bool Portrait { get; set; }
        public List<TemplateImage> Images { get; set; } = new();
        public List<TemplateText> Texts { get; set; } = new();
        public string Hash { get; set; }
        public string Fill { get; set; }
    }
}
