/*
 * Runs the STid Mobile ID stand-in until Enter (or until stopped, without a console): dotnet run --project stubs/StidStandIn -- PORT KEY...
 * (for example 12051 key-one client::secret): each KEY is an API key it accepts, or with "::" an OAuth
 * client id and secret. The web server's settings STid:APIAddress and STid:OAuthAPIAddress point at
 * http://127.0.0.1:PORT/api, STid:OAuthTokenAddress at http://127.0.0.1:PORT/token.
 */
namespace ProtectorNet.Stubs.StidStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            using var portal = new StandInStid(args.Length > 0 ? int.Parse(args[0]) : 0, args.Skip(1), Console.Out);
            Console.WriteLine($"STid Mobile ID stand-in on {portal.Address} (API {portal.Address}/api, token {portal.Address}/token); Enter stops it.");
            // Without a console (input at its end) it runs until stopped.
            if (Console.ReadLine() == null) Thread.Sleep(Timeout.Infinite);
        }
    }
}
