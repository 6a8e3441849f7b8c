/*
 * Objects detected in an image, each a bounding box given by left, top, width and height, with a
 * label and a confidence score.
 */
namespace ProtectorNet.Cameras.Common.Recording
{
    public class AnalyticsMetadata
    {
        public List<DetectedObject> Objects { get; set; }
    }

    public class DetectedObject
    {
        public int Left { get; set; }

        public int Top { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }

        public float Confidence { get; set; }

        public string Label { get; set; }
    }
}
