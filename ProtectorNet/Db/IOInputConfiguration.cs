/*
 * Input settings for an input on an I/O panel, built on the base panel input configuration.
 * InputUsage is a not-mapped enum view over the inherited stored field; the time zone and holiday
 * group come from the base.
 */
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Lang;
using ProtectorNet.PanelChangeTracker;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace ProtectorNet.Db;


public class IOInputConfiguration : PanelInputConfiguration,
    IAffectPanelChanges
{
    [NotMapped]
    [DataMember]
    [Bindable(false)]
    [FieldDescription(typeof(InputInfo), nameof(InputInfo.PanelInputConfiguration_InputUsage_Description))]
    [PlaceHolder(typeof(InputInfo), nameof(InputInfo.PanelInputConfiguration_InputUsage_PlaceHolder))]
    [Display(Name = nameof(InputInfo.PanelInputConfiguration_InputUsage_Label), ResourceType = typeof(InputInfo))]
    public IOInputUsage InputUsage
    {
        get => (IOInputUsage)inputUsage;
        set => inputUsage = (int)value;
    }

    /// <summary>
    /// The action code of the input, stored in the column InputActionCode as an ODM input's;
    /// InputActionCode is its enum view.
    /// </summary>
    [Column("InputActionCode")]
    [DataMember]
    public int? InputActionCodeVal
    {
        get => inputActionCode;
        set => inputActionCode = value;
    }

    [NotMapped]
    [DataMember]
    [Bindable(false)]
    public InputActionCode InputActionCode
    {
        get => (InputActionCode)(inputActionCode ?? 0);
        set => inputActionCode = (int)value;
    }

    /// <summary>
    /// The relay indexes the action targets, comma separated (e.g. "3,7").
    /// </summary>
    [DataMember]
    public string TargetedOutputs { get; set; }

    [DataMember]
    public bool? UnconditionalPulse { get; set; }
}
