/*
 * Extends Door with lock settings for one lockset. DataContract serializers write only the members
 * marked DataMember. The full constructor fills in the door's identity and panel position, applies
 * the shared defaults, and then sets its own lock values.
 */
using ProtectorNet.CommonActors;
using ProtectorNet.DateHelpers;
using ProtectorNet.ModelBinder;
using System.Runtime.Serialization;

namespace ProtectorNet.Db;

[DataContract]
public class EvoSaffireLockset : Door
{
    [DataMember]
    public string KabaEvoDeviceId { get; set; }

    [DataMember]
    public bool KeyCodeEnabled { get; set; }

    [DataMember]
    public string Volume { get; set; }

    [DataMember]
    public bool OneTouchRelock { get; set; }

    [DataMember]
    public int AutoRelockTime { get; set; }

    [DataMember]
    public bool AutoRelockEnabled { get; set; }

    /// <summary>
    /// Leaves every lock setting at its type default, such as false, 0 and null.
    /// </summary>
    public EvoSaffireLockset() : base()
    {
            
    }

    public EvoSaffireLockset(Customer customer, DoorPanel parentPanel, string name, string description, int indexOnPanel, byte aperioAddress = 0)
    {
        Customer = customer;
        Name = name;
        Description = description;
        ParentPanel = parentPanel;
        IndexOnPanel = indexOnPanel;
        AperioAddress = aperioAddress;
        // Runs before the lock settings below, so those assignments override anything SetDefaults
        // gives them.
        SetDefaults();
        KeyCodeEnabled = true;
        Volume = "LOW";
        OneTouchRelock = true;
        AutoRelockEnabled = true;
        AutoRelockTime = 5;
    }
}
