/*
 * One recorded span between StartTime and StopTime, with its reason and a Protected flag.
 */
namespace ProtectorNet.Cameras.Common.Recording
{
    public class RecordingRange
    {
        public int Id { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime StopTime { get; set; }
        public string Reason { get; set; }
        public bool Protected { get; set; }
    }
}
