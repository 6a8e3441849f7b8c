/*
 * Runs the exacqVision web service stand-in until Enter: dotnet run --project stubs/ExacqStandIn --
 * PORT USER PASSWORD CAMERA... (for example 12044 admin secret Lobby Yard Gate).
 */
namespace ProtectorNet.Stubs.ExacqStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            using var service = new StandInWebService(int.Parse(args[0]), args[1], args[2], args.Skip(3).ToArray());
            Console.WriteLine($"exacqVision stand-in on {service.Address} with {args.Length - 3} cameras; Enter stops it.");
            Console.ReadLine();
        }
    }
}
