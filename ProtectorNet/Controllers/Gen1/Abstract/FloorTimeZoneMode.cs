/*
 * Lists the three modes a floor time zone can be in, each with a display label and three colour
 * strings.
 */
using System.ComponentModel;
using ProtectorNet.CommonActors;

namespace ProtectorNet.Controllers.Gen1.Abstract;

public enum FloorTimeZoneMode
{
    [Description("Lockdown")]
    [MappedToColor("#ab0000", "#EE0000", "#FFF")]
    Lockdown = 0,

    [Description("Card")]
    [MappedToColor("#ffe400", "#FFE81A", "#000")]
    Card = 1,

    [Description("Unlock")]
    [MappedToColor("#0e7b00", "#14A200", "#FFF")]
    Unlock = 2
}
