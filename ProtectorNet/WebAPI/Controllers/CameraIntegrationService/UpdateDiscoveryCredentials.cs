/*
 * Describes a request that replaces the camera discovery mode and the set of credentials used to
 * find cameras.
 */
using ProtectorNet.Cameras.Abstract.Enums;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.WebAPI.Controllers.CameraIntegrationService
{
    public class UpdateDiscoveryCredentials
    {
        [Required]
        public CameraDiscoveryMode Mode { get; set; }
        /// <summary>
        /// Required rejects a missing or null list, but an empty list still passes.
        /// </summary>
        [Required]
        public List<UpdateCredential> Credentials { get; set; }

        public class UpdateCredential
        {
            public int? Id { get; set; }
            public string Name { get; set; }
            public string Password { get; set; }
        }

    }
}
