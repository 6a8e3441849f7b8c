/*
 * Stand-in for a Schlage ENGAGE IP gateway with two linked locks: asks the Schlage Server for its
 * credentials, opens the gateway websocket and answers the server's requests, then reads commands
 * typed on its console (audit LINKID HEXEVENT, locks, quit).
 * Usage: dotnet run -- [https://127.0.0.1:7111] [SERIAL]
 */
using ProtectorNet.Stubs.EngageGatewayStandIn;

var server = new Uri(args.Length > 0 ? args[0] : "https://127.0.0.1:7111");
var serial = args.Length > 1 ? args[1] : "000000001234";

using var gateway = new StandInGateway(server, serial, Console.Out);
await gateway.ConnectAsync();
var run = gateway.RunAsync();

string? line;
while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
{
    try { await gateway.HandleConsoleAsync(line); }
    catch (Exception e) { Console.WriteLine($"! {e.Message}"); }
}
gateway.Dispose();
await Task.WhenAny(run, Task.Delay(1000));
