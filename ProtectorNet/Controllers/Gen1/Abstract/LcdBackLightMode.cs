/*
 * Lists the three LCD backlight modes, each with a display label held in its Description.
 */
using System.ComponentModel;
using ProtectorNet.CommonActors;

namespace ProtectorNet.Controllers.Gen1.Abstract;

public enum LcdBackLightMode
{
    [Description("Automatic")]
    Automatic = 0,

    [Description("Always On")]
    AlwaysOn = 1,

    [Description("Always Off")]
    AlwaysOff = 2,
}
