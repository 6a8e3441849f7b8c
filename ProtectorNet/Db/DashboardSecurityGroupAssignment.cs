/*
 * Join row that links one dashboard layout to one security group, each side given by a foreign key
 * tied to its navigation property.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace ProtectorNet.Db
{
    public class DashboardSecurityGroupAssignment
    {
        [ForeignKey(nameof(Dashboard))]
        public int DashboardId { get; set; }
        public DashboardLayout Dashboard { get; set; }
        [ForeignKey(nameof(SecurityGroup))]
        public int SecurityGroupId { get; set; }
        public SecurityGroup SecurityGroup { get; set; }
    }
}
