/*
 * Request body for storing a user's fingerprints, serialized as
 * {"User":{"fingerprint_templates":[...]}}. Each template carries finger_mask plus the two strings
 * template0 and template1. AddFingerPrintBody has no parameterless constructor, so it must be
 * built with its templates array.
 */
using System.Runtime.Serialization;

namespace ProtectorNet.Biometrics.Suprema.DTOs
{
    [DataContract]
    public class AddUserFingerPrintRequest
    {
        [DataMember(Name = "User")]
        public AddFingerPrintBody AddFingerPrintBody { get; set; }
    }

    [DataContract]
    public class AddFingerPrintBody
    {
        public AddFingerPrintBody(FingerPrintTemplate[] fingerPrintTemplates)
        {
            this.FingerPrintTemplates = fingerPrintTemplates;
        }

        [DataMember(Name = "fingerprint_templates")]
        public FingerPrintTemplate[] FingerPrintTemplates { get; set; }
    }

    [DataContract]
    public class FingerPrintTemplate
    {
        [DataMember(Name = "finger_mask")]
        public bool FingerMask { get; set; }

        [DataMember(Name = "template0")]
        public string Template0 { get; set; }

        [DataMember(Name = "template1")]
        public string Template1 { get; set; }

    }
}
