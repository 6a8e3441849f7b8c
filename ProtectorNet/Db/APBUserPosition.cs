/*
 * Records a user's current APB position: the user, the site, an optional area and area number, and
 * the update and expiry times, all owned by a customer. Cards, OriginatingPanelId and TenantId are
 * NotMapped, so they exist only in memory and are never stored. The partition comes indirectly
 * from the site, through a database query rather than the Site navigation.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.ModelBinder;

namespace ProtectorNet.Db;


[Table("APBUserPositions")]
public class APBUserPosition:IBelongToACustomer, IBelongToAPartitionIndirectly
{
    public APBUserPosition()
    {
            Cards = new List<Tuple<int, uint>>();
    }

    [ForeignKey("User")]
    public int UserId { get; set; }
    public virtual User User { get; set; }
    public int? AreaId { get; set; }
    public virtual Area Area { get; set; }

    [ForeignKey("Site")]
    public int SiteId { get; set; }
    public virtual Site Site { get; set; }
    public DateTime UpdatedOn { get; set; }
    public DateTime? ExpiresOn { get; set; }
    public int? AreaNumber { get; set; }
        
    [NotMapped]
    public List<Tuple<int, uint>> Cards { get; set; }

    [NotMapped]
    public int OriginatingPanelId { get; set; }

    [NotMapped]
    public Guid TenantId { get; set; }

    #region Implementation of IBelongToACustomer
    public int CustomerId { get; set; }
    public virtual Customer Customer { get; set; }
    #endregion
        
    public async Task<int> GetPartitionId(MainDatabaseContext dbContext)
    {
        // Projects only the site's PartitionId. If no site row matches SiteId, FirstOrDefaultAsync
        // yields 0 for the int.
        return await dbContext.Sites.Where(a => a.Id == SiteId).Select(a => a.PartitionId).FirstOrDefaultAsync();
    }
}
