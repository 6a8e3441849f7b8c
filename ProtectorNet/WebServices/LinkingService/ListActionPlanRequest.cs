using ProtectorNet.Db;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.WebAPI.Common.DTOs;




namespace ProtectorNet.WebServices.LinkingService
{
    /// <summary>
    /// Paging comes from the base type; PartitionId and PlanType are optional filters and null
    /// means no filter.
    /// </summary>
    public class ListActionPlanRequest : GenericPagedRequest<ActionPlan>
    {
        /// <summary>
        /// Partition id to filter on
        /// </summary>
        public int? PartitionId { get; set; }

        /// <summary>
        /// Action plan type for the query
        /// </summary>
        public ActionPlanType? PlanType { get; set; }
    } // end of ListActionPlanRequest class
} // end of WebServices.LinkingService namespace
