/*
 * Describes one hardware panel kind on top of HardwarePanel: a DSR address and port, an HTTP flag,
 * an event-display flag, a soft-delete timestamp and its assigned access points. Construction runs
 * the base constructor, applies this type's defaults, then resets input and relay configurations
 * to empty lists.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using ProtectorNet.CommonActors;
using ProtectorNet.ModelBinder;
using ProtectorNet.Db;

namespace ProtectorNet.Db
{
    [DataContract]
    public class AssaDSR : HardwarePanel
    {
        #region Database Fields

        [DataMember]
        public DateTime? DeletedOn { get; set; }
        /// <summary>
        /// Derived from DeletedOn and excluded from data-contract output; null DeletedOn means not
        /// deleted.
        /// </summary>
        [NotMapped]
        [IgnoreDataMember]
        public bool Deleted => DeletedOn == null ? false : true;


        [SupportsModelBinding]
        [DataMember]
        public string? DSRAddress { get; set; }

        [SupportsModelBinding]
        [DataMember]
        public int DSRPort { get; set; }

        [SupportsModelBinding]
        [DataMember]
        public bool ShowEvents { get; set; }

        [SupportsModelBinding]
        [DataMember]
        public bool IsHttp { get; set; }

        // Access points assigned to this controller panel
        [Bindable(false)]
        [IgnoreDataMember]
        [JsonIgnore]
        public virtual List<DSRAccessPoint>? AccessPoints { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Defaults are applied before the two configuration lists are assigned, so both lists end
        /// up empty even if the defaults touched them.
        /// </summary>
        public AssaDSR() : base()
        {
            // Assign the defaults defined for this type of hardware panel
            SetDefaults();

            // Assign default values for Input Configurations
            InputConfigurationItems = new List<PanelInputConfiguration>();

            // Assign default values for Output Relay Configurations
            RelayConfigurationItems = new List<PanelRelayConfiguration>();
        }

        #endregion

        #region Base Class Overrides

        /// <summary>
        /// Sealed, so subclasses cannot change which defaults apply; the AssaDSR type argument
        /// selects the defaults for this panel kind.
        /// </summary>
        public sealed override void SetDefaults()
        {
            // Get string defaults defined within this class instance - they will be unique to the type of hardware panel
            DefaultsModelManager.SetToDefaults<AssaDSR>(this);
        }

        #endregion
    }
}
