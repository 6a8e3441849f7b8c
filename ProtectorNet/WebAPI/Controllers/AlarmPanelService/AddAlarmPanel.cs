/*
 * Defines the payloads of the alarm panel endpoints: a lookup response that pairs a panel with a
 * flattened status map, add requests whose RENBELIX codes are checked by data annotations, and add and
 * update responses. TypeModelManager keeps one thread-safe registry of panel models keyed by
 * integer id, seeded with a RenbelixWithIt100 entry allowing 8 partitions and 1024 zones. Lookups of
 * unknown ids yield null rather than throwing, so callers must check the result.
 */
using ProtectorNet.Alarm.Abstract.Enums;
using ProtectorNet.Db.Alarm;
using ProtectorNet.WebAPI.Common.DTOs;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace ProtectorNet.WebAPI.Controllers.AlarmPanelService
{
    public class GetAlarmPanelResponse : GenericFindResponse<AlarmPanel>
    {
        /// <summary>
        /// When status is null, State is left null rather than empty; otherwise each state entry is
        /// reduced to the string in its Value.
        /// </summary>
        public GetAlarmPanelResponse(AlarmPanel result, Alarm.Abstract.Status.AlarmPanelStatusEntity status) : base(result)
        {
            if (status != null)
                this.State = status.States.ToDictionary(e => e.Key, e => e.Value.Value);
        }

        public Dictionary<string, string> State { get; set; }
    }

    public class AddAlarmPanelRequest
    {
        public string Name { get; set; }
        public AlarmPanelType Type { get; set; }
        public int SiteId { get; set; }
        public int AlarmServerId { get; set; }
    }

    public class AddRENBELIXAlarmPanelRequest : AddAlarmPanelRequest
    {
        /// <summary>
        /// Required rejects null or empty input, which RegularExpression alone lets through; the
        /// pattern then needs one or more uppercase hex digits, so "1a" fails while "1A" passes.
        /// </summary>
        [Required]
        [RegularExpression(@"^[0-9A-F]+$", ErrorMessage = "Only hex characters are allowed.")]
        public string IntegrationId { get; set; }

        /// <summary>
        /// One or more digits only, so "0123" passes while "12 3" fails; the two codes below follow
        /// the same rule.
        /// </summary>
        [Required]
        [RegularExpression(@"^[0-9]+$", ErrorMessage = "Only numeric characters are allowed.")]
        public string IntegrationAccessCode { get; set; }

        [Required]
        [RegularExpression(@"^[0-9]+$", ErrorMessage = "Only numeric characters are allowed.")]
        public string InstallerCode { get; set; }

        [Required]
        [RegularExpression(@"^[0-9]+$", ErrorMessage = "Only numeric characters are allowed.")]
        public string MasterCode { get; set; }
    }

    public class AddRENBELIXPanelResponse : GenericAddResponse
    {
        public string Name { get; set; }
        public string IntegrationId { get; set; }
        public string IntegrationAccessCode { get; set; }
        public string InstallerCode { get; set; }
        public string MasterCode { get; set; }
        public int AlarmServerId { get; set; }
    }

    public class UpdateRENBELIXPanelRequest : GenericUpdateRequest
    {

    }

    public class UpdateRENBELIXPanelResponse : GenericUpdateResponse
    {
        public UpdateRENBELIXPanelResponse(int id, int changes) : base(id, changes) { }
    }

    public class TypeModel : ITypeModel
    {
        public string Name { get; set; }
        public AlarmPanelType Type { get; set; }

        public int NumOfPartitionsSupported { get; set; }

        public int NumOfZonesSupported { get; set; }
    }

    public class QueryTypeModels : GenericPagedRequest<ITypeModel>
    {
        
    }

    public static class TypeModelManager
    {
        /// <summary>
        /// Static and concurrent, so every caller shares one registry and registrations may run
        /// alongside lookups.
        /// </summary>
        static System.Collections.Concurrent.ConcurrentDictionary<int, ITypeModel> _panelModels = new()
        {
            [1] = new TypeModel { Name = Enum.GetName<AlarmPanelType>(AlarmPanelType.RenbelixWithIt100), Type = AlarmPanelType.RenbelixWithIt100, NumOfPartitionsSupported = 8, NumOfZonesSupported = 1024 }
        };

        /// <summary>
        /// Any id that was never registered gives null.
        /// </summary>
        public static ITypeModel FindTypeModel(int id)
        {
            if (_panelModels.TryGetValue(id, out var model))
                return model;

            return null;
        }

        public static IEnumerable<ITypeModel> GetModels()
        {
            return _panelModels.Values.AsEnumerable();
        }

        /// <summary>
        /// The id must equal the numeric value of model.Type or an ArgumentException is thrown; a
        /// null model fails on that check before anything is stored.
        /// </summary>
        public static void RegisterModel(int id, ITypeModel model)
        {
            if ((int)model.Type != id)
                throw new ArgumentException("PanelModel id does not match");

            _panelModels.AddOrUpdate(id, model, (a, b) => model);
        }
    }
}
