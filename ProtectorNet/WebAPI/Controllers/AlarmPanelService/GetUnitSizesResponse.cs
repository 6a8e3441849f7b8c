/*
 * Keeps a process-wide registry of alarm panel type models, with TypeModel as the entry that
 * carries a name and partition and zone limits. TypeModelManager seeds one entry, looks entries up
 * by id, lists them all and accepts more at runtime. Because the store is a ConcurrentDictionary,
 * lookups and registrations may run from several threads at once. QueryTypeModels is a paged
 * request over these models.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace ProtectorNet.WebAPI.Controllers.AlarmPanelService
{
    public class TypeModel : ITypeModel
    {
        public string Name { get; set; }

        public ProtectorNet.Alarm.Abstract.Enums.AlarmPanelType Type { get; set; }
        public int NumOfPartitionsSupported { get; set; }
        /// <summary>
        /// The seeded RENBELIX entry sets this to 32 * 32, which is 1024 zones, alongside 8
        /// partitions.
        /// </summary>
        public int NumOfZonesSupported { get; set; }
    }

    public static class TypeModelManager
    {
        /// <summary>
        /// Registry keyed by the integer value of AlarmPanelType; RENBELIX is built in under key 1, and
        /// other types are added at runtime through RegisterModel.
        /// </summary>
        private static ConcurrentDictionary<int, ITypeModel> _panelModels =
            new ConcurrentDictionary<int, ITypeModel>
            {
                [1] = new TypeModel
                {
                    Name = Enum.GetName(typeof(ProtectorNet.Alarm.Abstract.Enums.AlarmPanelType), ProtectorNet.Alarm.Abstract.Enums.AlarmPanelType.RENBELIX),
                    Type = ProtectorNet.Alarm.Abstract.Enums.AlarmPanelType.RENBELIX,
                    NumOfPartitionsSupported = 8,
                    NumOfZonesSupported = 32 * 32
                }
            };

        /// <summary>
        /// An unknown id yields null rather than an exception, so callers must check the result.
        /// </summary>
        public static ITypeModel FindTypeModel(int id)
        {
            if (_panelModels.TryGetValue(id, out ITypeModel model))
                return model;
            else
                return null;
        }

        public static IEnumerable<ITypeModel> GetModels()
        {
            // Values is a snapshot taken at call time, and the dictionary defines no order for it.
            return _panelModels.Values.AsEnumerable();
        }

        public static void RegisterModel(int id, ITypeModel model)
        {
            // Each stored key must equal its model's Type cast to int; a null model fails here
            // before anything is stored.
            if ((int)model.Type != id)
                throw new ArgumentException("PanelModel id does not match");

            // A repeated id replaces the earlier model, including the built-in RENBELIX entry.
            _panelModels.AddOrUpdate(id, model, (a, b) => model);
        }
    }

    public class QueryTypeModels : ProtectorNet.WebAPI.Common.DTOs.GenericPagedRequest<ITypeModel> { }
}
