using ProtectorNet.Controllers.Gen1.Abstract;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.WebAPI.Controllers.IxroViamandService
{
    /// <summary>
    /// Command to alarm accesscodes
    /// </summary>
    public record AlarmAccesscodeCommandRequest
    {
        /// <summary>
        /// Ids of <see cref="Node"/>s 
        /// </summary>
		public List<int> AccessCodeIds { get; set; }
    }
}
