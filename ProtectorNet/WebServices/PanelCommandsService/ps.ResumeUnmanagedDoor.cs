namespace ProtectorNet.WebServices.PanelCommandsService {
    /// <summary>
    /// Request DTO that is used by the <see cref="ps.ResumeUnmanagedDoor"/> api method.
    /// </summary>
    public class ResumeUnmanagedDoor : AffectDoorsRequestBase {
    }
}
