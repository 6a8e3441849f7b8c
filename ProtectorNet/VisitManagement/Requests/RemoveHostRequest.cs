/*
 * Request removing a host from a visit, carrying both UserId and Id.
 */
namespace ProtectorNet.VisitManagement.Requests
{
    public record RemoveHostRequest : RequestBase
    {
        public int UserId { get; set; }
        public int Id { get; set; }
    }
}
