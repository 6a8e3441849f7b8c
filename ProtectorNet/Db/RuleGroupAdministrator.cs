/*
 * Join row that pairs one administrator with one rule group and is stored in
 * RuleGroupAdministrators with underscore-named id columns.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace ProtectorNet.Db
{
    [Table("RuleGroupAdministrators")]
    public class RuleGroupAdministrator
    {

        [Column("Administrator_Id")]
        public int AdministratorId { get; set; }
        public Administrator Administrator { get; set; }

        [Column("RuleGroup_Id")]
        public int RuleGroupId { get; set; }
        public RuleGroup RuleGroup { get; set; }
    }
}
