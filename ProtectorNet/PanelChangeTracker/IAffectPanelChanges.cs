/*
 * Lets an item report which kinds of change it causes, possibly several combined.
 */
namespace ProtectorNet.PanelChangeTracker
{
    public interface IAffectPanelChanges
    {
        PanelChangeAffectsMethod AffectsChanges { get; }
    }
}
