/*
 * Keeps models in the order they were registered and returns its live list, not a copy.
 */
namespace ProtectorNet.Intercoms.Abstract;

public class IntercomModelManager
{
    protected List<IntercomModel> _models = new List<IntercomModel>();

    public List<IntercomModel> GetModels() => _models;

    public void Register( List<IntercomModel> models )
    {
        _models.AddRange( models );
    }
}
