/*
 * One image placed on a badge template as the badge designer sends it: its source (a data URL, a
 * stored /api/PhotoBadge/Image/{hash} path or a dynamic /content/ path), where it sits on the
 * canvas and how it is drawn. PhotoBadgeController copies it into a PhotoBadgeTemplateImage.
 */
namespace ProtectorNet.WebAPI.Controllers.PhotoBadgeService
{
    public class TemplateImage
    {
        public string Src { get; set; }
        public double OffsetLeft { get; set; }
        public double OffsetTop { get; set; }
        public int ImgHeight { get; set; }
        public int ImgWidth { get; set; }
        public double CanvasHeight { get; set; }
        public double CanvasWidth { get; set; }
        public bool Background { get; set; }
        public bool DynamicImage { get; set; }
        public bool Cover { get; set; }
        public string Filter { get; set; }
    }
}
