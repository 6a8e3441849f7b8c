/*
 * Stores a client id and a connection id; Deployment refers to this record through
 * OdysseyClientId.
 */
namespace ProtectorNet.Cloud.Abstract.ObsidianModels
{
    public class OdysseyClient
    {
        public int Id { get; set; }
        public string ClientId { get; set; }
        public string ConnectionId { get; set; }
    }
}
