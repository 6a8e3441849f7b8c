/*
 * Lists the four run modes of an HTTP server, each with the display text held in its Description
 * attribute.
 */
using System.ComponentModel;

namespace ProtectorNet.Controllers.Gen1.Abstract;

public enum HTTPServerRunMode
{
    [Description("Disabled")]
    Disabled = 0,

    [Description("Always On")]
    AlwaysOn = 1,

    [Description("On While Panel Logged Off")]
    OnWhilePanelLoggedOff = 2,

    [Description("On, Shutdown after 10min")]
    OnFor10Minutes = 3
}
