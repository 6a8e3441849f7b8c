using ProtectorNet.Controllers.Gen1.Abstract;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using Newtonsoft.Json;
using ProtectorNet.PanelChangeTracker;
using ProtectorNet.CommonActors;
using Microsoft.EntityFrameworkCore;

namespace ProtectorNet.Db {
/// <summary>
/// PanelActions allow a more crude or complex behavior set to be available for I/O conditions and actions.
/// A PanelAction consists of an Owner, ActionType, Condition and ConditionTarget, etc...
/// </summary>
[DataContract]
public class PanelAction:  IAffectPanelChanges, IBelongToAPartitionIndirectly {
    /// <summary>
    /// Primary key
    /// </summary>
    [DataMember]
    [Key]
    public int Id { get; set; }

    /// <summary>
    /// A reference to the owner panel
    /// </summary>
    [IgnoreDataMember]
    [JsonIgnore]
    [Bindable(false)]
    public virtual HardwarePanel ParentPanel { get; set; }

    /// <summary>
    /// This is the foreign key to the owning HardwarePanel. It is marked not bindable, so model
    /// binding should not move an action to another panel.
    /// </summary>
    [DisplayName("ParentPanel")]
    [DataMember]
    [ForeignKey("ParentPanel")]
    [Bindable(false)]
    public int ParentPanelId { get; set; }

    /// <summary>
    /// The action type is the primary event that will happen when the action is <c>executed</c>
    /// The <see cref="PanelActionCode"/> must be one of the actions that a panel supports.
    /// </summary>
    [DataMember]
    public PanelActionCode ActionType { get; set; }

    /// <summary>
    /// A <see cref="PanelActionCondition"/> condition that must be met to trigger the action
    /// </summary>
    [DataMember]
    public PanelActionCondition Condition { get; set; }

    /// <summary>
    /// A index on which to associate reporting to <br />
    /// Default: <c>null</c>
    /// </summary>
    [DataMember]
    public int? Target { get; set; }


    /// <summary>
    /// The first index of input/output/output time zone to perform an action on
    /// </summary>
    [DataMember]
    public int? Param1 { get; set; }

    /// <summary>
    /// The second index of input/output/output timne zone to perform an action on
    /// </summary>
    [DataMember]
    public int? Param2 { get; set; }

    /// <summary>
    /// A condition target if applicable
    /// </summary>
    [DataMember]
    public int? ConditionTarget { get; set; }

    /// <summary>
    /// The index of the action to be linked to this one
    /// </summary>
    [DataMember]
    public int? LinkedActionIndex { get; set; }

    /// <summary>
    /// Report to the console if the action was started or not
    /// </summary>
    [DataMember]
    public bool ActionStartReport { get; set; }

    /// <summary>
    /// Report to the console if the action was completed or not
    /// </summary>
    [DataMember]
    public bool ActionFinishReport { get; set; }

    /// <summary>
    /// Specify if this action should only happen once or not
    /// </summary>
    [DataMember]
    public bool ActionOnly { get; set; }

		/// <summary>
		/// Returning Both is the same setting OutputTimeSpan uses. The tracker reads this to decide
		/// which panel updates a change to this action triggers.
		/// </summary>
		public PanelChangeTracker.PanelChangeAffectsMethod AffectsChanges => PanelChangeTracker.PanelChangeAffectsMethod.Both;

		/// <summary>
		/// An action has no partition of its own, so it takes the partition of its parent panel. If
		/// ParentPanelId matches no panel row, FirstOrDefaultAsync returns 0 instead of throwing,
		/// and callers get partition 0.
		/// </summary>
		public async Task<int> GetPartitionId(MainDatabaseContext dbContext) {//: store for parent object
			return await dbContext.Panels.Where(a => a.Id == ParentPanelId).Select(a => a.PartitionId).FirstOrDefaultAsync();
    }
}
}
