using Valnebex.Web.Silverlight.Core.DomainModel.Alarms;

namespace Valnebex.Web.Silverlight.Core.Events
{
    /// <summary>
    /// Describes an object that handles the events,
    /// regarding the functionality of the Media Agent
    /// </summary>
    public interface IEventHandler
    {
        /// <summary>
        /// Handles the event of a new Alarm request.
        /// </summary>
        /// <param name="alarm">Object, representing a new Alarm</param>
        void HandleNewAlarm(Alarm alarm);
    }
}
