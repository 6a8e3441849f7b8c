/*
 * Pairs a settable endpoint URI with a factory method for each of the two service clients. It also
 * registers a server address and port for callbacks and returns a string.
 */
using System;
using System.Threading.Tasks;
using ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl;
using ProtectorNet.Locksets.SolriRex.Services.DsrManagement;

namespace ProtectorNet.Assa.Session.Abstract
{
    public interface IDSRClientWS
    {
        Uri AccessControlInterfaceEndPoint { get; set; }

        Uri ManagementInterfaceEndPoint { get; set; }

        AccessControlInterfaceClient CreateConfiguredAccessControlClient();

        ManagementInterfaceClient CreateConfiguredManagementInterfaceClient();

        Task<string> RegisterServerForCallback(string serverAddress, int port);
    }
}
