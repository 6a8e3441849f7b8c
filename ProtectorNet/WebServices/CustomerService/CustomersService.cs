/*
 * Declares enums for three services; StatusDeviceType values are bit masks combined with OR, the
 * others plain sequential values.
 */
using System.ComponentModel;

namespace ProtectorNet.WebServices.CustomerService
{
    public enum StatusDeviceType
    {
        None = 0, //0000
        Inputs = 1, //0001
        Relays = 2, //0010
        IO = Inputs | Relays, //0011 INPUT AND RELAYS
        Doors = 4, //0100
        Elevators = 8, //1000
        System = IO | Doors | Elevators, //1111

        Panel = 0xFF, //1111 1111
        Panels = Panel,
        /// <summary>
        /// Shifting 2 left by 3 gives 16, bit 0001 0000, outside System's four bits but inside
        /// Panel.
        /// </summary>
        AlarmPartitions = 2 << 3,
    }
}
namespace ProtectorNet.WebServices.UsersService {
    public enum ProfileImageType
    {
        CardHolderImage,
        AccessoryImage1,
        AccessoryImage2
    }
}
namespace ProtectorNet.WebServices.PanelsService {
    public enum PanelClass {
        All,
        ODM,
        PRS
    }
}
