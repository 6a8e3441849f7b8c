/*
 * Request removing the APG with APGId from a visit.
 */
namespace ProtectorNet.VisitManagement.Requests
{
    public record RemoveAPGRequest : RequestBase
    {
        public int APGId { get; set; }
    }
}
