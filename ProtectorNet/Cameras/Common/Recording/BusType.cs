/*
 * Bus a recording server's disk is attached through, as the server reports it.
 */
namespace ProtectorNet.Cameras.Common.Recording
{
    public enum BusType
    {
    }
}
