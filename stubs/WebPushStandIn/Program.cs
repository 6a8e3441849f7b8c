/*
 * Runs the push service stand-in until Enter: dotnet run --project stubs/WebPushStandIn -- PORT
 * (for example 11030). POST /subscriptions makes a browser subscription; GET /push/ID lists what it received.
 */
namespace ProtectorNet.Stubs.WebPushStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            using var service = new StandInPushService(args.Length > 0 ? int.Parse(args[0]) : 0, Console.Out);
            Console.WriteLine($"Push service stand-in on {service.Address}; Enter stops it.");
            Console.ReadLine();
        }
    }
}
