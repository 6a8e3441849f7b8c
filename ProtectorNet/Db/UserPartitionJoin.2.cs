/*
 * Holds an optional User and an optional UserPartitions record side by side.
 */
namespace ProtectorNet.Db;

public class UserPartitionJoin
{
    public User? User { get; set; }
    public UserPartitions? UserPartition { get; set; }
}
