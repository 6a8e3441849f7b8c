/*
 * Notifier settings as a serializable complex type; each value has a Range check whose messages
 * come from the Validation resources, plus a declared default matched by its initializer.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using ProtectorNet.Lang;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ProtectorNet.CommServer.Components.Notifier
{
    [DataContract]
    [ComplexType]
    public class NotifierConfiguration
    {
        /// <summary>
        /// DefaultValue only documents 10 for designers and serializers; the initializer is what
        /// actually sets it.
        /// </summary>
        [DataMember]
        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        [System.ComponentModel.DataAnnotations.Range(2, 2000, ErrorMessageResourceName = nameof(Validation.AttributeRange), ErrorMessageResourceType = typeof(Validation))]
        [DefaultValue(10)]
        public int BufferSize { get; set; } = 10;

        /// <summary>
        /// Being nullable with no Required attribute, null passes validation because Range skips
        /// null; any set value must lie between 1000 and 120000.
        /// </summary>
        [DataMember]
        [System.ComponentModel.DataAnnotations.Range(1000, 120000, ErrorMessageResourceName = nameof(Validation.AttributeRange), ErrorMessageResourceType = typeof(Validation))]
        [DefaultValue(60_000)]
        public int? TimeBeforeAutoSend { get; set; } = 60_000;

        [DataMember]
        [System.ComponentModel.DataAnnotations.Range(500, 120000, ErrorMessageResourceName = nameof(Validation.AttributeRange), ErrorMessageResourceType = typeof(Validation))]
        [DefaultValue(2000)]
        public int TimeBeforeStatusInvalid { get; set; } = 2000;
    }
}
