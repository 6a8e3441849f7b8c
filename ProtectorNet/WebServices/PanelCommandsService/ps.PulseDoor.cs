using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.NCE.Expressions;
using ProtectorNet.WebAPI.Common.Attributes;
using ProtectorNet.WebAPI.Common.Requests.Descriptors;

namespace ProtectorNet.WebServices.PanelCommandsService {
    /// <summary>
    /// Request DTO that is used by the <see cref="ps.PulseDoor"/> api method.
    /// </summary>
    public class PulseDoor : AffectDoorsRequestBase {
    }
}
