using ProtectorNet.Lang;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.Database;

namespace ProtectorNet.WebServices.UserHolidayGroupsService {
    /// <summary>
    /// Request for adding User Holiday Groups
    /// </summary>
    public class AddUserHolidayGroup {
        /// <summary>
        /// Name of User Holiday Group
        /// </summary>
        [Required( ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof( Validation ) )]
        [StringLength( 60, MinimumLength = 2, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof( Validation ) )]
        [CommonValidators.MayNotContainValidator( '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=',
            '\\', '/', ';', '"', '~', ',' )]
        public string Name { get; set; }
        /// <summary>
        /// Description of User Holiday Group
        /// </summary>
        [StringLength( 255, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof( Validation ) )]
        [CommonValidators.MayNotContainValidator( '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\',
            '/', ';', '"', '~' )]
        public string Description { get; set; }
        /// <summary>
        /// Partition of User Holiday Group
        /// </summary>
        [Required( ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof( Validation ) )]
        public int[] PartitionIds { get; set; }
    }
}
