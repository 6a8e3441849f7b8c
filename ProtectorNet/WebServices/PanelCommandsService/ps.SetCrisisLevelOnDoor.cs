using System.ComponentModel.DataAnnotations;
using ProtectorNet.Lang;
using ProtectorNet.WebAPI.Common.Requests.Descriptors;

namespace ProtectorNet.WebServices.PanelCommandsService {
    /// <summary>
    /// Request DTO that is used by the <see cref="ps.SetCrisisLevelOnDoor"/> api method.
    /// </summary>
    public class SetCrisisLevelOnDoor : AffectDoorsRequestBase {
        /// <summary>
        /// gets or sets the crisis level of this request.
        /// </summary>
        [Range(0,15, ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRange")]
        public int CrisisLevel { get; set; }
    }
}
