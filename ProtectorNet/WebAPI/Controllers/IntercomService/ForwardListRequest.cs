/*
 * Property-only request shapes: the full list request and the numbers-only update share one number
 * entry type, and nothing here validates or sorts the values.
 */
using ProtectorNet.Intercoms.Abstract;
using ProtectorNet.WebAPI.Common.DTOs;
using System.Collections.Generic;

namespace ProtectorNet.WebAPI.Controllers.IntercomService
{
    public class ForwardListRequest
    {
        public ForwardStrategy ForwardStrategy { get; set; }
        public int RingDuration { get; set; }

        public List<ForwardListNumberRequest> Numbers { get; set; }
    }

    /// <summary>
    /// Adds a numbers list to whatever GenericUpdateRequest carries.
    /// </summary>
    public class UpdateForwardListNumbersRequest : GenericUpdateRequest
    {
        public List<ForwardListNumberRequest> Numbers { get; set; }
    }

    public class ForwardListNumberRequest
    {
        public int Id { get; set; }
        public int Sequence { get; set; }
        public int RingDuration { get; set; }
        public string Number { get; set; }
        /// <summary>
        /// All three ids are nullable, and nothing here requires any or just one.
        /// </summary>
        public int? UserId { get; set; }
        public int? AdministratorId { get; set; }
        public int? SecurityGroupId { get; set; }
    }
}
