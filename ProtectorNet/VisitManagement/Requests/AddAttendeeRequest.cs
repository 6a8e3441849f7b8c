namespace ProtectorNet.VisitManagement.Requests
{
    //=========================================================================================
    /// <summary>
    /// Class holds parameter for adding a new attendee to visit
    /// </summary>
    //=========================================================================================
    public record AddAttendeeRequest : RequestBase
    {
        //=========================================================================================
        /// <summary>
        /// ID of the user to be added as Attendee
        /// </summary>
        //=========================================================================================
        public int UserId { get; set; }
    }
}
