/*
 * Panel command contract that also reports whether it has data and which Customer it belongs to.
 */
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;

namespace ProtectorNet.Controllers;

public interface IUpdateCommand : IGen1Command, ICommand
{
    bool HasData { get; }
    Customer Customer { get; }
}
