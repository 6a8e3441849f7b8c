/*
 * Runs the ValnebexNet video server stand-in until Enter: dotnet run --project stubs/ValnebexNetStandIn --
 * PORT USER PASSWORD CAMERA... (for example 12043 admin secret Lobby Yard Gate).
 */
namespace ProtectorNet.Stubs.ValnebexNetStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            using var server = new StandInVideoServer(int.Parse(args[0]), args[1], args[2], args.Skip(3).ToArray());
            Console.WriteLine($"ValnebexNet stand-in on {server.Address} with {args.Length - 3} cameras; Enter stops it.");
            Console.ReadLine();
        }
    }
}
