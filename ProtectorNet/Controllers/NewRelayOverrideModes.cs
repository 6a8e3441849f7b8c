/*
 * Four relay override modes, with their values fixed from 0 to 3.
 */
namespace ProtectorNet.Controllers;

public enum NewRelayOverrideModes
{
    Off = 0,
    On = 1,
    Cancel = 2,
    Toggle = 3,
}
