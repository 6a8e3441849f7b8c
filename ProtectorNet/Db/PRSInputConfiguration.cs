/*
 * Panel input configuration whose constructor applies the registered defaults through
 * DefaultsModelManager. InputUsage is an enum view over the inputUsage byte inherited from
 * PanelInputConfiguration, so it has no column of its own. The action fields are all nullable, so
 * an unset action reads as null rather than zero.
 */
using ProtectorNet.Lang;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.PanelChangeTracker;
using ProtectorNet.Utilities;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace ProtectorNet.Db
{
    [DataContract]
    public class PRSInputConfiguration : PanelInputConfiguration, ISupportDefaultValues, IAffectPanelChanges
    {
        public PRSInputConfiguration()
        {
            // Runs on every construction, including when EF Core materializes a row, so stored
            // values then overwrite the defaults.
            SetDefaults();
        }

        public void SetDefaults()
        {
            DefaultsModelManager.SetToDefaults<PRSInputConfiguration>(this);
        }

        /// <summary>
        /// Not a separate column: the getter casts the stored byte to the enum, and the setter
        /// casts back, so an enum value of 2 is stored as byte 2 and read back as the same member.
        /// Bindable(false) keeps it out of model binding.
        /// </summary>
        [NotMapped]
        [DataMember]
        [FieldDescription(typeof(InputInfo), nameof(InputInfo.PanelInputConfiguration_InputUsage_Description))]
        [PlaceHolder(typeof(InputInfo), nameof(InputInfo.PanelInputConfiguration_InputUsage_PlaceHolder))]
        [Display(ResourceType = typeof(InputInfo), Name = nameof(InputInfo.PanelInputConfiguration_InputUsage_Label))]
        [Bindable(false)]
        [DefaultValue(default(IOInputUsage))]
        public IOInputUsage InputUsage
        {
            get
            {
                return (IOInputUsage)inputUsage;
            }
            set
            {
                inputUsage = (byte)value;
            }
        }

        /// <summary>
        /// Together with Condition, Target, Param1, Param2 and ConditionTarget, this describes the
        /// input's action; each of these is stored and serialized as its own nullable value.
        /// </summary>
        [DataMember]
        public PanelActionCode? ActionType { get; set; }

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
