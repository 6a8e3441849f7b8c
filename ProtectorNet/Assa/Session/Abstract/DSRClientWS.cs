using ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl;
using ProtectorNet.Locksets.SolriRex.Services.DsrManagement;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace ProtectorNet.Assa.Session.Abstract;

/// <summary>
/// DSRClientWS Class is the constructor of all the AccessControlInterfaceClients
/// and ManagementInterfaceClients for the DSRConnection
/// </summary>
public class DSRClientWS : IDSRClientWS
{
    public Uri AccessControlInterfaceEndPoint { get; set; }
    public Uri ManagementInterfaceEndPoint { get; set; }
    bool BSecurity { get; set; }
    bool BHttpSecurity { get; set; }

    /// <summary>
    /// Creates two urls for the AccessControlEndPoint and the ManagementInterfaceEndPoint
    /// </summary>
    /// <param name="accessControlInterfaceEndPoint"></param>
    /// <param name="managementInterfaceEndPoint"></param>
    /// <param name="http">determines whether the urls are for http or https</param>
    public DSRClientWS(string accessControlInterfaceEndPoint, string managementInterfaceEndPoint, bool http = false)
    {
        SetAccessControlInterfaceEndPoint(accessControlInterfaceEndPoint);
        SetManagementInterfaceEndPoint(managementInterfaceEndPoint);
        BSecurity = false;
        BHttpSecurity = http;
    }

    /// <summary>
    /// Strips all "WSDL" suffixs from the two urls
    /// this is done by looking for the "?" key in the url and everything after the "?"
    /// is removed from the string
    /// </summary>
    /// <param name="endPoint">the url string</param>
    /// <returns>the striped url string</returns>
    private string StripWsdl(string endPoint)
    {
        var val = endPoint.Split(@"?".ToCharArray());
        return val[0];
    }

    /// <summary>
    /// Server certificate validation used for https connections
    /// </summary>
    private static bool ValidateDsrServerCertificate(object se, System.Security.Cryptography.X509Certificates.X509Certificate cert, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslerror)
    {
        return sslerror == System.Net.Security.SslPolicyErrors.None;
    }

    /// <summary>
    /// sets a flag as to whether the flag is secure and needs other validations or not
    /// </summary>
    /// <param name="bSecurity"></param>
    public void SetSecurity(bool bSecurity)
    {
        BSecurity = bSecurity;
    }

    /// <summary>
    /// sets a https flag
    /// </summary>
    /// <param name="bHttpsSecurity"></param>
    public void SetHttpsSecurity(bool bHttpsSecurity)
    {
        BHttpSecurity = bHttpsSecurity;
    }

    /// <summary>
    /// Sets the AccessControlEndPoint after striping of "WSDL" in the url
    /// </summary>
    /// <param name="endPoint"></param>
    public void SetAccessControlInterfaceEndPoint(string endPoint)
    {
        AccessControlInterfaceEndPoint = new Uri(StripWsdl(endPoint));

    }

    /// <summary>
    /// Sets the ManagementInterfaceEndPoint after striping of "WSDL" in the url
    /// </summary>
    /// <param name="endPoint"></param>
    public void SetManagementInterfaceEndPoint(string endPoint)
    {
        ManagementInterfaceEndPoint = new Uri(StripWsdl(endPoint));
    }

    /// <summary>
    /// Create a customized binding for DSR
    /// </summary>
    /// <returns>A CustomBinding Object</returns>
    public Binding CreateDSRCustomBinding()
    {
        var bindingElements = new List<BindingElement>(4);
        if (BHttpSecurity)
        {
            bindingElements.Add(new HttpsTransportBindingElement()
            {
                MaxReceivedMessageSize = int.MaxValue - 1,
                MaxBufferSize = int.MaxValue - 1,
                MaxBufferPoolSize = 1024 * 1024 / 2,
            });
        }
        else
        {
            bindingElements.Add(new HttpTransportBindingElement()
            {
                MaxReceivedMessageSize = int.MaxValue - 1,
                MaxBufferSize = int.MaxValue - 1,
                MaxBufferPoolSize = 1024 * 1024 / 2,
            });
        }

        var customBinding = new CustomBinding(bindingElements);
        customBinding.SendTimeout = new TimeSpan(0, 20, 0);
        customBinding.ReceiveTimeout = new TimeSpan(0, 20, 0);
        customBinding.CloseTimeout = new TimeSpan(0, 20, 0);
        customBinding.OpenTimeout = new TimeSpan(0, 20, 0);

        return customBinding;
    }

