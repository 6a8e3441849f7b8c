/*
 * Lock (0) or Unlock time zone states for unmanaged doors, each with a Description label and a
 * MappedToColor attribute of three color strings.
 */
namespace ProtectorNet.Controllers.Gen1.Abstract
{
    using ProtectorNet.CommonActors;
    using System.ComponentModel;
    public enum UnmanagedDoorTimeZoneMode
    {
        [Description("Lock")]
        [MappedToColor("#ab0000", "#EE0000", "#FFF")]
        Locked = 0,
        [Description("Unlock")]
        [MappedToColor("#0e7b00", "#1AC800", "#FFF")]
        Unlocked
    }
}
