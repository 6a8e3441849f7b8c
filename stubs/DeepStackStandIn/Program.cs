/*
 * Runs the DeepStack stand-in until Enter: dotnet run --project stubs/DeepStackStandIn -- PORT LABEL (for example 12047 person).
 */
namespace ProtectorNet.Stubs.DeepStackStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            using var server = new StandInDetectionServer(int.Parse(args[0]), args[1]);
            Console.WriteLine($"DeepStack stand-in on {server.Address}; Enter stops it.");
            Console.ReadLine();
        }
    }
}
