/*
 * Runs the vendor cloud portal stand-in until Enter: dotnet run --project stubs/ObsidianPortalStandIn -- PORT
 * (for example 12060); with no console (stdin closed) it runs until it is stopped. The web server's
 * Obsidian:OverridePortalAddress points at http://127.0.0.1:PORT.
 */
namespace ProtectorNet.Stubs.ObsidianPortalStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            using var portal = new StandInPortal(args.Length > 0 ? int.Parse(args[0]) : 0, Console.Out);
            Console.WriteLine($"Portal stand-in on {portal.Address}; Enter stops it.");
            if (Console.ReadLine() == null)
                portal.WaitForShutdown();
        }
    }
}
