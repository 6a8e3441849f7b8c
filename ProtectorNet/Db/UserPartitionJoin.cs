/*
 * Pairs a User with a UserPartitions record as two settable properties, with no logic of its own.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;

namespace ProtectorNet.Db
{
    public class UserPartitionJoin
    {

        public User User { get; set; }

        public UserPartitions UserPartition { get; set; }

    }
    
}
