/*
 * Input settings for one door-module input, built on the base panel input configuration. Most
 * settings have two views over the same field: an integer property mapped to a database column,
 * and a not-mapped enum property. Because both read and write that one field, the two views always
 * agree. A second action, with its code, target, start delay and condition, is held alongside the
 * primary one. Instance validation adds no errors beyond the attribute rules.
 */
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Lang;
using ProtectorNet.PanelChangeTracker;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace ProtectorNet.Db;


public class ODMInputConfiguration : PanelInputConfiguration,
    IValidatableObject, IAffectPanelChanges
{
	[NotMapped]
	[DataMember]
	[Bindable(false)]
	[DefaultValue(IOInputUsage.Disable)]
	[FieldDescription(typeof(InputInfo), nameof(InputInfo.PanelInputConfiguration_DefaultInputUsage_Description))]
	[PlaceHolder(typeof(InputInfo), nameof(InputInfo.PanelInputConfiguration_DefaultInputUsage_PlaceHolder))]
	[Display(Name = nameof(InputInfo.PanelInputConfiguration_DefaultInputUsage_Label), ResourceType = typeof(InputInfo))]
	public IOInputUsage DefaultInputUsage
    {
        get
        {
            // A null stored value reads as 0, which the cast maps to the IOInputUsage member whose
            // value is 0.
            int value = inputDefaultUsage ?? 0;
            return (IOInputUsage)value;
        }
        set
        {
            // Going through byte keeps only the low eight bits, so the stored int stays within
            // 0–255 when set here.
            inputDefaultUsage = (int)(byte)value;
        }
    }

    /// <summary>
    /// Required, database-mapped form of the primary action code, stored in column InputActionCode;
    /// InputActionCode below is an enum view over the same field.
    /// </summary>
    [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
    [DisplayName("Action Code")]
    [Column("InputActionCode")]
    [DataMember]
    [FieldDescription(typeof(InputInfo), nameof(InputInfo.PanelInputConfiguration_InputActionCode_Description))]
    [PlaceHolder(typeof(InputInfo), nameof(InputInfo.PanelInputConfiguration_InputActionCode_PlaceHolder))]
    [Display(Name = nameof(InputInfo.PanelInputConfiguration_InputActionCode_Label), ResourceType = typeof(InputInfo))]
    public int? InputActionCodeVal
    {
        get => inputActionCode;
        set => inputActionCode = value;
    }


	/// <summary>
	/// Target of the primary action; Range limits it to 0–255, and a null value passes the range
	/// check.
	/// </summary>
	[DataMember]
	[Range(0, 255, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation))]
	[DefaultValue(0)]
	[FieldDescription(typeof(InputInfo), nameof(InputInfo.PanelInputConfiguration_InputTarget_Description))]
	[PlaceHolder(typeof(InputInfo), nameof(InputInfo.PanelInputConfiguration_InputTarget_PlaceHolder))]
	[Display(Name = nameof(InputInfo.PanelInputConfiguration_InputTarget_Label), ResourceType = typeof(InputInfo))]
	public int? InputTarget { get; set; }

	/// <summary>
	/// Mapped column for the default usage; it shares inputDefaultUsage with DefaultInputUsage, so
	/// a null here reads back through the enum as 0.
	/// </summary>
	[DisplayName("DefaultInputUsage")]
    [Column("DefaultInputUsage")]
    [DataMember]
    [FieldDescription(typeof(InputInfo), nameof(InputInfo.PanelInputConfiguration_DefaultInputUsage_Description))]
    [PlaceHolder(typeof(InputInfo), nameof(InputInfo.PanelInputConfiguration_DefaultInputUsage_PlaceHolder))]
    [Display(Name = nameof(InputInfo.PanelInputConfiguration_DefaultInputUsage_Label), ResourceType = typeof(InputInfo))]
    public int? DefaultInputUsageVal
    {
        get => inputDefaultUsage;
        set => inputDefaultUsage = value;
    }

    [NotMapped]
    [DataMember]
    [Bindable(false)]
    [DefaultValue(IOInputUsage.Disable)]
    [FieldDescription(typeof(InputInfo), nameof(InputInfo.PanelInputConfiguration_InputUsage_Description))]
    [PlaceHolder(typeof(InputInfo), nameof(InputInfo.PanelInputConfiguration_InputUsage_PlaceHolder))]
    [Display(Name = nameof(InputInfo.PanelInputConfiguration_InputUsage_Label), ResourceType = typeof(InputInfo))]
    public IOInputUsage InputUsage
    {
        // The setter narrows the enum to byte, so only the low eight bits of its value are stored.
        get => (IOInputUsage)inputUsage;
        set => inputUsage = (byte)value;
    }


    [NotMapped]
    [DataMember]
    [Bindable(false)]
    [DefaultValue(InputActionCodeOld.Do_nothing)]
    [FieldDescription(typeof(InputInfo), nameof(InputInfo.PanelInputConfiguration_InputActionCode_Description))]
    [PlaceHolder(typeof(InputInfo), nameof(InputInfo.PanelInputConfiguration_InputActionCode_PlaceHolder))]
    [Display(Name = nameof(InputInfo.PanelInputConfiguration_InputActionCode_Label), ResourceType = typeof(InputInfo))]
    public InputActionCodeOld InputActionCode
    {
        // Reads through .Value, so this getter throws InvalidOperationException while
        // inputActionCode is null.
        get => (InputActionCodeOld)(byte)inputActionCode.Value;
        set => inputActionCode = (int)value;
    }

    [DataMember]
    [DefaultValue(0)]
    public byte InputAction2StartDelay { get; set; }


    /// <summary>
    /// Starts at None, so both views of the second action code have a value on a new instance.
    /// </summary>
    private int? inputAction2Code = (int)InputActionCodeOld.Do_nothing;
    [DataMember]
    [DefaultValue(InputActionCodeOld.Do_nothing)]
    public InputActionCodeOld? InputAction2Code
    {
        get => (InputActionCodeOld?)(byte)inputAction2Code.Value;
        // A null value is stored as 0 rather than null.
        set => inputAction2Code = (int)value.GetValueOrDefault();
    }

    [DataMember]
    [NotMapped]
    public int? InputAction2CodeVal
    {
        get => inputAction2Code;
        // The byte cast wraps values above 255, so 300 is stored as 44; a null value throws
        // InvalidOperationException.
        set => inputAction2Code = (int)(byte)value;
    }

    [DataMember]
    [Range(0, 255, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation))]
    [DefaultValue(0)]
    public int? InputAction2Target { get; set; }

    [DataMember]
    public POEActionCondition? InputActionCondition { get; set; }


    /// <summary>
    /// Returns an empty list, so instance-level validation reports nothing on its own.
    /// </summary>
    public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
    {
        return new List<ValidationResult>();
    }

}
