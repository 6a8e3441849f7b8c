/*
 * Runs the recording-server stand-in until Enter: dotnet run --project stubs/RecordingServerStandIn --
 * HUBURL KEYFILE CAMERA... (for example http://127.0.0.1:11104/rt/recordingHub /tmp/rec.key Lobby Yard Gate).
 * A line "EVENT STATEID STATEVAL CAMERAID [MESSAGE]" reports that event to the hub (for example EVENT CAMERA_MOTION_STATUS ON 1).
 */
namespace ProtectorNet.Stubs.RecordingServerStandIn
{
    public static class Program
    {
        public static async Task Main(string[] args)
        {
            await using var server = new StandInRecordingServer(args[0], args[1], args.Skip(2).ToArray());
            server.Log = Console.WriteLine;
            Console.WriteLine(await server.Start() ? "Registered; waiting to be accepted (POST /api/RecordingServers). Enter stops it."
                : "The hub refused the registration. Enter stops it.");
            for (string? line; !string.IsNullOrEmpty(line = Console.ReadLine());)
                if (line.Split(' ', 5) is ["EVENT", var state, var value, var camera, .. var rest])
                    await server.SendEvent(state, value, int.Parse(camera), rest.FirstOrDefault());
        }
    }
}
