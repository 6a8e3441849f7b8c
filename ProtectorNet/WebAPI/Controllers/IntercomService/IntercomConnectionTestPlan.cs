/*
 * Describes a connection-check plan as a list of steps; each step gives endpoints, protocol and
 * port as plain strings and names the steps it depends on by their Key values.
 */
using System.Collections.Generic;
using System.Linq;

namespace ProtectorNet.WebAPI.Controllers.IntercomService;

public class IntercomConnectionTestPlan
{
    /// <summary>
    /// Starts empty rather than null.
    /// </summary>
    public List<IntercomConnectionTestStep> Steps { get; set; } = new();
}
public class IntercomConnectionTestStep
{
    public string Key { get; set; }
    public string From { get; set; }
    public string To { get; set; }
    public string Protocol { get; set; }
    public string Port { get; set; }

    /// <summary>
    /// All keys that the current check depends on.
    /// </summary>
    public List<string> DependsOn { get; set; } = new();

    public IntercomConnectionTestStep()
    {
    }

    public IntercomConnectionTestStep(string key, string from, string to, string protocol, string port, params string[] dependsOn)
    {
        Key = key;
        From = from;
        To = to;
        Protocol = protocol;
        Port = port;
        // Building a step with no dependency keys gives an empty list, not null.
        DependsOn = dependsOn.ToList();
    }



}
