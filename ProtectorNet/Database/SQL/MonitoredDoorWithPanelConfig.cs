/*
 * One monitored door of a panel as the panel query returns it: the door, the input index on the
 * panel that watches it, and the panel's MAC address.
 */
namespace ProtectorNet.Database.SQL;

public class MonitoredDoorWithPanelConfig
{
    public int Id { get; set; }
    public int PanelIndex { get; set; }
    public string PanelMacAddress { get; set; }
}
