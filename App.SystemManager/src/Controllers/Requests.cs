/*
 * Defines the request and response bodies bound by the administrator endpoints. Their
 * data-annotation attributes are checked by ASP.NET Core model validation when a request is bound.
 */
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace App.SystemManager.Controllers
{
    [DataContract]
    public class ChangePassword
    {
        [Required]
        [DataMember]
        public string CurrentPassword { get; set; }

        [Required]
        [DataMember]
        public string NewPassword { get; set; }

        /// <summary>
        /// Compare makes validation fail unless this value equals NewPassword.
        /// </summary>
        [Required]
        [Compare("NewPassword")]
        [DataMember]
        public string NewPasswordConfirmation { get; set; }
    }

    public class GenericResponse
    {
        /// <summary>
        /// Set only by AddAdministrator, to the new administrator's GUID.
        /// </summary>
        public string Id { get; set; }
    }

    public class LoginRequest
    {
        [Required]
        public string UserName { get; set; }

        [Required]
        public string Password { get; set; }
    }
}
