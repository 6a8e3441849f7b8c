/*
 * One visual face of a user as the device server stores it: the normalized image and its
 * templates, each with its credential type.
 */
using System.Runtime.Serialization;

namespace ProtectorNet.Biometrics.Suprema.DTOs
{
    [DataContract]
    public class VisualFace
    {
        [DataMember(Name = "template_ex_normalized_image")]
        public string NormalizedImage { get; set; }

        [DataMember(Name = "templates")]
        public VisualFaceTemplate[] Templates { get; set; }
    }

    [DataContract]
    public class VisualFaceTemplate
    {
        [DataMember(Name = "credential_bin_type")]
        public string CredentialType { get; set; }

        [DataMember(Name = "template_ex")]
        public string TemplateEx { get; set; }
    }
}
