/*
 * Stand-in for an ASSA ABLOY DSR server (see StandInDsr.cs): answers SOAP at /dsr/AccessControl and
 * /dsr/Management over plain HTTP, with the access points named on the command line, then reads
 * commands typed on its console:
 *   log SERIAL CODE [DSRUSERID]  makes a log entry of that access point (CODE: a LogCode such as A301)
 *                                and calls each registered callback URL
 *   alarm SERIAL CODE [DSRUSERID]  the same, an entry of the alarm family (such as A230)
 *   callbacks                    lists the registered callback URLs
 *   entities                     lists what it keeps (users with their credentials, authorizations,
 *                                schedules ...), one XML line each
 *   quit
 * Usage: dotnet run -- [PORT=11030] [SERIAL[:TYPE] ...] (default two access points, 0000A1 and 0000A2)
 */
using ProtectorNet.Stubs.DsrStandIn;
using AC = ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl;

var port = args.Length > 0 ? int.Parse(args[0]) : 11030;
var accessPoints = (args.Length > 1 ? args[1..] : new[] { "0000A1", "0000A2" })
    .Select(a => a.Split(':')).Select(a => (a[0], a.Length > 1 ? a[1] : "SxPx_Batteries"));
var dsr = new StandInDsr(accessPoints, Console.Out);

var app = await StandInHost.StartAsync(dsr, $"http://127.0.0.1:{port}");
Console.WriteLine($"DSR stand-in on http://127.0.0.1:{port}/dsr/ with access points {string.Join(", ", accessPoints.Select(a => a.Item1))}");

// The web server names an https callback URL; on this machine its certificate is a self-signed one.
using var callbackClient = new HttpClient(new HttpClientHandler { ServerCertificateCustomValidationCallback = HttpClientHandler.DangerousAcceptAnyServerCertificateValidator });
string? line;
while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
{
    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    try
    {
        if (words.Length >= 3 && words[0] is "log" or "alarm")
        {
            dsr.MakeLog(words[1], Enum.Parse<AC.LogCode>(words[2]), words.Length > 3 ? words[3] : null, words[0] == "alarm" ? AC.LogFamily.ALARM : AC.LogFamily.access);
            foreach (var url in dsr.Callbacks)
                Console.WriteLine($"> callback {url}: {(int)(await callbackClient.PostAsync(url, null)).StatusCode}");
        }
        else if (words.Length == 1 && words[0] == "callbacks")
            Console.WriteLine(string.Join(Environment.NewLine, dsr.Callbacks));
        else if (words.Length == 1 && words[0] == "entities")
            foreach (var entity in dsr.Entities)
            {
                using var text = new StringWriter();
                using (var xml = System.Xml.XmlWriter.Create(text, new() { OmitXmlDeclaration = true }))
                    new System.Xml.Serialization.XmlSerializer(entity.GetType()).Serialize(xml, entity);
                Console.WriteLine($"{entity.GetType().Name} {entity.id}: {text}");
            }
    }
    catch (Exception e) { Console.WriteLine($"! {e.Message}"); }
}
await app.StopAsync();
