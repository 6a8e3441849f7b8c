/*
 * Expander states; the default value, Disabled = 0, is kept separate from Offline.
 */
namespace ProtectorNet.Controllers.Gen1.Status;

public enum ExpanderStatus
{
    Disabled = 0,
    Offline  = 1,
    Online   = 2,
}
