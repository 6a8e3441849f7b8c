/*
 * Panel states, with 0 for unknown and 3 for firmware updating.
 */
namespace ProtectorNet
{
  public enum PanelStates
  {
    Unknown = 0,
    Offline = 1,
    Online = 2,
    UpdatingFirmware = 3,
  }
}
