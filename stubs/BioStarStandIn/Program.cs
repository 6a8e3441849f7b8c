/*
 * Runs the BioStar 2 stand-in until Enter: dotnet run --project stubs/BioStarStandIn -- PORT LOGIN PASSWORD
 * (for example 11040 admin Secret#2024). Its certificate is trusted for this user while it runs.
 * Typing "face DEVICE" or "finger DEVICE" presents a face or a finger at a device; "offline DEVICE" and
 * "online DEVICE" change a device's status; "users" lists the users it keeps.
 */
using System.Text;

namespace ProtectorNet.Stubs.BioStarStandIn
{
    public static class Program
    {
        public static async Task Main(string[] args)
        {
            await using var server = await StandInBioStar.Start(int.Parse(args[0]), args[1], args[2], Console.Out);
            using var trust = server.Trust();
            Console.WriteLine($"BioStar 2 stand-in on {server.Address}, devices {string.Join(", ", server.DeviceIds)}; Enter stops it.");
            string line;
            while (!string.IsNullOrEmpty(line = Console.ReadLine()))
            {
                var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                switch (words[0])
                {
                    case "face": server.Present(words[1], "face", Encoding.UTF8.GetBytes(line)); break;
                    case "finger": server.Present(words[1], "finger", Encoding.UTF8.GetBytes(line)); break;
                    case "offline": await server.SetStatus(words[1], "Offline"); break;
                    case "online": await server.SetStatus(words[1], "Online"); break;
                    case "users": Console.WriteLine(server.UsersJson()); break;
                }
            }
        }
    }
}
