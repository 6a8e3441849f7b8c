/*
 * Event data naming which panel disconnected and why. Use either the two-argument constructor or
 * the parameterless one followed by setting the public properties.
 */
using ProtectorNet.CommonActors;

namespace ProtectorNet.Controllers.Gen1.Abstract;

/// <summary>
/// Panel disconnect event arguments which are raised whenever a panel controller has been disconnected.
/// </summary>
public class PanelDisconnectedEventArgs
{
    /// <summary>
    /// Gets or sets the panel identifier which was disconnected (or unknown if disconnecting prior to registration).
    /// </summary>
    public uint PanelId { get; set; }

    /// <summary>
    /// Gets or sets the reason the panel was disconnected.
    /// </summary>
    public PanelDisconnectionReason DisconnectionReason { get; set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="PanelDisconnectedEventArgs"/> class.
    /// </summary>
    public PanelDisconnectedEventArgs()
    { }

    /// <summary>
    /// Initializes a new instance of the <see cref="PanelDisconnectedEventArgs"/> class.
    /// </summary>
    /// <param name="panelId">The panel identifier which is being disconnected.</param>
    /// <param name="disconnectReason">The reason which the panel was disconnected.</param>
    public PanelDisconnectedEventArgs(uint panelId, PanelDisconnectionReason disconnectReason)
    {
        // With the parameterless constructor, PanelId stays at uint's default of 0 unless it is
        // set later.
        PanelId = panelId;
        // Likewise, DisconnectionReason holds the enum's zero value when the parameterless
        // constructor is used.
        DisconnectionReason = disconnectReason;
    }
}
