/*
 * Runs the BioStar 2 stand-in until Enter: dotnet run --project stubs/BioStarStandIn -- PORT LOGIN PASSWORD
 * (for example 11040 admin Secret#2024). Its certificate is trusted for this user while it runs.
 * Who stands at a device: curl -k -X POST https://127.0.0.1:PORT/standin/devices/ID/face -d "a face"
 * (or .../finger, .../offline, .../online); curl -k https://127.0.0.1:PORT/standin/users lists its users.
 */
namespace ProtectorNet.Stubs.BioStarStandIn
{
    public static class Program
    {
        public static async Task Main(string[] args)
        {
            await using var server = await StandInBioStar.Start(int.Parse(args[0]), args[1], args[2], Console.Out);
            using var trust = server.Trust();
            Console.WriteLine($"BioStar 2 stand-in on {server.Address}, devices {string.Join(", ", server.DeviceIds)}; Enter stops it.");
            Console.ReadLine();
        }
    }
}
