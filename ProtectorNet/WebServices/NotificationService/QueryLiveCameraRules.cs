/*
 * Carries the filters a caller sends when paging through live camera rules. The paging itself
 * comes from the generic paged request base, typed on Db.LiveCameraRule.
 */
using System.Linq;

namespace ProtectorNet.WebServices.NotificationService
{
    /// <summary>
    /// Every filter is optional. If a request sets none of them, PartitionId stays null and
    /// GlobalOnly and AdminOnly stay false.
    /// </summary>
    public class QueryLiveCameraRules : ProtectorNet.WebAPI.Common.DTOs.GenericPagedRequest<Db.LiveCameraRule>
    {
        /// <summary>
        /// Limits the response to the specified partition ID if present
        /// </summary>
        public int? PartitionId { get; set; }

        /// <summary>
        /// <para>Set to <see langword="true"/> to limit results to the only global (i.e., not partition specific)</para>
        ///
        /// <para>Default value is <see langword="false" /></para>
        /// </summary>
        public bool GlobalOnly { get; set; }

        /// <summary>
        /// Set to <see langword="true"/> to limit response to only administrator specific LCRs.
        /// <para>
        /// Administrator ID will be derived from token
        /// </para>
        /// <para>Default value is <see langword="false" /></para>
        /// </summary>
        public bool AdminOnly{ get; set; }
    }
}
