/*
 * Runs the ENGAGE cloud stand-in until Enter:
 * dotnet run --project stubs/EngageCloudStandIn -- PORT EMAIL PASSWORD (for example 12031 admin@example.com Secret1).
 */
namespace ProtectorNet.Stubs.EngageCloudStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            using var cloud = new StandInEngageCloud(int.Parse(args[0]), args[1], args[2], Console.Out);
            Console.WriteLine($"ENGAGE cloud stand-in on {cloud.Address}/ for {args[1]}; Enter stops it.");
            // Without a console (input from /dev/null) it runs until it is ended.
            if (Console.ReadLine() == null)
                Thread.Sleep(Timeout.Infinite);
        }
    }
}
