/*
 * Runs the Milestone mobile server stand-in until Enter: dotnet run --project stubs/MilestoneStandIn --
 * PORT USER PASSWORD CAMERA... (for example 12045 admin secret Lobby Yard Gate).
 */
namespace ProtectorNet.Stubs.MilestoneStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            using var server = new StandInMobileServer(int.Parse(args[0]), args[1], args[2], args.Skip(3).ToArray());
            Console.WriteLine($"Milestone stand-in on {server.Address} with {args.Length - 3} cameras; Enter stops it.");
            Console.ReadLine();
        }
    }
}
