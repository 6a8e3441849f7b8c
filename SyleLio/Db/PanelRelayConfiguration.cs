/*
 * Maps one relay configuration row for Entity Framework Core and carries the validation,
 * serialization and display metadata for each field. The two usage codes sit in protected byte
 * fields behind pass-through properties, so subclasses can read the raw values while EF and the
 * serializers go through the properties. The panel, customer and time-zone navigation properties
 * are virtual and kept out of both serializers, but their integer keys are serialized, so clients
 * exchange ids rather than object graphs. Looking up the partition is a separate async query
 * against the context, keyed by ParentPanelId, so it works even when ParentPanel has not been
 * loaded.
 */
using LinqKit;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using ProtectorNet.CommonActors;
using ProtectorNet.DateHelpers;
using ProtectorNet.Lang;
using ProtectorNet.ModelBinder;
using ProtectorNet.PanelChangeTracker;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;

namespace ProtectorNet.Db
{
    public partial class PanelRelayConfiguration
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PanelRelayConfiguration"/> class
        /// </summary>
        public PanelRelayConfiguration()
        {
        }

        /// <summary>
        /// Controls whether the relay is to be instructed to activate when the reset button is pushed
        /// </summary>
        [DefaultValue(false)]
        [SupportsModelBinding()]
        [DataMember()]
        public bool? ResetValue { get; set; }

        /// <summary>
        /// Gets or sets a flag to say if the relay can be unlocked/lock from an APP or not at the board level
        /// </summary>
        /// <remarks>
        /// If a relay is pacified *AND* has Protected = false, this prevents access from the APP to open/close relays on the panel
        /// </remarks>
        [SupportsModelBinding()]
        [DefaultValue(false)]
        [DataMember()]
        public bool? Protected { get; set; }


        /// <summary>
        /// Gets or sets a flag to say if this is a user-inntervention virtual relay
        /// 
        /// If a relay is a user-intervention virtual relay:
        ///   1.  Pressing the button results in a event "relay user intervened" being generated
        ///   2.  The system looks for event rules - that is virtual relays associated with a 1-4 minute timer activation for
        ///       the relay as a triggered output on another relay, and then allows the user's command to open the door
        ///       as necessary
        ///   3.  The system looks at the parent relay that this virtual relay is associated with, and issues a secondary command
        ///       to that relay i.e. to open the door lock, the elevator relay, etc.
        /// 
        /// Example:
        ///   1.  Delivery driver wishes to get into the building, presses the button on gate-microphone
        ///   2.  An intercom call is places at the front desk (relay stage 1)
        ///   3.  Relay for unlocking the door at MDF panel has an associated virtual relay that is created
        ///       when the intercom call is placed, and is used to turn on a relay, via an event rule 
        ///       i.e. virtual relay VR2 causes event 101 on panel #50105 (activation), and an event rule to 
        ///       activate panel #50105 relay 2 (unlock the door) when the event 101 occurs. This is a triggered
        ///       relay for 30 seconds when a driver calls, and pressing the unlock button on the microphone clears the
        ///       event rule condition allowing the door to unlock.
        /// </summary>
        [DataMember()]
        [DefaultValue(false)]
        public bool Virtual { get; set; }



        /// <summary>
        /// Gets or sets the time zone for the group's recurring/daily schedule
        /// </summary>
        /// <remarks>
        /// If missing, the Customer.TimeZone will be used to govern schedule interpreatation, and
        /// daytimes
        /// </remarks>
        [Bindable(false)]
        [IgnoreDataMember()]
        [JsonIgnore()]
        public virtual OutputTimeZone TimeZone { get; set; }


        /// <summary>
        /// Gets or sets the key reference to the time zone used to specifiy the recurring/daily schedule
        /// </summary>
        [ForeignKey("TimeZone")]
        [DataMember()]
        [Bindable(false)]
        [SupportsModelBinding]
        public int? TimeZoneId { get; set; }
    }
}
