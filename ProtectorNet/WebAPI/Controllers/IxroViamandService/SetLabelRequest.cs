using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.WebAPI.Controllers.IxroViamandService
{
    /// <summary>
    /// Request to set <see cref="ProtectorNet.Controllers.Gen1.Abstract.Node.Label"/>
    /// </summary>
    public record SetLabelRequest : AlarmAccesscodeCommandRequest
    {
        /// <summary>
        /// Label
        /// </summary>
        public string Label { get; set; }
    }
}
