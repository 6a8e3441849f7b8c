/*
 * Holds one panel input's configuration for PRS, extending PanelInputConfiguration with the action
 * the input triggers, the condition, targets and two parameters. The constructor runs SetDefaults,
 * which passes the new object to DefaultsModelManager, so each instance starts from those defaults
 * before callers assign anything.
 */
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Lang;
using ProtectorNet.PanelChangeTracker;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace ProtectorNet.Db
{
    [DataContract]
    public class PRSInputConfiguration : PanelInputConfiguration, ISupportDefaultValues, IAffectPanelChanges
    {
        public PRSInputConfiguration() : base()
        {
            SetDefaults();
        }

        /// <summary>
        /// Public so callers can reset an existing instance the same way the constructor does.
        /// </summary>
        public void SetDefaults( )
        {
            DefaultsModelManager.SetToDefaults(this);
        }

        /// <summary>
        /// Hides the base member with an IOInputUsage view over the base byte field inputUsage.
        /// NotMapped keeps EF from mapping this property, so the stored value lives in that field.
        /// Values are cast both ways, so only enum values that fit in a byte round-trip.
        /// </summary>
        [NotMapped]
        [DataMember]
        [Bindable(false)]
        [DefaultValue(IOInputUsage.ONLOC)]
        [FieldDescription(typeof(InputInfo), nameof(InputInfo.PanelInputConfiguration_InputUsage_Description))]
        [PlaceHolder(typeof(InputInfo), nameof(InputInfo.PanelInputConfiguration_InputUsage_PlaceHolder))]
        [Display(ResourceType = typeof(InputInfo), Name = nameof(InputInfo.PanelInputConfiguration_InputUsage_Label))]
        public new IOInputUsage InputUsage
        {
            get
            {
                return (IOInputUsage) base.inputUsage;
            }
            set 
            {
                base.inputUsage = (byte)value;
            }
        }

        /// <summary>
        /// Hides the base ActionType with a nullable PanelActionCode, so a configuration can leave
        /// the action unset.
        /// </summary>
        [DataMember]
        public new PanelActionCode? ActionType { get; set; }
        [DataMember]
        public PanelActionCondition? Condition { get; set; }
        [DataMember]
        public int? Target { get; set; }
        [DataMember]
        public int? Param1 { get; set; }
        [DataMember]
        public int? Param2 { get; set; }

        [DataMember]
        public int? ConditionTarget { get; set; }
    }
}
