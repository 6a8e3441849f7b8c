/*
 * Stand-in for a Gen1 door controller: connects to the comm server and reads commands typed on
 * its console (card READER CARDNUMBER [SITECODE], forced DOOR INDEX, status TYPE HEXBYTES,
 * event DEVICE SOURCE TYPE PARAM [META], quit).
 */
using ProtectorNet.Stubs.PanelStandIn;

var options = StandInOptions.Parse(args);
using var panel = new StandInPanel(options, Console.Out);
await panel.ConnectAsync();
var run = panel.RunAsync();

string? line;
while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
{
    try { await panel.HandleConsoleAsync(line); }
    catch (Exception e) { Console.WriteLine($"! {e.Message}"); }
}
panel.Dispose();
await Task.WhenAny(run, Task.Delay(1000));
