/*
 * One text element placed on a badge template as the badge designer sends it; PhotoBadgeController
 * copies it into a PhotoBadgeTemplateText.
 */
namespace ProtectorNet.WebAPI.Controllers.PhotoBadgeService
{
    public class TemplateText
    {
        public string Value { get; set; }
        public double OffsetLeft { get; set; }
        public double OffsetTop { get; set; }
        public string FontSize { get; set; }
        public string FontFamily { get; set; }
        public string FontColor { get; set; }
        public string TextDecoration { get; set; }
        public double CanvasHeight { get; set; }
        public double CanvasWidth { get; set; }
        public bool DynamicText { get; set; }
        public string Class { get; set; }
    }
}
