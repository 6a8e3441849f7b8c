using ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl;
using System.Collections.Concurrent;

namespace ProtectorNet.Assa.Session.Abstract;

/// <summary>
/// DSRSession Class definiton of the Assa DSR connection session.
/// </summary>
public class DSRSession : IDSRSession
{
    private readonly ConcurrentDictionary<string, IDSRConnection> _connections;
    public Guid TenantId { get; private set; }
    public int Id { get; private set; }
    public IEnumerable<int> Partitions { get; private set; }
    public IEnumerable<IDSRConnection> Connections => _connections.Values;

    /// <summary>
    /// method to return a list based on partitions discovered by the dsr system.
    /// </summary>
    /// <returns>An enumerable list of partion numbers.</returns>
    public async Task<IEnumerable<int>> GetPartitions()
    {
        return Partitions;

    }

    /// <summary>
    /// A constructor for the session class.
    /// </summary>
    /// <param name="tenantId"></param>
    public DSRSession(Guid tenantId)
    {
        TenantId = tenantId;
        _connections = new ConcurrentDictionary<string, IDSRConnection>();
    } // End of the Constructor for the session class

    /// <summary>
    /// Mthod to add a connection to the session list of current connections.
    /// </summary>
    /// <param name="connection"></param>
    /// <returns></returns>
    public bool TryAddConnection(IDSRConnection connection) => _connections.TryAdd(connection.ServerAddress, connection);

    /// <summary>
    /// Method to get or locate  a specific connection based on a sserver address.
    /// </summary>
    /// <param name="dsrAddress"></param>
    /// <param name="connection"></param>
    /// <returns></returns>
    public bool TryGetConnection(string dsrAddress, out IDSRConnection connection)
        => _connections.TryGetValue(dsrAddress, out connection);

    /// <summary>
    /// Method to remove a connection based on the supplied address.
    /// </summary>
    /// <param name="dsrAddress"></param>
    /// <returns></returns>
    public bool TryRemoveConnectionByServerAddress(string dsrAddress)
        => _connections.TryRemove(dsrAddress, out IDSRConnection c);
}
