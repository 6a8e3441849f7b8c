/*
 * Empty request model for stopping live status updates, with no fields to bind.
 */
using System.ComponentModel.DataAnnotations;
using ProtectorNet.Lang;

namespace ProtectorNet.WebServices.PanelCommandsService
{
    public class StopRealtimeStatus
    {
    }
}
