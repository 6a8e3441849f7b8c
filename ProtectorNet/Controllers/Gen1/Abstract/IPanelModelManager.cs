/*
 * Keeps a registry of panel models, added singly by id or in bulk. Models are looked up by model
 * id or by firmware device type, and each lookup is offered both as a Task and synchronously.
 */
using ProtectorNet.CommonActors;

namespace ProtectorNet.Controllers.Gen1.Abstract;

public interface IPanelModelManager
{
    void RegisterModels(params IPanelModel[] models);
    void RegisterModel(string id, IPanelModel model);

    Task<IPanelModel> FindPanelModel(string panelModelId);
    Task<IPanelModel> FindPanelModel(FirmwareDeviceType firmwareDeviceType);

    IPanelModel FindPanelModelSync(string panelModelId);
    IPanelModel FindPanelModelSync(FirmwareDeviceType firmwareDeviceType);

    Task<IEnumerable<IPanelModel>> GetModels();
}
