/*
 * Lists the two modes of an input time zone; Allowed and NotAllowed display as Monitored and Not
 * Monitored, each with three colour strings.
 */
using System.ComponentModel;
using ProtectorNet.CommonActors;

namespace ProtectorNet.Controllers.Gen1.Abstract;

public enum InputTimeZoneMode
{
    [Description("Not Monitored")]
    [MappedToColor("#ab0000", "#EE0000", "#FFF")]
    NotAllowed = 0,

    [Description("Monitored")]
    [MappedToColor("#0e7b00", "#1AC800", "#FFF")]
    Allowed = 1
}
