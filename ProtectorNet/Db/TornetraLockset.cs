/*
 * A Door subtype that adds two timing settings, OperateTime and ExtendedOperateTime. The
 * parameterized constructor fills the inherited door fields, runs SetDefaults, and then sets the
 * timings to 5000 and 10000.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace ProtectorNet.Db
{
    [DataContract]
    public class TornetraLockset : Door
    {
        #region Storage fields
        [DataMember]
        public int OperateTime { get; set; } // Operate time in milliseconds
        [DataMember]
        public int ExtendedOperateTime { get; set; } // Extended operate time in milliseconds

        #endregion

        #region Constructors

        /// <summary>
        /// Parameterless constructor for Entity Framework.
        /// </summary>
        public TornetraLockset()
        {
        }

        /// <summary>
        /// Parameterized constructor.
        /// </summary>
        /// <param name="customer"></param>
        /// <param name="name"></param>
        /// <param name="description"></param>
        /// <param name="indexOnPanel"></param>
        /// <param name="aperioAddress"></param>
        public TornetraLockset(Customer customer, DoorPanel parentPanel, string name, string description, int indexOnPanel, byte aperioAddress = 0)
        {
            Customer = customer;
            Name = name;
            Description = description;
            ParentPanel = parentPanel;
            IndexOnPanel = indexOnPanel;
            AperioAddress = aperioAddress;
            // Runs before the two timings are assigned, so those assignments override any values
            // SetDefaults gives these properties.
            SetDefaults();
            // Using the millisecond unit noted on the properties, 5000 is 5 seconds, and the
            // extended time of 10000 is 10 seconds, twice the normal one.
            OperateTime = 5000;
            ExtendedOperateTime = 10000;
        }
        #endregion
    }
}
