/*
 * Marks a type as a panel by exposing its model name as text.
 */
using ProtectorNet.CommonActors;

namespace ProtectorNet.Controllers.Gen1.Abstract;

public interface IAmAPanel
{
    public string PanelModel { get; }
}
