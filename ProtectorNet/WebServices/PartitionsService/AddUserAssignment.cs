using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;
using ProtectorNet.Db;
using System.Linq.Expressions;
using ProtectorNet.NCE;
using ProtectorNet.NCE.Expressions;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.Lang;
using ProtectorNet.Auth.Abstract;

namespace ProtectorNet.WebServices.PartitionsService
{
    /// <summary>
    /// Assign user to partition
    /// </summary>
    public class AddUserAssignment
    {
        /// <summary>
        /// Unique id of the partition
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [Description("Unique id of the partition")]
        public int Id { get; set; }

        /// <summary>
        /// Unique id of the user
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Validation), ErrorMessageResourceName = "AttributeRequired")]
        [Description("Unique id of the user")]
        public int UserId { get; set; }
    }
}
