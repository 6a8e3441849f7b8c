/*
 * Holds a third-party camera integrator's connection settings and feature options.
 * AssociatedCameras filters the inherited Cameras collection down to ThirdPartyCamera items and
 * copies them into a new list on every read, so other camera types are left out and the list
 * reflects the collection at the moment of the read.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.Serialization;
using ProtectorNet.Cameras.Abstract;
using ProtectorNet.Lang;
using ProtectorNet.ModelBinder;

namespace ProtectorNet.Db
{
    public class ThirdPartyCameraIntegrator : CameraIntegrator, IThirdPartyCameraIntegrator
    {
        #region Connection Settings

        /// <summary>
        /// Address and Username can be model bound from requests.
        /// </summary>
        [DataMember]
        [SupportsModelBinding]
        public string Address { get; set; }


        [DataMember]
        [SupportsModelBinding]
        public string Username { get; set; }

        /// <summary>
        /// Has no SupportsModelBinding, so model binding does not change it.
        /// </summary>
        [IgnoreDataMember]
        public string Password { get; set; }

        #endregion Connection Settings

        #region Feature Options

        /// <summary>
        /// Indicates the Camera Integrator will playback video after decoding it using a compatible codec.
        /// </summary>
        [DataMember]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [DefaultValue(false)]
        [SupportsModelBinding]
        public bool EnableGpuAcceleration { get; set; }

        /// <summary>
        /// DefaultValue is only metadata and does not set the property; a new instance still starts
        /// at the int default of 0.
        /// </summary>
        [DataMember]
        [DefaultValue(0)]
        [SupportsModelBinding]
        public int IntegratorFlags { get; set; }

        /// <summary>
        /// Enables the Camera Integrator to test its local storage options and secure the integrity
        /// of the recording with those recorded on the main server
        /// </summary>
        [DataMember]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [DefaultValue(-10)]
        [SupportsModelBinding]
        public int PlaybackSync { get; set; }

        /// <summary>
        /// Uses websockets secure
        /// </summary>
        [DataMember]
        [DefaultValue(false)]
        [SupportsModelBinding]
        public bool HTTPSProxy { get; set; }

        #endregion Feature Options

        /// <summary>
        /// Typed associated cameras
        /// </summary>
        public IEnumerable<IThirdPartyCamera> AssociatedCameras => Cameras.OfType<ThirdPartyCamera>().ToList();
    }
}
