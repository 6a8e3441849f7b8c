/*
 * A snapshot of a tenant's refresh of all lockset statuses: whether it runs, how many locksets it
 * covers, how many are done and the name of the one in progress.
 */
namespace ProtectorNet.Kaba;

public class EvoRefreshProgress
{
    public bool Refreshing { get; set; }
    public int Total { get; set; }
    public int Completed { get; set; }
    public string CurrentName { get; set; }
}
