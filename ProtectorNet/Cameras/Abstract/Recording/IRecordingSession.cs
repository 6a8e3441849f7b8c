/*
 * One logged-in recording server as the host sees it: its connection, stream and call services,
 * tenant, partition and customer, authorization state, and config tokens. Login takes the server
 * version, the integrator ID, a secret and an IP address.
 */
using ProtectorNet.Cameras.Abstract.Enums;
using ProtectorNet.Cameras.Recording;
using ProtectorNet.Cameras.Common;
using ProtectorNet.Cameras.Common.Recording;

namespace ProtectorNet.Cameras.Abstract.Recording
{
    public interface IRecordingSession
    {
        IRecordingConnection Connection { get; }
        IStreamService Stream { get; }
        ICallService Calls { get; }
        Guid TenantId { get; }
        /// <summary>
        /// Tokens are grouped by administrator username. The dictionary is read-only through this
        /// interface, so changes go through AddConfigToken and RemoveConfigToken.
        /// </summary>
        public IReadOnlyDictionary<string, List<Guid>> ConfigTokens { get; }
        int Id { get; }
        int PartitionId { get; }
        int CustomerId { get; }
        bool Authorized { get; }
        string PublicKey { get; set; }
        string TimeZone { get; set; }
        string Name { get; set; }
        Task<RecordingLoginResult> Login(RecordingServerVersion version, int cameraIntegratorId, string secret, string ipAddress);
        void OnResponse(Guid requestId, string response);
        void Close();
        void AddConfigToken(string adminUsername, Guid tokenId);
        void RemoveConfigToken(string adminUsername, Guid tokenId);
    }
}
