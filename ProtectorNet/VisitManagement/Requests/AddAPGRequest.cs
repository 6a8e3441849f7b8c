namespace ProtectorNet.VisitManagement.Requests
{
    //=========================================================================================
    /// <summary>
    /// Class holds parameters for adding an APG to a visit
    /// </summary>
    //=========================================================================================
    public record AddAPGRequest : RequestBase
    {
        //=========================================================================================
        /// <summary>
        /// ID of APG
        /// </summary>
        //=========================================================================================
        public int APGId { get; set; }
    }
}
