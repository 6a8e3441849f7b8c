/*
 * Runs the E-Plex cloud stand-in and Debian's mosquitto (TLS, client certificates of the stand-in's CA) until Enter:
 * dotnet run --project stubs/EplexCloudStandIn -- PORT MQTTPORT CLIENTID CLIENTSECRET [CERTDIR]
 * (for example 12070 12071 eplex-client eplex-secret). Then, for whoever installs gateways and stands at the locks:
 * curl http://127.0.0.1:PORT/standin/sites, POST /standin/sites/{site}/gateways, POST /standin/gateways/{gw}/locks,
 * GET /standin/locks/{lock}, POST /standin/locks/{lock}/audit -d '{"Event":25,"CredentialID":7}'.
 */
namespace ProtectorNet.Stubs.EplexCloudStandIn
{
    public static class Program
    {
        public static async Task Main(string[] args)
        {
            var certDir = args.Length > 4 ? args[4] : Path.Combine(Path.GetTempPath(), "eplex-standin-" + args[1]);
            using var broker = MosquittoBroker.Start(certDir, int.Parse(args[1]));
            await using var cloud = await StandInEplexCloud.Start(int.Parse(args[0]), args[2], args[3], broker, Console.Out);
            Console.WriteLine($"E-Plex stand-in on {cloud.Address}, MQTT (TLS) on 127.0.0.1:{broker.Port}; Enter stops it.");
            Console.ReadLine();
        }
    }
}
