/*
 * Runs the Hikvision recorder stand-in until Enter: dotnet run --project stubs/HikvisionStandIn --
 * PORT USER PASSWORD CAMERA... (for example 8090 admin secret Lobby Yard Gate).
 */
namespace ProtectorNet.Stubs.HikvisionStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            using var recorder = new StandInRecorder(int.Parse(args[0]), args[1], args[2], args.Skip(3).ToArray());
            Console.WriteLine($"Hikvision stand-in on {recorder.Address} with {args.Length - 3} channels; Enter stops it.");
            Console.ReadLine();
        }
    }
}
