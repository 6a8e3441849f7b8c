/*
 * Holds the outcome of a user entering an area: the customer, partition, user and area involved,
 * plus an anti-passback status code.
 */
using ProtectorNet.Db;

namespace ProtectorNet.APB
{

    public class UserEnterResult
    {
        /// <summary>
        /// Leaves every reference property null and Status at Valid, the enum's zero value.
        /// </summary>
        public UserEnterResult()
        {
        }

        public UserEnterResult(
            Db.Customer customer, 
            Db.Partition partition, 
            User user, 
            Area area,
            APBStatusCode status)
        {
            Customer = customer;
            Partition = partition;
            User = user;
            Area = area;
            Status = status;
        }

        public User User { get; set; }
        public Area Area { get; set; }
        public Customer Customer { get; set; }
        public Partition Partition { get; set; }
        public APBStatusCode Status { get; set; }
       
    }
}
