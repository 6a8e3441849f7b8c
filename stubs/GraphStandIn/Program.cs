/*
 * Runs the Microsoft Graph stand-in until Enter (or until stopped, without a console):
 * dotnet run --project stubs/GraphStandIn -- PORT TENANT CLIENTID CLIENTSECRET CERTFILE
 * (for example 12090 contoso app-id app-secret /tmp/graph-standin.pem). It serves https with a certificate of its own,
 * written to CERTFILE: the web server trusts it through SSL_CERT_FILE=CERTFILE, and its settings
 * EntraID:OverrideAuthorityHost=https://127.0.0.1:PORT/ and EntraID:OverrideGraphHost=127.0.0.1:PORT point at it.
 * The directory is filled over /standin (see StandInGraph.cs).
 */
namespace ProtectorNet.Stubs.GraphStandIn
{
    public static class Program
    {
        public static async Task Main(string[] args)
        {
            await using var graph = await StandInGraph.Start(int.Parse(args[0]), args[1], args[2], args[3], args[4], Console.Out);
            Console.WriteLine($"Graph stand-in on {graph.Address} (token {graph.Address}/{args[1]}/oauth2/v2.0/token, Graph {graph.Address}/v1.0); Enter stops it.");
            // Without a console (input at its end) it runs until stopped.
            if (Console.ReadLine() == null) await graph.WaitForShutdownAsync();
        }
    }
}
