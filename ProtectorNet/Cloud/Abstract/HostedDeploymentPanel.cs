/*
 * Ties a panel, with an optional MAC address, to a hosted deployment by storing that deployment's
 * Id in HostedDeploymentId.
 */
namespace ProtectorNet.Cloud.Abstract
{
    public class HostedDeploymentPanel
    {
        public int Id { get; set; }
        public int HostedDeploymentId { get; set; }
        public string? MacAddress { get; set; }
    }
}
