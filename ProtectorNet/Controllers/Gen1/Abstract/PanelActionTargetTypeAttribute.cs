/*
 * Tags a data model with a string naming the command class it relates to, plus a flag allowing
 * repeated calls of that kind to one panel. No AttributeUsage is declared, so the default usage
 * rules apply to this attribute.
 */
namespace ProtectorNet.Controllers.Gen1.Abstract;

/// <summary>
/// Target Type Attribute - all data models MUST have the source command sent class attributed.
/// </summary>
public class PanelActionTargetTypeAttribute : Attribute
{
	/// <summary>
	/// Initializes a new instance of the <see cref="PanelActionTargetTypeAttribute"/> class.
	/// </summary>
	/// <param name="targetType">The class type which was sent from this data model.</param>
	/// <param name="allowMultiple">a value indicating whether multiple calls should be allowed to the same panel relating to the same call (does not apply to remote panels).</param>
	public PanelActionTargetTypeAttribute(string targetType, bool allowMultiple = false)
	{
		// This AllowMultiple is the attribute's own stored data and defaults to false. It is
		// separate from AttributeUsage.AllowMultiple.
		AllowMultiple = allowMultiple;
		// The string is kept as given, and matching it to a class is left to whatever code reads
		// the attribute.
		TargetType = targetType;
	}

	/// <summary>
	/// Gets or Sets a value indicating whether to allow multiple instances of the same target type issued to the same panel.
	/// </summary>
	public bool AllowMultiple { get; set; }

	/// <summary>
	/// Gets or sets an 'external defined' string which must identify which class this model defines.
	/// </summary>
	public string TargetType { get; set; }
}
