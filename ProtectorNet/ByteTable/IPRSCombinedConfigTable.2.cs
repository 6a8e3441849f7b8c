/*
 * Groups a panel's device, door, elevator, input, output and reader config table collections with
 * its panel model, all read-only. Through IValidatableObject, the combined set can be checked as
 * one unit.
 */
using ProtectorNet.Controllers.Gen1.Abstract;
using System.ComponentModel.DataAnnotations;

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
