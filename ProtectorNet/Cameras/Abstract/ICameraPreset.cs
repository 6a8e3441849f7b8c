/*
 * A camera preset with a local ID, a source ID and a name.
 */
namespace ProtectorNet.Cameras.Abstract
{
    public interface ICameraPreset
    {
        public int Id { get; set; }
        public string SourceId { get; set; }
        public string Name { get; set; }
    }
}
