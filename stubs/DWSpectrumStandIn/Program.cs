/*
 * Runs the DW Spectrum media server stand-in until Enter: dotnet run --project stubs/DWSpectrumStandIn --
 * PORT USER PASSWORD CAMERA... (for example 12046 admin secret Lobby Yard Gate).
 */
namespace ProtectorNet.Stubs.DWSpectrumStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            using var server = new StandInMediaServer(int.Parse(args[0]), args[1], args[2], args.Skip(3).ToArray());
            Console.WriteLine($"DW Spectrum stand-in on {server.Address} with {args.Length - 3} cameras; Enter stops it.");
            Console.ReadLine();
        }
    }
}
