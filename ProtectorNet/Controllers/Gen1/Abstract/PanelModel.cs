/*
 * Describes a panel model's identity and the hardware it supports, as plain settable properties.
 * They are filled either by the full constructor or one by one after the parameterless
 * constructor. The classification is held in a single byte that PanelTypeVal reads and writes raw
 * and PanelType reads and writes as the enum, so the two views always agree.
 */
using ProtectorNet.CommonActors;

namespace ProtectorNet.Controllers.Gen1.Abstract;

/// <summary>
/// Panel Model.
/// </summary>
public class PanelModel : IPanelModel
{
    /// <summary>
    /// Panel Type as an unsigned byte.
    /// </summary>
    private byte panelType;

    /// <summary>
    /// Initializes a new instance of the <see cref="PanelModel"/> class.
    /// </summary>
    public PanelModel()
    { }

    /// <summary>
    /// Initializes a new instance of the <see cref="PanelModel"/> class.
    /// </summary>
    /// <param name="id">The unique identifier (guid) of the model.</param>
    /// <param name="name">The name of the model.</param>
    /// <param name="description">The description of the model.</param>
    /// <param name="panelType">The type of panel [1|2|4].</param>
    /// <param name="firmwareDeviceType">Firmware Device Type.</param>
    /// <param name="motion">The motion, does this model include an integrated motion accessory (Integrated in the device versus an accessory)?</param>
    /// <param name="wifi">The wifi, does the model have integrated wifi and not use a wifi serial device and protocol?</param>
    /// <param name="numOfDoors">The number of doors the model can support.</param>
    /// <param name="numOfElevatorsSupported">The number of elevators the model can support.</param>
    /// <param name="numOfReaders">The number of readers the model can support.</param>
    /// <param name="numOfInputs">The number of inputs the model can support.</param>
    /// <param name="numOfRelays">The number of relays the model can support.</param>
    /// <param name="numOfExpanders">The number of relays the model can support.</param>
    public PanelModel(string id, string name, string description, PanelClassification panelType, FirmwareDeviceType firmwareDeviceType, bool motion, bool wifi,
        int numOfDoors, int numOfReaders, int numOfInputs, int numOfRelays, int numOfExpanders = 0, int numOfElevatorsSupported = 0)
    {
        // The identifier, name and description strings are kept exactly as passed.
        Identifier = id;
        Name = name;
        // The firmware device type is set independently of PanelType, and nothing in this class
        // ties the two together.
        FirmwareDeviceType = firmwareDeviceType;
        Description = description;
        // This assignment goes through the PanelType setter, which writes the shared byte field,
        // so PanelTypeVal reads the same value afterwards.
        PanelType = panelType;
        // The motion and wifi flags only record built-in hardware, and nothing in this class acts
        // on them.
        HasIntegratedMotion = motion;
        HasIntegratedWifi = wifi;
        // The capacity counts from here down are stored as given, with no range check.
        NumOfDoorsSupported = numOfDoors;
        NumOfReadersSupported = numOfReaders;
        NumOfInputsSupported = numOfInputs;
        NumOfRelaysSupported = numOfRelays;
        // Expanders come before elevators in the parameter list, so a positional call with one
        // extra count sets expanders. Both default to 0.
        NumOfExpandersSupported = numOfExpanders;
        // The elevator count stays 0 unless it is passed by name or after an expander count.
        NumOfElevatorsSupported = numOfElevatorsSupported;
    }

    /// <summary>
    /// Gets the unique guid for the Panel Model. 
    /// </summary>
    public string Identifier { get; set; }

    /// <summary>
    /// Gets a friendly name of the Panel Model as documented in the Protector Panel Protocol.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Gets a description of the Panel Model.
    /// </summary>
    public string Description { get; set; }

    /// <summary>
    /// Gets a value indicating whether the model has integrated motion capabilities as opposed to a software only
    /// emulation.
    /// </summary>
    public bool HasIntegratedMotion { get; set; }

    /// <summary>
    /// Gets a value indicating whether the model has integrated wifi capabilities as opposed to peripheral via TTY protocol.
    /// </summary>
    public bool HasIntegratedWifi { get; set; }

    /// <summary>
    /// Gets or sets the panel type value.
    /// </summary>
    public byte PanelTypeVal
    {
        // Reads the shared byte raw, returning whatever PanelType last stored.
        get => panelType;
        // Any byte is accepted, including values that have no named PanelClassification member.
        set => panelType = value;
    }

    /// <summary>
    /// Gets the relative classification of the model panel.
    /// </summary>
    public PanelClassification PanelType
    {
        // Casts the shared byte to the enum. A byte with no named member comes back as an unnamed
        // enum value instead of throwing.
        get => (PanelClassification)panelType;
        // Writing here also changes PanelTypeVal, since both properties use the one field.
        set => panelType = (byte)value;
    }

    /// <summary>
    /// Gets the number of doors the model panel type supports.
    /// </summary>
    public int NumOfDoorsSupported { get; set; }

    /// <summary>
    /// Gets the number of elevator doors the model can support.
    /// </summary>
    public int NumOfElevatorsSupported { get; set; }

    /// <summary>
    /// Gets the number of readers the model can support.
    /// </summary>
    public int NumOfReadersSupported { get; set; }

    /// <summary>
    /// Gets the number of digital inputs the model can support.
    /// </summary>
    public int NumOfInputsSupported { get; set; }

    /// <summary>
    /// Gets the number of digital relays the model can support.
    /// </summary>
    public int NumOfRelaysSupported { get; set; }

    /// <summary>
    /// Gets the number of peripheral expanders the model can support.
    /// </summary>
    public int NumOfExpandersSupported { get; set; }

    /// <summary>
    /// Gets or sets the firmware device type of this panel model.
    /// </summary>
    public FirmwareDeviceType FirmwareDeviceType { get; set; }
}
