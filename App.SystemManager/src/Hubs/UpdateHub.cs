using Microsoft.AspNetCore.SignalR;

namespace App.SystemManager.Hubs
{
    /// <summary>
    /// The SignalR hub through which the update manager sends "updateStatus" (percent and message)
    /// to the browsers while an update installs.
    /// </summary>
    public class UpdateHub : Hub
    {
    }
}
