/*
 * Three video analytics engines, numbered 0 to 2 in declared order.
 */
namespace ProtectorNet.Db.VMS
{
    public enum AnalyticsEngineType
    {
        OpenCV,
        AmazonRekognition,
        Deepstack
    }
}
