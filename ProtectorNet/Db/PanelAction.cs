/*
 * Stores one action a hardware panel runs: its type, trigger condition, optional targets and
 * parameters, and reporting flags, tied to its panel by ParentPanelId. The panel link is how the
 * action finds its partition, and Update copies edited settings from another instance onto this
 * entity.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;
using ProtectorNet.Controllers.Gen1.Abstract;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.ModelBinder;
using ProtectorNet.PanelChangeTracker;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace ProtectorNet.Db
{

    [DataContract]
    public class PanelAction: IAffectPanelChanges, IBelongToAPartitionIndirectly
    {

        [DataMember]
        [Key]
        public int Id { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        [Bindable(false)]
        public virtual HardwarePanel ParentPanel { get; set; }

        [DataMember]
        [DisplayName("ParentPanel")]
        [Bindable(false)]
        [ForeignKey("ParentPanel")]
        public int ParentPanelId { get; set; }

        [DataMember]
        public PanelActionCode ActionType { get; set; }

        [DataMember]
        public PanelActionCondition Condition { get; set; }

        [DataMember]
        public int? Target { get; set; }

        [DataMember]
        public int? Param1 { get; set; }

        [DataMember]
        public int? Param2 { get; set; }

        [DataMember]
        public int? ConditionTarget { get; set; }

        [DataMember]
        public int? LinkedActionIndex { get; set; }

        [DataMember]
        public bool ActionStartReport { get; set; }

        [DataMember]
        public bool ActionFinishReport { get; set; }

        [DataMember]
        public bool ActionOnly { get; set; }

        /// <summary>
        /// Every action reports AffectAlarmFeatureAndConfig as its change effect, whatever its
        /// settings.
        /// </summary>
        public PanelChangeAffectsMethod AffectsChanges => PanelChangeAffectsMethod.AffectAlarmFeatureAndConfig;

        /// <summary>
        /// Reads only the parent panel's PartitionId in one projected query; if no panel row
        /// matches ParentPanelId, FirstOrDefaultAsync yields 0 rather than throwing.
        /// </summary>
        public async Task<int> GetPartitionId(MainDatabaseContext dbContext)
        {
            return await dbContext.Panels.Where(a => a.Id == ParentPanelId).Select(a => a.PartitionId).FirstOrDefaultAsync();        
        }

        /// <summary>
        /// Copies every setting except Id and the parent panel link from the given action, so the
        /// incoming object need not carry keys.
        /// </summary>
        public void Update(PanelAction action)
        {
            ActionType = action.ActionType;
            ActionOnly = action.ActionOnly;
            ActionStartReport = action.ActionStartReport;
            ActionFinishReport = action.ActionFinishReport;
            Param1 = action.Param1;
            Param2 = action.Param2;
            Target = action.Target;
            Condition = action.Condition;
            ConditionTarget = action.ConditionTarget;
            // The linked index is cleared, not copied: after Update it stays null until set again,
            // whatever the source held.
            LinkedActionIndex = null;
        }

    }

}
