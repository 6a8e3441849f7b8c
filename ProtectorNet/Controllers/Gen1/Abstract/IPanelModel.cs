/*
 * Describes a panel hardware model. It holds the model's identifiers and firmware device type, and
 * whether motion and Wi-Fi are built in. It also gives how many doors, elevators, expanders,
 * inputs, readers and relays the model supports. Every member is settable.
 */
using ProtectorNet.CommonActors;

namespace ProtectorNet.Controllers.Gen1.Abstract;

public interface IPanelModel
{
    string Identifier { get; set; }
    string Description { get; set; }
    FirmwareDeviceType FirmwareDeviceType { get; set; }
    bool HasIntegratedMotion { get; set; }
    bool HasIntegratedWifi { get; set; }
    string Name { get; set; }
    int NumOfDoorsSupported { get; set; }
    int NumOfElevatorsSupported { get; set; }
    int NumOfExpandersSupported { get; set; }
    int NumOfInputsSupported { get; set; }
    int NumOfReadersSupported { get; set; }
    int NumOfRelaysSupported { get; set; }
    PanelClassification PanelType { get; set; }
    byte PanelTypeVal { get; set; }
}
