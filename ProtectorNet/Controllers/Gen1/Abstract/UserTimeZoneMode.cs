/*
 * User time zone states, Not Allowed 0 and Allowed 1, using the same MappedToColor triples as
 * UnmanagedDoorTimeZoneMode's Locked and Unlocked.
 */
namespace ProtectorNet.Controllers.Gen1.Abstract
{
    using ProtectorNet.CommonActors;
    using System.ComponentModel;
    public enum UserTimeZoneMode
    {       
        [MappedToColor("#ab0000", "#EE0000", "#FFF")]
        [Description("Not Allowed")]
        NotAllowed = 0,
        [MappedToColor("#0e7b00", "#1AC800", "#FFF")]
        [Description("Allowed")]
        Allowed    = 1,
    }
}
