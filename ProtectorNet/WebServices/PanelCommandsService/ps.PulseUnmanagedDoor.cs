namespace ProtectorNet.WebServices.PanelCommandsService {
    /// <summary>
    /// Request DTO that is used by the <see cref="ps.PulseUnmanagedDoor"/> api method.
    /// </summary>
    public class PulseUnmanagedDoor : AffectDoorsRequestBase {
    }
}
