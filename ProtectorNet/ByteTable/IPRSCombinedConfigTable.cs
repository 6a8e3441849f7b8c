/*
 * Bundles a panel model with its device, door, elevator, input, output and reader table
 * collections into one read-only view. Through IValidatableObject, the whole bundle can be checked
 * at once with Validate.
 */
using System.ComponentModel.DataAnnotations;
using ProtectorNet.Controllers.Gen1.Abstract;

namespace ProtectorNet.ByteTable
{
    public interface IPRSCombinedConfigTable : IValidatableObject
    {
        PRSDDeviceConfigTableCollection DeviceConfigTables { get; }
        PRSDDoorConfigTableCollection DoorConfigTables { get; }
        PRSEElevatorConfigTableCollection ElevatorConfigTables { get; }
        PRSInputConfigTableCollection InputConfigTables { get; }
        PRSOutputConfigTableCollection OutputConfigTables { get; }
        PRSDReaderConfigTableCollection ReaderConfigTables { get; }
        IPanelModel PanelModel { get; }
    }
}
