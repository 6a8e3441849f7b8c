/*
 * Join row that links one dashboard layout to one administrator, with one foreign key for each
 * side.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace ProtectorNet.Db
{
    public class DashboardAdminAssignment
    {
        /// <summary>
        /// ForeignKey ties this id to the Dashboard navigation property below.
        /// </summary>
        [ForeignKey(nameof(Dashboard))]
        public int DashboardId { get; set; }
        public DashboardLayout Dashboard { get; set; }
        [ForeignKey(nameof(Administrator))]
        public int AdministratorId { get; set; }
        public Administrator Administrator { get; set; }
    }
}
