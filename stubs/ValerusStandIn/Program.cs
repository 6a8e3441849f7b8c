/*
 * Runs the Valerus application server stand-in until Enter: dotnet run --project stubs/ValerusStandIn --
 * PORT USER PASSWORD CAMERA... (for example 12042 admin secret Lobby Yard Gate).
 */
namespace ProtectorNet.Stubs.ValerusStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            using var server = new StandInAppServer(int.Parse(args[0]), args[1], args[2], args.Skip(3).ToArray());
            Console.WriteLine($"Valerus stand-in on {server.Address} with {args.Length - 3} cameras; Enter stops it.");
            Console.ReadLine();
        }
    }
}
