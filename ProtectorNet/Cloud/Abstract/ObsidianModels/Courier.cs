/*
 * Minimal courier record; State refers to it through CourierId.
 */
namespace ProtectorNet.Cloud.Abstract.ObsidianModels
{
    public class Courier
    {
        public int Id { get; private set; }
        public string? Name { get; set; }
    }
}
