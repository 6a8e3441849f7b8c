/*
 * Lists the Off and On modes of an output time zone, each with a label and three colour strings.
 */
using System.ComponentModel;
using ProtectorNet.CommonActors;

namespace ProtectorNet.Controllers.Gen1.Abstract;

public enum OutputTimeZoneMode
{
    [Description("Off")]
    [MappedToColor("#ab0000", "#EE0000", "#FFF")]
    Off = 0,

    [Description("On")]
    [MappedToColor("#0e7b00", "#1AC800", "#FFF")]
    On = 1
}
