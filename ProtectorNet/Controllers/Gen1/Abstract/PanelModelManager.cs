/*
 * Keeps an in-memory registry of panel models in a ConcurrentDictionary keyed by upper-cased
 * identifier. RegisterModel or RegisterModels fill it, and FindPanelModel, its synchronous
 * counterparts and GetModels read it. The Task-returning methods do no asynchronous work: each
 * returns a task already completed through Task.FromResult.
 */
using ProtectorNet.CommonActors;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ProtectorNet.Controllers.Gen1.Abstract
{
    public class PanelModelManager : IPanelModelManager
    {
        private ConcurrentDictionary<string, IPanelModel> _panelModels = new ConcurrentDictionary<string, IPanelModel>();

        public Task<IPanelModel> FindPanelModel(string panelModelId)
        {
            // Upper-casing the key makes lookup case-insensitive, so "poe-tdm" finds a model
            // registered as "POE-TDM"; a null id throws here before the lookup.
            if (_panelModels.TryGetValue(panelModelId.ToUpperInvariant(), out IPanelModel value))
                return Task.FromResult(value);

            return Task.FromResult((IPanelModel)null);
        }

        public Task<IPanelModel> FindPanelModel(FirmwareDeviceType firmwareDeviceType)
        {
            var r = _panelModels.Values.Where(a => a.FirmwareDeviceType == firmwareDeviceType);
            // When several models share a device type, only one whose PanelType is Door (the default, 0) is
            // returned. If none is Door, the result is null. With zero or one match, the first
            // match or null is returned.
            if (r.Count() > 1)
                return Task.FromResult(r.FirstOrDefault(e =>e.PanelType == PanelClassification.Door));

            return Task.FromResult(r.FirstOrDefault());
        }

        public IPanelModel FindPanelModelSync(string panelModelId)
        {
            var model = FindPanelModel(panelModelId);

            // The task is already complete, so Wait returns at once without blocking.
            model.Wait();

            return model.Result;
        }

        public IPanelModel FindPanelModelSync(FirmwareDeviceType firmwareDeviceType)
        {
            var model = FindPanelModel(firmwareDeviceType);

            model.Wait();

            return model.Result;
        }

        public Task<IEnumerable<IPanelModel>> GetModels()
        {
            return Task.FromResult(_panelModels.Values.AsEnumerable());
        }

        public void RegisterModel(string id, IPanelModel model)
        {
            // This check is exact and case-sensitive and runs before the key is upper-cased.
            if(model.Identifier != id)
                throw new ArgumentException("PanelModel id does not match");

            // The update factory returns the existing value, so a later registration under the
            // same id in any letter case is ignored and the first model stays.
            _panelModels.AddOrUpdate(id.ToUpperInvariant(), model, (a,e) => { 
                return e;  
            });
        }
        public void RegisterModels(params IPanelModel[] models)
        {
            // Models are registered one at a time; if one throws, those registered before it
            // remain.
            foreach (var m in models)
            {
                RegisterModel(m.Identifier, m);
            }
        }
    }
}
