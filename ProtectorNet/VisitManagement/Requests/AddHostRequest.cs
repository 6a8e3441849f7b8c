namespace ProtectorNet.VisitManagement.Requests
{
    //=========================================================================================
    /// <summary>
    /// Class holds parameters for adding a host to a visit
    /// </summary>
    //=========================================================================================
    public record AddHostRequest : RequestBase
    {
        //=========================================================================================
        /// <summary>
        /// ID of the User
        /// </summary>
        //=========================================================================================
        public int UserId { get; set; }
    }
}
