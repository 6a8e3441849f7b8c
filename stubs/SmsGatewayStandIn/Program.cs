/*
 * Runs the SMS gateway stand-in until Enter: dotnet run --project stubs/SmsGatewayStandIn -- PORT
 * (for example 11031). GET /messages lists the messages it was sent.
 */
namespace ProtectorNet.Stubs.SmsGatewayStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            using var gateway = new StandInSmsGateway(args.Length > 0 ? int.Parse(args[0]) : 0, Console.Out);
            Console.WriteLine($"SMS gateway stand-in on {gateway.Address} (Twilio base URI {gateway.Address}/2010-04-01); Enter stops it.");
            Console.ReadLine();
        }
    }
}
