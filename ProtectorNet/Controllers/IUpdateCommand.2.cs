using ProtectorNet.Db;
using ProtectorNet.Controllers;

namespace ProtectorNet.Controllers
{
    /// <summary>
    /// A command that contains 0 or more payload parts based on the data
    /// in the command (all commands if it has no data)
    /// </summary>
    public interface IUpdateCommand : IGen1Command
    {
        Customer Customer { get;}
        /// <summary>
        /// False selects the no-data case described in the summary.
        /// </summary>
        bool HasData { get; }
    }
}
