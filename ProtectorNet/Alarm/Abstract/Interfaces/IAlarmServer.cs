/*
 * A panel server with an integer Id, a name and a time zone string. It exposes its panels
 * read-only through AssociatedAlarmPanels.
 */
using System;
using System.Collections.Generic;

namespace ProtectorNet.Alarm.Abstract.Interfaces
{
    public interface IAlarmServer
    {
        int Id { get; set; }
        string Name { get; set; }
        string TimeZone { get; set; }
        IEnumerable<IAlarmPanel> AssociatedAlarmPanels { get; }
    }
}