    /// <summary>
    /// Creates a configured AccessControlInterfaceClient
    /// </summary>
    /// <returns>An AccessControlInterfaceClient</returns>
    public AccessControlInterfaceClient CreateConfiguredAccessControlClient()
    {

        if (BHttpSecurity)
        {
            ServicePointManager.ServerCertificateValidationCallback -= ValidateDsrServerCertificate;
            ServicePointManager.ServerCertificateValidationCallback += ValidateDsrServerCertificate;
        }
        var binding = CreateDSRCustomBinding();


        var identity = new DnsEndpointIdentity("localhost");
        var endpoint = new EndpointAddress(AccessControlInterfaceEndPoint, identity);
        var acc = new AccessControlInterfaceClient(binding, endpoint);

        if (BSecurity)
        {
            acc.ClientCredentials.ClientCertificate.SetCertificate(
        System.Security.Cryptography.X509Certificates.StoreLocation.CurrentUser,
        System.Security.Cryptography.X509Certificates.StoreName.My,
        System.Security.Cryptography.X509Certificates.X509FindType.FindByIssuerName,
        "clientuser");

            acc.ClientCredentials.ServiceCertificate.SetDefaultCertificate(System.Security.Cryptography.X509Certificates.StoreLocation.CurrentUser,
                System.Security.Cryptography.X509Certificates.StoreName.My,
                System.Security.Cryptography.X509Certificates.X509FindType.FindByIssuerName,
                "localhost");

            acc.ClientCredentials.ServiceCertificate.Authentication.CertificateValidationMode = System.ServiceModel.Security.X509CertificateValidationMode.ChainTrust;
        }

        return acc;
    }

    /// <summary>
    /// Creates a ManagementInterfaceClient
    /// </summary>
    /// <returns></returns>
    public ManagementInterfaceClient CreateConfiguredManagementInterfaceClient()
    {
        if (BHttpSecurity)
        {
            ServicePointManager.ServerCertificateValidationCallback -= ValidateDsrServerCertificate;
            ServicePointManager.ServerCertificateValidationCallback += ValidateDsrServerCertificate;
        }
        var binding = CreateDSRCustomBinding();


        var identity = new DnsEndpointIdentity("localhost");
        var endpoint = new EndpointAddress(ManagementInterfaceEndPoint, identity);
        var mgt = new ManagementInterfaceClient(binding, endpoint);

        if (BSecurity)
        {
            mgt.ClientCredentials.ClientCertificate.SetCertificate(
                System.Security.Cryptography.X509Certificates.StoreLocation.CurrentUser,
                System.Security.Cryptography.X509Certificates.StoreName.My,
                System.Security.Cryptography.X509Certificates.X509FindType.FindByIssuerName,
                "clientuser");

            mgt.ClientCredentials.ServiceCertificate.SetDefaultCertificate(System.Security.Cryptography.X509Certificates.StoreLocation.CurrentUser,
                System.Security.Cryptography.X509Certificates.StoreName.My,
                System.Security.Cryptography.X509Certificates.X509FindType.FindByIssuerName,
                "localhost");

            mgt.ClientCredentials.ServiceCertificate.Authentication.CertificateValidationMode =
                System.ServiceModel.Security.X509CertificateValidationMode.ChainTrust;
        }

        return mgt;
    }

    /// <summary>
    /// Assa DSR Connection example implied to establish an insecured web service connection
    /// http binding.
    /// </summary>
    /// <returns>A custom binding configured.</returns>
    public static Binding CreateDSRWsHttpBindingInsecure()
    {
        var binding = new CustomBinding(new TransportBindingElement[] { new HttpTransportBindingElement() });
        binding.SendTimeout = new TimeSpan(0, 20, 0);
        binding.ReceiveTimeout = new TimeSpan(0, 20, 0);
        binding.CloseTimeout = new TimeSpan(0, 20, 0);
        binding.OpenTimeout = new TimeSpan(0, 20, 0);

        return binding;
    }

    /// <summary>
    /// Assa DSR Connection example implied to establish a secured web service connection
    /// http binding.
    /// </summary>
    /// <returns>A custom binding configured.</returns>
    public static WSHttpBinding CreateDSRWsHttpBinding()
    {
        WSHttpBinding binding = new WSHttpBinding();
        binding.Security.Mode = SecurityMode.Transport;
        binding.Security.Transport.ClientCredentialType = HttpClientCredentialType.None;
        binding.SendTimeout = new TimeSpan(0, 20, 0);
        binding.ReceiveTimeout = new TimeSpan(0, 20, 0);
        binding.CloseTimeout = new TimeSpan(0, 20, 0);
        binding.OpenTimeout = new TimeSpan(0, 20, 0);

        return binding;
    }

    /// <summary>
    /// Registers the server for callback
    /// </summary>
    /// <param name="serverAddress">The server address as supplied by the dsr connection request</param>
    /// <param name="port">the server port</param>
    /// <returns>A string</returns>
    public async Task<string> RegisterServerForCallback(string serverAddress, int port)
    {
        ManagementInterfaceClient _managementInterfaceClient = null;
        try
        {
            _managementInterfaceClient = CreateConfiguredManagementInterfaceClient();
            if (_managementInterfaceClient.State == CommunicationState.Faulted) return "";

            var callbackUrl = string.Format("https://{0}:{1}/api/dsr/callback", serverAddress, port);

            var accessPoints = (await _managementInterfaceClient.listCallbackEndpointsAsync())
                .accessPoints.ToList().Select(x => x.url);
            if (!accessPoints.Contains(callbackUrl))
                await _managementInterfaceClient.registerCallbackAsync(callbackUrl);
            return "Callback url successfully Added";
        }
        catch (Exception)
        {
            return "error";
        }
        finally
        {
            _managementInterfaceClient?.Abort();
        }
    }
}
