/*
 * Describes one intercom call for a client: its id and time, the source's type, id and name, an
 * optional extension, and the doors and elevators tied to the call. Each door carries a type and
 * each elevator a floor. The classes only hold data.
 */
using ProtectorNet.Cameras.Common.Recording;
using ProtectorNet.CommonActors;
using ProtectorNet.Db.Intercoms;
using System;
using System.Collections.Generic;

namespace ProtectorNet.WebAPI.UserControllers.UserCallService
{
    public class CallInformation
    {
        public Guid CallId { get; set; }
        public DateTime CallTime { get; set; }
        public CallSourceType SourceType { get; set; }
        public int SourceId { get; set; }
        public string SourceName { get; set; }
        public string? Extension { get; set; }
        /// <summary>
        /// Neither list is created by the class, so both stay null unless the code building the
        /// response assigns them.
        /// </summary>
        public List<CallDoor> Doors { get; set; }
        public List<CallElevator> Elevators { get; set; }
    }

    public class CallDoor
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public DoorType Type { get; set; }
    }

    public class CallElevator
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int Floor { get; set; }
    }
}
