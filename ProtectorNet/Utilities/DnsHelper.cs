/*
 * Resolves the local machine name through DNS and returns the host name it reports.
 */
using System.Net;

namespace ProtectorNet.Utilities
{

  public static class DnsHelper {
    public static string GetFQDN() {
      string hostName = Environment.MachineName;
      return Dns.GetHostEntry(hostName).HostName;
    }
  }
}
