using ProtectorNet.Db;
using ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl;
using System.Collections.Concurrent;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace ProtectorNet.Assa.Session.Abstract;

/// <summary>
/// The DSRConnection class defines the object that reprents an 
/// assa dsr connection via the assa dsr session
/// </summary>
public class DSRConnection : IDSRConnection
{
    // connection specific variables 
    private readonly List<int> _partitionScopes;
    public IDSRSession DSRSession { get; private set; }
    public string ConnectionId { get; set; }
    public string ServerAddress { get; set; }
    public int Port { get; set; }
    public string Context { get; set; }
    public int PartitionId { get; set; }
    public int SiteId { get; set; }
    public IEnumerable<int> PartitionScopes => _partitionScopes;
    public IDSRClientWS ClientWS { get; set; }

    /// <summary>
    /// class to initaliaze the dsr connection
    /// the session which called it supplies the domain address
    /// list of partions belong to that domain.
    /// </summary>
    /// <param name="session"></param>
    /// <param name="serverAddress"></param>
    /// <param name="port"></param>
    /// <param name="partitionId"></param>
    /// <param name="siteId"></param>
    /// <param name="http"></param>
    public DSRConnection(IDSRSession session, string serverAddress, int port, int partitionId, int siteId, bool http = false)
    {
        DSRSession = session;
        ServerAddress = serverAddress;
        Port = port;
        _partitionScopes = new List<int>();
        _partitionScopes.Add(partitionId);
        PartitionId = partitionId;
        SiteId = siteId;
        string acUrl = string.Format(!http ? @"https://{0}:{1}/dsr/AccessControl?wsdl" : @"http://{0}:{1}/dsr/AccessControl?wsdl", serverAddress, port);
        string mgtUrl = string.Format(!http ? @"https://{0}:{1}/dsr/Management?wsdl" : @"http://{0}:{1}/dsr/Management?wsdl", serverAddress, port);
        ClientWS = new DSRClientWS(acUrl, mgtUrl, !http);
    }
}
