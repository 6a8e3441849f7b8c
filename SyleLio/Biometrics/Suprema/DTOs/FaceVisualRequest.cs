/*
 * Request body for storing a user's visual faces, nested three levels deep as
 * {"User":{"credentials":{"visualFaces":[...]}}}. The innermost body is created from its
 * VisualFace array through its only constructor.
 */
using System.Runtime.Serialization;

namespace ProtectorNet.Biometrics.Suprema.DTOs
{
    [DataContract]
    public class AddUserVisualFaceRequest
    {
        [DataMember(Name = "User")]
        public AddVisualFaceRequest AddVisualFaceRequest { get; set; }
    }

    [DataContract]
    public class AddVisualFaceRequest
    {
        [DataMember(Name = "credentials")]
        public AddVisualFaceBody AddVisualFaceBody { get; set; }
    }

    [DataContract]
    public class AddVisualFaceBody
    {
        public AddVisualFaceBody(VisualFace[] visualface)
        {
            this.VisualFace = visualface;
        }

        [DataMember(Name = "visualFaces")]
        public VisualFace[] VisualFace { get; set; }
    }
}
